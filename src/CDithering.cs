using System;

/// <summary>
/// Turns a picture into black and white dots for the printers.
/// </summary>
class CDithering
{
	/// <summary>
	/// Floyd-Steinberg error diffusion on the grey value (transparent parts count as white): every pixel of the copy
	/// returned is opaque black or white.
	/// </summary>
	public static Android.Graphics.Bitmap Dither(Android.Graphics.Bitmap pBitmap)
	{
		int iWidth = pBitmap.Width, iHeight = pBitmap.Height;
		float[] aGrey = new float[iWidth * iHeight];
		for (int y = 0; y < iHeight; y++)
			for (int x = 0; x < iWidth; x++)
			{
				int iPixel = pBitmap.GetPixel(x, y);
				float fAlpha = ((iPixel >> 24) & 0xFF) / 255f;
				float fGrey = 0.299f * ((iPixel >> 16) & 0xFF) + 0.587f * ((iPixel >> 8) & 0xFF) + 0.114f * (iPixel & 0xFF);
				aGrey[y * iWidth + x] = 255 - fAlpha * (255 - fGrey);
			}
		Android.Graphics.Bitmap pDithered = pBitmap.Copy(Android.Graphics.Bitmap.Config.Argb8888, true);
		for (int y = 0; y < iHeight; y++)
			for (int x = 0; x < iWidth; x++)
			{
				float fOld = aGrey[y * iWidth + x];
				float fNew = fOld < 128 ? 0 : 255;
				float fError = fOld - fNew;
				pDithered.SetPixel(x, y, fNew == 0 ? unchecked((int)0xFF000000) : unchecked((int)0xFFFFFFFF));
				if (x + 1 < iWidth) aGrey[y * iWidth + x + 1] += fError * 7 / 16;
				if (y + 1 >= iHeight) continue;
				if (x > 0) aGrey[(y + 1) * iWidth + x - 1] += fError * 3 / 16;
				aGrey[(y + 1) * iWidth + x] += fError * 5 / 16;
				if (x + 1 < iWidth) aGrey[(y + 1) * iWidth + x + 1] += fError * 1 / 16;
			}
		return pDithered;
	}
}
