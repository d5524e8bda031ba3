/*
 * Event argument types with public fields; Reset methods let one instance be refilled and reused,
 * clearing Handled each time.
 */
using System;

using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Content;

namespace System.Windows.Forms
{
    public class KeyPressEventArgs : EventArgs
    {
        public char KeyChar;
        public bool Handled;
    }

    public class KeyEventArgs : EventArgs
    {
        public Keycode KeyCode;
        public bool Handled;
    }

    public class MouseEventArgs : EventArgs
    {
        public bool Handled;

        public void Reset()
        {
            Handled = false;
        }
    }

    public class MeasureEventArgs : EventArgs
    {
        public int MeasuredWidth;
        public int MeasuredHeight;
        public bool Handled;

        public void Reset(int iMeasuredWidth, int iMeasuredHeight)
        {
            MeasuredWidth = iMeasuredWidth;
            MeasuredHeight = iMeasuredHeight;
            Handled = false;
        }
    }

    public class PaintEventArgs : EventArgs
    {
        // Type of canvas only available in paint event
        public System.Drawing.Graphics Graphics;

        /// <summary>
        /// Each event wraps the canvas in a new Graphics so handlers draw through the
        /// System.Drawing-style API.
        /// </summary>
        public PaintEventArgs(Canvas pCanvas)
        {
            Reset(new System.Drawing.Graphics(pCanvas));
        }

        public void Reset(System.Drawing.Graphics pGraphics)
        {
            Graphics = pGraphics;
        }
    }
}
