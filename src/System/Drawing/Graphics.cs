/*
 * Wraps an Android Canvas behind a System.Drawing-style Graphics API. Each call builds a fresh
 * Paint or TextPaint from the brush and font values, converting colors through ToArgb, and then
 * draws directly on the wrapped canvas. The canvas set by the constructor or Reset must be valid
 * for the current draw pass.
 */
using System;

using Android.Graphics;
using Android.Views;
using Android.Widget;


namespace System.Drawing
{
    public class Graphics
    {
        public Canvas m_pCanvas;   // Android canvas object 

        public Graphics(Canvas pCanvas)
        {
            Reset(pCanvas);
        }

        public void Reset(Canvas pCanvas)
        {
            m_pCanvas = pCanvas;
        }

        public void FillRectangle(Brush pBrush, int iX, int iY, int iWidth, int iHeight)
        {
            Rectangle pRectangle = new Rectangle(iX, iY, iWidth, iHeight);
            FillRectangle(pBrush, pRectangle);
        }

        public void FillRectangle(Brush pBrush, Rectangle pRectangle)
        {
            LinearGradientBrush pLinearGradientBrush;
            Paint pPaint = new Paint();
            Android.Graphics.Color pColor;

            pPaint.Reset();
            // Exact type comparison: only LinearGradientBrush itself gets a shader, while any
            // other brush, including a subclass, is painted as a solid color.
            if (pBrush.GetType() == typeof(LinearGradientBrush))
            {
                pLinearGradientBrush = pBrush as LinearGradientBrush;

                Shader pShader;
                Android.Graphics.Color pSecondColor = new Android.Graphics.Color(pLinearGradientBrush.SecondColor.ToArgb());
                Android.Graphics.Color pFirstColor = new Android.Graphics.Color(pLinearGradientBrush.FirstColor.ToArgb());

                // The gradient runs from the brush rectangle's top-left to its bottom-right
                // corner, or straight down for Vertical, and is clamped outside that rectangle.
                int iRight = pLinearGradientBrush.LinearGradientMode == LinearGradientMode.Vertical ? pLinearGradientBrush.Rectangle.Left : pLinearGradientBrush.Rectangle.Left + pLinearGradientBrush.Rectangle.Width;
                // The shader uses the brush's own rectangle, so a filled area larger than it shows
                // the end colors beyond its edges.
                pShader = new LinearGradient(pLinearGradientBrush.Rectangle.Left, pLinearGradientBrush.Rectangle.Top, iRight, pLinearGradientBrush.Rectangle.Top + pLinearGradientBrush.Rectangle.Height, pFirstColor, pSecondColor, Shader.TileMode.Clamp);
                pPaint.SetShader(pShader);

            }
            else
            {
                // The instance is automatically connected to the apropriate Android backing type
                pColor = new Android.Graphics.Color(pBrush.Color.ToArgb());
                pPaint.Color = pColor;
                pPaint.SetStyle(Paint.Style.Fill);
            }
            // Right and bottom edges are Left + Width and Top + Height.
            m_pCanvas.DrawRect((float)pRectangle.Left, (float)pRectangle.Top, (float)pRectangle.Left + pRectangle.Width, (float)pRectangle.Top + pRectangle.Height, pPaint);

        }

        /// <summary>
        /// Draws nothing when any argument is null. Font.Size is used as the pixel text size.
        /// </summary>
        public void DrawString(string sText, Font pFont, Brush pBrush, Rectangle pRectangle, StringFormat pStringFormat)
        {
            if (!(sText == null || pFont == null || pBrush == null || pStringFormat == null))
            {
                Android.Text.TextPaint pTextPaint = new Android.Text.TextPaint();
                pTextPaint.TextAlign = Paint.Align.Left;
                pTextPaint.TextSize = pFont.Size;

                Android.Graphics.Color pColor = new Android.Graphics.Color(pBrush.Color.ToArgb());
                pTextPaint.Color = pColor;

                // Only an exact Bold style applies fake bold; Bold | Italic gets none, and italic
                // is never applied. Flags are assigned before AntiAlias because assigning Flags
                // replaces all flags.
                if (pFont.Style == FontStyle.Bold)
                    pTextPaint.Flags = PaintFlags.FakeBoldText;
                pTextPaint.AntiAlias = true;

                Android.Text.Layout.Alignment pAlignment;
                if (pStringFormat.Alignment == StringAlignment.Center)
                {
                    pAlignment = Android.Text.Layout.Alignment.AlignCenter;
                }
                else if (pStringFormat.Alignment == StringAlignment.Far)
                {
                    pAlignment = Android.Text.Layout.Alignment.AlignOpposite;
                }
                else
                {
                    pAlignment = Android.Text.Layout.Alignment.AlignNormal;
                }

                int iY; 
                // The font size serves as the line height, so vertical placement assumes a single
                // line. Example: Top 10, Height 50, size 20 gives 25 for Center and 40 for Far.
                int iHeight = (int)pFont.Size;

                if (pStringFormat.LineAlignment == StringAlignment.Center)
                {
                    iY = pRectangle.Top + (pRectangle.Height / 2) - (iHeight / 2);
                }
                else if (pStringFormat.LineAlignment == StringAlignment.Far)
                {
                    iY = pRectangle.Top + pRectangle.Height - iHeight;
                } 
                else 
                {
                    iY = pRectangle.Top;
                }

                // StaticLayout wraps the text to the rectangle width. Save and Restore keep the
                // Translate from shifting later drawing on the shared canvas.
                Android.Text.StaticLayout pLayout = new Android.Text.StaticLayout(sText, pTextPaint, pRectangle.Width, pAlignment, 1.0f, 0.0f, false);
                m_pCanvas.Save();
                m_pCanvas.Translate(pRectangle.Left, iY);
                pLayout.Draw(m_pCanvas);
                m_pCanvas.Restore();
            }
        }

        /// <summary>
        /// iSrcUnit is not used; DrawBitmap scales the source rectangle of the bitmap into the
        /// destination rectangle.
        /// </summary>
        public void DrawImage(Image pImage, Rectangle iDestRect, Rectangle iSrcRect, GraphicsUnit iSrcUnit)
        {
            
            Paint pPaint = new Paint();
            m_pCanvas.DrawBitmap(pImage.m_pBitmap, new Rect(iSrcRect.Left, iSrcRect.Top, iSrcRect.Right, iSrcRect.Bottom), new Rect(iDestRect.Left, iDestRect.Top, iDestRect.Right, iDestRect.Bottom), pPaint);   

        }
    }
}
