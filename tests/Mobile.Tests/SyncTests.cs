using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Android.App;
using Xunit;

public class SyncTests : IDisposable
{
	static readonly string s_sAddress;
	static readonly string s_sStore;

	static SyncTests()
	{
		App.Start();
		s_sAddress = App.BackOffice();
		s_sStore = BackOffice.BackOfficeServer.Store(new Uri(s_sAddress).Port);
	}

	/// <summary>The service settings: the server's address, and the device's account once it is activated.</summary>
	static void Point(string sAddress, bool bActivated)
	{
		ActivityHost.RunSync(() =>
		{
			XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
			pMobile.SetAttribute("sServiceAddress", sAddress);
			pMobile.SetAttribute("sComputerUsername", bActivated ? "naprava1" : "");
			pMobile.SetAttribute("sComputerPassword", bActivated ? "k7Qx2pLm" : "");
			COptions.SaveOptions();
			CFunctions.m_pSyncServiceSession = null;
		});
	}

	/// <summary>After each test the device no longer syncs by itself.</summary>
	public void Dispose()
	{
		Point("", false);
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	static void Until(Func<bool> pCondition)
	{
		for (int i = 0; i < 200 && !pCondition(); i++) Thread.Sleep(100);
		Assert.True(pCondition());
	}

	static string WaitFor(string sText)
	{
		string sScreen = null;
		Until(() => (sScreen = Host.Screen()).Contains(sText));
		return sScreen;
	}

	static void ToMainPage()
	{
		App.Registry("User.xml", "<User iUser=\"9\" sUsername=\"stari\" sPassword=\"9\" sTitle=\"Stari\"/>");
		App.Registry("Computer.xml", "<Computer iComputer=\"1\" sPin=\"4711\"/>");
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
		App.ToLogin();
		Host.Tap("Stari");
		Host.Type("9");
		Host.Tap("Potrdi");
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
	}

	/// <summary>A document of computer 1 as the cashier leaves it: not synched yet.</summary>
	static CFunctions.TDocumentInfo Document(int iSequence, string sText)
	{
		CFunctions.TDocumentInfo pDocument = new CFunctions.TDocumentInfo { m_iComputer = 1, m_iSequence = iSequence };
		Directory.CreateDirectory(Path.GetDirectoryName(pDocument.m_sRootDocumentFile));
		File.WriteAllText(pDocument.m_sRootDocumentFile + ".new", sText);
		File.Move(pDocument.m_sRootDocumentFile + ".new", pDocument.m_sRootDocumentFile);
		return pDocument;
	}

	static string Stored(int iSequence) => Path.Combine(s_sStore, "document", "1", string.Format("1.{0:00000000}.xml", iSequence));

	static string ClosedAddress()
	{
		TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
		pListener.Start();
		int iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
		pListener.Stop();
		return "http://127.0.0.1:" + iPort + "/";
	}

	[Fact]
	public void PinActivation_DownloadsTheRegistry_UsersAppearAtLogin()
	{
		foreach (string sFile in new[] { "Computer.xml", "User.xml", "Cashier.xml" }) File.Delete(App.Data + "/" + sFile);
		ActivityHost.RunSync(() => CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.All));
		Point(s_sAddress, false);
		App.ToLogin();
		Assert.True(Host.Tap("PIN"));
		Host.Type("4711");
		Host.Tap("Potrdi");
		string sScreen = WaitFor("CButton: Bor Kranjc");
		Assert.Contains("CButton: Ana Novak", sScreen);
		Assert.DoesNotContain("CButton: PIN", sScreen);
		Assert.Equal("naprava1", COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sComputerUsername"));
		// The device gets its own computer only, without its account.
		Assert.Equal(1, (int)CMobile.m_iComputer);
		Assert.Single(CMobile.m_pComputersIndex);
		Assert.DoesNotContain("k7Qx2pLm", File.ReadAllText(App.Data + "/Computer.xml"));
	}

	[Fact]
	public void PinActivation_WrongPinIsRefused()
	{
		Point(s_sAddress, false);
		App.ToLogin();
		Host.Tap("PIN");
		Host.Type("1111");
		Host.Tap("Potrdi");
		string sScreen = WaitFor("Aktivacija naprave ni uspela.");
		Assert.Contains("PIN 1111 ne pripada nobeni napravi.", sScreen);
		Assert.Equal("", COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sComputerUsername"));
	}

	[Fact]
	public void SyncRegistry_FromMainPage_RefreshesTheRegistry()
	{
		Point(s_sAddress, true);
		ToMainPage();
		Assert.True(Host.Tap("Prenos šifrantov"));
		WaitFor("Prenos podatkov je uspešno končan.");
		Assert.True(CMobile.m_pUsersIndex.ContainsKey(2));
		Assert.False(CMobile.m_pUsersIndex.ContainsKey(9));
		Assert.True(CMobile.m_pBarcodesIndex.ContainsKey("3830000000011"));
		Assert.Contains("Bor Kranjc", File.ReadAllText(App.Data + "/User.xml"));
	}

	[Fact]
	public void Sync_ServerUnreachable_ReportsTheConnectionError()
	{
		Point(ClosedAddress(), true);
		ToMainPage();
		Host.Tap("Prenos šifrantov");
		string sScreen = WaitFor("Napaka pri prenosu podatkov.");
		Assert.Contains("Napaka pri povezavi na strežnik.", sScreen);
		Assert.True(CMobile.m_pUsersIndex.ContainsKey(9));
	}

	[Fact]
	public void SyncDocuments_FromMainPage_UploadsAndMovesToSynched()
	{
		Point(s_sAddress, true);
		ToMainPage();
		CFunctions.TDocumentInfo pDocument = Document(900101, "<Document iDocument=\"1\"/>");
		Host.Tap("Prenos dokumentov");
		WaitFor("Prenos podatkov je uspešno končan.");
		Assert.True(pDocument.m_bSynched);
		Assert.Equal("<Document iDocument=\"1\"/>", File.ReadAllText(Stored(900101)));
		Assert.True(File.Exists(App.Data + "/data/document/1.Synched"));
	}

	[Fact]
	public void SyncDocuments_DocumentTheServerHas_IsNotStoredTwice()
	{
		Point(s_sAddress, true);
		ToMainPage();
		CFunctions.TDocumentInfo pDocument = Document(900201, "<Document iDocument=\"2\"/>");
		Host.Tap("Prenos dokumentov");
		WaitFor("Prenos podatkov je uspešno končan.");
		Host.Tap("V REDU");
		// The confirmation got lost: the device sends the document again, changed meanwhile.
		File.Delete(pDocument.m_sSynchedDocumentFile);
		Document(900201, "<Document iDocument=\"2\" iCopy=\"1\"/>");
		Host.Tap("Prenos dokumentov");
		WaitFor("Prenos podatkov je uspešno končan.");
		Assert.True(pDocument.m_bSynched);
		Assert.Equal("<Document iDocument=\"2\"/>", File.ReadAllText(Stored(900201)));
		Assert.Single(Directory.GetFiles(Path.GetDirectoryName(Stored(900201)), "1.00900201*"));
	}

	[Fact]
	public void SyncCheck_FromSettingsMenu_ReportsAndResendsWhatTheServerLacks()
	{
		Point(s_sAddress, true);
		// Synched once, but the server has lost it.
		CFunctions.TDocumentInfo pDocument = Document(900301, "<Document iDocument=\"3\"/>");
		Directory.CreateDirectory(Path.GetDirectoryName(pDocument.m_sSynchedDocumentFile));
		File.Move(pDocument.m_sRootDocumentFile, pDocument.m_sSynchedDocumentFile);
		CIndex.WriteIndexRow(new CIndex.TIndexRow(1, 900301, 1, 3, 1, DateTime.Now, null, false, 9, 1.5m, "3"));
		CIndex.Initialize(CMobile.m_pFileMutex);
		// The service user that CPageLogin.ServiceUserLogin builds (no service secret exists), as the test's own step.
		App.ToLogin();
		ActivityHost.RunSync(() =>
		{
			XmlDocument pXml = new XmlDocument();
			pXml.LoadXml("<User iUser=\"-1\" sUsername=\"" + CCommon.SERVICEUSER_USERNAME + "\" sTitle=\"" + CCommon.SERVICEUSER_TITLE + "\" bServiceUser=\"1\"><Permissions/></User>");
			CMobile.m_pXmlUser = pXml.DocumentElement;
			CWndMobile.SelectPage(CPageMain.Instance);
		});
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Host.Tap("Nastavitve");
		Assert.True(Host.Tap("Preverjanje / sinhronizacije [S]"));
		Host.Tap("Potrdi");
		string sScreen = WaitFor("Preverjanje sinhronizacije je končano.");
		Assert.Contains("Na strežniku manjka dokumentov: ", sScreen);
		Until(() => File.Exists(Stored(900301)));
	}

	[Fact]
	public void BackgroundSync_UploadsByItself_WarnsWhileItCannot()
	{
		Point(ClosedAddress(), true);
		CFunctions.TDocumentInfo pDocument = Document(900401, "<Document iDocument=\"4\"/>");
		Until(() => CSync.m_bSyncWarning);
		Assert.False(pDocument.m_bSynched);
		Point(s_sAddress, true);
		Until(() => pDocument.m_bSynched && !CSync.m_bSyncWarning);
		Assert.True(File.Exists(Stored(900401)));
	}

	[Fact]
	public void HttpClient_ReadsChunkedGzipAnswers_RefusesACutAnswerUnderWarranty()
	{
		MemoryStream pZipped = new MemoryStream();
		using (GZipStream pZip = new GZipStream(pZipped, CompressionMode.Compress, true)) pZip.Write(Encoding.UTF8.GetBytes("<Packet iResult=\"1\"/>"));
		byte[] aZipped = pZipped.ToArray();
		MemoryStream pChunked = new MemoryStream();
		pChunked.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Encoding: gzip\r\nTransfer-Encoding: chunked\r\n\r\n"));
		pChunked.Write(Encoding.ASCII.GetBytes("5\r\n"));
		pChunked.Write(aZipped, 0, 5);
		pChunked.Write(Encoding.ASCII.GetBytes("\r\n" + (aZipped.Length - 5).ToString("x") + "\r\n"));
		pChunked.Write(aZipped, 5, aZipped.Length - 5);
		pChunked.Write(Encoding.ASCII.GetBytes("\r\n0\r\n\r\n"));
		Assert.Equal("<Packet iResult=\"1\"/>", Get(Serve(pChunked.ToArray()), false));

		byte[] aCut = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100\r\n\r\n<Packet");
		Assert.Equal("<Packet", Get(Serve(aCut), false));
		Assert.ThrowsAny<Exception>(() => Get(Serve(aCut), true));
		Assert.Throws<CWebException>(() => Get(ClosedAddress(), false));
	}

	/// <summary>A one-time server that answers the first request with these bytes and closes.</summary>
	static string Serve(byte[] aAnswer)
	{
		TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
		pListener.Start();
		new Thread(() =>
		{
			using (Socket pSocket = pListener.AcceptSocket())
			{
				string sRequest = "";
				byte[] aBuffer = new byte[4096];
				while (!sRequest.Contains("\r\n\r\n")) sRequest += Encoding.ASCII.GetString(aBuffer, 0, pSocket.Receive(aBuffer));
				pSocket.Send(aAnswer);
			}
			pListener.Stop();
		}) { IsBackground = true }.Start();
		return "http://127.0.0.1:" + ((IPEndPoint)pListener.LocalEndpoint).Port + "/";
	}

	static string Get(string sUrl, bool bTransmissionWarranty)
	{
		CHttpWebRequest pRequest = CHttpWebRequest.Create(sUrl);
		pRequest.AcceptGZipEncoding = true;
		pRequest.TransmissionWarranty = bTransmissionWarranty;
		return new StreamReader(pRequest.GetResponse().GetResponseStream()).ReadToEnd();
	}
}
