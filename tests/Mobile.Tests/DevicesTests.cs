using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Xunit;

public class DevicesTests
{
	static DevicesTests()
	{
		App.Start();
		string sDownloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
		Directory.CreateDirectory(sDownloads);
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Display.xml"), sDownloads + "/Display.xml", true);
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"5\" sUsername=\"eva\" sPassword=\"5555\" sTitle=\"Eva\"/>");
		App.Registry("Cashier.xml", "<Cashier iCashier=\"4\" iComputer=\"1\" iOffice=\"1\" sTitle=\"Blagajna 4\"/>");
		App.Registry("Office.xml", "<Office iOffice=\"1\" iCompany=\"1\" sTitle=\"Trgovina\"/>");
		App.Registry("Company.xml", "<Company iCompany=\"1\" sTitle=\"Podjetje d.o.o.\"/>");
		App.Registry("Taxes.xml", "<Tax iTax=\"1\" iOutputTaxPercent=\"22\"/>");
		App.Registry("Item.xml", "<Item iItem=\"1\" sCipher=\"A1\" sTitle=\"Mleko\" sUnit=\"KOS\" iTax=\"1\" iValue=\"1.20\"/>");
		App.Registry("Barcodes.xml", "<Barcode iItem=\"1\" sBarcode=\"3830001\" iMultiplier=\"1\"/>");
		App.Registry("data/inventorystorages/Storages.xml", "<InventoryStorage sCompanyTitle=\"Podjetje\" sStorageId=\"S1\" sStorageTitle=\"Glavno skladišče\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
	}

	/// <summary>A Bluetooth device of the Android stand-in at that stand-in's port.</summary>
	static string Bluetooth(string sAddress, int iPort)
	{
		Environment.SetEnvironmentVariable("ANDROID_BLUETOOTH", Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH") + "," + sAddress + "=127.0.0.1:" + iPort);
		return "BT" + sAddress;
	}

	static void Login()
	{
		App.ToLogin();
		Host.Tap("Eva");
		Host.Type("5555");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	static void OpenSettings(string sButton, string sTitle)
	{
		Login();
		Assert.True(Host.Tap("Nastavitve"));
		Assert.True(Host.Tap(sButton));
		Assert.Contains(sTitle, Host.Screen());
	}

	/// <summary>Opens the list by its shown text and picks the item.</summary>
	static void Choose(CComboBox pComboBox, string sItem)
	{
		Assert.True(Host.Tap(ActivityHost.RunSync(() => pComboBox.m_pButton.Text)));
		Assert.True(Host.Pick(sItem), sItem + " is not offered");
	}

	static string WaitFor(string sText, int iSeconds = 10)
	{
		string sScreen = "";
		for (int i = 0; i < iSeconds * 10 && !(sScreen = Host.Screen()).Contains(sText); i++) Thread.Sleep(100);
		return sScreen;
	}

	static void Wait(Func<bool> pCondition, int iSeconds = 10)
	{
		for (int i = 0; i < iSeconds * 10 && !pCondition(); i++) Thread.Sleep(100);
		Assert.True(pCondition());
	}

	[Fact]
	public void V1_ScannerSettings_TestReadsTheCodeTheScannerSends()
	{
		Devices.Scanner pScanner = new Devices.Scanner();
		string sPort = Bluetooth("00:11:22:33:44:51", pScanner.Start(0));
		OpenSettings("Čitalci", "Nastavitve čitalca");
		Choose(CPageScanners.Instance.m_pConnectionType, "Bluetooth");
		Choose(CPageScanners.Instance.m_pPort, sPort);
		Assert.True(Host.Tap("Izvedi test"));
		pScanner.Send("3830001");
		Assert.Contains("Prebrana barkoda: 3830001", WaitFor("Prebrana barkoda"));
		Host.Tap("V REDU");
		Host.Tap("Potrdi");
		Assert.Equal(sPort, COptions.m_pOptions["Options"]["Scanner"].GetAttribute("sPort"));
		Assert.Equal(CScanner.ConnectionType.Bluetooth, CMobile.m_pScanner.m_iType);
	}

	[Fact]
	public void V1_ScannedCode_IsCountedInTheInventory()
	{
		Devices.Scanner pScanner = new Devices.Scanner();
		UseScanner(Bluetooth("00:11:22:33:44:52", pScanner.Start(0)), "");
		NewInventory();
		Wait(() => CMobile.m_pScanner.IsConnected());
		pScanner.Send("3830001");
		Assert.Contains("Artikel: Mleko / Vpišite količino v KOS", WaitFor("Artikel: Mleko"));
		Host.Type("4");
		Host.Tap("Potrdi");
		Assert.Contains("Mleko", Host.Screen());
		Assert.Contains(CPageInventory.Instance.m_pDataTable.Rows.Cast<System.Data.DataRow>(), pRow => pRow["sBarcode"] as string == "3830001" && (decimal)pRow["iAmount"] == 4m);
	}

	[Fact]
	public void V1_ScannedCode_AddsItsItemInTheCashier()
	{
		Devices.Scanner pScanner = new Devices.Scanner();
		UseScanner(Bluetooth("00:11:22:33:44:5B", pScanner.Start(0)), "");
		ActivityHost.RunSync(() => CPageCashier.Instance.OpenTables());
		Login();
		Assert.True(Host.Tap("Blagajna 4"));
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Wait(() => CMobile.m_pScanner.IsConnected());
		pScanner.Send("3830001");
		Wait(() => ActivityHost.RunSync(() => CPageCashier.Instance.m_pCurrentTable.m_pDataTable.Rows.Count) == 1);
		Assert.Equal(1, ActivityHost.RunSync(() => CPageCashier.Instance.m_pCurrentTable.m_pDataTable.Rows[0]["iItem"]));
		Assert.Contains("ZAKLJUČI / 1,20", Host.Screen());
	}

	static void NewInventory()
	{
		ActivityHost.RunSync(() => CPageInventory.Instance.m_pSettings = null);
		Login();
		Host.Tap("Inventura");
		Assert.True(Host.Pick("Nova inventura"));
		Host.Tap("Izberite podjetje");
		Host.Tap("Potrdi");
		Host.Tap("pInventoryStorage");
		Host.Tap("Glavno skladišče");
		Host.Tap("Potrdi");
		Host.Tap("Potrdi");
		Wait(() => CPageInventory.Instance.m_pSettings != null);
	}

	/// <summary>Sets a Bluetooth scanner (CR after each code) in the settings and builds it, as starting the program does.</summary>
	static void UseScanner(string sPort, string sTranslator)
	{
		ActivityHost.RunSync(() =>
		{
			System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Scanner"] ?? (System.Xml.XmlElement)COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Scanner"));
			foreach (var (sName, sValue) in new[] { ("iConnectionType", "2"), ("sPort", sPort), ("iSuffix", "13"), ("iPrefix", ""), ("iWaitTime", "200"), ("sTranslator", sTranslator) }) pOptions.SetAttribute(sName, sValue);
			CMobile.Instance.InitializeScanners();
		});
	}

	[Fact]
	public void Scanner_FramesPacketsByPrefixSuffixAndWaitTime()
	{
		Devices.Scanner pDevice = new Devices.Scanner { Prefix = new byte[] { 2 }, Suffix = new byte[] { 3 } };
		CScanner pScanner = new CScanner { m_iType = CScanner.ConnectionType.Bluetooth, m_sPortName = Bluetooth("00:11:22:33:44:54", pDevice.Start(0)), m_iPrefix = (byte)2, m_iSuffix = (byte)3 };
		List<string> aCodes = new List<string>();
		pScanner.AddDelegate((p, sBarcode, sOriginal) => { lock (aCodes) aCodes.Add(sBarcode + "|" + sOriginal); return true; }, "test");
		pScanner.Initialize();
		try
		{
			Wait(() => pScanner.IsConnected());
			pDevice.SendBytes(new byte[] { 13, 10 });
			pDevice.Send(" 123 ");
			pDevice.SendBytes(System.Text.Encoding.ASCII.GetBytes("noise\u0003"));
			pDevice.SendBytes(System.Text.Encoding.ASCII.GetBytes("\u000245"));
			Thread.Sleep(50);
			pDevice.SendBytes(System.Text.Encoding.ASCII.GetBytes("6\u0003"));
			Wait(() => { lock (aCodes) return aCodes.Count >= 2; });
			Thread.Sleep(500);
			lock (aCodes) Assert.Equal(new[] { "123|\r\n\u0002 123 \u0003", "456|\u0002456\u0003" }, aCodes);

			// Without a suffix a pause of the wait time ends the packet.
			pScanner.m_iSuffix = null;
			pScanner.m_iPrefix = null;
			pDevice.Prefix = pDevice.Suffix = new byte[0];
			lock (aCodes) aCodes.Clear();
			pDevice.Send("78");
			Thread.Sleep(50);
			pDevice.Send("9");
			Thread.Sleep(600);
			pDevice.Send("10");
			Wait(() => { lock (aCodes) return aCodes.Count >= 2; });
			lock (aCodes) Assert.Equal(new[] { "789|789", "10|10" }, aCodes);
		}
		finally
		{
			pScanner.Die();
		}
	}

	[Fact]
	public void Scanner_TranslatesCodes_AnUnreadableOneComesAsNull()
	{
		Devices.Scanner pDevice = new Devices.Scanner();
		UseScanner(Bluetooth("00:11:22:33:44:55", pDevice.Start(0)), "Mifare");
		List<string> aCodes = new List<string>();
		CMobile.m_pScanner.AddDelegate((p, sBarcode, sOriginal) => { lock (aCodes) aCodes.Add(sBarcode ?? "null"); return true; }, "test");
		Wait(() => CMobile.m_pScanner.IsConnected());
		pDevice.Send("11223344");
		pDevice.Send("1122");
		Wait(() => { lock (aCodes) return aCodes.Count >= 2; });
		Assert.Equal(new[] { "1144201745", "null" }, aCodes);
		UseScanner("", "");
	}

	[Fact]
	public void V2_DisplaySettings_ImportedCommandsAndTestTextReachTheDisplay()
	{
		Devices.Display pDisplay = new Devices.Display();
		Environment.SetEnvironmentVariable("ANDROID_USB", Environment.GetEnvironmentVariable("ANDROID_USB") + ",4660-22136=127.0.0.1:" + pDisplay.Start(0));
		OpenSettings("Prikazovalniki", "Nastavitve prikazovalnika");
		Choose(CPageDisplays.Instance.m_pConnectionType, "USB");
		Choose(CPageDisplays.Instance.m_pPort, "USB4660-22136");
		Choose(CPageDisplays.Instance.m_pUsbChipset, "FTDI");
		Choose(CPageDisplays.Instance.m_pBaudRate, "19200");
		Assert.True(Host.Tap("Uvoz sekvenc"));
		Assert.True(Host.Tap("Display.xml"));
		Host.Tap("Potrdi");
		Assert.Contains("<init>              {27}{64}{12}", Host.Screen());
		int iTransfers = ActivityHost.UsbControlTransfers.Length;
		Assert.True(Host.Tap("Izvedi test"));
		Wait(() => pDisplay.Text.Length >= 43);
		Assert.Equal("{27}@{12}Levo           Desnosdccz          SDCCZ", pDisplay.Text);
		// FTDI: reset, 19200 baud (divisor 156.25 = 0x809C), 8N1.
		Assert.Equal(new[] { "40 00 00 00 00 00 00 00", "40 03 9C 80 00 00 00 00", "40 04 08 00 00 00 00 00" }, ActivityHost.UsbControlTransfers.Skip(iTransfers).Select(a => BitConverter.ToString(a).Replace('-', ' ')));
		Host.Tap("Potrdi");
		Assert.Equal("Display.xml", COptions.m_pOptions["Options"]["Display"].GetAttribute("sCommandsFilename"));
		Assert.True(File.Exists(CMobile.MOBILE_DISPLAYFILE));
	}

	[Fact]
	public void UsbChipsets_SendTheirSerialSetUp()
	{
		Environment.SetEnvironmentVariable("ANDROID_USB", Environment.GetEnvironmentVariable("ANDROID_USB") + ",1-2=127.0.0.1:1");
		var pManager = (Android.Hardware.Usb.UsbManager)global::Application.Context.GetSystemService(Android.Content.Context.UsbService);
		var pDevice = pManager.DeviceList.Values.First(p => p.VendorId == 1 && p.ProductId == 2);
		var pConnection = pManager.OpenDevice(pDevice);
		Func<Action, string[]> Transfers = pAction =>
		{
			int i = ActivityHost.UsbControlTransfers.Length;
			pAction();
			return ActivityHost.UsbControlTransfers.Skip(i).Select(a => BitConverter.ToString(a).Replace('-', ' ')).ToArray();
		};
		// 9600 baud divides 3 MHz by 312.5, 38400 by 78.125, 115200 by 26.
		Assert.Equal("40 03 38 41 00 00 00 00", Transfers(() => CUsb.CFtdi.Initialize(pConnection, 9600))[1]);
		Assert.Equal("40 03 4E C0 00 00 00 00", Transfers(() => CUsb.CFtdi.Initialize(pConnection, 38400))[1]);
		Assert.Equal("40 03 1A 00 00 00 00 00", Transfers(() => CUsb.CFtdi.Initialize(pConnection, 115200))[1]);
		// CDC/ACM: SET_LINE_CODING 115200 8N1, then DTR and RTS; the endpoint stays on a device without a CDC data interface.
		var pEndPoint = pDevice.GetInterface(0).GetEndpoint(0);
		Assert.Equal(new[] { "21 20 00 00 00 00 07 00 00 C2 01 00 00 00 08", "21 22 03 00 00 00 00 00" }, Transfers(() => CUsb.CCdcAcm.Initialize(pDevice, pConnection, ref pEndPoint, 115200)));
		Assert.NotNull(pEndPoint);
		// PL2303: the vendor start-up (reads C0, writes 40) ending with 2 = 0x44, then the same line coding at 9600.
		string[] aProlific = Transfers(() => CUsb.CProlific2303.Initialize(pDevice, pConnection, 9600));
		Assert.Equal(13, aProlific.Length);
		Assert.Equal("C0 01 84 84 00 00 01 00", aProlific[0]);
		Assert.Equal("40 01 02 00 44 00 00 00", aProlific[10]);
		Assert.Equal("21 20 00 00 00 00 07 00 80 25 00 00 00 00 08", aProlific[11]);
	}

	[Fact]
	public void V3_ScaleSettings_TestReadsTheWeightTheScaleStreams()
	{
		Devices.Scale pScale = new Devices.Scale { Weight = 1.25m };
		string sPort = Bluetooth("00:11:22:33:44:56", pScale.Start(0));
		OpenSettings("Tehtnice", "Nastavitve tehtnice");
		Choose(CPageBalances.Instance.m_pConnectionType, "Bluetooth");
		Choose(CPageBalances.Instance.m_pPort, sPort);
		Assert.True(Host.Tap("Izvedi test"));
		Assert.Contains("Prebrana teža: 1,250 KG", WaitFor("Prebrana teža"));
		Assert.Contains("Nastavitve tehtnice", Host.Screen());
		Host.Tap("V REDU");
	}

	[Fact]
	public void V3_InventoryItemWeighing_ReturnsTheScaleWeightInGrams()
	{
		Devices.Scale pScale = new Devices.Scale { Weight = 0.75m };
		string sPort = Bluetooth("00:11:22:33:44:5A", pScale.Start(0));
		ActivityHost.RunSync(() =>
		{
			System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["Balance"] ?? (System.Xml.XmlElement)COptions.m_pOptions["Options"].AppendChild(COptions.m_pOptions.CreateElement("Balance"));
			pOptions.SetAttribute("iConnectionType", "1");
			pOptions.SetAttribute("sPort", sPort);
		});
		NewInventory();
		Host.Tap("Vpiši barkodo ali šifro");
		Host.Type("777");
		Host.Tap("Potrdi");
		Host.Tap("Da");
		Host.Tap("pWeight");
		Assert.True(Host.Tap("pWeightBrutto"));
		Assert.Contains("Branje teže artikla s tehtnice", Host.Screen());
		Assert.Contains("CButton: 750", WaitFor("CButton: 750"));
		Assert.Contains("Dodaj inventurni artikel", Host.Screen());
	}

	static List<BalanceEventArgs> Weigh(CBalance pBalance, string sPort, ValueType iMin, ValueType iRound)
	{
		List<BalanceEventArgs> aEvents = new List<BalanceEventArgs>();
		pBalance.Response += (p, e) => { lock (aEvents) aEvents.Add(e); };
		pBalance.GetWeight(BalanceType.Digi, sPort, false, false, BalanceFormat.MT_SICS, iMin, null, iRound, false);
		return aEvents;
	}

	static bool Has(List<BalanceEventArgs> aEvents, string sMessage)
	{
		lock (aEvents) return aEvents.Exists(e => e.m_sMessage == sMessage);
	}

	[Fact]
	public void Scale_WaitsForAStableFrame_ThenRoundsTheWeight()
	{
		Devices.Scale pScale = new Devices.Scale { Weight = 2.35m, Status = 0x40 };
		List<BalanceEventArgs> aEvents = Weigh(new CBalance(), Bluetooth("00:11:22:33:44:57", pScale.Start(0)), 1m, 1);
		Wait(() => Has(aEvents, "Čakam na stabilno stanje tehtnice."));
		// Another device's reader (a printer's status reader) started and stopped meanwhile leaves the scale's reading.
		System.Net.Sockets.TcpListener pOther = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		pOther.Start();
		using (System.Net.Sockets.TcpClient pClient = new System.Net.Sockets.TcpClient("127.0.0.1", ((System.Net.IPEndPoint)pOther.LocalEndpoint).Port))
			new CStreamReader(pClient.GetStream()).Die();
		pOther.Stop();
		Thread.Sleep(1500);
		lock (aEvents) Assert.DoesNotContain(aEvents, e => e.m_iStatus == BalanceStatus.Successful);
		pScale.Status = 0x42;
		Wait(() => { lock (aEvents) return aEvents.Exists(e => e.m_iStatus == BalanceStatus.Successful); });
		BalanceEventArgs pResult = aEvents.Last();
		Assert.Equal(2.4m, pResult.m_iWeight);
		Assert.Equal(BalanceUnit.KG, pResult.m_iUnit);
	}

	[Fact]
	public void Scale_OverflowAndUnderMinimumAreReported_CancelEndsTheWeighing()
	{
		Devices.Scale pScale = new Devices.Scale { Weight = 0.5m, Status = 0x4A };
		CBalance pBalance = new CBalance();
		List<BalanceEventArgs> aEvents = Weigh(pBalance, Bluetooth("00:11:22:33:44:58", pScale.Start(0)), 1m, null);
		Wait(() => Has(aEvents, "Teža na tehtnici je prevelika."));
		pScale.Status = 0x42;
		Wait(() => Has(aEvents, "Teža na tehtnici je premajhna."));
		pBalance.Die();
		Wait(() => { lock (aEvents) return aEvents.Last().m_iStatus == BalanceStatus.Aborted; });
		lock (aEvents) Assert.DoesNotContain(aEvents, e => e.m_iStatus == BalanceStatus.Successful);
	}

	[Fact]
	public void Scale_ThatDoesNotAnswer_EndsInTheConnectionError()
	{
		System.Net.Sockets.TcpListener pClosed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		pClosed.Start();
		string sPort = Bluetooth("00:11:22:33:44:59", ((System.Net.IPEndPoint)pClosed.LocalEndpoint).Port);
		pClosed.Stop();
		OpenSettings("Tehtnice", "Nastavitve tehtnice");
		Choose(CPageBalances.Instance.m_pConnectionType, "Bluetooth");
		Choose(CPageBalances.Instance.m_pPort, sPort);
		Assert.True(Host.Tap("Izvedi test"));
		Assert.Contains("Napaka pri povezavi na tehtnico.", WaitFor("Napaka pri povezavi na tehtnico.", 40));
		Host.Tap("Prekliči");
		Assert.Contains("Nastavitve tehtnice", WaitFor("Nastavitve tehtnice"));
	}
}
