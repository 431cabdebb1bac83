using System;

namespace Zenmedex.Utilities
{
    // A project file that cannot be read: thrown and caught by ProjectFile.
    public class ProjectFileErrorException : Exception
    {
        public ProjectFileErrorException(string message) : base(message)
        {
        }

        public ProjectFileErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
