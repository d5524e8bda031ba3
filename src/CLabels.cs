using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

/// <summary>
/// Labels printed from a label template on a raw printer.
/// </summary>
internal class CLabels
{
	public class LabelData
	{
		public int m_iNumCopies;
	}

	/// <summary>
	/// One output per label: its copies of the template, each starting with the printer's "&lt;label&gt;" command. An
	/// &lt;Image DATA WIDTH HEIGHT STRETCH BLUR DITHER/&gt; is fitted into WIDTH x HEIGHT millimetres (default: the line
	/// width at 12 dots a character), dithered or cut at half grey, and sent after the printer's "&lt;image&gt;" command as
	/// a raster: width in bytes and height in dots (low byte first), then the rows, 8 dots a byte, the first dot the
	/// highest bit, black set. The output is text with each byte as {n}, ready for the printer's brace decoding.
	/// </summary>
	public static ArrayList GenerateOutputs(CHtmlPrinter pPrinter, XmlElement pTemplate, List<LabelData> aLabels, bool bPreview, bool bBytes, object pReserved, bool bFeed, int iOffsetX, int iOffsetY)
	{
		ArrayList aOutputs = new ArrayList();
		try
		{
			StringBuilder pLabel = new StringBuilder(pPrinter.m_pTranslations["<label>"] as string);
			foreach (XmlNode pNode in pTemplate.ChildNodes)
			{
				XmlElement pImage = pNode as XmlElement;
				if (pImage == null || pImage.Name != "Image") continue;
				Android.Graphics.Bitmap pBitmap = CImage.FromStream(new MemoryStream(Convert.FromBase64String(pImage.GetAttribute("DATA"))));
				if (pBitmap == null) continue;
				int iMaxWidth = pImage.GetAttribute("WIDTH") != "" ? (int)(CXml.XmlToNDecimal(pImage.GetAttribute("WIDTH")) * pPrinter.m_iDpi / 25.4m) : pPrinter.m_iRawWidth * 12;
				int iMaxHeight = pImage.GetAttribute("HEIGHT") != "" ? (int)(CXml.XmlToNDecimal(pImage.GetAttribute("HEIGHT")) * pPrinter.m_iDpi / 25.4m) : 10 * iMaxWidth;
				pBitmap = CImage.Resize(pBitmap, iMaxWidth, iMaxHeight, CXml.XmlToNBoolean(pImage.GetAttribute("STRETCH")), CXml.XmlToNBoolean(pImage.GetAttribute("BLUR")));
				if (CXml.XmlToNBoolean(pImage.GetAttribute("DITHER"))) pBitmap = CImage.Dither(pBitmap);
				int iBytes = (pBitmap.Width + 7) / 8;
				pLabel.Append(pPrinter.m_pTranslations["<image>"] as string);
				pLabel.Append("{" + (iBytes & 0xFF) + "}{" + (iBytes >> 8) + "}{" + (pBitmap.Height & 0xFF) + "}{" + (pBitmap.Height >> 8) + "}");
				for (int y = 0; y < pBitmap.Height; y++)
					for (int i = 0; i < iBytes; i++)
					{
						int iByte = 0;
						for (int x = i * 8; x < i * 8 + 8 && x < pBitmap.Width; x++)
						{
							int iPixel = pBitmap.GetPixel(x, y);
							int iGrey = (((iPixel >> 16) & 0xFF) + ((iPixel >> 8) & 0xFF) + (iPixel & 0xFF)) / 3;
							if (((iPixel >> 24) & 0xFF) >= 128 && iGrey < 128) iByte |= 0x80 >> (x - i * 8);
						}
						pLabel.Append("{" + iByte + "}");
					}
			}
			foreach (LabelData pData in aLabels)
			{
				StringBuilder pOutput = new StringBuilder();
				for (int i = 0; i < pData.m_iNumCopies; i++) pOutput.Append(pLabel.ToString());
				aOutputs.Add(pOutput);
			}
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
		return aOutputs;
	}
}
