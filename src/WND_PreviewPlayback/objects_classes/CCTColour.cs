namespace Zenmedex.WND_PreviewPlayback.objects_classes
{
    internal static class CCTColour
    {
        /// <summary>
        /// Picks a table row by integer division, so each step of 6 in VW_DMX moves one row. For
        /// example, VW_DMX 100 gives row 16, and ch 1 then returns 215. Because a byte tops out at
        /// 255, the row index can only run from 0 to 42. ch must be 0, 1 or 2, or the array access
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static byte GetCCT_VW(byte VW_DMX, int ch)
        {
            return colours_CCT[VW_DMX / 6, ch];
        }

        /// <summary>
        /// The table has 48 rows of three byte columns, and GetCCT_VW reads one cell of it.
        /// </summary>
        private static byte[,] colours_CCT = new byte[,]
        {
            { 255, 109, 1 },
            { 255, 117, 2 },
            { 255, 126, 3 },
            { 255, 134, 5 },
            { 255, 142, 7 },
            { 255, 149, 9 },
            { 255, 157, 11 },
            { 255, 164, 13 },
            { 255, 170, 16 },
            { 255, 177, 19 },
            { 255, 183, 21 },
            { 255, 189, 24 },
            { 255, 194, 27 },
            { 255, 200, 30 },
            { 255, 205, 33 },
            { 255, 210, 36 },
            { 255, 215, 39 },
            { 255, 219, 42 },
            { 255, 224, 46 },
            { 255, 228, 49 },
            { 255, 232, 52 },
            { 255, 236, 55 },
            { 255, 240, 59 },
            { 255, 243, 62 },
            { 255, 247, 65 },
            { 255, 250, 68 },
            { 255, 253, 72 },
            { 254, 255, 75 },
            { 251, 255, 77 },
            { 248, 255, 79 },
            { 245, 255, 81 },
            { 243, 255, 84 },
            { 240, 255, 86 },
            { 238, 255, 88 },
            { 236, 255, 90 },
            { 234, 255, 92 },
            { 232, 255, 94 },
            { 231, 255, 96 },
            { 229, 255, 98 },
            { 227, 255, 100 },
            { 226, 255, 102 },
            { 224, 255, 103 },
            { 223, 255, 105 },
            { 221, 255, 107 },
            { 220, 255, 109 },
            { 219, 255, 110 },
            { 218, 255, 112 },
            { 217, 255, 114 },
        };
    }

    /// <summary>
    /// Its settable properties store their value through ViewModelBase.SetProperty and pass their
    /// own property name along. The exception is UID, which is a plain field.
    /// </summary>
    public class MapNode : ViewModelBase
    {
        private string _Name;

        /// <summary>
        /// Being a public field rather than a property, UID changes bypass SetProperty entirely.
        /// </summary>
        public int UID;

        private double _NameX;

        private double _NameY;

        private double _X;

        private double _Y;

        private double _Width;

        private double _Height;

        /// <summary>
        /// Colour starts as black (0,0,0) and Opacity at 1.0 until a caller assigns them.
        /// </summary>
        private System.Windows.Media.Color _Colour = System.Windows.Media.Color.FromRgb(0,0,0);

        private double _Opacity = 1.0;

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                SetProperty(ref _Name, value, "Name");
            }
        }

        public double NameX
        {
            get
            {
                return _NameX;
            }
            set
            {
                SetProperty(ref _NameX, value, "NameX");
            }
        }

        public double NameY
        {
            get
            {
                return _NameY;
            }
            set
            {
                SetProperty(ref _NameY, value, "NameY");
            }
        }

        public double X
        {
            get
            {
                return _X;
            }
            set
            {
                // Setting X also copies the same value into NameX, so the name's horizontal
                // position follows the node. A direct NameX assignment holds only until X is set
                // again.
                NameX = value;
                SetProperty(ref _X, value, "X");
            }
        }

        public double Y
        {
            get
            {
                return _Y;
            }
            set
            {
                // The name is kept 20 units less than Y, so Y = 100 gives NameY = 80. As with
                // NameX, a later direct NameY assignment is overwritten the next time Y changes.
                NameY = value - 20;
                SetProperty(ref _Y, value, "Y");
            }
        }

        public double Width
        {
            get
            {
                return _Width;
            }
            set
            {
                SetProperty(ref _Width, value, "Width");
            }
        }

        public double Height
        {
            get
            {
                return _Height;
            }
            set
            {
                SetProperty(ref _Height, value, "Height");
            }
        }

        public System.Windows.Media.Color Colour
        {
            get
            {
                return _Colour;
            }
            set
            {
                SetProperty(ref _Colour, value, "Colour");
            }
        }

        public double Opacity
        {
            get
            {
                return _Opacity;
            }
            set
            {
                SetProperty(ref _Opacity, value, "Opacity");
            }
        }

    }
}
