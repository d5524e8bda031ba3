/*
 * Supplies font and text-format types that only store values for Graphics.DrawString to read; Font
 * keeps name, size and style and does not use the graphics unit.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace System.Drawing
{
    /// <summary>
    /// Because Regular is 0, styles combine as bits: Bold | Italic is 3.
    /// </summary>
    [Flags]
    public enum FontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2
    }

    public class StringFormat
    {
        public StringAlignment Alignment;
        public StringAlignment LineAlignment;
        public StringFormatFlags FormatFlags;
    }

    public class Font
    {
        public string Name;
        public float Size;
        public FontStyle Style;

        public Font(string sName, float iSize, FontStyle pStyle, GraphicsUnit iGraphicsUnit)
        {
            __Font(sName, iSize, pStyle, iGraphicsUnit);
        }

        public Font(string sName, float iSize, FontStyle pStyle)
        {
            // Defaults the unit to Pixel, although __Font ignores it either way.
            __Font(sName, iSize, pStyle, GraphicsUnit.Pixel);
        }

        private void __Font(string sName, float iSize, FontStyle pStyle, GraphicsUnit iGraphicsUnit)
        {
            Name = sName;
            Size = iSize;
            Style = pStyle;
        }
    }
}
