// Stand-in for the tax-payer register search that the partner editor asks (the real register can't
// be had here). It listens on 127.0.0.1 only and answers from its own small list (TaxPayers.xml,
// beside the program).
//
// Start: Register.RegisterServer.Start(port) in-process (port 0 = any free port; returns the port), or
// `dotnet run --project stubs/Register [port]` (default 20000, the program's default address).
//
// Protocol: an HTTP POST of <Packet sType="Search" sTaxNumber="..." sTitle="..."/> (the body may be
// gzip-encoded) gets <Packet iResult="1"><TaxPayer sTaxNumber sTitle sAddress sPostNumber sCity
// sCountry bTaxPayer/>...</Packet> (text/xml): the tax payer with that tax number, or those whose
// title holds the given text (any case); another request gets iResult="2" with sMessage.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Register;

public static class RegisterServer
{
	public static int Main(string[] aArguments)
	{
		int iPort = Start(aArguments.Length > 0 ? int.Parse(aArguments[0]) : 20000);
		Console.WriteLine("Tax-payer register stand-in on 127.0.0.1:" + iPort);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	/// <summary>Starts the register on 127.0.0.1 at that port (0: any free one) and returns the port.</summary>
	public static int Start(int iPort)
	{
		if (iPort == 0)
		{
			TcpListener pFree = new TcpListener(IPAddress.Loopback, 0);
			pFree.Start();
			iPort = ((IPEndPoint)pFree.LocalEndpoint).Port;
			pFree.Stop();
		}
		HttpListener pListener = new HttpListener();
		pListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
		pListener.Start();
		new Thread(() => Run(pListener)) { IsBackground = true, Name = "Register" }.Start();
		return iPort;
	}

	static void Run(HttpListener pListener)
	{
		while (pListener.IsListening)
		{
			HttpListenerContext pContext = pListener.GetContext();
			try
			{
				Stream pInput = pContext.Request.InputStream;
				if ((pContext.Request.Headers["Content-Encoding"] ?? "").Contains("gzip")) pInput = new GZipStream(pInput, CompressionMode.Decompress);
				XmlDocument pRequest = new XmlDocument { XmlResolver = null };
				pRequest.Load(pInput);
				byte[] aAnswer = Encoding.UTF8.GetBytes(Answer(pRequest.DocumentElement));
				pContext.Response.ContentType = "text/xml; charset=utf-8";
				pContext.Response.OutputStream.Write(aAnswer, 0, aAnswer.Length);
				pContext.Response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Register: " + e.Message);
				try { pContext.Response.Abort(); } catch (Exception) { }
			}
		}
	}

	public static string Answer(XmlElement pRequest)
	{
		XmlDocument pDocument = new XmlDocument();
		XmlElement pAnswer = (XmlElement)pDocument.AppendChild(pDocument.CreateElement("Packet"));
		string sTaxNumber = pRequest.GetAttribute("sTaxNumber").Trim(), sTitle = pRequest.GetAttribute("sTitle").Trim();
		if (pRequest.GetAttribute("sType") != "Search" || (sTaxNumber == "" && sTitle == ""))
		{
			pAnswer.SetAttribute("iResult", "2");
			pAnswer.SetAttribute("sMessage", "Neznana zahteva.");
			return pDocument.OuterXml;
		}
		XmlDocument pTaxPayers = new XmlDocument();
		pTaxPayers.Load(Path.Combine(AppContext.BaseDirectory, "TaxPayers.xml"));
		foreach (XmlElement pTaxPayer in pTaxPayers.DocumentElement.ChildNodes.OfType<XmlElement>())
		{
			if (sTaxNumber != "" ? pTaxPayer.GetAttribute("sTaxNumber") == sTaxNumber : pTaxPayer.GetAttribute("sTitle").Contains(sTitle, StringComparison.OrdinalIgnoreCase))
				pAnswer.AppendChild(pDocument.ImportNode(pTaxPayer, true));
		}
		pAnswer.SetAttribute("iResult", "1");
		return pDocument.OuterXml;
	}
}
