using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Android.App;
using Xunit;

public class DocumentsTests
{
	static readonly CultureInfo s_pCulture = new CultureInfo("sl-SI");
	static CIndex.TIndexRow[] s_aSales;

	static DocumentsTests()
	{
		App.Start();
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"7\" sUsername=\"dora\" sPassword=\"4444\" sTitle=\"Dora\"/>");
		App.Registry("Cashier.xml", "<Cashier iCashier=\"4\" iComputer=\"1\" iOffice=\"1\" sTitle=\"Blagajna 4\"/>");
		App.Registry("Office.xml", "<Office iOffice=\"1\" iCompany=\"1\" sTitle=\"Trgovina\"/>");
		App.Registry("Company.xml", "<Company iCompany=\"1\" sTitle=\"Podjetje d.o.o.\"/>");
		App.Registry("FursOffc.xml", "");
		App.Registry("Taxes.xml", "<Tax iTax=\"1\" iOutputTaxPercent=\"22\"/><Tax iTax=\"2\" iOutputTaxPercent=\"9.5\"/>");
		App.Registry("Item.xml", "<Item iItem=\"11\" sCipher=\"K1\" sTitle=\"Kava\" sUnit=\"KOS\" iTax=\"1\" iValue=\"1.20\"/><Item iItem=\"12\" sCipher=\"R2\" sTitle=\"Kruh\" sUnit=\"KOS\" iTax=\"2\" iValue=\"2.50\"/>");
		App.Registry("Barcodes.xml", "<Barcode iItem=\"11\" sBarcode=\"3830011\" iMultiplier=\"1\"/><Barcode iItem=\"12\" sBarcode=\"3830012\" iMultiplier=\"2\"/>");
		App.Registry("TouchKey.xml", "");
		App.Registry("Payment.xml", "<Payment iPayment=\"1\" sTitle=\"Gotovina\" iSort=\"1\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
	}

	/// <summary>Logs in and opens cashier 4 on a new document; the first time, sells 1 x Kava and 2 x Kruh on two receipts.</summary>
	static void TwoSales()
	{
		ActivityHost.RunSync(() =>
		{
			foreach (string s in new[] { "bReceiptDisablePrint", "bDisplayMoveValue", "bDisplayImportCashier", "bDisplayCopyDocument" }) COptions.m_pOptions["Options"]["Mobile"].SetAttribute(s, "1");
			CPageCashier.Instance.OpenTables();
		});
		App.ToLogin();
		Host.Tap("Dora");
		Host.Type("4444");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Host.Tap("Blagajna 4");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		if (s_aSales == null) s_aSales = new[] { Sale("3830011", "ZAKLJUČI / 1,20"), Sale("3830012", "ZAKLJUČI / 5,00") };
	}

	static CIndex.TIndexRow Sale(string sBarcode, string sFinish)
	{
		int iSequence = CIndex.LastSequence(1, true);
		Host.Type(sBarcode);
		Host.Key("Enter");
		Assert.True(Host.Tap(sFinish));
		Host.Tap("Vse sem");
		Host.Tap("Zaključi");
		CIndex.TIndexRow pRow = WaitForDocument(iSequence);
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		return pRow;
	}

	/// <summary>The first document saved after the given sequence.</summary>
	static CIndex.TIndexRow WaitForDocument(int iSequence)
	{
		for (int i = 0; i < 100 && CIndex.LastSequence(1, true) == iSequence; i++) Thread.Sleep(50);
		Assert.NotEqual(iSequence, CIndex.LastSequence(1, true));
		return CIndex.GetIndexRow(1, iSequence + 1);
	}

	static XmlElement Header(CIndex.TIndexRow pRow)
	{
		XmlDocument pDocument = new XmlDocument();
		pDocument.Load(new CFunctions.TDocumentInfo() { m_iComputer = 1, m_iSequence = pRow.m_iSequence }.m_sRealDocumentFile);
		return pDocument["Packet"]["Document"];
	}

	/// <summary>The screen once it shows the text (a worker's result), within 5 s.</summary>
	static string WaitFor(string sText)
	{
		string sScreen = Host.Screen();
		for (int i = 0; i < 100 && !sScreen.Contains(sText); i++, Thread.Sleep(50)) sScreen = Host.Screen();
		Assert.True(sScreen.Contains(sText), sText + " not on:\n" + sScreen);
		return sScreen;
	}

	static string Line(string sScreen, string sStart, string sText = "") => sScreen.Split('\n').FirstOrDefault(s => s.TrimStart().StartsWith(sStart) && s.Contains(sText)) ?? "";

	/// <summary>Opens the list of the day's documents from the cashier's menu and shows the one with that number in the preview.</summary>
	static string Preview(string sDocument)
	{
		Host.Tap("Meni");
		Host.Tap("Pregled dokumentov");
		Assert.True(Host.Tap(sDocument));
		Host.Tap("Predogled dokumenta");
		return Host.Screen();
	}

	[Fact]
	public void D1_ListShowsTheSalesWithTotals_FilterHidesReceipts_MonthlySums()
	{
		TwoSales();
		Host.Tap("Meni");
		Host.Tap("Pregled dokumentov");
		string sScreen = Host.Screen();
		Assert.NotEqual("", Line(sScreen, "row: " + s_aSales[0].m_sDocument + " |", "| Račun | 1,20 |"));
		Assert.NotEqual("", Line(sScreen, "row: " + s_aSales[1].m_sDocument + " |", "| Račun | 5,00 |"));

		Host.Tap("bDisplayReceipt");
		Assert.DoesNotContain("| Račun |", Host.Screen());
		Assert.Equal("0", COptions.m_pOptions["Options"]["PageDocuments"].GetAttribute("bDisplayReceipt"));
		Host.Tap("bDisplayReceipt");
		Assert.Contains("row: " + s_aSales[1].m_sDocument + " |", Host.Screen());
		Host.Tap("Zapri");

		// The monthly print: the month's documents, their sums by type.
		Host.Tap("Mesečni izpis");
		Assert.Contains("CButton: do ", Host.Screen());
		decimal iTotal = 0;
		ActivityHost.RunSync(() => iTotal = CPageDocuments.Instance.m_pDataTable.Rows.Cast<System.Data.DataRow>().Where(p => (int)p["iType"] == 1).Sum(p => (decimal)p["iTotal"]));
		Host.Tap("Seštevek dokumentov");
		Assert.True(Host.Pick("Račun"));
		Assert.EndsWith(" " + iTotal.ToString("N2", s_pCulture), Line(WaitFor("Seštevek dokumentov: Račun"), "page: SKUPAJ EUR").TrimEnd());
		Host.Tap("Zapri");
		Host.Tap("Zapri");
	}

	[Fact]
	public void D2_PreviewShowsTheDocument_CopyGetsANewNumberWhenAsked_ImportFillsTheCashier()
	{
		TwoSales();
		string sScreen = Preview(s_aSales[1].m_sDocument);
		Assert.True(sScreen.Contains("Račun " + s_aSales[1].m_sDocument) && sScreen.Contains("page: Kruh"), sScreen);
		Assert.Contains("Kruh", File.ReadAllText(App.Data + "/data/print.htm"));

		int iSequence = CIndex.LastSequence(1, true);
		Host.Tap("Kopija dokumenta");
		Assert.Contains("S kopijo dokumenta bo narejen nov dokument", Host.Screen());
		Host.Tap("Ne");
		Assert.Equal(iSequence, CIndex.LastSequence(1, true));

		Preview(s_aSales[1].m_sDocument);
		Host.Tap("Kopija dokumenta");
		Host.Tap("Da");
		CIndex.TIndexRow pCopy = WaitForDocument(iSequence);
		Assert.NotEqual(s_aSales[1].m_sDocument, pCopy.m_sDocument);
		Assert.Equal(5.00m, (decimal)pCopy.m_iTotal);
		WaitFor("Račun " + pCopy.m_sDocument);
		Host.Tap("Zapri");

		Preview(s_aSales[0].m_sDocument);
		Host.Tap("Uvozi postavke v blagajno");
		Assert.Contains("ZAKLJUČI / 1,20", Host.Screen());
		Assert.Equal("Kava", (string)CPageCashier.Instance.m_pCurrentTable.m_pDataTable.Rows[0]["sTitle"]);
	}

	[Fact]
	public void D3_StornoByNumberWithReason_WrongNumberRefused()
	{
		TwoSales();
		Host.Tap("Meni");
		Host.Tap("Storno");
		Host.Type("9999");
		Host.Tap("Potrdi");
		Assert.Contains("Ne najdem računa.", Host.Screen());
		Host.Tap("V REDU");

		int iSequence = CIndex.LastSequence(1, true);
		Host.Tap("Storno");
		Host.Type(s_aSales[1].m_iDocument.ToString());
		Host.Tap("Potrdi");
		Assert.Contains("Vnesite razlog stornacije.", Host.Screen());
		Host.Type("Napačen artikel");
		Host.Tap("Potrdi");
		CIndex.TIndexRow pStorno = WaitForDocument(iSequence);
		Assert.Equal(-5.00m, (decimal)pStorno.m_iTotal);
		XmlElement pHeader = Header(pStorno);
		Assert.Equal(new[] { s_aSales[1].m_sDocument, s_aSales[1].m_iSequence.ToString(), "Storno dokumenta " + s_aSales[1].m_sDocument + ". Razlog: Napačen artikel" },
			new[] { "sSourceDocument", "iSourceSequence", "sNotice" }.Select(s => pHeader.GetAttribute(s)));
		Assert.Equal("-2", ((XmlElement)pHeader.SelectSingleNode("Row")).GetAttribute("iAmount"));
		WaitFor("page: Storno dokumenta " + s_aSales[1].m_sDocument);
		Host.Tap("Zapri");
		Assert.Contains("CButton: Storno", Host.Screen());
	}

	[Fact]
	public void D4_DailyCloseSumsTheDay_AgainOnlyWhenAsked_InfoCloseAndLastDocument()
	{
		TwoSales();
		decimal iTotal = 0;
		int iCount = 0;
		CIndex.WaitMutex();
		foreach (CIndex.TIndexRow p in CIndex.m_aDocumentsByDate.Values)
			if (p.m_iCashier == 4 && p.m_pCreated.Date == DateTime.Today && new[] { 1, 13, 6, 21, 30 }.Contains(p.m_iType)) { iTotal += (decimal)p.m_iTotal; iCount++; }
		CIndex.ReleaseMutex();
		string sTotal = " " + iTotal.ToString("N2", s_pCulture);

		Host.Tap("Meni");
		int iSequence = CIndex.LastSequence(1, true);
		Host.Tap("Zaključek");
		CIndex.TIndexRow pFinalize = WaitForDocument(iSequence);
		Assert.Equal(CFunctions.FINALIZE_DOCUMENT_TYPE, pFinalize.m_iType);
		Assert.Equal(iTotal, (decimal)pFinalize.m_iTotal);
		string sScreen = WaitFor("Zaključek blagajne " + pFinalize.m_sDocument);
		Assert.EndsWith(sTotal, Line(sScreen, "page: SKUPAJ EUR").TrimEnd());
		Host.Tap("Zapri");
		WaitFor("Ali želite narediti prenos dokumentov na strežnik?");
		Host.Tap("Ne");

		Host.Tap("Zaključek");
		WaitFor("je že narejen. Ali ga želite narediti ponovno?");
		Host.Tap("Ne");
		Assert.Equal(pFinalize.m_iSequence, CIndex.LastSequence(1, true));

		Host.Tap("Info zaključek");
		sScreen = WaitFor("page: SKUPAJ EUR");
		Assert.EndsWith(sTotal, Line(sScreen, "page: SKUPAJ EUR").TrimEnd());
		Assert.DoesNotContain("Promet po uporabnikih", sScreen);
		Host.Tap("Zapri");

		// By users: the one user who sold, with the count of the documents.
		ActivityHost.Tap(CPageMenuCashier.Instance.m_pFinalizeTrafficByUsers.m_pBox.m_pAbsoluteLayout);
		Host.Tap("Info zaključek");
		sScreen = WaitFor("page: Promet po uporabnikih");
		Assert.EndsWith(sTotal, Line(sScreen, "page: Dora (" + iCount + ")").TrimEnd());
		Host.Tap("Zapri");
		ActivityHost.Tap(CPageMenuCashier.Instance.m_pFinalizeTrafficByUsers.m_pBox.m_pAbsoluteLayout);

		Host.Tap("Zadnji / račun");
		Assert.Contains("Račun " + CIndex.LastDocumentByDate(4, 1, false).m_sDocument, Host.Screen());
		Host.Tap("Zapri");
	}

	[Fact]
	public void PreviousDay_ShowsNoneOfToday_TodayBringsThemBack()
	{
		TwoSales();
		Host.Tap("Meni");
		Host.Tap("Pregled dokumentov");
		Host.Tap("<");
		Assert.Contains("CButton: " + new[] { "Ned", "Pon", "Tor", "Sre", "Čet", "Pet", "Sob" }[(int)DateTime.Today.AddDays(-1).DayOfWeek] + " " + DateTime.Today.AddDays(-1).ToString("d.M.yyyy"), Host.Screen());
		Assert.DoesNotContain("row: ", Host.Screen());
		Host.Tap("Danes");
		Assert.Contains("row: " + s_aSales[0].m_sDocument + " |", Host.Screen());
		Host.Tap("Zapri");
	}

	[Fact]
	public void SourceDocumentOfAPayment_ChosenFromTheList()
	{
		TwoSales();
		Host.Type("3830011");
		Host.Key("Enter");
		Host.Tap("ZAKLJUČI / 1,20");
		Host.Tap("Vezni dokument");
		string sScreen = Host.Screen();
		Assert.Contains("CButton: Potrdi", sScreen);
		Assert.DoesNotContain("Seštevek dokumentov", sScreen);
		Assert.True(Host.Tap(s_aSales[1].m_sDocument));
		Host.Tap("Potrdi");
		Assert.Contains("CButton: Zaključi", Host.Screen());
		Assert.Equal(s_aSales[1].m_iSequence, (int)CPageCashier.Instance.m_pCurrentTable.m_iSourceSequence);
		Host.Tap("Prekliči");
	}
}
