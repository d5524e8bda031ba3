/*
 * Provides minimal brush types for the Graphics wrapper. A plain or solid brush carries one color,
 * while LinearGradientBrush also keeps the gradient rectangle, both end colors and the mode, which
 * Graphics.FillRectangle turns into an Android shader.
 */
using System.Linq;

using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace System.Drawing
{
    public class Brush
    {
        public Color Color;

        public Brush(Color pColor)
        {
             Reset(pColor);
       }

        /// <summary>
        /// Reset lets one instance be reused with a new color instead of allocating a new brush.
        /// </summary>
        public void Reset(Color pColor)
        {
            Color = pColor;
        }
    }

    public class LinearGradientBrush : Brush
    {
        public new Color Color;

        public Rectangle Rectangle;
        public Color FirstColor;
        public Color SecondColor;
        public LinearGradientMode LinearGradientMode;

        /// <summary>
        /// The base constructor receives the first color, so Brush.Color holds FirstColor.
        /// </summary>
        public LinearGradientBrush(Rectangle pRectangle, Color pFirstColor, Color pSecondColor, LinearGradientMode iLinearGradientMode)
        : base (pFirstColor)
        {
            Reset(pRectangle, pFirstColor, pSecondColor, iLinearGradientMode);
        }

        public void Reset(Rectangle pRectangle, Color pFirstColor, Color pSecondColor, LinearGradientMode iLinearGradientMode)
        {
            Rectangle = pRectangle;
            FirstColor = pFirstColor;
            SecondColor = pSecondColor;
            LinearGradientMode = iLinearGradientMode;
        }
        
    }

    public class SolidBrush : Brush
    {
        // Derived from Brush.
        public SolidBrush(Color pColor) : base(pColor) { }
    }
}
