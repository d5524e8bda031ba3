using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Android.App;
using Xunit;

public class SettingsTests
{
	static readonly int s_iBackOffice;

	static SettingsTests()
	{
		App.Start();
		s_iBackOffice = BackOffice.BackOfficeServer.Start(0);
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"1\" sUsername=\"ana\" sPassword=\"1234\" sTitle=\"Ana\"/><User iUser=\"6\" sUsername=\"tina\" sPassword=\"6666\" sTitle=\"Tina\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
	}

	/// <summary>Logs in as Tina and opens the settings menu from the main page.</summary>
	static void OpenMenu()
	{
		App.ToLogin();
		Host.Tap("Tina");
		Host.Type("6666");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Assert.True(Host.Tap("Nastavitve"));
		Assert.Contains("Osnovne nastavitve", Host.Screen());
	}

	/// <summary>The user CPageLogin.ServiceUserLogin builds, set as the test's own step; then the menu opens.</summary>
	static void OpenMenuAsServiceUser()
	{
		App.ToLogin();
		ActivityHost.RunSync(() =>
		{
			XmlDocument pXml = new XmlDocument();
			pXml.AppendChild(pXml.CreateElement("User"));
			pXml["User"].SetAttribute("iUser", "-1");
			pXml["User"].SetAttribute("sUsername", CCommon.SERVICEUSER_USERNAME);
			pXml["User"].SetAttribute("sTitle", CCommon.SERVICEUSER_TITLE);
			pXml["User"].SetAttribute("bServiceUser", "1");
			pXml["User"].AppendChild(pXml.CreateElement("Permissions"));
			CMobile.m_pXmlUser = pXml["User"];
			CWndMobile.SelectPage(CPageMain.Instance);
		});
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Assert.True(Host.Tap("Nastavitve"));
	}

	static string Option(string sName) => COptions.m_pOptions["Options"]["Mobile"].GetAttribute(sName);

	/// <summary>Sets options for the test's length; they are put back after it.</summary>
	static void WithOptions(Action pTest, params string[] aOptions)
	{
		string sOptions = COptions.m_pOptions.OuterXml;
		try
		{
			ActivityHost.RunSync(() =>
			{
				for (int i = 0; i < aOptions.Length; i += 2) COptions.m_pOptions["Options"]["Mobile"].SetAttribute(aOptions[i], aOptions[i + 1]);
				COptions.SaveOptions();
			});
			pTest();
		}
		finally
		{
			ActivityHost.RunSync(() => { COptions.m_pOptions.LoadXml(sOptions); COptions.SaveOptions(); });
		}
	}

	static string ClosedAddress()
	{
		TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
		pListener.Start();
		int iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
		pListener.Stop();
		return "http://127.0.0.1:" + iPort + "/";
	}

	/// <summary>Waits for the download's worker thread to start the installer or show an error, then returns the intent.</summary>
	static Android.Content.Intent WaitForInstaller(int iStarted)
	{
		for (int i = 0; i < 100 && ActivityHost.StartedActivities.Length == iStarted && !Host.Screen().Contains("Napaka"); i++) Thread.Sleep(100);
		Host.Settle();
		return ActivityHost.StartedActivities.Skip(iStarted).FirstOrDefault();
	}

	[Fact]
	public void Menu_EachButtonOpensItsPage()
	{
		OpenMenuAsServiceUser();
		var aPages = new (string, Func<CPage>)[]
		{
			("Osnovne nastavitve", () => CPageSettings.m_pInstance), ("Nastavitve / servisa [S]", () => CPageService.m_pInstance),
			("Nastavitve povezave / na FURS [S]", () => CPageFursFiscalSettings.m_pInstance), ("Tiskalniki", () => CPagePrinters.m_pInstance),
			("Prikazovalniki", () => CPageDisplays.m_pInstance), ("Čitalci", () => CPageScanners.m_pInstance),
			("Tehtnice", () => CPageBalances.m_pInstance), ("Preverjanje / sinhronizacije [S]", () => QuareTra.CPageInput.Instance),
		};
		foreach (var (sButton, pPage) in aPages)
		{
			Assert.True(Host.Tap(sButton), sButton);
			Host.Settle();
			Assert.True(pPage()?.Visible == true, sButton);
			ActivityHost.RunSync(() => CWndMobile.SelectPage(CPageMenuSettings.Instance));
		}
		Host.Tap("O programu");
		Assert.Contains("Verzija: " + CMobile.Version(), Host.Screen());
		Host.Tap("V REDU");
		Host.Tap("Nazaj");
		Assert.Contains("Glavni meni", Host.Screen());
	}

	[Fact]
	public void Menu_ServiceRowsOnlyForTheServiceUser()
	{
		OpenMenu();
		string sScreen = Host.Screen();
		Assert.DoesNotContain("[S]", sScreen);
		Assert.Contains("Tiskalniki", sScreen);
		OpenMenuAsServiceUser();
		sScreen = Host.Screen();
		Assert.Contains("Nastavitve / servisa [S]", sScreen);
		Assert.Contains("Preverjanje / sinhronizacije [S]", sScreen);
	}

	[Fact]
	public void BasicSettings_SaveAndSurviveARestart()
	{
		OpenMenu();
		Host.Tap("Osnovne nastavitve");
		Assert.Contains("Zaznana resolucija", Host.Screen());
		Host.Tap("Šifri (privz.)");
		Assert.True(Host.Pick("Nazivu"));
		bool bVibrate = CPageSettings.Instance.m_pVibrate.Checked;
		ActivityHost.Tap(CPageSettings.Instance.m_pVibrate.m_pBox.m_pAbsoluteLayout);
		Host.Tap("Potrdi");
		Assert.True(CPageMenuSettings.Instance.Visible);
		Assert.Equal(!bVibrate, CButton.m_bGlobalEnableVibrate);

		ActivityHost.RunSync(COptions.LoadOptions);
		Assert.Equal("sTitle", Option("sOrderBy"));
		Host.Tap("Osnovne nastavitve");
		Assert.Contains("CButton: Nazivu", Host.Screen());
		Assert.Equal(!bVibrate, CPageSettings.Instance.m_pVibrate.Checked);
		Host.Tap("Nazivu");
		Host.Pick("Šifri (privz.)");
		Host.Tap("Prekliči");
		Assert.Equal("sTitle", Option("sOrderBy"));
	}

	[Fact]
	public void BasicSettings_SizeFactorReachesPanelsButtonsAndGrids()
	{
		ActivityHost.RunSync(() => CPageExplorer.Instance.InitializeColumns());
		OpenMenu();
		Host.Tap("Osnovne nastavitve");
		try
		{
			Host.Tap("1,0x");
			Assert.True(Host.Pick("1,5x"));
			Host.Tap("Potrdi");
			Assert.Equal("1.5", Option("iSizeFactor"));
			Assert.Equal(1.5M, CPanel.m_iGlobalSizeFactor);
			Assert.Equal(1.5M, CButton.m_iGlobalSizeFactor);
			Assert.Equal(1.5M, CDataGridColumn.m_iGlobalSizeFactor);
			Assert.Equal(45, CPageExplorer.Instance.m_pDataGrid.RowHeight);
		}
		finally
		{
			ActivityHost.RunSync(() =>
			{
				COptions.m_pOptions["Options"]["Mobile"].SetAttribute("iSizeFactor", "1");
				CPageSettings.ApplySettings();
				CMobile.Instance.LoadSettings_Complete();
			});
		}
		Assert.Equal(30, CPageExplorer.Instance.m_pDataGrid.RowHeight);
	}

	[Fact]
	public void ServiceSettings_KeepWhatWasNotRetyped()
	{
		string sOptions = COptions.m_pOptions.OuterXml;
		try
		{
			ActivityHost.RunSync(() =>
			{
				XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
				pMobile.SetAttribute("sServiceAddress", "127.0.0.1");
				pMobile.SetAttribute("sServiceUsername", "servis");
				pMobile.SetAttribute("sServicePassword", "tajno");
				pMobile.SetAttribute("sComputerUsername", "postaja");
				pMobile.SetAttribute("sComputerPassword", "geslo2");
				pMobile.SetAttribute("sProxyAppKey", "kljuc");
				pMobile.SetAttribute("iConnectionTimeout", "20000");
				COptions.SaveOptions();
			});
			OpenMenuAsServiceUser();
			Host.Tap("Nastavitve / servisa [S]");
			string sScreen = Host.Screen();
			Assert.Contains("Naslov proxy strežnika", sScreen);
			Assert.Contains("CButton: 20 sekund", sScreen);
			Host.Tap("127.0.0.1");
			Host.Type(":7000");
			Host.Tap("Potrdi");
			Host.Tap("Potrdi");
			Assert.True(CPageMenuSettings.Instance.Visible);

			ActivityHost.RunSync(COptions.LoadOptions);
			Assert.Equal("127.0.0.1:7000", Option("sServiceAddress"));
			Assert.Equal("servis", Option("sServiceUsername"));
			Assert.Equal("tajno", Option("sServicePassword"));
			Assert.Equal("postaja", Option("sComputerUsername"));
			Assert.Equal("geslo2", Option("sComputerPassword"));
			Assert.Equal("kljuc", Option("sProxyAppKey"));
			Assert.Equal("20000", Option("iConnectionTimeout"));
			Assert.Equal("30000", Option("iTimeoutDnsResolve"));
		}
		finally
		{
			ActivityHost.RunSync(() => { COptions.m_pOptions.LoadXml(sOptions); COptions.SaveOptions(); });
		}
	}

	[Fact]
	public void Explorer_PicksAFileOfTheAskedKind()
	{
		string sFolder = App.Storage + "/explorer";
		Directory.CreateDirectory(sFolder + "/certs");
		File.WriteAllText(sFolder + "/readme.txt", "x");
		File.WriteAllText(sFolder + "/certs/office.p12", "x");
		object[] aResult = null;
		App.ToLogin();
		ActivityHost.RunSync(() =>
		{
			CPageExplorer.Instance.m_sInitialDirectory = sFolder;
			CPageExplorer.Instance.m_aExtensions = new ArrayList { ".p12" };
			CPageExplorer.Instance.m_pReturnFunction = (bResult, aArguments) => aResult = new object[] { bResult, CPageExplorer.Instance.m_sFile };
			CWndMobile.SelectPage(CPageExplorer.Instance);
		});
		string sScreen = Host.Screen();
		Assert.Contains("row: " + sFolder + "/certs | certs", sScreen);
		Assert.DoesNotContain("readme.txt", sScreen);
		Assert.True(Host.Tap("certs"));
		Assert.True(Host.Tap("office.p12"));
		Host.Tap("Potrdi");
		Assert.Equal(new object[] { true, sFolder + "/certs/office.p12" }, aResult);
	}

	[Fact]
	public void Downloads_HelperAppFileAndMarkerThenInstaller_RowGoesOnceInstalled()
	{
		WithOptions(() =>
		{
			OpenMenu();
			File.Delete(CMobile.DOWNLOADS_BARCODESCANNERREADYFILE);
			int iStarted = ActivityHost.StartedActivities.Length;
			Assert.True(Host.Tap("Namesti Barcode Scanner"));
			Android.Content.Intent pIntent = WaitForInstaller(iStarted);
			Assert.True(File.Exists(CMobile.DOWNLOADS_BARCODESCANNERREADYFILE));
			Assert.Equal(BackOffice.BackOfficeServer.Package("BarcodeScanner.apk"), File.ReadAllBytes(CMobile.DOWNLOADS_FOLDER + "/BarcodeScanner.apk"));
			Assert.Equal("application/vnd.android.package-archive", pIntent?.Type);
			Assert.Equal(new Uri(Path.GetFullPath(CMobile.DOWNLOADS_FOLDER + "/BarcodeScanner.apk")).AbsoluteUri, pIntent.Data.ToString());
			Assert.Contains("Namesti Barcode Scanner", Host.Screen());

			ActivityHost.InstallPackage("com.google.zxing.client.android");
			Thread.Sleep(700);
			Assert.DoesNotContain("Namesti Barcode Scanner", Host.Screen());
			Assert.False(CPageMenuSettings.Instance.m_pInstallBarcodeScannerTimer.Enabled);
		}, "sDownloadsAddress", "http://127.0.0.1:" + s_iBackOffice + "/downloads/");
	}

	[Fact]
	public void Downloads_UpgradeFromTheServerThenInstaller()
	{
		WithOptions(() =>
		{
			OpenMenu();
			File.Delete(CMobile.DOWNLOADS_VERSIONREADYFILE);
			int iStarted = ActivityHost.StartedActivities.Length;
			Assert.True(Host.Tap("Nadgradnja / programa"));
			Android.Content.Intent pIntent = WaitForInstaller(iStarted);
			Assert.True(File.Exists(CMobile.DOWNLOADS_VERSIONREADYFILE));
			Assert.Equal(new Uri(Path.GetFullPath(CMobile.DOWNLOADS_FOLDER + "/TSMobileDroid.apk")).AbsoluteUri, pIntent?.Data.ToString());
		}, "sServiceAddress", "http://127.0.0.1:" + s_iBackOffice + "/", "sComputerUsername", "naprava1", "sComputerPassword", "k7Qx2pLm");
	}

	[Fact]
	public void Downloads_AddressThatDoesNotAnswer_GivesTheError()
	{
		string sClosed = ClosedAddress();
		WithOptions(() =>
		{
			OpenMenu();
			File.Delete(CMobile.DOWNLOADS_TEAMVIEWERREADYFILE);
			int iStarted = ActivityHost.StartedActivities.Length;
			Host.Tap("Namesti TeamViewer");
			Assert.Null(WaitForInstaller(iStarted));
			Assert.Contains("Napaka pri prenosu datoteke. [", Host.Screen());
			Assert.False(File.Exists(CMobile.DOWNLOADS_TEAMVIEWERREADYFILE));
			Assert.False(CWndProgress.IsShownOrPendingShowWithDelay());
			Host.Tap("V REDU");

			Host.Tap("Nadgradnja / programa");
			Assert.Null(WaitForInstaller(iStarted));
			string sScreen = Host.Screen();
			Assert.Contains("Napaka pri prenosu datoteke. [", sScreen);
			Assert.Contains("Napaka pri povezavi na strežnik.", sScreen);
			Assert.False(File.Exists(CMobile.DOWNLOADS_VERSIONREADYFILE));
		}, "sDownloadsAddress", sClosed, "sServiceAddress", sClosed, "sComputerUsername", "naprava1", "sComputerPassword", "k7Qx2pLm");
	}
}
