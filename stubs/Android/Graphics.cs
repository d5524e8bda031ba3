// Part of the stand-in for the Android host: Android.Graphics (colours, geometry, paints; drawing draws nothing; bitmaps know their size), Drawables, Android.Media (silent audio, no EXIF).
using System;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int m_iArgb;
		public Color(int iArgb) { m_iArgb = iArgb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { m_iArgb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }
		public int ToArgb() => m_iArgb;
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
		public static implicit operator int(Color c) => c.m_iArgb;
	}

	/// <summary>Only given to drawing calls, which draw nothing.</summary>
	public class Rect : Java.Lang.Object
	{
		public Rect(int l, int t, int r, int b) { }
	}

	public class RectF : Java.Lang.Object
	{
		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }
	}

	[Flags]
	public enum PaintFlags { AntiAlias = 1, FakeBoldText = 32 }

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }

	public class Typeface : Java.Lang.Object
	{
		public static readonly Typeface Monospace = new Typeface();
	}

	/// <summary>Only named by the program (as an alias); it has no members.</summary>
	public class FontFamily : Java.Lang.Object { }

	public class Shader : Java.Lang.Object
	{
		public sealed class TileMode : Java.Lang.Object
		{
			public static readonly TileMode Clamp = new TileMode();
		}
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, Color c0, Color c1, Shader.TileMode tile) { }
	}

	/// <summary>Keeps what is set on it; nothing reads it, since nothing is drawn.</summary>
	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
		public Align TextAlign { get; set; }
		public float TextSize { get; set; }
		public PaintFlags Flags { get; set; }
		public bool AntiAlias { get => (Flags & PaintFlags.AntiAlias) != 0; set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
		Shader m_pShader;
		Style m_pStyle;
		public void Reset() { Color = default; TextAlign = null; TextSize = 0; Flags = 0; m_pShader = null; m_pStyle = null; }
		public Shader SetShader(Shader pShader) { m_pShader = pShader; return pShader; }
		public void SetStyle(Style pStyle) { m_pStyle = pStyle; }

		public sealed class Style : Java.Lang.Object { public static readonly Style Fill = new Style(); }
		public sealed class Align : Java.Lang.Object { public static readonly Align Left = new Align(); }
	}

	/// <summary>Drawing draws nothing in the stand-in.</summary>
	public class Canvas : Java.Lang.Object
	{
		public void DrawRect(float l, float t, float r, float b, Paint p) { }
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint p) { }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint p) { }
		public int Save() => 1;
		public void Translate(float dx, float dy) { }
		public void Restore() { }
	}

	public class Matrix : Java.Lang.Object
	{
		internal float m_fDegrees;
		public bool PostRotate(float fDegrees) { m_fDegrees += fDegrees; return true; }
	}

	/// <summary>
	/// ARGB pixels. BitmapFactory reads only the size from a PNG, GIF, JPEG or BMP header (the
	/// pixels start transparent); scaling and rotating resample the pixels; Compress writes a PNG.
	/// </summary>
	public sealed class Bitmap : Java.Lang.Object
	{
		internal readonly int[] m_aPixels;
		internal Bitmap(int w, int h) { Width = w; Height = h; m_aPixels = new int[w * h]; }
		public int Width { get; }
		public int Height { get; }
		public int GetPixel(int x, int y) => m_aPixels[y * Width + x];
		public void SetPixel(int x, int y, int color) { m_aPixels[y * Width + x] = color; }
		public Bitmap Copy(Config config, bool isMutable) { var b = new Bitmap(Width, Height); m_aPixels.CopyTo(b.m_aPixels, 0); return b; }
		public sealed class Config : Java.Lang.Object { public static readonly Config Argb8888 = new Config(); }

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var b = new Bitmap(dstWidth, dstHeight);
			for (int y = 0; y < dstHeight; y++)
				for (int x = 0; x < dstWidth; x++)
					b.m_aPixels[y * dstWidth + x] = src.m_aPixels[(y * src.Height / dstHeight) * src.Width + x * src.Width / dstWidth];
			return b;
		}

		public static Bitmap CreateBitmap(Bitmap src, int x, int y, int width, int height, Matrix m, bool filter)
		{
			double a = (m?.m_fDegrees ?? 0) * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
			int w = (int)Math.Round(Math.Abs(width * c) + Math.Abs(height * s)), h = (int)Math.Round(Math.Abs(width * s) + Math.Abs(height * c));
			var b = new Bitmap(w, h);
			for (int j = 0; j < h; j++)
				for (int i = 0; i < w; i++)
				{
					double dx = i + 0.5 - w / 2.0, dy = j + 0.5 - h / 2.0;
					int sx = (int)Math.Floor(dx * c + dy * s + width / 2.0), sy = (int)Math.Floor(-dx * s + dy * c + height / 2.0);
					if (sx >= 0 && sx < width && sy >= 0 && sy < height) b.m_aPixels[j * w + i] = src.m_aPixels[(y + sy) * src.Width + x + sx];
				}
			return b;
		}

		/// <summary>PNG is written here; JPEG at the given quality is handed on to SkiaSharp.</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (format == CompressFormat.Jpeg)
			{
				using (var pBitmap = new SkiaSharp.SKBitmap(new SkiaSharp.SKImageInfo(Width, Height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Unpremul)))
				{
					System.Runtime.InteropServices.Marshal.Copy(m_aPixels, 0, pBitmap.GetPixels(), m_aPixels.Length);
					using (var pData = pBitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, quality)) pData.SaveTo(stream);
				}
				return true;
			}
			var w = new BinaryWriter(stream);
			w.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var ihdr = new MemoryStream();
			WriteInt(ihdr, Width); WriteInt(ihdr, Height); ihdr.Write(new byte[] { 8, 6, 0, 0, 0 });
			WriteChunk(w, "IHDR", ihdr.ToArray());
			var data = new MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(data, System.IO.Compression.CompressionLevel.Optimal, true))
				for (int y = 0; y < Height; y++)
				{
					z.WriteByte(0);
					for (int x = 0; x < Width; x++) { int p = m_aPixels[y * Width + x]; z.Write(new[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p, (byte)(p >> 24) }); }
				}
			WriteChunk(w, "IDAT", data.ToArray());
			WriteChunk(w, "IEND", new byte[0]);
			w.Flush();
			return true;
		}

		static void WriteInt(Stream s, int i) { s.Write(new[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i }); }

		static void WriteChunk(BinaryWriter w, string sType, byte[] aData)
		{
			var pChunk = new MemoryStream();
			WriteInt(pChunk, aData.Length);
			pChunk.Write(System.Text.Encoding.ASCII.GetBytes(sType)); pChunk.Write(aData);
			uint crc = 0xFFFFFFFF;
			byte[] a = pChunk.ToArray();
			for (int i = 4; i < a.Length; i++) { crc ^= a[i]; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
			WriteInt(pChunk, (int)~crc);
			w.Write(pChunk.ToArray());
		}

		public sealed class CompressFormat : Java.Lang.Object { public static readonly CompressFormat Png = new CompressFormat(), Jpeg = new CompressFormat(); }
	}

	public static class BitmapFactory
	{
		/// <summary>Null when the data is no image it knows, as on Android.</summary>
		public static Bitmap DecodeStream(Stream pStream)
		{
			var m = new MemoryStream();
			pStream.CopyTo(m);
			byte[] a = m.ToArray();
			int Be16(int i) => a[i] << 8 | a[i + 1];
			int Be32(int i) => a[i] << 24 | a[i + 1] << 16 | a[i + 2] << 8 | a[i + 3];
			if (a.Length >= 24 && a[0] == 137 && a[1] == 'P' && a[2] == 'N' && a[3] == 'G') return new Bitmap(Be32(16), Be32(20));
			if (a.Length >= 10 && a[0] == 'G' && a[1] == 'I' && a[2] == 'F') return new Bitmap(a[6] | a[7] << 8, a[8] | a[9] << 8);
			if (a.Length >= 26 && a[0] == 'B' && a[1] == 'M') return new Bitmap(BitConverter.ToInt32(a, 18), Math.Abs(BitConverter.ToInt32(a, 22)));
			if (a.Length >= 4 && a[0] == 0xFF && a[1] == 0xD8)
				for (int i = 2; i + 9 < a.Length && a[i] == 0xFF; i += 2 + Be16(i + 2))
					if (a[i + 1] >= 0xC0 && a[i + 1] <= 0xCF && a[i + 1] != 0xC4 && a[i + 1] != 0xC8 && a[i + 1] != 0xCC) return new Bitmap(Be16(i + 7), Be16(i + 5));
			return null;
		}
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object { }

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Android.Graphics.Color pColor) { Color = pColor; }
		public Android.Graphics.Color Color { get; }
	}
}

namespace Android.Media
{
	public enum SoundEffect { KeypressStandard = 5 }

	/// <summary>Plays nothing.</summary>
	public class AudioManager : Java.Lang.Object
	{
		public void PlaySoundEffect(SoundEffect iEffect) { }
	}

	public class ExifInterface : Java.Lang.Object
	{
		readonly string m_sFile;
		public ExifInterface(string sFile) { m_sFile = sFile; }
		/// <summary>The stand-in reads no EXIF tags, so every tag is missing and the default comes back.</summary>
		public int GetAttributeInt(string sTag, int iDefaultValue) => iDefaultValue;
	}
}
