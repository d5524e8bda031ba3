/*
 * Plain value struct holding four edge sizes, set one by one or all from a single value.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace System.Windows.Forms
{
    public struct Padding
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Padding(int iLeft, int iTop, int iRight, int iBottom)
        {
            Left = iLeft;
            Top = iTop;
            Right = iRight;
            Bottom = iBottom;
        }

        public Padding(int iAll)
        {
            Left = iAll;
            Top = iAll;
            Right = iAll;
            Bottom = iAll;
        }
    }
}
