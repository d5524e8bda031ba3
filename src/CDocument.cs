internal partial class CDocument
{
	/// <summary>
	/// This method wraps the title in bold and draws a box iRawWidth characters wide. iRawWidth
	/// must be at least 3 so the inner width stays positive.
	/// </summary>
	public static void AppendRawDocumentTitle(System.Text.StringBuilder pOutput, string sTitle, int iRawWidth)
	{
		try
		{
			pOutput.Append("<left>");

			pOutput.Append("<b>");
			// The top rule is padded with spaces instead of '|', so the box reads as " ___ " over
			// "|...|" lines, each iRawWidth wide. With a width of 10 there are 8 underscores.
			pOutput.Append(" " + CFormat.Format("", CFormat.Left, "_", iRawWidth - 2) + " ");
			pOutput.Append("<cr><lf>");
			// The title is wrapped to the inner width, which leaves room for the two '|' borders.
			string[] ppLine = CFormat.MultiLine(sTitle, iRawWidth - 2, "\n").Split("\n".ToCharArray());
			for (int ii = 0; ii < ppLine.Length; ii++)
			{
				string pLine = ppLine[ii];
				// Line breaks are placed only between title lines, so no empty row is added before
				// the first line.
				if (ii > 0)
					pOutput.Append("<cr><lf>");
				pOutput.Append("|" + CFormat.Format(pLine, CFormat.Center, " ", iRawWidth - 2) + "|");
			}
			pOutput.Append("<cr><lf>");
			pOutput.Append("|" + CFormat.Format("", CFormat.Left, "_", iRawWidth - 2) + "|");
			pOutput.Append("</b>");
			pOutput.Append("<cr><lf>");
		}
		catch (System.Exception pException)
		{
			// Errors are logged, mailed and shown rather than rethrown, so callers get partial
			// output in pOutput.
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	public static void GetDocumentString(CCommunicationDocument pDocument, System.ValueType iType, CHtmlPrinter pPrinter, System.Text.StringBuilder pOutput)
	{
		try
		{
			string sResult = null;
			GetDocumentString(pDocument, iType, pPrinter, pOutput, ref sResult, null);
		}
		catch (System.Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	public static void GetDocumentFooter(CHtmlPrinter pPrinter, System.Text.StringBuilder pOutput, System.Xml.XmlElement pXmlOffice)
	{
		try
		{
			// A null printer counts as Html, so no footer is written.
			HtmlPrinterType iPlatform = (pPrinter != null) ? pPrinter.m_iType : HtmlPrinterType.Html;
			if (iPlatform == HtmlPrinterType.Raw)
			{
				string sImage = null;
				System.ValueType sImageWIDTH = null;
				System.ValueType sImageHEIGHT = null;
				bool bImageSTRETCH = true;
				bool bImageBLUR = true;
				bool bImageDITHER = true;
				string sWebsite = "www.pos-calrilin.example";
				if (pXmlOffice != null)
				{
					string sModulesPacket = CXml.XmlToObj(typeof(string), pXmlOffice.GetAttribute("sModulesPacket")) as string;
					// The logo needs a printer that translates both <label> and <image>. Otherwise
					// the partner text replaces the website line. Here pPrinter is already known
					// to be non-null because the platform is Raw.
					if (sModulesPacket == "TS_Office_Fentavio1" || sModulesPacket == "TS_Office_Fentavio2" || sModulesPacket == "TS_Office_Fentavio3")
						if (pPrinter.m_pTranslations.ContainsKey("<label>") && pPrinter.m_pTranslations.ContainsKey("<image>"))
						{
							sImage = "fentavio.gif";
							sImageWIDTH = null;
							sImageHEIGHT = null;
							bImageSTRETCH = false;
							bImageBLUR = false;
							bImageDITHER = true;
						}
						else
							sWebsite = "Fentavio blagajna by POS Elektronček";
				}
				// The asset is embedded as base64 in the DATA attribute of a label template. WIDTH
				// and HEIGHT are written only when set.
				if (sImage != null)
				{
					// HACK: Open in assets folder
					System.IO.MemoryStream pFile = new System.IO.MemoryStream();
					using (System.IO.Stream pStream = Android.App.Application.Context.Assets.Open("Resources/" + sImage))
					{
						pStream.CopyTo(pFile);
					}
					byte[] pData = pFile.ToArray();
					string sDATA = System.Convert.ToBase64String(pData);
					pOutput.Append("<cr><lf>");
					pOutput.Append("<center>");

					pOutput.Append("<label>");
					pOutput.Append("<LabelTemplate>");
					pOutput.Append("<Image ");
					if (sImageWIDTH != null)
						pOutput.Append("WIDTH=\"" + sImageWIDTH + "\" ");
					if (sImageHEIGHT != null)
						pOutput.Append("HEIGHT=\"" + sImageHEIGHT + "\" ");
					pOutput.Append("STRETCH=\"" + CXml.ObjToXml(bImageSTRETCH) + "\" ");
					pOutput.Append("DITHER=\"" + CXml.ObjToXml(bImageDITHER) + "\" ");
					pOutput.Append("BLUR=\"" + CXml.ObjToXml(bImageBLUR) + "\" ");
					pOutput.Append("DATA=\"" + sDATA + "\" ");
					pOutput.Append("/>");
					pOutput.Append("</LabelTemplate>");
					pOutput.Append("</label>");
					// Alignment is reset to <left> on both branches so that later output is not
					// centred.
					pOutput.Append("<left>");
				}
				else
				{
					pOutput.Append("<cr><lf>");
					pOutput.Append("<center>");
					pOutput.Append(CFormat.MultiLine(sWebsite, pPrinter.m_iRawWidth, "<cr><lf>"));
					pOutput.Append("<cr><lf>");
					pOutput.Append("<left>");
				}
			}
		}
		catch (System.Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	public static string PaymentReference(string sDocument)
	{
		string pSlovenskaZnak = null;
		try
		{
			pSlovenskaZnak = "";
			// Keeps only digits and '-', maps '/' to '-', and drops every other character. For
			// example "2024/15-A" becomes "2024-15-".
			for (int i = 0; i < sDocument.Length; i++)
				if ((sDocument[i] >= '0' && sDocument[i] <= '9') || sDocument[i] == '-')
					pSlovenskaZnak += sDocument[i];
				else if (sDocument[i] == '/')
					pSlovenskaZnak += "-";
			// remove - from front
			while (pSlovenskaZnak.StartsWith("-"))
				pSlovenskaZnak = pSlovenskaZnak.Substring(1);
			// remove - from end
			while (pSlovenskaZnak.EndsWith("-"))
				pSlovenskaZnak = pSlovenskaZnak.Substring(0, pSlovenskaZnak.Length - 1);
			// Znak za poračun: 00 referenca
			pSlovenskaZnak = "00 " + pSlovenskaZnak;
		}
		catch (System.Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		// A null sDocument throws inside the try, and the method returns null after reporting it.
		return pSlovenskaZnak;
	}
	public static string Quotes(string sQuote, string sType, System.Xml.XmlElement pXmlQuotes, System.ValueType iRawWidth)
	{
		string sString = null;
		try
		{
			// A missing quotes element, missing quote, or empty attribute returns null, not an
			// empty string.
			if (pXmlQuotes == null)
				return null;
			System.Xml.XmlElement pXmlQuote = pXmlQuotes[sQuote];
			if (pXmlQuote == null)
				return null;
			// normalize
			sString = CXml.XmlToObj(typeof(string), pXmlQuote.GetAttribute(sType)) as string;
			if (sString == null || sString.Equals(""))
				return null;
			// apply different normalizations for different string types
			if (sType == "sNormal")
			{
				bool bFound = false;
				// replace \n with <br> !
				if (sString.Contains("<br>"))
					bFound = true;
				// If the text already holds any <br>, its newlines are left as they are, so mixed
				// text is not converted twice.
				if (!bFound)
					sString = sString.Replace("\n", "<br>");
				sString = sString.Replace("\r", "");
			}
			else
			{
				if (sType == "sRaw")
				{
					sString = sString.Replace("\r", "");
					// Wrapping runs before the remaining newlines are converted, so wrapped breaks
					// and stored breaks both end up as <cr><lf>.
					if (iRawWidth != null)
						sString = CFormat.MultiLine(sString, (int)iRawWidth, "<cr><lf>");
					sString = sString.Replace("\n", "<cr><lf>");
				} // type for fiscal printers
			}
		}
		catch (System.Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		return sString;
	}
	public class TSettings
	{
	}
	public class TFinalizeSettings : CDocument.TSettings
	{
		public string m_sForceTitle;
		public System.ValueType m_pForceFromDate;
		public System.ValueType m_pForceToDate;
	}

	public static void GetDocumentString(CCommunicationDocument pDocument, System.ValueType iType, CHtmlPrinter pPrinter, System.Text.StringBuilder pOutput, ref string sResult, object pReserved)
	{
		throw new System.NotImplementedException("area: print");
	}
}
