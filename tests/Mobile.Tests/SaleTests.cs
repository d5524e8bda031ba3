using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Linq;
using System.Xml;
using Android.App;
using Xunit;

public class SaleTests
{
	static SaleTests()
	{
		App.Start();
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"5\" sUsername=\"eva\" sPassword=\"3333\" sTitle=\"Eva\"/>");
		App.Registry("Cashier.xml", "<Cashier iCashier=\"9\" iComputer=\"1\" iOffice=\"1\" sTitle=\"Blagajna 9\"/>");
		App.Registry("Office.xml", "<Office iOffice=\"1\" iCompany=\"1\" sTitle=\"Trgovina\"/>");
		App.Registry("Company.xml", "<Company iCompany=\"1\" sTitle=\"Podjetje d.o.o.\"/>");
		App.Registry("FursOffc.xml", "");
		App.Registry("Taxes.xml", "<Tax iTax=\"1\" iOutputTaxPercent=\"22\"/><Tax iTax=\"2\" iOutputTaxPercent=\"9.5\"/>");
		App.Registry("Item.xml", "<Item iItem=\"11\" sCipher=\"K1\" sTitle=\"Kava\" sUnit=\"KOS\" iTax=\"1\" iValue=\"1.20\"/><Item iItem=\"12\" sCipher=\"R2\" sTitle=\"Kruh\" sUnit=\"KOS\" iTax=\"2\" iValue=\"2.50\"/><Item iItem=\"13\" sCipher=\"S3\" sTitle=\"Sok\" sUnit=\"KOS\" iTax=\"1\" iValue=\"1.80\"/>");
		App.Registry("Barcodes.xml", "<Barcode iItem=\"11\" sBarcode=\"3830011\" iMultiplier=\"1\"/><Barcode iItem=\"12\" sBarcode=\"3830012\" iMultiplier=\"2\"/>");
		App.Registry("TouchKey.xml", "<TouchMenu iTouchMenu=\"1\" iRows=\"2\" iColumns=\"2\"><Key iRow=\"0\" iColumn=\"0\" iKeyType=\"1\" iItem=\"13\"/><Key iRow=\"0\" iColumn=\"1\" iKeyType=\"2\" iTouchMenu=\"2\" sTitle=\"Pijače\"/></TouchMenu><TouchMenu iTouchMenu=\"2\" iParentTouchMenu=\"1\" iRows=\"1\" iColumns=\"1\"><Key iKeyType=\"1\" iItem=\"11\" sTitle=\"Espresso\"/></TouchMenu>");
		App.Registry("Payment.xml", "<Payment iPayment=\"1\" sTitle=\"Gotovina\" iSort=\"1\"/><Payment iPayment=\"2\" sTitle=\"Kartica\" iSort=\"2\"/>");
		App.Registry("Partners.xml", "<Partner iPartner=\"3\" sCipher=\"P3\" sTitle=\"Kupec d.o.o.\" sAddress=\"Cesta 1\"/><Partner iPartner=\"6\" sCipher=\"P6\" sTitle=\"Drugi kupec\"/>");
		App.Registry("PartnersCostCenters.xml", "<PartnersCostCenter iPartnersCostCenter=\"4\" iPartner=\"3\" sTitle=\"Skladišče\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
	}

	/// <summary>Logs in, opens cashier 9 on a new document (its licence warning closed), with the shortcut keys shown.</summary>
	static void OpenCashier()
	{
		Options("bReceiptDisablePrint", "1", "bDisplayMoveValue", "1", "bDisplaySetAmountHalf", "1", "bDisplaySetAmountQuarter", "1", "bDisplayDecrementAmountOne", "1", "bDisplayIncrementAmountOne", "1");
		ActivityHost.RunSync(() => CPageCashier.Instance.OpenTables());
		App.ToLogin();
		Host.Tap("Eva");
		Host.Type("3333");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Host.Tap("Blagajna 9");
		Assert.Contains("Licenca za uporabo blagajne ni veljavna", Host.Screen());
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	static void Options(params string[] aOptions)
	{
		ActivityHost.RunSync(() =>
		{
			for (int i = 0; i < aOptions.Length; i += 2) COptions.m_pOptions["Options"]["Mobile"].SetAttribute(aOptions[i], aOptions[i + 1]);
			CFunctions.m_pSyncServiceSession = null;
		});
	}

	static void Scan(string sBarcode)
	{
		Host.Type(sBarcode);
		Host.Key("Enter");
	}

	static DataRowCollection Rows => CPageCashier.Instance.m_pCurrentTable.m_pDataTable.Rows;

	/// <summary>Pays the whole total in cash and returns the saved document's header, found through its index row.</summary>
	static XmlElement PayInCash(string sFinish)
	{
		Assert.True(Host.Tap(sFinish));
		Host.Tap("Vse sem");
		int iLast = ReadSequence();
		Host.Tap("Zaključi");
		for (int i = 0; i < 100 && ReadSequence() == iLast; i++) Thread.Sleep(50);
		CIndex.TIndexRow pIndexRow = CIndex.GetIndexRow(1, ReadSequence());
		Assert.NotNull(pIndexRow);
		Assert.Contains("Pozor ! Licenca", Host.Screen());
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		XmlDocument pDocument = new XmlDocument();
		pDocument.Load(new CFunctions.TDocumentInfo() { m_iComputer = 1, m_iSequence = pIndexRow.m_iSequence }.m_sRealDocumentFile);
		XmlElement pHeader = pDocument["Packet"]["Document"];
		Assert.Equal(pIndexRow.m_iDocument.ToString(), pHeader.GetAttribute("iDocument"));
		Assert.Equal((decimal)pIndexRow.m_iTotal, CXml.XmlToDecimal(pHeader.GetAttribute("iTotal")));
		return pHeader;
	}

	static int ReadSequence()
	{
		string sFile = App.Data + "/data/lastseq/1";
		return File.Exists(sFile) ? int.Parse(File.ReadAllText(sFile)) : 0;
	}

	[Fact]
	public void C1_RowsByBarcodeTouchMenuAndSearch_AmountChanged()
	{
		OpenCashier();
		Scan("3830011");
		Scan("3830012");
		Host.Tap("Sok");
		Host.Tap("Pijače");
		Assert.True(Host.Tap("Espresso"));
		Host.Tap("Išči artikel");
		Host.Tap("Kruh");
		Host.Tap("Potrdi");
		Assert.Equal(new[] { "Kava", "Kruh", "Sok", "Kava", "Kruh" }, new[] { 0, 1, 2, 3, 4 }.Select(i => (string)Rows[i]["sTitle"]));

		Host.Tap("2");
		Host.Type("3");
		Host.Tap("Potrdi");
		Assert.Equal(3m, (decimal)Rows[1]["iAmount"]);
		Assert.Contains("ZAKLJUČI / 14,20", Host.Screen());
	}

	[Fact]
	public void C2_PaidInCash_DocumentAndIndexRowSaved_NumberingGoesOn()
	{
		OpenCashier();
		// The server's last sequence (kept by the sync) is where the numbering goes on.
		int iSequence = Math.Max(ReadSequence(), 500) + 1;
		File.WriteAllText(App.Data + "/data/lastseq/1", (iSequence - 1).ToString());
		Scan("3830011");
		Scan("3830012");
		string sNext = Host.Screen().Split('\n').First(s => s.StartsWith("CButton: Račun št. "));
		// Documents synced as they are made go to the back-office server stand-in.
		Options("sServiceAddress", App.BackOffice(), "sComputerUsername", "naprava1", "sComputerPassword", "k7Qx2pLm", "bSyncImmediately", "1");
		XmlElement pHeader;
		try
		{
			pHeader = PayInCash("ZAKLJUČI / 6,20");
			CFunctions.TDocumentInfo pDocumentInfo = new CFunctions.TDocumentInfo() { m_iComputer = 1, m_iSequence = iSequence };
			for (int i = 0; i < 100 && !pDocumentInfo.m_bSynched; i++) Thread.Sleep(50);
			Assert.True(pDocumentInfo.m_bSynched);
		}
		finally { Options("sServiceAddress", "", "sComputerUsername", "", "sComputerPassword", "", "bSyncImmediately", "0"); }

		Assert.Equal(iSequence.ToString(), pHeader.GetAttribute("iSequence"));
		Assert.Equal("CButton: Račun št. " + pHeader.GetAttribute("iDocument"), sNext.Trim());
		Assert.Equal(new[] { "1", "9", "5", "1" }, new[] { "iComputer", "iCashier", "iUser", "iType" }.Select(s => pHeader.GetAttribute(s)));
		Assert.Equal(new[] { "5.55", "0.65", "6.20", "6.20", "0" }, new[] { "iTotalNett", "iOutputTaxTotal", "iTotal", "iPayment", "iPayback" }.Select(s => pHeader.GetAttribute(s)));
		XmlNodeList aRows = pHeader.SelectNodes("Row");
		Assert.Equal(new[] { "Kava", "1", "22", "0.22", "1.20" }, new[] { "sTitle", "iAmount", "iOutputTaxPercent", "iOutputTaxTotal", "iTotal" }.Select(s => ((XmlElement)aRows[0]).GetAttribute(s)));
		Assert.Equal(new[] { "Kruh", "2", "9.5", "0.43", "5.00" }, new[] { "sTitle", "iAmount", "iOutputTaxPercent", "iOutputTaxTotal", "iTotal" }.Select(s => ((XmlElement)aRows[1]).GetAttribute(s)));
		XmlElement pPayment = (XmlElement)pHeader.SelectSingleNode("Payment");
		Assert.Equal(new[] { "1", "Gotovina", "6.20" }, new[] { "iPayment", "sTitle", "iAmount" }.Select(s => pPayment.GetAttribute(s)));

		CIndex.TIndexRow pIndexRow = CIndex.LastDocumentByDate(9, 1, false);
		Assert.Equal(iSequence, pIndexRow.m_iSequence);
		Assert.Equal(5, pIndexRow.m_iUser);
		Assert.Empty(Rows);
		Assert.Contains("CButton: Račun št. " + (pIndexRow.m_iDocument + 1), Host.Screen());
	}

	[Fact]
	public void C3_PartnerCostCentreNoticeAndDate_OnTheDocument()
	{
		OpenCashier();
		Scan("3830011");
		Host.Tap("Določi partnerja");
		Host.Tap("Kupec d.o.o.");
		Host.Tap("Potrdi");
		Assert.Contains("stroškovno mesto partnerja: Kupec d.o.o.", Host.Screen());
		Host.Tap("Skladišče");
		Host.Tap("Potrdi");
		Assert.Contains("Partner: Kupec d.o.o., Skladišče", Host.Screen());
		Assert.Contains("Odstrani partnerja", Host.Screen());

		Host.Tap("Meni");
		Host.Tap("Opombe na dokumentu");
		Host.Type("Dostava na dom");
		Host.Tap("Potrdi");
		Assert.Contains("CLabel: Dostava na dom", Host.Screen());

		DateTime pDate = DateTime.Today.AddDays(-3);
		Host.Tap("Meni");
		Host.Tap("Datum dokumenta");
		Assert.Contains("Izberite datum računa", Host.Screen());
		ActivityHost.RunSync(() => CPageSetCreated.Instance.m_pCreated.SelectedDate = pDate);
		Host.Tap("Potrdi");
		Assert.Contains("Datum dokumenta: " + pDate.ToString("d.M.yyyy"), Host.Screen());

		XmlElement pHeader = PayInCash("ZAKLJUČI / 1,20");
		Assert.Equal(new[] { "3", "4", "Dostava na dom" }, new[] { "iPartner", "iPartnersCostCenter", "sNotice" }.Select(s => pHeader.GetAttribute(s)));
		Assert.Equal(pDate, CXml.XmlToDateTime(pHeader.GetAttribute("pCreated")).Date);
		Assert.Equal(DateTime.Today, CXml.XmlToDateTime(pHeader.GetAttribute("pServiced")).Date);
		Assert.DoesNotContain("Partner:", Host.Screen());
	}

	[Fact]
	public void SystemDatePicker_OpensFromTheClock_SetsTheChosenDayAndTime()
	{
		OpenCashier();
		string sClock = null;
		ActivityHost.RunSync(() => { CPageCashier.Instance.m_pDateTimeTimer.Enabled = false; sClock = CPageCashier.Instance.m_pDateTime.Text; });
		Host.Tap(sClock);
		string sScreen = Host.Screen();
		Assert.Contains("Vnesite današnji datum.", sScreen);
		Assert.Contains("CButton: Prekliči", sScreen);
		Host.Tap("Prekliči");
		Assert.Contains("Išči artikel", Host.Screen());

		Host.Tap(sClock);
		ActivityHost.RunSync(() => CPageCashier.Instance.m_pDateTimeTimer.Enabled = true);
		DateTime pChosen = DateTime.Today.AddDays(-40).AddHours(7).AddMinutes(8).AddSeconds(9);
		ActivityHost.RunSync(() =>
		{
			CPageDateTimePicker.Instance.m_pMonthCalendar.SelectedDate = pChosen;
			CPageDateTimePicker.Instance.m_pHour.m_pValue = 7;
			CPageDateTimePicker.Instance.m_pMinute.m_pValue = 8;
			CPageDateTimePicker.Instance.m_pSecond.m_pValue = 9;
		});
		Host.Tap("Potrdi");
		Assert.Equal(new DateTimeOffset(pChosen).ToUnixTimeMilliseconds(), AlarmManager.TimeSet);
		Assert.Contains("Išči artikel", Host.Screen());
	}

	[Fact]
	public void Totals_RowAndDocumentDiscounts_TaxesPerRate()
	{
		OpenCashier();
		Scan("3830012");
		Scan("3830011");
		Host.Tap("Kava");
		Host.Tap("Kava");
		Assert.Contains("Parametri artikla", Host.Screen());
		Host.Tap("0.00");
		Host.Type("10");
		Host.Tap("Potrdi");
		Host.Tap("Potrdi");
		Assert.Equal(1.08m, (decimal)Rows[1]["iTotal"]);
		Assert.Contains("Kava (-10 %)", Host.Screen());

		Host.Tap("ZAKLJUČI / 6,08");
		Host.Tap("Popust / 0 %");
		Host.Type("5");
		Host.Tap("Potrdi");
		Assert.Contains("Za plačilo: 5,78", Host.Screen());
		Assert.Equal(new[] { 4.75m, 0.41m, 4.34m, 1.03m, 0.19m, 0.84m }, new[] { 0, 1 }.SelectMany(i => new[] { "iTotal", "iOutputTaxTotal", "iTotalNett" }.Select(s => (decimal)Rows[i][s])));
		Host.Tap("Prekliči");

		// A nett row: the discount from the nett price, the tax added to the nett total.
		DataRow pRow = new CPageCashier.TTable().m_pDataTable.NewRow();
		pRow["iOutputTaxPercent"] = 22m;
		CPageCashier.SetRowValuesNett(pRow, 10m, 15m, 3m, null);
		Assert.Equal(new[] { 8.5m, 25.5m, 5.61m, 31.11m, 4.5m }, new[] { "iValueNett", "iTotalNett", "iOutputTaxTotal", "iTotal", "iDiscountTotal" }.Select(s => (decimal)pRow[s]));
	}

	[Fact]
	public void UnknownBarcodeAndZeroAmount_Refused()
	{
		OpenCashier();
		Scan("999");
		Assert.Contains("Artikel z barkodo ali šifro 999 ne obstaja.", Host.Screen());
		Host.Tap("V REDU");
		Assert.Empty(Rows);
		Scan("K1");
		Host.Tap("1");
		Host.Type("0");
		Host.Tap("Potrdi");
		Assert.Contains("Količina ne sme biti 0.", Host.Screen());
		Host.Tap("V REDU");
		Assert.Equal(1m, (decimal)Rows[0]["iAmount"]);
	}

	[Fact]
	public void ItemSearch_FollowsTheSortSettingAtOnce_TextThatMatchesNothingChoosesNone()
	{
		OpenCashier();
		Host.Tap("Išči artikel");
		Host.Tap("Prekliči");
		Options("sOrderBy", "sTitle");
		try
		{
			Host.Tap("Išči artikel");
			Assert.Equal("sTitle", CPageItems.Instance.m_pDataTable.DefaultView.Sort);
		}
		finally { Options("sOrderBy", ""); }
		foreach (string sKey in new[] { "k", "z" })
			ActivityHost.RunSync(() => CPageItems.Instance.OnMouseDown(null, new QuareTra.CTouchKeyboard.TouchKeyboardEventArgs() { m_sKey = sKey }));
		Host.Tap("Potrdi");
		Assert.Contains("Artikel ni izbran.", Host.Screen());
		Host.Tap("V REDU");
		Host.Tap("Prekliči");
		Assert.Empty(Rows);
	}

	[Fact]
	public void AmountKeys_SetHalfAndQuarter_StepByOne_NeverZero()
	{
		OpenCashier();
		Scan("3830011");
		decimal[] aAmounts = new[] { "+1", "-1", "-1", "1/2", "1/4", "-1" }.Select(s =>
		{
			Host.Tap(s);
			for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
			return (decimal)Rows[0]["iAmount"];
		}).ToArray();
		Assert.Equal(new[] { 2m, 1m, 1m, 0.5m, 0.25m, -0.75m }, aAmounts);
		Assert.Equal(-0.9m, (decimal)Rows[0]["iTotal"]);
	}

	[Fact]
	public void Payment_ShortfallRefused_ChangeFromCash()
	{
		OpenCashier();
		Scan("3830011");
		Host.Tap("ZAKLJUČI / 1,20");
		Host.Tap("Zaključi");
		Assert.Contains("Plačilo ne pokrije zneska dokumenta.", Host.Screen());
		Host.Tap("V REDU");
		Pay(1, "1");
		Host.Tap("Zaključi");
		Assert.Contains("Plačilo ne pokrije zneska dokumenta.", Host.Screen());
		Host.Tap("V REDU");
		Pay(0, "5");
		Assert.Contains("CLabel: 4,80", Host.Screen());
		Assert.Single(Rows);
		int iSequence = ReadSequence();
		Host.Tap("Zaključi");
		for (int i = 0; i < 100 && ReadSequence() == iSequence; i++) Thread.Sleep(50);
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		XmlDocument pDocument = new XmlDocument();
		pDocument.Load(new CFunctions.TDocumentInfo() { m_iComputer = 1, m_iSequence = iSequence + 1 }.m_sRootDocumentFile);
		Assert.Equal("4.80", pDocument["Packet"]["Document"].GetAttribute("iPayback"));
		Assert.Equal(2, pDocument.SelectNodes("//Payment").Count);
	}

	/// <summary>Taps the payment row's amount cell and types the amount.</summary>
	static void Pay(int iRow, string sAmount)
	{
		ActivityHost.RunSync(() => CPagePayment.Instance.m_pDataGrid.OnCellClick(CPagePayment.Instance.m_pDataGrid.m_aColumns[1], iRow));
		Host.Type(sAmount);
		Host.Tap("Potrdi");
	}
}
