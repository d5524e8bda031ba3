using System;
using System.IO;
using System.Net;

/// <summary>
/// The program's own HTTP client over CSocket, with its own timeouts per phase; the answer comes
/// as a CHttpWebResponse.
/// </summary>
internal class CHttpWebRequest
{
	public static bool m_bDebug;

	public String Method;
	public String ContentType;
	public IWebProxy Proxy;
	public String AcceptLanguage;
	public bool SendChunked;
	public bool SendGZipEncoded;
	public bool AcceptGZipEncoding;
	public bool TransmissionWarranty;
	public String m_sUserAgent;
	public int m_iTimeoutDnsResolve;
	public int m_iTimeoutConnection;
	public int m_iTimeoutSendHeaderAndContent;
	public int m_iTimeoutReceiveOneBuffer;

	public static CHttpWebRequest Create(String sUrl)
	{
		throw new NotImplementedException("area: sync");
	}

	public Stream GetRequestStream()
	{
		throw new NotImplementedException("area: sync");
	}

	public CHttpWebResponse GetResponse()
	{
		throw new NotImplementedException("area: sync");
	}
}
