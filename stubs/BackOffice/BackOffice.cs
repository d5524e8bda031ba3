// Stand-in for the back-office server that the point-of-sale program syncs with (the real server
// can't be had here). It listens on 127.0.0.1 only and computes its answers from what it is sent,
// from its own registry sample (Data/, copied beside the program as BackOffice.Data/) and from
// what the devices uploaded (its store: $BACKOFFICE_STORE, default <temp>/backoffice-store-<port>).
//
// Start: BackOffice.BackOfficeServer.Start(port) in-process (port 0 = any free port; returns the port), or
// `dotnet run --project stubs/BackOffice [port]` (default $BACKOFFICE_PORT or 18080).
//
// Protocol: each request is an HTTP POST of an XML <Packet sType="..." sTransactionId="..."
// [sSession="..."] .../> (the body may be chunked and gzip-encoded); the answer is
// <Packet iResult="1" .../> on success or <Packet iResult="2" sMessage="..."/> with the reason.
// A transaction id that came before gets the answer it got then, and the work is not done again.
//   Login        sUsername sPassword bComputer [sProxyAppKey]  -> sSession (device account: Computer.xml
//                @sComputerUsername/@sComputerPassword; service account: Service.xml)
//   ActivatePin  sPin                     -> iComputer sComputerUsername sComputerPassword
//   Registry     iSyncType (session)      -> <File sName="User.xml"><Packet>rows</Packet></File>... or
//                                            <File sName="data/x/y.bin" aData="base64"/> (table m_pFiles)
//   Document     iComputer iSequence sName aData (session)       -> stored once per computer/sequence
//   Inventory    sName aData (session)    -> stored by its name
//   ChangedLog   sName aData (session)    -> appended to the device's log
//   GetSync      (device session)         -> iComputer iLastSequence of the stored documents
//   SyncCheck    pFromDate, <Document iComputer iSequence/>... -> <Missing iComputer iSequence/>...
//
// A GET (a download, Downloads.cs) goes to OnGet(HttpListenerContext).
//
// Adding a handler (other areas, in their own file): write `partial class BackOfficeServer` (namespace
// BackOffice) with a
// method `void On<Type>(XmlElement pRequest, XmlElement pAnswer)`; the message with that sType
// reaches it. It sets the answer's attributes and children, or throws an Exception whose message
// the device gets. Session() / Computer() give the caller's session or refuse it; Load(file) and
// Rows(file) read the data files; m_sStore is where uploads go.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

namespace BackOffice;

public partial class BackOfficeServer
{
	/// <summary>A logged-in account: a device's (with its computer) or the service account.</summary>
	public class TSession
	{
		public string m_sUsername;
		public int? m_iComputer;
	}

	/// <summary>The registry files that each sync type bit names, as the device stores them; a folder sends its files' bytes.</summary>
	public static readonly Dictionary<long, string[]> m_pFiles = new Dictionary<long, string[]>
	{
		{ 0x10, new[] { "Computer.xml" } }, { 0x20, new[] { "Regions.xml" } }, { 0x40, new[] { "User.xml" } },
		{ 0x80, new[] { "Cashier.xml" } }, { 0x100, new[] { "Office.xml" } }, { 0x200, new[] { "Company.xml" } },
		{ 0x400, new[] { "TouchKey.xml", "MKeypad.xml", "MKeybSI.xml", "MKeybluSI.xml" } }, { 0x800, new[] { "PriceAct.xml" } },
		{ 0x1000, new[] { "Taxes.xml" } }, { 0x2000, new[] { "Units.xml" } }, { 0x4000, new[] { "Item.xml" } },
		{ 0x8000, new[] { "ItemData.xml" } }, { 0x10000, new[] { "Barcodes.xml" } }, { 0x20000, new[] { "Payment.xml" } },
		{ 0x40000, new[] { "Partners.xml" } }, { 0x80000, new[] { "Country.xml" } }, { 0x100000, new[] { "Settings.xml" } },
		{ 0x200000, new[] { "Data.xml" } }, { 0x400000, new[] { "Storage.xml" } }, { 0x800000, new[] { "TaxClaus.xml" } },
		{ 0x1000000, new[] { "PartnersCostCenters.xml" } }, { 0x2000000, new[] { "FursOffc.xml" } },
		{ 0x20000000, new[] { "data/inventoryitems" } }, { 0x40000000, new[] { "BuyerStat.xml" } },
		{ 0x80000000, new[] { "BuyerStVa.xml" } }, { 0x100000000, new[] { "data/inventorystorages" } },
	};

	public readonly string m_sData = Path.Combine(AppContext.BaseDirectory, "BackOffice.Data");
	public readonly string m_sStore;
	/// <summary>The session of the message in hand (messages are handled one at a time).</summary>
	public TSession m_pSession;
	readonly Dictionary<string, TSession> m_pSessions = new Dictionary<string, TSession>();
	readonly Dictionary<string, string> m_pAnswers = new Dictionary<string, string>();
	HttpListener m_pListener;

	BackOfficeServer(int iPort)
	{
		m_sStore = Store(iPort);
	}

	public static int Main(string[] aArguments)
	{
		int iPort = Start(aArguments.Length > 0 ? int.Parse(aArguments[0]) : DefaultPort());
		Console.WriteLine("Back office stand-in on http://127.0.0.1:" + iPort + "/ (store " + Store(iPort) + ")");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	public static int DefaultPort()
	{
		return int.Parse(Environment.GetEnvironmentVariable("BACKOFFICE_PORT") ?? "18080");
	}

	/// <summary>Where the server on that port keeps what the devices uploaded.</summary>
	public static string Store(int iPort)
	{
		return Environment.GetEnvironmentVariable("BACKOFFICE_STORE") ?? Path.Combine(Path.GetTempPath(), "backoffice-store-" + iPort);
	}

	/// <summary>Starts a server on 127.0.0.1 at that port (0: any free one) and returns the port.</summary>
	public static int Start(int iPort)
	{
		if (iPort == 0)
		{
			TcpListener pFree = new TcpListener(IPAddress.Loopback, 0);
			pFree.Start();
			iPort = ((IPEndPoint)pFree.LocalEndpoint).Port;
			pFree.Stop();
		}
		BackOfficeServer pServer = new BackOfficeServer(iPort);
		pServer.m_pListener = new HttpListener();
		pServer.m_pListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
		pServer.m_pListener.Start();
		new Thread(pServer.Run) { IsBackground = true, Name = "BackOffice" }.Start();
		return iPort;
	}

	void Run()
	{
		while (m_pListener.IsListening)
		{
			HttpListenerContext pContext = m_pListener.GetContext();
			try
			{
				if (pContext.Request.HttpMethod == "GET") { OnGet(pContext); continue; }
				Stream pInput = pContext.Request.InputStream;
				if ((pContext.Request.Headers["Content-Encoding"] ?? "").Contains("gzip")) pInput = new GZipStream(pInput, CompressionMode.Decompress);
				XmlDocument pRequest = new XmlDocument { XmlResolver = null };
				pRequest.Load(pInput);
				byte[] aAnswer = Encoding.UTF8.GetBytes(Handle(pRequest.DocumentElement));

				HttpListenerResponse pResponse = pContext.Response;
				pResponse.ContentType = "text/xml; charset=utf-8";
				pResponse.SendChunked = true;
				Stream pOutput = pResponse.OutputStream;
				if ((pContext.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip"))
				{
					pResponse.AddHeader("Content-Encoding", "gzip");
					pOutput = new GZipStream(pOutput, CompressionMode.Compress);
				}
				pOutput.Write(aAnswer, 0, aAnswer.Length);
				pOutput.Close();
				pResponse.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("BackOffice: " + e.Message);
				try { pContext.Response.Abort(); } catch (Exception) { }
			}
		}
	}

	/// <summary>One message: its handler's answer, or the answer its transaction id got before.</summary>
	public string Handle(XmlElement pRequest)
	{
		string sTransactionId = pRequest.GetAttribute("sTransactionId");
		if (sTransactionId != "" && m_pAnswers.TryGetValue(sTransactionId, out string sGiven)) return sGiven;
		XmlDocument pDocument = new XmlDocument();
		XmlElement pAnswer = (XmlElement)pDocument.AppendChild(pDocument.CreateElement("Packet"));
		try
		{
			m_pSessions.TryGetValue(pRequest.GetAttribute("sSession"), out m_pSession);
			MethodInfo pHandler = GetType().GetMethod("On" + pRequest.GetAttribute("sType"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (pHandler == null) throw new Exception("Neznana zahteva [" + pRequest.GetAttribute("sType") + "].");
			pHandler.Invoke(this, new object[] { pRequest, pAnswer });
			pAnswer.SetAttribute("iResult", "1");
		}
		catch (Exception e)
		{
			pAnswer.RemoveAll();
			pAnswer.SetAttribute("iResult", "2");
			pAnswer.SetAttribute("sMessage", (e is TargetInvocationException ? e.InnerException : e).Message);
		}
		string sAnswer = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + pDocument.OuterXml;
		if (sTransactionId != "") m_pAnswers[sTransactionId] = sAnswer;
		return sAnswer;
	}

	public TSession Session()
	{
		if (m_pSession == null) throw new Exception("Seja ni veljavna. Prijavite se ponovno.");
		return m_pSession;
	}

	/// <summary>The computer of the device's session; other sessions are refused.</summary>
	public int Computer()
	{
		return Session().m_iComputer ?? throw new Exception("Zahteva je mogoča le s prijavo naprave.");
	}

	/// <summary>A data file, as the registry editors left it in the store (Registry.cs) or else the sample (an empty Packet when there is none).</summary>
	public XmlDocument Load(string sFile)
	{
		XmlDocument pDocument = new XmlDocument();
		if (File.Exists(Path.Combine(m_sStore, "registry", sFile))) pDocument.Load(Path.Combine(m_sStore, "registry", sFile));
		else if (File.Exists(Path.Combine(m_sData, sFile))) pDocument.Load(Path.Combine(m_sData, sFile));
		else pDocument.AppendChild(pDocument.CreateElement("Packet"));
		return pDocument;
	}

	public IEnumerable<XmlElement> Rows(string sFile)
	{
		return Load(sFile).DocumentElement.ChildNodes.OfType<XmlElement>();
	}

	void OnLogin(XmlElement pRequest, XmlElement pAnswer)
	{
		string sUsername = pRequest.GetAttribute("sUsername");
		string sPassword = pRequest.GetAttribute("sPassword");
		bool bComputer = pRequest.GetAttribute("bComputer") == "1";
		XmlElement pAccount = bComputer
			? Rows("Computer.xml").FirstOrDefault(p => p.GetAttribute("sComputerUsername") == sUsername && p.GetAttribute("sComputerPassword") == sPassword)
			: Rows("Service.xml").FirstOrDefault(p => p.GetAttribute("sUsername") == sUsername && p.GetAttribute("sPassword") == sPassword);
		if (pAccount == null || sUsername == "") throw new Exception("Napačno uporabniško ime ali geslo.");
		string sSession = Guid.NewGuid().ToString("N");
		m_pSessions[sSession] = new TSession { m_sUsername = sUsername, m_iComputer = bComputer ? int.Parse(pAccount.GetAttribute("iComputer")) : null };
		pAnswer.SetAttribute("sSession", sSession);
	}

	void OnActivatePin(XmlElement pRequest, XmlElement pAnswer)
	{
		string sPin = pRequest.GetAttribute("sPin").Trim();
		XmlElement pComputer = Rows("Computer.xml").FirstOrDefault(p => p.GetAttribute("sPin") != "" && string.Equals(p.GetAttribute("sPin"), sPin, StringComparison.OrdinalIgnoreCase));
		if (pComputer == null) throw new Exception("PIN " + sPin + " ne pripada nobeni napravi.");
		foreach (string sAttribute in new[] { "iComputer", "sComputerUsername", "sComputerPassword" }) pAnswer.SetAttribute(sAttribute, pComputer.GetAttribute(sAttribute));
	}

	void OnRegistry(XmlElement pRequest, XmlElement pAnswer)
	{
		TSession pSession = Session();
		long iSyncType = long.Parse(pRequest.GetAttribute("iSyncType"));
		foreach (string sName in m_pFiles.Where(p => (iSyncType & p.Key) != 0).SelectMany(p => p.Value))
		{
			string sPath = Path.Combine(m_sData, sName);
			if (Directory.Exists(sPath))
			{
				foreach (string sFile in Directory.GetFiles(sPath))
					AddFile(pAnswer, sName + "/" + Path.GetFileName(sFile)).SetAttribute("aData", Convert.ToBase64String(File.ReadAllBytes(sFile)));
				continue;
			}
			if (!File.Exists(sPath)) continue;
			XmlElement pPacket = (XmlElement)pAnswer.OwnerDocument.ImportNode(Load(sName).DocumentElement, true);
			if (sName == "Computer.xml")
			{
				// The device gets its own computer only, and not its account.
				foreach (XmlElement pRow in pPacket.ChildNodes.OfType<XmlElement>().ToList())
				{
					if (pRow.GetAttribute("iComputer") != pSession.m_iComputer?.ToString()) pPacket.RemoveChild(pRow);
					pRow.RemoveAttribute("sComputerUsername");
					pRow.RemoveAttribute("sComputerPassword");
				}
			}
			AddFile(pAnswer, sName).AppendChild(pPacket);
		}
	}

	static XmlElement AddFile(XmlElement pAnswer, string sName)
	{
		XmlElement pFile = (XmlElement)pAnswer.AppendChild(pAnswer.OwnerDocument.CreateElement("File"));
		pFile.SetAttribute("sName", sName);
		return pFile;
	}

	public string DocumentFile(int iComputer, int iSequence)
	{
		return Path.Combine(m_sStore, "document", iComputer.ToString(), string.Format("{0}.{1:00000000}.xml", iComputer, iSequence));
	}

	/// <summary>A device's document, kept once: a document it has already is not stored again.</summary>
	void OnDocument(XmlElement pRequest, XmlElement pAnswer)
	{
		Session();
		string sFile = DocumentFile(int.Parse(pRequest.GetAttribute("iComputer")), int.Parse(pRequest.GetAttribute("iSequence")));
		pAnswer.SetAttribute("bStored", File.Exists(sFile) ? "0" : "1");
		if (File.Exists(sFile)) return;
		Directory.CreateDirectory(Path.GetDirectoryName(sFile));
		File.WriteAllBytes(sFile, Convert.FromBase64String(pRequest.GetAttribute("aData")));
	}

	void OnInventory(XmlElement pRequest, XmlElement pAnswer)
	{
		Session();
		Directory.CreateDirectory(Path.Combine(m_sStore, "inventory"));
		File.WriteAllBytes(Path.Combine(m_sStore, "inventory", Path.GetFileName(pRequest.GetAttribute("sName"))), Convert.FromBase64String(pRequest.GetAttribute("aData")));
	}

	void OnChangedLog(XmlElement pRequest, XmlElement pAnswer)
	{
		string sFile = Path.Combine(m_sStore, "log", (Session().m_iComputer?.ToString() ?? m_pSession.m_sUsername) + ".txt");
		Directory.CreateDirectory(Path.GetDirectoryName(sFile));
		using (FileStream pFile = new FileStream(sFile, FileMode.Append)) pFile.Write(Convert.FromBase64String(pRequest.GetAttribute("aData")));
	}

	void OnGetSync(XmlElement pRequest, XmlElement pAnswer)
	{
		int iComputer = Computer();
		string sFolder = Path.GetDirectoryName(DocumentFile(iComputer, 0));
		int iLastSequence = !Directory.Exists(sFolder) ? 0 : Directory.GetFiles(sFolder, "*.xml").Select(s => int.Parse(Path.GetFileName(s).Split('.')[1])).DefaultIfEmpty(0).Max();
		pAnswer.SetAttribute("iComputer", iComputer.ToString());
		pAnswer.SetAttribute("iLastSequence", iLastSequence.ToString());
	}

	/// <summary>The documents of the list that the server lacks.</summary>
	void OnSyncCheck(XmlElement pRequest, XmlElement pAnswer)
	{
		Session();
		foreach (XmlElement pDocument in pRequest.ChildNodes.OfType<XmlElement>())
		{
			if (File.Exists(DocumentFile(int.Parse(pDocument.GetAttribute("iComputer")), int.Parse(pDocument.GetAttribute("iSequence"))))) continue;
			XmlElement pMissing = (XmlElement)pAnswer.AppendChild(pAnswer.OwnerDocument.CreateElement("Missing"));
			pMissing.SetAttribute("iComputer", pDocument.GetAttribute("iComputer"));
			pMissing.SetAttribute("iSequence", pDocument.GetAttribute("iSequence"));
		}
	}
}
