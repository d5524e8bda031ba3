internal partial class CDocument
{
	/// <summary>
	/// Draws a bold box iRawWidth characters wide. The top edge is underscores between two spaces.
	/// The title is wrapped to iRawWidth - 2 characters, and each line is centered between '|'
	/// bars. The bottom edge is underscores between bars. With width 32, each edge holds 30
	/// underscores.
	/// </summary>
	public static void AppendRawDocumentTitle(System.Text.StringBuilder pOutput, string sTitle, int iRawWidth)
	{
		try
		{
			// Switches alignment to left before the box. Every line the caller appends after the
			// title is therefore left-aligned, even when it started with <center>.
			pOutput.Append("<left>");

			pOutput.Append("<b>");
			pOutput.Append(" " + CFormat.Format("", CFormat.Left, "_", iRawWidth - 2) + " ");
			pOutput.Append("<cr><lf>");
			// Splitting on "\n" also breaks the title at any newline it already contains, not only
			// at the wrap points.
			string[] ppLine = CFormat.MultiLine(sTitle, iRawWidth - 2, "\n").Split("\n".ToCharArray());
			for (int ii = 0; ii < ppLine.Length; ii++)
			{
				string pLine = ppLine[ii];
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
			// The report joins the exception's message and stack with the current call stack, then
			// sends it through each CDebug channel. Whatever was appended before the failure stays
			// in pOutput.
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
	}
	/// <summary>
	/// Convenience overload that passes no settings and discards the document name.
	/// </summary>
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
			// Without a printer the platform counts as HTML. The footer is written only when the
			// printer's own type is Raw, so an iType override given to GetDocumentString does not
			// change this.
			HtmlPrinterType iPlatform = (pPrinter != null) ? pPrinter.m_iType : HtmlPrinterType.Html;
			if (iPlatform == HtmlPrinterType.Raw)
			{
				string sImage = null;
				System.ValueType sImageWIDTH = null;
				System.ValueType sImageHEIGHT = null;
				// Image defaults, kept unless the office's module packet selects the image branch.
				bool bImageSTRETCH = true;
				bool bImageBLUR = true;
				bool bImageDITHER = true;
				string sWebsite = "www.pos-calrilin.example";
				if (pXmlOffice != null)
				{
					string sModulesPacket = CXml.XmlToObj(typeof(string), pXmlOffice.GetAttribute("sModulesPacket")) as string;
					// The else pairs with the inner translations check. A matching packet on a
					// printer without label and image tags replaces the website text instead of
					// printing the image.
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
				if (sImage != null)
				{
					// HACK: Open in assets folder
					System.IO.MemoryStream pFile = new System.IO.MemoryStream();
					// Copies the image asset fully into memory so it can be Base64-encoded into
					// the label's DATA attribute.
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
					// Both size values stay null on every path here, so the WIDTH and HEIGHT
					// attributes are left out and the printer's own sizing applies.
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
					// Restores left alignment after the centered image, as the text branch does
					// after the website line.
					pOutput.Append("<left>");
				}
				else
				{
					pOutput.Append("<cr><lf>");
					pOutput.Append("<center>");
					// Wraps the text to the printer's raw width, so a long line spans several
					// centered lines.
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
		string sReference = null;
		try
		{
			// Set before the loop, so a null sDocument fails at Length and the method returns an
			// empty string rather than null.
			sReference = "";
			// Keeps digits and dashes, turns slashes into dashes and drops every other character.
			// For example, "INV/12/7" gives "-12-7", which trims to "12-7" and returns "00 12-7".
			// Input with no digits returns "00 ".
			for (int i = 0; i < sDocument.Length; i++)
				if ((sDocument[i] >= '0' && sDocument[i] <= '9') || sDocument[i] == '-')
					sReference += sDocument[i];
				else if (sDocument[i] == '/')
					sReference += "-";
			// remove - from front
			while (sReference.StartsWith("-"))
				sReference = sReference.Substring(1);
			// remove - from end
			while (sReference.EndsWith("-"))
				sReference = sReference.Substring(0, sReference.Length - 1);
			// Znak za poračun: 00 referenca
			sReference = "00 " + sReference;
		}
		catch (System.Exception pException)
		{
			string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sError);
			CDebug.Write(sError);
			CDebug.SendMail("Debug report", sError);
			CDebug.Show(sError, CDebug.Error);
		}
		return sReference;
	}
	public static string Quotes(string sQuote, string sType, System.Xml.XmlElement pXmlQuotes, System.ValueType iRawWidth)
	{
		string sString = null;
		try
		{
			if (pXmlQuotes == null)
				return null;
			// The XmlElement indexer returns the first child element named sQuote, or null when
			// there is none.
			System.Xml.XmlElement pXmlQuote = pXmlQuotes[sQuote];
			if (pXmlQuote == null)
				return null;
			// normalize
			sString = CXml.XmlToObj(typeof(string), pXmlQuote.GetAttribute(sType)) as string;
			// A missing or empty attribute returns null, which callers such as Text treat as
			// nothing to print.
			if (sString == null || sString.Equals(""))
				return null;
			// apply different normalizations for different string types
			if (sType == "sNormal")
			{
				bool bFound = false;
				// replace \n with <br> !
				if (sString.Contains("<br>"))
					bFound = true;
				// Text that already contains <br> is taken as pre-formatted, and its newlines are
				// left alone.
				if (!bFound)
					sString = sString.Replace("\n", "<br>");
				sString = sString.Replace("\r", "");
			}
			else
			{
				if (sType == "sRaw")
				{
					sString = sString.Replace("\r", "");
					// Wrapping runs before the remaining newlines are converted, so both kinds of
					// break end up as <cr><lf>. Types other than sNormal and sRaw are returned
					// unchanged.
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
	/// <summary>
	/// Read through an 'as' cast, so settings of any other type are ignored. m_pForceToDate is
	/// unboxed only when m_pForceFromDate is set, so the two must be set together.
	/// </summary>
	public class TFinalizeSettings : CDocument.TSettings
	{
		public string m_sForceTitle;
		public System.ValueType m_pForceFromDate;
		public System.ValueType m_pForceToDate;
	}

	/// <summary>
	/// The printed form of a saved document (Packet/Document with its Row and Payment elements, as the cashier saves
	/// it): company and office, the boxed title with the number, date, cashier, seller and partner, the rows, the
	/// total, the payments, the taxes by rate, the notice, payment term and reference, ZOI and EOR, the office's
	/// "Footer" quote and the footer (a close's traffic by users follows the taxes). It is written in the raw
	/// printer's tags, iRawWidth characters wide; for an HTML platform (no printer, an HTML printer, or iType: an
	/// HtmlPrinterType that overrides the printer's) in their HTML form, 48 wide. pSettings, a TFinalizeSettings, may
	/// force the title and adds its period. sResult gets the document's name, its title and number.
	/// </summary>
	public static void GetDocumentString(CCommunicationDocument pDocument, System.ValueType iType, CHtmlPrinter pPrinter, System.Text.StringBuilder pOutput, ref string sResult, object pSettings)
	{
		try
		{
			// An explicit iType wins. Otherwise the printer's type is used, and HTML when there is
			// no printer.
			HtmlPrinterType iPlatform = iType != null ? (HtmlPrinterType)iType : (pPrinter != null ? pPrinter.m_iType : HtmlPrinterType.Html);
			// Raw widths below 3 fall back to 48, which keeps the title box's width - 2 interior
			// positive.
			int iWidth = (iPlatform == HtmlPrinterType.Raw && pPrinter != null && pPrinter.m_iRawWidth >= 3) ? pPrinter.m_iRawWidth : 48;
			System.Globalization.CultureInfo pCulture = new System.Globalization.CultureInfo("sl-SI");
			System.Xml.XmlElement pHeader = pDocument["Packet"]["Document"];
			TFinalizeSettings pFinalize = pSettings as TFinalizeSettings;
			// A lookup that yields no element leaves that section out of the receipt.
			System.Xml.XmlElement pXmlCompany = CMobile.m_pCompaniesIndex[CXml.XmlToNInt32(pHeader.GetAttribute("iCompany"))] as System.Xml.XmlElement;
			System.Xml.XmlElement pXmlOffice = CMobile.m_pOfficesIndex[CXml.XmlToNInt32(pHeader.GetAttribute("iOffice"))] as System.Xml.XmlElement;
			System.Xml.XmlElement pXmlPartner = CMobile.m_pPartnersIndex[CXml.XmlToNInt32(pHeader.GetAttribute("iPartner"))] as System.Xml.XmlElement;
			// The receipt is built in raw tags in a private buffer. For HTML it is converted as a
			// whole at the end.
			System.Text.StringBuilder p = new System.Text.StringBuilder("<init><center>");
			// Skips null or blank text and wraps the rest to the width, ending each line with
			// <cr><lf>.
			System.Action<string> Text = (sText) => { if (sText != null && sText.Trim() != "") p.Append(CFormat.MultiLine(sText, iWidth, "<cr><lf>") + "<cr><lf>"); };
			// When both parts fit, the right part is right-aligned in the columns left after the
			// label, on one line. Otherwise it goes to its own full-width line. At width 32,
			// "SKUPAJ EUR" (10) plus "12,50" (5) fits, so the amount fills 22 columns.
			System.Action<string, string> Pair = (sLeft, sRight) => p.Append(sLeft.Length + sRight.Length < iWidth ? sLeft + CFormat.Format(sRight, CFormat.Right, " ", iWidth - sLeft.Length) + "<cr><lf>" : sLeft + "<cr><lf>" + CFormat.Format(sRight, CFormat.Right, " ", iWidth) + "<cr><lf>");
			// Amounts use the sl-SI format, so 1234.5 prints as "1.234,50".
			System.Func<string, string> Value = (sAttribute) => CXml.XmlToNDecimal(sAttribute).ToString("N2", pCulture);
			string sRule = CFormat.Format("", CFormat.Left, "-", iWidth) + "<cr><lf>";

			// Company and office print the same fields in that order. Only the company gets a
			// tax-number line.
			foreach (System.Xml.XmlElement pXml in new System.Xml.XmlElement[] { pXmlCompany, pXmlOffice })
				if (pXml != null)
				{
					Text(pXml.GetAttribute("sTitle"));
					Text(pXml.GetAttribute("sAddress"));
					Text((pXml.GetAttribute("sPostNumber") + " " + pXml.GetAttribute("sCity")).Trim());
					if (pXml == pXmlCompany && pXml.GetAttribute("sTaxNumber") != "") Text("ID za DDV: SI" + pXml.GetAttribute("sTaxNumber"));
				}
			int iDocumentType = CXml.XmlToNInt32(pHeader.GetAttribute("iType"));
			// Picks the title by document type. Any type not listed gets the last, default title.
			string sTitle = iDocumentType == (int)CPageCashier.DocumentType.PackingList ? "Dobavnica" : iDocumentType == (int)CPageCashier.DocumentType.ComissionPackingList ? "Komisijska dobavnica" : iDocumentType == (int)CPageCashier.DocumentType.GiveBack ? "Vračilo" : iDocumentType == (int)CPageCashier.DocumentType.Order ? "Naročilo" : iDocumentType == (int)CPageCashier.DocumentType.PayIn ? "Potrdilo o vplačilu" : "Račun";
			if (pFinalize != null && pFinalize.m_sForceTitle != null) sTitle = pFinalize.m_sForceTitle;
			// Trimmed so an empty document number leaves no trailing space.
			sResult = (sTitle + " " + pHeader.GetAttribute("sDocument")).Trim();
			AppendRawDocumentTitle(p, sResult, iWidth);

			Pair("Datum:", CXml.XmlToDateTime(pHeader.GetAttribute("pCreated")).ToString("dd.MM.yyyy HH:mm", pCulture));
			if (pFinalize != null && pFinalize.m_pForceFromDate != null) Pair("Obdobje:", ((System.DateTime)pFinalize.m_pForceFromDate).ToString("dd.MM.yyyy", pCulture) + " - " + ((System.DateTime)pFinalize.m_pForceToDate).ToString("dd.MM.yyyy", pCulture));
			System.Xml.XmlElement pXmlCashier = CMobile.m_pCashiersIndex[CXml.XmlToNInt32(pHeader.GetAttribute("iCashier"))] as System.Xml.XmlElement;
			if (pXmlCashier != null) Pair("Blagajna:", pXmlCashier.GetAttribute("sTitle"));
			System.Xml.XmlElement pXmlUser = CMobile.m_pUsersIndex[CXml.XmlToNInt32(pHeader.GetAttribute("iUser"))] as System.Xml.XmlElement;
			if (pXmlUser != null) Pair("Prodajalec:", pXmlUser.GetAttribute("sTitle"));
			if (pXmlPartner != null)
			{
				Text("Kupec: " + pXmlPartner.GetAttribute("sTitle"));
				// Trimming spaces and commas drops the separator when parts are missing. An empty
				// address turns ", 1000 X" into "1000 X".
				Text((pXmlPartner.GetAttribute("sAddress") + ", " + pXmlPartner.GetAttribute("sPostNumber") + " " + pXmlPartner.GetAttribute("sCity")).Trim(' ', ','));
				if (pXmlPartner.GetAttribute("sTaxNumber") != "") Text("ID za DDV: " + pXmlPartner.GetAttribute("sTaxNumber"));
			}

			// Each row: its title and notes, then amount x price = total, and its discount.
			p.Append(sRule);
			// A SortedList keyed by rate, so the tax table lists rates in ascending order. Each
			// value holds the net base [0] and the tax [1].
			System.Collections.SortedList pTaxes = new System.Collections.SortedList();
			foreach (System.Xml.XmlElement pRow in pHeader.SelectNodes("Row"))
			{
				Text(pRow.GetAttribute("sTitle"));
				Text(pRow.GetAttribute("sDescription"));
				// Quantities show up to three decimals, so 1.5 prints as "1,5".
				Pair("  " + CXml.XmlToNDecimal(pRow.GetAttribute("iAmount")).ToString("0.###", pCulture) + " " + pRow.GetAttribute("sUnit") + " x " + Value(pRow.GetAttribute("iOriginalValue")), Value(pRow.GetAttribute("iTotal")));
				if (CXml.XmlToNDecimal(pRow.GetAttribute("iDiscount")) != 0) Pair("  Popust " + CXml.XmlToNDecimal(pRow.GetAttribute("iDiscount")).ToString("0.##", pCulture) + " %", "-" + Value(pRow.GetAttribute("iDiscountTotal")));
				decimal iPercent = CXml.XmlToNDecimal(pRow.GetAttribute("iOutputTaxPercent"));
				// An existing array is updated in place. Storing it back is what adds a new rate's
				// array.
				decimal[] aTax = pTaxes[iPercent] as decimal[] ?? new decimal[2];
				aTax[0] += CXml.XmlToNDecimal(pRow.GetAttribute("iTotalNett"));
				aTax[1] += CXml.XmlToNDecimal(pRow.GetAttribute("iOutputTaxTotal"));
				pTaxes[iPercent] = aTax;
			}
			p.Append(sRule + "<b>");
			Pair("SKUPAJ EUR", Value(pHeader.GetAttribute("iTotal")));
			p.Append("</b>");
			foreach (System.Xml.XmlElement pPayment in pHeader.SelectNodes("Payment")) Pair(pPayment.GetAttribute("sTitle"), Value(pPayment.GetAttribute("iAmount")));
			// A change line is printed only when the change amount is not zero.
			if (CXml.XmlToNDecimal(pHeader.GetAttribute("iPayback")) != 0) Pair("Vračilo", Value(pHeader.GetAttribute("iPayback")));

			// The taxes by rate: rate, base, tax.
			p.Append(sRule);
			// Splits the width into three columns, with the rate column taking the remainder.
			// Width 32 gives 12, 10 and 10. Width 48 gives 16 each.
			int iColumn = iWidth / 3;
			p.Append(CFormat.Format("DDV %", CFormat.Left, " ", iWidth - 2 * iColumn) + CFormat.Format("Osnova", CFormat.Right, " ", iColumn) + CFormat.Format("DDV", CFormat.Right, " ", iColumn) + "<cr><lf>");
			foreach (System.Collections.DictionaryEntry pTax in pTaxes)
				p.Append(CFormat.Format(((decimal)pTax.Key).ToString("0.##", pCulture), CFormat.Left, " ", iWidth - 2 * iColumn) + CFormat.Format(((decimal[])pTax.Value)[0].ToString("N2", pCulture), CFormat.Right, " ", iColumn) + CFormat.Format(((decimal[])pTax.Value)[1].ToString("N2", pCulture), CFormat.Right, " ", iColumn) + "<cr><lf>");
			p.Append(sRule);
			// A close's traffic by users: each user's total, with the count of their documents.
			System.Xml.XmlNodeList aUsers = pHeader.SelectNodes("User");
			// Only documents carrying User elements, such as a close, get this section and its
			// closing rule.
			if (aUsers.Count > 0)
			{
				Text("Promet po uporabnikih");
				foreach (System.Xml.XmlElement pUser in aUsers) Pair(pUser.GetAttribute("sTitle") + " (" + pUser.GetAttribute("iCount") + ")", Value(pUser.GetAttribute("iTotal")));
				p.Append(sRule);
			}

			Text(pHeader.GetAttribute("sNotice"));
			// A payment reference is printed only with a payment term and is derived from the
			// document number.
			if (pHeader.GetAttribute("iPaymentTerm") != "")
			{
				Pair("Rok plačila:", pHeader.GetAttribute("iPaymentTerm") + " dni");
				Pair("Sklic:", PaymentReference(pHeader.GetAttribute("sDocument")));
			}
			if (pHeader.GetAttribute("sZOI") != "") Text("ZOI: " + pHeader.GetAttribute("sZOI"));
			if (pHeader.GetAttribute("sEOR") != "") Text("EOR: " + pHeader.GetAttribute("sEOR"));
			// Quotes returns null when the office has no Footer text, and Text then prints
			// nothing.
			if (pXmlOffice != null) Text(Quotes("Footer", "sRaw", pXmlOffice["Quotes"], iWidth));
			GetDocumentFooter(pPrinter, p, pXmlOffice);
			// Three blank lines feed the paper past the cutter before the cut.
			p.Append("<cr><lf><cr><lf><cr><lf><cut>");
			// Raw platforms receive the tags as they are. For HTML the whole buffer is converted
			// as raw content, so the raw markup written above also drives the HTML form.
			pOutput.Append(iPlatform == HtmlPrinterType.Raw ? p : QuareTra.CPagePrintPreview.GetHtmlContent(HtmlPrinterType.Raw, p));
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
}
