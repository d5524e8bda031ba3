/*
 * Fits image dimensions into a bounding box, and scales, rotates, encodes and decodes Android
 * bitmaps. It also reads EXIF orientation from a file. Resize takes its target size from
 * CalculateResize and skips scaling when that size matches the source. Most methods catch
 * exceptions, log them through CDebug.Debug and return null, so callers must handle null results.
 */
using System;
using System.Linq;
using System.IO;
using Android.Graphics;
using Android.Media;

class CImage
{
    public enum Orientation
    {
        Unknown = -1,
        Normal = (int)0,
        Rotate90 = (int)1,
        Rotate180 = (int)2,
        Rotate270 = (int)3
    }

    public struct TSize
    {
        public int m_iWidth;
        public int m_iHeight;
    }

    public enum ImageType
    {
        Jpeg = (int)1,
        Gif = (int)2,
        Bmp = (int)3,
        Tiff = (int)4,
        Png = (int)5
    }

    /// <summary>
    /// Shrinks to fit while keeping the aspect ratio when either side exceeds its limit. Sizes
    /// within the limits come back unchanged unless stretching applies.
    /// </summary>
    public static TSize CalculateResize(int iWidth, int iHeight, int iMaxWidth, int iMaxHeight, bool bAllowStretch)
    {
        int iHeightThatFitsWidth;
        int iWidthThatFitsHeight;
        TSize tAns = new TSize();
        tAns.m_iWidth = 0;
        tAns.m_iHeight = 0;
        
        if(iWidth > iMaxWidth || iHeight > iMaxHeight)
        {
            if(iWidth > iMaxWidth )
            {
                iHeight = (int)((decimal)iHeight * ((decimal)iMaxWidth) / (decimal)iWidth);
                iWidth = iMaxWidth;
            }
            // Checked after the width step because the rescaled height can still exceed its limit:
            // 2000x4000 into 1000x1000 becomes 1000x2000, then 500x1000.
            if( iHeight > iMaxHeight )
            {
                iWidth = (int)((decimal)iWidth * ((decimal)iMaxHeight) / (decimal)iHeight);
                iHeight = iMaxHeight;
            }
            
            tAns.m_iWidth = iWidth;
            tAns.m_iHeight = iHeight;
        }
        else if(iWidth < iMaxWidth && iHeight < iMaxHeight && bAllowStretch)
        {
            // Tries filling the width first: 200x100 into 1000x1000 gives height 1000*100/200 =
            // 500, which fits, so the answer is 1000x500.
            iHeightThatFitsWidth = (int)((decimal)iMaxWidth * (decimal)iHeight / (decimal)iWidth);
            if( iHeightThatFitsWidth < iMaxHeight )
            {
                tAns.m_iWidth = iMaxWidth;
                tAns.m_iHeight = iHeightThatFitsWidth;
            }
            else
            {
                // Otherwise the height is filled and the width derived from it, so 100x200 into
                // 1000x1000 gives 500x1000.
                iWidthThatFitsHeight = (int)((decimal)iMaxHeight * (decimal)iWidth / (decimal)iHeight);
                if( iWidthThatFitsHeight <= iMaxWidth)
                {
                    tAns.m_iWidth = iWidthThatFitsHeight;
                    tAns.m_iHeight = iMaxHeight;
                }
            }
        }
        else
        {
            tAns.m_iWidth = iWidth;
            tAns.m_iHeight = iHeight;
        }

        return tAns;
    }

    public static Bitmap Resize(Bitmap pSourceImage, int iMaxWidth, int iMaxHeight, bool bAllowStretch, bool bBlur)
    {
        try
        {

            if (pSourceImage == null)
            {
                return null;
            }

            TSize tNewImageSize = CalculateResize(pSourceImage.Width, pSourceImage.Height, iMaxWidth, iMaxHeight, bAllowStretch);
            // Returns the source instance itself, not a copy, when no scaling is needed.
            if( tNewImageSize.m_iWidth == pSourceImage.Width && tNewImageSize.m_iHeight == pSourceImage.Height )
            {
                return pSourceImage;
            }

            Bitmap pScaledBitmap = Bitmap.CreateScaledBitmap(pSourceImage, tNewImageSize.m_iWidth, tNewImageSize.m_iHeight, false);
            return pScaledBitmap;
        }
        catch (Exception e)
        {
            // Exceptions, including a division by zero from CalculateResize for a zero-sized
            // bitmap when stretching, are logged and turn into null.
            CDebug.Debug(e.Message);
            return null;
        }
    }

    public static Bitmap Resize(Bitmap pSourceImage, int iMaxWidth, int iMaxHeight, bool bAllowStretch)
    {
        Bitmap pResized = Resize(pSourceImage, iMaxWidth, iMaxHeight, bAllowStretch, true);
        return pResized;
    }

    public static byte[] ImageToByteArray(Bitmap pImage, CImage.ImageType iImageType, int iQuality)
    {
        try
        {
            if (pImage == null)
            {
                return null;
            }

            string sImageExt = null;
            if (iImageType == CImage.ImageType.Jpeg)
            {
                sImageExt = "JPEG";
            }
            else if (iImageType == CImage.ImageType.Gif)
            {
                sImageExt = "GIF";
            }
            else if (iImageType == CImage.ImageType.Bmp)
            {
                sImageExt = "BMP";
            }
            else if (iImageType == CImage.ImageType.Tiff)
            {
                sImageExt = "TIFF";
            }
            else if (iImageType == CImage.ImageType.Png)
            {
                sImageExt = "PNG";
            }
            else
            {
                // Values outside the enum return null without encoding.
                return null;
            }

            MemoryStream pStream = new MemoryStream();
            // Only Jpeg selects JPEG compression; GIF, BMP, TIFF and PNG requests all produce PNG
            // bytes, for which Android ignores iQuality.
            pImage.Compress(iImageType == CImage.ImageType.Jpeg ? Bitmap.CompressFormat.Jpeg : Bitmap.CompressFormat.Png, iQuality, pStream);

            pStream.Flush();
            byte[] aArray = pStream.ToArray();
            return aArray;

        }
        catch (Exception e)
        {
            CDebug.Debug(e.Message);
            return null;
        }
    }


    public static Bitmap FromStream(Stream pStream)
    {
        if (pStream != null)
        {
            // Decoding exceptions are not caught here, unlike in the other helpers.
            return BitmapFactory.DecodeStream(pStream);
        }
        else
        {
            return null;
        }
    }

    public static Bitmap Rotate(Bitmap pSourceImage, float iDegrees)
    {
        Matrix pMatrix = new Matrix();
        // The rotated bitmap takes the rotated bounds, so a 90-degree turn changes 400x300 into
        // 300x400.
        pMatrix.PostRotate(iDegrees);
        Bitmap pRotated = Bitmap.CreateBitmap(pSourceImage, 0, 0, pSourceImage.Width, pSourceImage.Height, pMatrix, true);
        return pRotated;
    }

    public static Orientation GetOrientation(string sFile)
    {

        Orientation iOrientation = Orientation.Unknown;

        try
        {
            ExifInterface pExif = new ExifInterface(sFile);
            if (pExif != null)
            {
                // A missing tag defaults to 1 and so reads as Normal; any value not listed below
                // leaves Unknown.
                int iExifOrientation = pExif.GetAttributeInt("Orientation", 1);
                if (iExifOrientation == 1)
                {
                    iOrientation = Orientation.Normal;
                }
                //sideways on right
                else if (iExifOrientation == 6)
                {
                    iOrientation = Orientation.Rotate90;
                }
                //upside down
                else if (iExifOrientation == 3)
                {
                    iOrientation = Orientation.Rotate180;
                }
                //sideways on left
                else if (iExifOrientation == 8)
                {
                    iOrientation = Orientation.Rotate270;
                }
            }
        }
        catch (System.IO.IOException) { }
        catch (Java.IO.IOException) { }

        // Unknown also results when opening the file fails with either a .NET or a Java I/O
        // exception; other exceptions propagate.
        return iOrientation;
    }

    public static Bitmap Dither(Bitmap pBimtap)
    {
        try
        {
            // Any exception from CDithering is logged and returns null.
            return CDithering.Dither(pBimtap);
        }
        catch (Exception e)
        {
            CDebug.Debug(e.Message);
            return null;
        }
    }
}
