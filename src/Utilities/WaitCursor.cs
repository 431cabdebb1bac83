using System;
using System.Windows.Input;

namespace Zenmedex.Utilities
{
    /// <summary>
    ///     Shows the wait cursor for a using block and puts back the cursor that was there
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor previousCursor;

        public WaitCursor()
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previousCursor;
        }
    }
}
