/*
 * Wraps an Android Bitmap decoded from a stream; Width and Height read the bitmap, so they throw
 * when no bitmap was set, as after the parameterless constructor.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace System.Drawing
{
    public class Image
    {
        public Bitmap m_pBitmap;          // Android Bitmap object.

        public Image(System.IO.Stream pStream)
        {
            m_pBitmap = BitmapFactory.DecodeStream(pStream);
        }

        public Image()
        {
        }

        public static Image FromStream(System.IO.Stream pStream)
        {
            Image pImage = new Image(pStream);
            return pImage;
        }

        public int Width
        {
            get { return m_pBitmap.Width; }
        }

        public int Height
        {
            get { return m_pBitmap.Height; }
        }
    }
}
