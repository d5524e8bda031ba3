using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Android.App;
using Xunit;

/// <summary>
/// FURS: connection settings, the business premise (certificate from a file, echo, registration) and
/// the fiscal verification of saved invoices, against the FURS stand-in on loopback.
/// </summary>
public class FursTests
{
	static readonly int s_iPort;
	const string Password = "geslo";

	static FursTests()
	{
		App.Start();
		int iPort = s_iPort = Furs.FursService.Start(0);
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"1\" sUsername=\"ana\" sPassword=\"1234\" sTitle=\"Ana\" sFursOperatorTaxNumber=\"10039856\"/><User iUser=\"2\" sUsername=\"bor\" sPassword=\"geslo\" sTitle=\"Bor\"/>");
		App.Registry("Cashier.xml", "<Cashier iCashier=\"7\" iComputer=\"1\" sTitle=\"Blagajna 7\"/><Cashier iCashier=\"9\" iComputer=\"1\" iOffice=\"1\" sTitle=\"Blagajna 9\"/>");
		App.Registry("Office.xml", "<Office iOffice=\"1\" iCompany=\"1\" sTitle=\"Trgovina\"/>");
		App.Registry("Company.xml", "<Company iCompany=\"1\" sTitle=\"Podjetje d.o.o.\" sId=\"12345679\"/>");
		App.Registry("FursOffc.xml", "");
		App.Registry("Taxes.xml", "<Tax iTax=\"1\" iOutputTaxPercent=\"22\"/>");
		App.Registry("Item.xml", "<Item iItem=\"11\" sCipher=\"K1\" sTitle=\"Kava\" sUnit=\"KOS\" iTax=\"1\" iValue=\"1.20\"/>");
		App.Registry("Barcodes.xml", "<Barcode iItem=\"11\" sBarcode=\"3830011\" iMultiplier=\"1\"/>");
		App.Registry("Payment.xml", "<Payment iPayment=\"1\" sTitle=\"Gotovina\" iSort=\"1\"/>");
		ActivityHost.RunSync(() =>
		{
			CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All);
			XmlElement pOptions = COptions.m_pOptions["Options"]["FursFiscal"];
			// (a local: the UI thread may not touch this class while its static constructor runs)
			pOptions.SetAttribute("sAddress", "http://127.0.0.1:" + iPort + "/v1/cash_registers");
			pOptions.SetAttribute("sTestAddress", "http://127.0.0.1:" + iPort + "/v1/cash_registers");
			COptions.SaveOptions();
			CFursFiscal.LoadOptions();
		});
	}

	static void Tap(Control pControl)
	{
		Control pTarget = pControl is ComboBox pCombo ? pCombo.m_pButton : pControl;
		ActivityHost.Tap(pTarget.m_pAbsoluteLayout);
		Host.Settle();
	}

	static void LoginAna()
	{
		App.ToLogin();
		Host.Tap("Ana");
		Host.Type("1234");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	static X509Certificate2 Certificate()
	{
		return X509CertificateLoader.LoadPkcs12(Furs.FursService.IssueCertificate("12345679-1", Password), Password, X509KeyStorageFlags.Exportable);
	}

	[Fact]
	public void F1_Settings_SurviveReload()
	{
		// The FURS settings are the service user's: he is set as the test's own step (no service secret exists).
		App.ToLogin();
		ActivityHost.RunSync(() =>
		{
			XmlDocument pXml = new XmlDocument();
			XmlElement pUser = (XmlElement)pXml.AppendChild(pXml.CreateElement("User"));
			pUser.SetAttribute("iUser", "-1");
			pUser.SetAttribute("sUsername", CCommon.SERVICEUSER_USERNAME);
			pUser.SetAttribute("bServiceUser", "1");
			pUser.AppendChild(pXml.CreateElement("Permissions"));
			CMobile.m_pXmlUser = pUser;
			CWndMobile.SelectPage(CPageMain.Instance);
		});
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Host.Tap("Nastavitve");
		Assert.True(Host.Tap("Nastavitve povezave / na FURS [S]"));
		CPageFursFiscalSettings pPage = CPageFursFiscalSettings.Instance;
		Tap(pPage.m_pWaitTicketTimeout);
		Assert.True(Host.Pick("2 sekundi"));
		Tap(pPage.m_pConnectionTimeout);
		Assert.True(Host.Pick("10 sekund"));
		Tap(pPage.m_pUseMicrosoftHttpWebRequest);
		Host.Tap("Potrdi");

		// A restart reads the options file anew.
		ActivityHost.RunSync(() => { COptions.LoadOptions(); CFursFiscal.LoadOptions(); CWndMobile.SelectPage(CPageFursFiscalSettings.Instance); });
		Assert.Equal(10000, CFursFiscal.m_iConnectionTimeout);
		string sScreen = Host.Screen();
		Assert.Contains("CButton: 2 sekundi", sScreen);
		Assert.Contains("CButton: 10 sekund", sScreen);
		Assert.True(pPage.m_pUseMicrosoftHttpWebRequest.Checked);
		Tap(pPage.m_pUseMicrosoftHttpWebRequest);
		Host.Tap("Potrdi");
		Assert.False(pPage.m_pUseMicrosoftHttpWebRequest.Checked);
	}

	[Fact]
	public void F2_PremiseWithCertificateFromFile_PassesEchoAndRegisters_ForeignCertificateRefused()
	{
		string sDownloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
		Directory.CreateDirectory(sDownloads);
		foreach (string sReference in new[] { "12345679-1", "10039856-1" })
			File.WriteAllBytes(sDownloads + "/" + sReference + ".p12", Furs.FursService.IssueCertificate(sReference, Password));
		App.Registry("FursOffc.xml", "");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.FursOffices));

		LoginAna();
		Host.Tap("Poslovni prostor");
		Host.Tap("Izvedi test povezave");
		Assert.Contains("Certifikat ni izbran.", Host.Screen());
		Host.Tap("V REDU");
		Assert.DoesNotContain("Prosim počakajte", Host.Screen());
		ImportCertificate("10039856-1.p12");
		CPageAddFursOffice pPage = CPageAddFursOffice.Instance;
		Host.Tap("sBusinessPremiseID");
		Host.Type("PP1");
		Host.Tap("Potrdi");
		Host.Tap("Izberite vrsto prostora");
		Host.Pick("Premičnina");
		Tap(pPage.m_pPremiseType);
		Host.Pick("A – premičen objekt (npr. prevozno sredstvo, premična stojnica)");

		// The certificate of another tax number: FURS's refusal shows, the premise stays unlocked.
		Host.Tap("Shrani");
		Assert.True(Host.Tap("Da"));
		string sScreen = "";
		for (int i = 0; i < 100 && !sScreen.Contains("ni uspela"); i++, Thread.Sleep(100)) sScreen = Host.Screen();
		Assert.Contains("Prijava poslovnega prostora na FURS ni uspela.", sScreen);
		Assert.Contains("Davčna številka v sporočilu se ne ujema z davčno številko v certifikatu.", sScreen);
		Host.Tap("V REDU");
		Assert.DoesNotContain("bLocked=\"1\"", File.ReadAllText(App.Data + "/FursOffc.xml"));

		ImportCertificate("12345679-1.p12");
		Assert.Contains("CN=12345679-1", Host.Screen());
		Assert.Equal("12345679", pPage.m_pTaxNumber.Text);
		Host.Tap("Izvedi test povezave");
		Assert.Contains("Test povezave je uspešen.", Host.Screen());
		Host.Tap("V REDU");

		Host.Tap("Shrani");
		Assert.True(Host.Tap("Da"));
		for (int i = 0; i < 100 && !sScreen.Contains("Glavni meni"); i++, Thread.Sleep(100)) sScreen = Host.Screen();
		Assert.Contains("Glavni meni", sScreen);
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Assert.Contains("sBusinessPremiseID=\"PP1\"", File.ReadAllText(App.Data + "/FursOffc.xml"));

		// Registered: the premise opens locked.
		Host.Tap("Poslovni prostor");
		Assert.Contains("Poslovni prostor je prijavljen na FURS in je zaklenjen.", Host.Screen());
		Host.Tap("Prekliči");
	}

	static void ImportCertificate(string sFile)
	{
		Host.Tap("Uvozi certifikat iz datoteke");
		Assert.True(Host.Tap(sFile));
		Host.Tap("Potrdi");
		Host.Type(Password);
		Host.Tap("Potrdi");
	}

	/// <summary>Registers premise PP1 of company 1 (signed with the test certificate), logs in, opens cashier 9, sells a coffee in cash; returns the saved document's file.</summary>
	static string CashSale()
	{
		X509Certificate2 pCertificate = Certificate();
		App.Registry("FursOffc.xml", "<FursOffice iFursOffice=\"1\" iCompany=\"1\" sTaxNumber=\"12345679\" sBusinessPremiseID=\"PP1\" iRealEstateBP=\"2\" iPremiseType=\"1\" bLocked=\"1\" sCertificate=\"" + Convert.ToBase64String(pCertificate.Export(X509ContentType.Pkcs12, Password)) + "\" sCertificatePassword=\"" + Password + "\"/>");
		ActivityHost.RunSync(() =>
		{
			CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.FursOffices);
			COptions.m_pOptions["Options"]["Mobile"].SetAttribute("bDisplayMoveValue", "1");
			CPageCashier.Instance.OpenTables();
		});
		LoginAna();
		Host.Tap("Blagajna 9");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Host.Type("3830011");
		Host.Key("Enter");
		string sSequenceFile = App.Data + "/data/lastseq/1";
		string sLast = File.Exists(sSequenceFile) ? File.ReadAllText(sSequenceFile) : "";
		Assert.True(Host.Tap("ZAKLJUČI / 1,20"));
		Host.Tap("Vse sem");
		Host.Tap("Zaključi");
		for (int i = 0; i < 100 && (!File.Exists(sSequenceFile) || File.ReadAllText(sSequenceFile) == sLast); i++) Thread.Sleep(50);
		return new CFunctions.TDocumentInfo() { m_iComputer = 1, m_iSequence = int.Parse(File.ReadAllText(sSequenceFile)) }.m_sRootDocumentFile;
	}

	static XmlElement Header(string sFile, string sAttribute)
	{
		XmlDocument pDocument = new XmlDocument();
		for (int i = 0; i < 100; i++, Thread.Sleep(50))
		{
			// (the fiscal sync thread may be writing it)
			try { pDocument.Load(sFile); } catch (XmlException) { continue; }
			if (pDocument["Packet"]["Document"].GetAttribute(sAttribute) != "") break;
		}
		return pDocument["Packet"]["Document"];
	}

	[Fact]
	public void F3_CashSale_GetsZoiAndEor()
	{
		string sFile = CashSale();
		XmlElement pHeader = Header(sFile, "sEOR");
		Assert.Matches("^[0-9a-f]{32}$", pHeader.GetAttribute("sZOI"));
		Assert.Equal(Furs.FursService.LastProtectedID, pHeader.GetAttribute("sZOI"));
		Assert.True(Guid.TryParse(pHeader.GetAttribute("sEOR"), out _));
		Assert.Empty(Directory.GetFiles(CMobile.MOBILE_FISCALSYNCFOLDER, Path.GetFileName(sFile) + "*"));
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	[Fact]
	public void Zoi_IsMd5OfTheRsaSignature_WhateverTheCulture()
	{
		X509Certificate2 pCertificate = Certificate();
		DateTime pIssued = new DateTime(2015, 8, 15, 10, 13, 32);
		byte[] aSignature = pCertificate.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes("12345679" + "15.08.2015 10:13:32" + "11" + "PP1" + "1" + "12.20"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		string sExpected = Convert.ToHexString(MD5.HashData(aSignature)).ToLowerInvariant();

		CultureInfo pCulture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
		try
		{
			CFursFiscal.TProtectedID pZoi = CFursFiscal.GenerateProtectedID("12345679", pIssued, "11", "PP1", "1", 12.20m, pCertificate);
			Assert.Equal(sExpected, pZoi.m_sHexaDecimalFormat);
		}
		finally { CultureInfo.CurrentCulture = pCulture; }

		// The tax authority's own example: the decimal form, tax number, yyMMddHHmmss and a check digit.
		Assert.Equal("223175087923687075112234402528973166755123456781508151013321", CFursFiscal.GenerateProtectedID("a7e5f55e1dbb48b799268e1a6d8618a3", "12345678", pIssued).m_sBarcodeFormat);
		Assert.Null(CFursFiscal.GenerateProtectedID("1234567", pIssued, "11", "PP1", "1", 1m, pCertificate));
	}

	[Fact]
	public void Premise_SignedWithAForeignCertificate_IsAnsweredAsError()
	{
		using RSA pKey = RSA.Create(2048);
		CertificateRequest pRequest = new CertificateRequest("CN=12345679-1, OU=12345679, O=Other, C=SI", pKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		X509Certificate2 pForeign = pRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
		var pPremise = new CFursFiscal.TBusinessPremiseRequest() { m_sTaxNumber = "12345679", m_sBusinessPremiseID = "PP1", m_iRealEstateBP = CFursFiscal.RealEstateBP.Movable, m_iPremiseType = CFursFiscal.PremiseType.A };

		// Through the program's own HTTP client (the default) and through HttpWebRequest.
		foreach (bool bMicrosoft in new[] { false, true })
		{
			CFursFiscal.m_bUseMicrosoftHttpWebRequest = bMicrosoft;
			Assert.Null(CFursFiscal.Send(pPremise, true, pForeign));
			Assert.Equal(CFursFiscal.ErrorType.ResponseError, CFursFiscal.LastErrorType);
			Assert.Equal("s002", CFursFiscal.LastFursErrorCode);

			Assert.NotNull(CFursFiscal.Send(pPremise, true, Certificate()));
			Assert.Equal(CFursFiscal.ErrorType.NoError, CFursFiscal.LastErrorType);
		}
		CFursFiscal.m_bUseMicrosoftHttpWebRequest = false;
	}

	[Fact]
	public void ServiceStopped_LeavesErrorFile_AndTheCashierWarns_TheBackOfficeGetsTheReceiptWithItsEor()
	{
		string sBackOffice = App.BackOffice();
		string[] aSync = { "sServiceAddress", "sComputerUsername", "sComputerPassword", "bSyncImmediately" };
		Options(aSync, sBackOffice, "naprava1", "k7Qx2pLm", "1");
		Furs.FursService.Stop();
		string sFile;
		try
		{
			sFile = CashSale();
			string sErrorFile = CMobile.MOBILE_FISCALSYNCFOLDER + "/" + Path.GetFileName(sFile) + ".Error";
			for (int i = 0; i < 100 && !File.Exists(sErrorFile); i++) Thread.Sleep(50);
			Assert.Contains("Napaka pri povezavi na FURS strežnik", File.ReadAllText(sErrorFile));
			Assert.Matches("^[0-9a-f]{32}$", Header(sFile, "sZOI").GetAttribute("sZOI"));
			Assert.Equal("", Header(sFile, "sZOI").GetAttribute("sEOR"));

			// The cashier's watchdog finds the error file (its pattern) and shows the sync warning.
			Assert.Contains(Path.GetFileName(sErrorFile), Array.ConvertAll(Directory.GetFiles(CMobile.MOBILE_FISCALSYNCFOLDER, "*.*.xml.Error"), Path.GetFileName));
			for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
			bool bWarning = false;
			for (int i = 0; i < 40 && !bWarning; i++, Thread.Sleep(100))
				ActivityHost.RunSync(() => bWarning = CPageCashier.Instance.m_pLayout["pSyncWarning"].m_bVisible);
			Assert.True(bWarning);
		}
		finally { Furs.FursService.Start(s_iPort); }

		// With the service back, the queued document is sent again (a subsequent submit); then it goes
		// to the back office, once, with its EOR.
		string sStored = Path.Combine(BackOffice.BackOfficeServer.Store(new Uri(sBackOffice).Port), "document", "1", Path.GetFileName(sFile));
		CFiscalSync.RETRY_SECONDS = 1;
		try { for (int i = 0; i < 300 && !File.Exists(sStored); i++) Thread.Sleep(50); }
		finally { CFiscalSync.RETRY_SECONDS = 60; Options(aSync, "", "", "", "0"); }
		Assert.True(Guid.TryParse(Header(sStored, "sEOR").GetAttribute("sEOR"), out _));
		Assert.Empty(Directory.GetFiles(CMobile.MOBILE_FISCALSYNCFOLDER, Path.GetFileName(sFile) + "*"));
	}

	static void Options(string[] aNames, params string[] aValues)
	{
		ActivityHost.RunSync(() =>
		{
			for (int i = 0; i < aNames.Length; i++) COptions.m_pOptions["Options"]["Mobile"].SetAttribute(aNames[i], aValues[i]);
			CFunctions.m_pSyncServiceSession = null;
		});
	}
}
