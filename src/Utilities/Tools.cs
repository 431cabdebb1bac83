using System.Collections.Generic;

namespace Zenmedex.Utilities
{
    public class Tools
    {
        /// <summary>
        ///     Each fitting control takes the slider values of its right-hand neighbour;
        ///     with wrap the first one's values come in at the right end, else zeros
        /// </summary>
        public void shiftLeft(List<UC_FittingControl> fittingControls, bool wrap)
        {
            shift(fittingControls, 1, wrap);
        }

        /// <summary>
        ///     Each fitting control takes the slider values of its left-hand neighbour;
        ///     with wrap the last one's values come in at the left end, else zeros
        /// </summary>
        public void shiftRight(List<UC_FittingControl> fittingControls, bool wrap)
        {
            shift(fittingControls, -1, wrap);
        }

        private void shift(List<UC_FittingControl> fittingControls, int dir, bool wrap)
        {
            int n = fittingControls.Count;
            List<int[]> oldVals = new List<int[]>();
            foreach (UC_FittingControl uC_Fid in fittingControls)
                oldVals.Add((int[])uC_Fid.slider_values.Clone());

            for (int i = 0; i < n; i++)
            {
                int from = i + dir;
                int[] vals;
                if (from >= 0 && from < n)
                    vals = oldVals[from];
                else if (wrap)
                    vals = oldVals[(from + n) % n];
                else
                    vals = new int[fittingControls[i].ChWidth];
                // setSliderVals ignores channels past the control's own width
                for (int ch = 0; ch < vals.Length; ch++)
                    fittingControls[i].setSliderVals(ch, vals[ch]);
            }
        }
    }
}
