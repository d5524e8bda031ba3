using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Xunit;

public class SaleMoreTests
{
	static readonly string s_sMaps;

	static SaleMoreTests()
	{
		App.Start();
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"6\" sUsername=\"mojca\" sPassword=\"2222\" sTitle=\"Mojca\"/>");
		App.Registry("Cashier.xml", "<Cashier iCashier=\"8\" iComputer=\"1\" iOffice=\"1\" sTitle=\"Blagajna 8\" sModules=\"TS_Mobile,TS_MobileTables,TS_MobileOrder\"/>");
		App.Registry("Office.xml", "<Office iOffice=\"1\" iCompany=\"1\" sTitle=\"Trgovina\"/>");
		App.Registry("Company.xml", "<Company iCompany=\"1\" sTitle=\"Podjetje d.o.o.\"/>");
		App.Registry("FursOffc.xml", "");
		App.Registry("TouchKey.xml", "");
		App.Registry("Taxes.xml", "<Tax iTax=\"1\" iOutputTaxPercent=\"22\"/><Tax iTax=\"2\" iOutputTaxPercent=\"9.5\"/>");
		App.Registry("Item.xml", "<Item iItem=\"11\" sCipher=\"K1\" sTitle=\"Kava\" sUnit=\"KOS\" iTax=\"1\" iValue=\"1.20\"/><Item iItem=\"12\" sCipher=\"R2\" sTitle=\"Kruh\" sUnit=\"KOS\" iTax=\"2\" iValue=\"2.50\"/>" +
			"<Item iItem=\"13\" sCipher=\"S3\" sTitle=\"Sok\" sUnit=\"KOS\" iTax=\"1\" iValue=\"1.80\"/><Item iItem=\"14\" sCipher=\"V4\" sTitle=\"Vstopnica\" sUnit=\"KOS\" iTax=\"2\" iValue=\"8.00\" bBuyerStats=\"1\"/>" +
			"<Item iItem=\"15\" sCipher=\"P5\" sTitle=\"Prevoz\" sUnit=\"km\" iTax=\"2\" iValue=\"0.90\" bTransportPersons=\"1\"/>");
		App.Registry("Barcodes.xml", "");
		App.Registry("BuyerStat.xml", "<BuyerStat iBuyerStat=\"1\" sTitle=\"Starost\"/><BuyerStat iBuyerStat=\"2\" sTitle=\"Od kod prihajate?\"/><BuyerStat iBuyerStat=\"3\" sTitle=\"Druga poslovalnica\" iOffice=\"2\"/>");
		App.Registry("BuyerStVa.xml", "<BuyerStatValue iBuyerStatValue=\"1\" iBuyerStat=\"1\" sTitle=\"do 18 let\"/><BuyerStatValue iBuyerStatValue=\"2\" iBuyerStat=\"1\" sTitle=\"18 do 65 let\"/>" +
			"<BuyerStatValue iBuyerStatValue=\"4\" iBuyerStat=\"2\" sTitle=\"Slovenija\"/><BuyerStatValue iBuyerStatValue=\"5\" iBuyerStat=\"2\" sTitle=\"Tujina\"/><BuyerStatValue iBuyerStatValue=\"6\" iBuyerStat=\"3\" sTitle=\"Da\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
		s_sMaps = "http://127.0.0.1:" + Maps.MapsServer.Start(0);
	}

	/// <summary>Logs in and opens cashier 8 on its first table (its licence warning closed).</summary>
	static void OpenCashier()
	{
		ActivityHost.RunSync(() =>
		{
			COptions.m_pOptions["Options"]["Mobile"].SetAttribute("bReceiptDisablePrint", "1");
			COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sMapsAddress", s_sMaps);
			CPageCashier.Instance.OpenTables();
		});
		App.ToLogin();
		Host.Tap("Mojca");
		Host.Type("2222");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Host.Tap("Blagajna 8");
		Assert.Contains("Licenca za uporabo blagajne ni veljavna", Host.Screen());
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	static void Scan(string sCode)
	{
		Host.Type(sCode);
		Host.Key("Enter");
	}

	/// <summary>Chooses the table by typing its name.</summary>
	static void Table(string sTable)
	{
		Host.Tap("Miza");
		Host.Tap("sTable");
		Host.Type(sTable);
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	static DataRowCollection Rows => CPageCashier.Instance.m_pCurrentTable.m_pDataTable.Rows;

	static string[] Titles => Rows.Cast<DataRow>().Select(p => (string)p["sTitle"]).ToArray();

	static string[] Lines => Host.Screen().Split('\n').Select(s => s.TrimEnd()).ToArray();

	[Fact]
	public void C4_SwitchToAnotherTableAndBack_EachKeepsItsRows_OpenTablesListed()
	{
		OpenCashier();
		Table("5");
		Scan("K1");
		Table("7");
		Scan("R2");
		Scan("S3");
		Assert.Equal(new[] { "Kruh", "Sok" }, Titles);

		Host.Tap("Miza");
		Host.Tap("Odprte mize");
		string[] aLines = Lines;
		Assert.Contains("  row: 5", aLines);
		Assert.Contains("  row: 7", aLines);
		Host.Tap("5");
		Assert.Contains(Lines, s => s.StartsWith("  row: 11 |"));
		Host.Tap("Potrdi");
		Assert.Equal(new[] { "Kava" }, Titles);
		Assert.Contains("ZAKLJUČI / 1,20", Host.Screen());

		Table("7");
		Assert.Equal(new[] { "Kruh", "Sok" }, Titles);
		Assert.Equal("7", CPageCashier.Instance.m_pTable.m_sShortcut);
	}

	[Fact]
	public void Tables_EmptyNameRefused_EmptyTablesNotListed_ListNeedsAChoice()
	{
		OpenCashier();
		Host.Tap("Miza");
		Host.Tap("Potrdi");
		Assert.Contains("Napačen vnos.", Host.Screen());
		Host.Tap("V REDU");
		Table("9");
		Table("3");
		Scan("K1");
		Host.Tap("Miza");
		Host.Tap("Odprte mize");
		string[] aLines = Lines;
		Assert.Contains("  row: 3", aLines);
		Assert.DoesNotContain("  row: 9", aLines);
		Host.Tap("Potrdi");
		Assert.Contains("Miza ni izbrana.", Host.Screen());
		Host.Tap("V REDU");
		Host.Tap("Prekliči");
		Assert.Equal("3", CPageCashier.Instance.m_pCurrentTable.m_sTable);
	}

	[Fact]
	public void C5_LicensedDocumentTypeRefused_ReceiptStays()
	{
		OpenCashier();
		Scan("K1");
		Host.Tap(Lines.First(s => s.StartsWith("CButton: Račun št. ")).Substring("CButton: ".Length));
		string sScreen = Host.Screen();
		Assert.Contains("Izberite tip dokumenta", sScreen);
		Assert.Contains("CButton: Naročilo", sScreen);
		Assert.DoesNotContain("Dobavnica", sScreen);
		Host.Tap("Naročilo");
		Assert.Contains("Licenca za izdajo naročil ni veljavna.", Host.Screen());
		Host.Tap("V REDU");
		Host.Tap("Prekliči");
		Assert.Equal(1, CPageCashier.Instance.m_pCurrentTable.m_iDocumentType);
		Assert.Contains(Lines, s => s.StartsWith("CButton: Račun št. "));
		Assert.Equal(new[] { "Kava" }, Titles);
	}

	[Fact]
	public void C6_BuyerStatistics_AskedAllAnswered_StoredOnTheRow()
	{
		OpenCashier();
		Scan("V4");
		string sScreen = Host.Screen();
		Assert.Contains("CLabel: Starost", sScreen);
		Assert.DoesNotContain("Druga poslovalnica", sScreen);
		Host.Tap("18 do 65 let");
		Host.Tap("Potrdi");
		Assert.Contains("Izberite vrednost: Od kod prihajate?.", Host.Screen());
		Host.Tap("V REDU");
		Host.Tap("Slovenija");
		Host.Tap("Potrdi");
		Hashtable pBuyerStats = (Hashtable)Rows[0]["pBuyerStats"];
		Assert.Equal(new object[] { 2, 4 }, new[] { 1, 2 }.Select(i => ((CPageCashier.TBuyerStatValue)pBuyerStats[i]).m_pValue));
		Assert.Equal("Vstopnica\r\n18 do 65 let, Slovenija", Rows[0]["sVisibleTitle"]);

		// Cancelled: the row stays without statistics.
		Scan("V4");
		Host.Tap("Prekliči");
		Assert.Equal(DBNull.Value, Rows[1]["pBuyerStats"]);

		// Saved: the answered row keeps each question with its value.
		ActivityHost.RunSync(() => COptions.m_pOptions["Options"]["Mobile"].SetAttribute("bDisplayMoveValue", "1"));
		int iSequence = CIndex.LastSequence(1, true);
		Host.Tap("ZAKLJUČI / 16,00");
		Host.Tap("Vse sem");
		Host.Tap("Zaključi");
		for (int i = 0; i < 100 && CIndex.LastSequence(1, true) == iSequence; i++) Thread.Sleep(50);
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		System.Xml.XmlDocument pDocument = new System.Xml.XmlDocument();
		pDocument.Load(new CFunctions.TDocumentInfo() { m_iComputer = 1, m_iSequence = iSequence + 1 }.m_sRealDocumentFile);
		System.Xml.XmlNodeList aRows = pDocument.SelectNodes("Packet/Document/Row");
		Assert.Equal(new[] { "1|Starost|2|18 do 65 let", "2|Od kod prihajate?|4|Slovenija" }, aRows[0].SelectNodes("BuyerStat").Cast<System.Xml.XmlElement>().Select(p => string.Join("|", new[] { "iBuyerStat", "sTitle", "iBuyerStatValue", "sValue" }.Select(p.GetAttribute))));
		Assert.Empty(aRows[1].SelectNodes("BuyerStat"));
	}

	/// <summary>The touch keyboard (the search pages' only input) while the test runs: keys for the letters typed.</summary>
	static void WithKeyboard(Action pAction)
	{
		App.Registry("MKeybSI.xml", "<ROW>" + string.Concat("ljubrn".Select(c => "<KEY sId=\"" + c + "\" sTitle=\"" + c + "\" sSendKeys=\"" + c + "\"/>")) + "</ROW>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.TouchKeyboards));
		try { pAction(); }
		finally
		{
			File.Delete(App.Data + "/MKeybSI.xml");
			ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.TouchKeyboards));
		}
	}

	/// <summary>Types the search on the places page and waits for the place found.</summary>
	static void Search(string sText, string sFound)
	{
		foreach (char c in sText) Host.Tap(c.ToString());
		string sScreen = "";
		for (int i = 0; i < 50 && !sScreen.Contains(sFound); i++, Thread.Sleep(100)) sScreen = Host.Screen();
		Assert.Contains(sFound, sScreen);
	}

	[Fact]
	public void C6_Transport_SourceAndTargetPlaces_QuantityIsTheDistanceInKm()
	{
		WithKeyboard(() =>
		{
			OpenCashier();
			Scan("P5");
			Assert.Contains("Izberite izhodišče", Host.Screen());
			Search("ljub", "Prešernov trg, 1000 Ljubljana, Slovenija");
			Host.Tap("Potrdi");
			Assert.Contains("Izberite cilj", Host.Screen());
			Search("brn", "Letališče Jožeta Pučnika, Zgornji Brnik 130a, 4210 Brnik, Slovenija");
			Host.Tap("Potrdi");
			Assert.Equal(19.52m, (decimal)Rows[0]["iAmount"]);
			Assert.Equal("Od: Prešernov trg, 1000 Ljubljana, Slovenija\r\nDo: Zgornji Brnik 130a, 4210 Brnik, Slovenija", Rows[0]["sDescription"]);
			Assert.Contains("ZAKLJUČI / 17,57", Host.Screen());
		});
	}

	[Fact]
	public void Transport_MapsServiceUnreachable_RowKeepsItsQuantity()
	{
		WithKeyboard(() =>
		{
			OpenCashier();
			Scan("P5");
			Search("ljub", "Prešernov trg");
			Host.Tap("Potrdi");
			Search("brn", "Brnik");
			ActivityHost.RunSync(() => COptions.m_pOptions["Options"]["Mobile"].SetAttribute("sMapsAddress", "http://127.0.0.1:1"));
			Host.Tap("Potrdi");
			Assert.Contains("Napaka pri pridobivanju podatkov iz Google strežnika.", Host.Screen());
			Host.Tap("V REDU");
			Assert.Equal(1m, (decimal)Rows[0]["iAmount"]);
			Assert.Equal(DBNull.Value, Rows[0]["sDescription"]);
		});
	}
}
