using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Printer;
using Xunit;

public class PrintTests
{
	static readonly int s_iPrinter;

	static PrintTests()
	{
		App.Start();
		s_iPrinter = PrinterDevice.Start(0);
		string sDownloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
		Directory.CreateDirectory(sDownloads);
		File.Copy(Path.Combine(AppContext.BaseDirectory, "EscPos.xml"), sDownloads + "/EscPos.xml", true);
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"abc\"/>");
		App.Registry("User.xml", "<User iUser=\"1\" sUsername=\"ana\" sPassword=\"1234\" sTitle=\"Ana\"/><User iUser=\"3\" sUsername=\"pia\" sPassword=\"1111\" sTitle=\"Pia\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
	}

	/// <summary>Logs in and opens the printer settings from the main page's settings menu.</summary>
	static void OpenPrinters()
	{
		App.ToLogin();
		Host.Tap("Pia");
		Host.Type("1111");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Assert.True(Host.Tap("Nastavitve"));
		Assert.True(Host.Tap("Tiskalniki"));
		Assert.Contains("Nastavitve tiskalnika", Host.Screen());
	}

	/// <summary>Chooses the network connection and types the printer's address.</summary>
	static void SetNetworkPrinter(string sAddress)
	{
		Host.Tap("iConnectionType");
		Assert.True(Host.Pick("Mreža"));
		Host.Tap("sAddress");
		for (int i = (CPagePrinters.Instance.m_pAddress.Text ?? "").Length; i > 0; i--) Host.Key("Del");
		Host.Type(sAddress);
		Host.Tap("Potrdi");
	}

	/// <summary>Imports the printer stand-in's command file from the Downloads folder.</summary>
	static void ImportCommands()
	{
		Assert.True(Host.Tap("Uvoz sekvenc"));
		Assert.True(Host.Tap("EscPos.xml"));
		Host.Tap("Potrdi");
	}

	static byte[] WaitForJob(int iPort, int iJobs)
	{
		for (int i = 0; i < 100 && PrinterDevice.Jobs(iPort).Length <= iJobs; i++) Thread.Sleep(100);
		Assert.True(PrinterDevice.Jobs(iPort).Length > iJobs, "nothing was printed");
		return PrinterDevice.Jobs(iPort).Last();
	}

	static bool Contains(byte[] aJob, string sText)
	{
		byte[] aBytes = Encoding.UTF8.GetBytes(sText);
		for (int i = 0; i + aBytes.Length <= aJob.Length; i++)
			if (aJob.Skip(i).Take(aBytes.Length).SequenceEqual(aBytes)) return true;
		return false;
	}

	[Fact]
	public void NetworkPrinter_ImportedCommands_TestPrintReachesPrinterWithCommandBytes()
	{
		OpenPrinters();
		SetNetworkPrinter("127.0.0.1:" + s_iPrinter);
		ImportCommands();
		string sScreen = Host.Screen();
		Assert.Contains("init                {27}{64}", sScreen);
		Assert.Contains("EscPos.xml", sScreen);

		int iJobs = PrinterDevice.Jobs(s_iPrinter).Length;
		Assert.True(Host.Tap("Izvedi test"));
		byte[] aJob = WaitForJob(s_iPrinter, iJobs);
		string sJob = PrinterDevice.Text(aJob);
		// Status request, <init> (ESC @), <center> (ESC a 1), <cr><lf>, <b> (ESC E 1), <cut> (GS V 66 0).
		Assert.StartsWith("{16}{4}{1}{27}@", sJob);
		Assert.Contains("{27}a{1}Sredina{13}\n", sJob);
		Assert.Contains("{27}E{1}", sJob);
		Assert.EndsWith("{29}VB{0}{16}{4}{1}", sJob);
		Assert.Contains("Test tiskalnika", sJob);
		Assert.DoesNotContain("<", sJob);
		Assert.True(Contains(aJob, "ČĆŽŠĐ"));
	}

	[Fact]
	public void PrinterNotListening_TestPrintShowsConnectionError()
	{
		OpenPrinters();
		System.Net.Sockets.TcpListener pFree = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		pFree.Start();
		int iPort = ((System.Net.IPEndPoint)pFree.LocalEndpoint).Port;
		pFree.Stop();
		SetNetworkPrinter("127.0.0.1:" + iPort);
		Host.Tap("Izvedi test");
		string sScreen = "";
		for (int i = 0; i < 50 && !sScreen.Contains("Napaka pri povezavi na tiskalnik."); i++) { Thread.Sleep(100); sScreen = Host.Screen(); }
		Assert.Contains("Napaka pri povezavi na tiskalnik.", sScreen);
		Host.Tap("V REDU");

		// No printer: the test ends with its message, and the wait window goes with it.
		Host.Tap("iConnectionType");
		Assert.True(Host.Pick("Ni na voljo"));
		Host.Tap("Izvedi test");
		for (int i = 0; i < 50 && !sScreen.Contains("Tiskalnik ni na voljo."); i++) { Thread.Sleep(100); sScreen = Host.Screen(); }
		Host.Tap("V REDU");
		Assert.DoesNotContain("Prosim počakajte", Host.Screen());
	}

	/// <summary>A receipt as the cashier saves it: two rows at 9,5 %, paid in cash, fiscally verified.</summary>
	const string RECEIPT = "<Packet><Document iComputer=\"1\" iSequence=\"901\" iCashier=\"7\" iUser=\"3\" iType=\"1\" iDocument=\"5\" sDocument=\"PP1-1-5\" iOffice=\"1\" iCompany=\"1\" pCreated=\"2026-12-14T10:30:00\" iTotalNett=\"4.39\" iOutputTaxTotal=\"0.41\" iTotal=\"4.80\" iPayment=\"5.00\" iPayback=\"0.20\" sZOI=\"a7e5f55e1dbb48b799268e1a6d8618a3\" sEOR=\"eb1b1ae7-4f5b-4d46-9a4a-1b0d0a7c4b2e\">" +
		"<Row iItem=\"1\" sTitle=\"Kava\" sUnit=\"KOS\" iAmount=\"2\" iOriginalValue=\"1.50\" iDiscount=\"0\" iOutputTaxPercent=\"9.5\" iOutputTaxTotal=\"0.26\" iTotalNett=\"2.74\" iTotal=\"3.00\"/>" +
		"<Row iItem=\"2\" sTitle=\"Čaj\" sUnit=\"KOS\" iAmount=\"1\" iOriginalValue=\"2.00\" iDiscount=\"10\" iDiscountTotal=\"0.20\" iOutputTaxPercent=\"9.5\" iOutputTaxTotal=\"0.15\" iTotalNett=\"1.65\" iTotal=\"1.80\"/>" +
		"<Payment iPayment=\"1\" sTitle=\"Gotovina\" iAmount=\"5.00\"/></Document></Packet>";

	[Fact]
	public void SavedReceipt_PrintsOnBluetoothPrinter_RowsTotalsTaxesAndDitheredLogo()
	{
		int iPort = PrinterDevice.Start(0);
		Environment.SetEnvironmentVariable("ANDROID_BLUETOOTH", Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH") + ",00:11:22:33:44:55=127.0.0.1:" + iPort);
		App.Registry("Company.xml", "<Company iCompany=\"1\" sTitle=\"Primer d.o.o.\" sTaxNumber=\"12345678\" sAddress=\"Glavna ulica 1\" sPostNumber=\"1000\" sCity=\"Ljubljana\"/>");
		App.Registry("Office.xml", "<Office iOffice=\"1\" iCompany=\"1\" sTitle=\"Poslovalnica Center\" sModulesPacket=\"TS_Office_Fentavio1\"/>");
		App.Registry("Cashier.xml", "<Cashier iCashier=\"7\" iComputer=\"1\" iOffice=\"1\" iCompany=\"1\" sTitle=\"Blagajna 7\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
		OpenPrinters();
		Host.Tap("iConnectionType");
		Assert.True(Host.Pick("Bluetooth"));
		Host.Tap("sPort");
		Assert.True(Host.Pick("BT00:11:22:33:44:55"));
		ImportCommands();
		Host.Tap("Potrdi");
		Assert.Equal("BT00:11:22:33:44:55", CMobile.m_pPrinter.m_sTitle);

		CFunctions.TDocumentInfo pInfo = new CFunctions.TDocumentInfo { m_iComputer = 1, m_iSequence = 901 };
		Directory.CreateDirectory(Path.GetDirectoryName(pInfo.m_sRootDocumentFile));
		File.WriteAllText(pInfo.m_sRootDocumentFile, RECEIPT);
		CCommunicationDocument pDocument = new CCommunicationDocument();
		CXml.Load(pDocument, pInfo.m_sRealDocumentFile);
		StringBuilder pOutput = new StringBuilder();
		string sName = null;
		CDocument.GetDocumentString(pDocument, null, CMobile.m_pPrinter, pOutput, ref sName, null);
		Assert.Equal("Račun PP1-1-5", sName);
		Assert.True(QuareTra.CPagePrintPreview.Print(CMobile.m_pPrinter, pOutput, 1, sName, null, true));

		byte[] aJob = PrinterDevice.Jobs(iPort).Last();
		string sText = Encoding.UTF8.GetString(aJob);
		foreach (string sLine in new[] { "Primer d.o.o.", "ID za DDV: SI12345678", @"\| +Račun PP1-1-5 +\|", "Prodajalec: +Pia", "Kava", "  2 KOS x 1,50 +3,00", "Čaj", "  Popust 10 % +-0,20",
			"SKUPAJ EUR +4,80", "Gotovina +5,00", "Vračilo +0,20", "9,5 +4,39 +0,41", "a7e5f55e1dbb48b799268e1a6d8618a3" })
			Assert.Matches(sLine + "\r\n", sText);
		string sJob = PrinterDevice.Text(aJob);
		// The logo: <label> (ESC a 1), <image> (GS v 0 0), 1 byte by 1 dot, white.
		Assert.Contains("{27}a{1}{29}v0{0}{1}{0}{1}{0}{0}", sJob);
		Assert.Contains("{29}VB{0}", sJob);
		Assert.DoesNotContain("<", sJob);
	}
}
