// Part of the back-office server stand-in (see BackOffice.cs): the downloads. No real app is served:
// every package is a zip made here that says it is a stand-in, and the program's package holds this
// stand-in's own assembly as assemblies/TSMobile.dll, so that its version can be read.
//   Version  (session)                     -> aData: the program package (TSMobileDroid.apk)
//   GET /downloads/<helper app>.apk       -> that package; another name gets 404
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Xml;

namespace BackOffice;

public partial class BackOfficeServer
{
	public static readonly string[] m_aDownloads = { "TeamViewer.QuickSupport.apk", "TeamViewer.QuickSupport.Samsung.apk", "TeamViewer.QuickSupport.LG.apk",
		"TeamViewer.QuickSupport.Lenovo.apk", "TeamViewer.QuickSupport.Huawei.apk", "BarcodeScanner.apk" };

	void OnVersion(XmlElement pRequest, XmlElement pAnswer)
	{
		Session();
		pAnswer.SetAttribute("aData", Convert.ToBase64String(Package("TSMobileDroid.apk")));
	}

	/// <summary>A GET: a helper app's package under /downloads/.</summary>
	void OnGet(HttpListenerContext pContext)
	{
		string sName = pContext.Request.Url.AbsolutePath.StartsWith("/downloads/") ? pContext.Request.Url.AbsolutePath.Substring(11) : "";
		if (!m_aDownloads.Contains(sName))
		{
			pContext.Response.StatusCode = 404;
			pContext.Response.Close();
			return;
		}
		byte[] aData = Package(sName);
		pContext.Response.ContentType = "application/vnd.android.package-archive";
		pContext.Response.OutputStream.Write(aData, 0, aData.Length);
		pContext.Response.Close();
	}

	public static byte[] Package(string sName)
	{
		MemoryStream pStream = new MemoryStream();
		using (ZipArchive pZip = new ZipArchive(pStream, ZipArchiveMode.Create, true))
		{
			// A fixed entry time, so the same package is the same bytes whenever it is made.
			ZipArchiveEntry pEntry = pZip.CreateEntry("README.txt");
			pEntry.LastWriteTime = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
			using (StreamWriter pWriter = new StreamWriter(pEntry.Open()))
				pWriter.Write("Stand-in package " + sName + " of the back-office server stand-in; it installs nothing.");
			if (sName == "TSMobileDroid.apk")
				pZip.CreateEntryFromFile(typeof(BackOfficeServer).Assembly.Location, "assemblies/TSMobile.dll");
		}
		return pStream.ToArray();
	}
}
