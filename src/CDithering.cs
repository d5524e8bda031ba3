using System;

/// <summary>
/// Turns a picture into black and white dots for the printers.
/// </summary>
class CDithering
{
	public static Android.Graphics.Bitmap Dither(Android.Graphics.Bitmap pBitmap)
	{
		throw new NotImplementedException("area: print");
	}
}
