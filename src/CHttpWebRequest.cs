using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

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
	/// <summary>
	/// When set, an answer whose body ends before its length or its last chunk is an error;
	/// otherwise the body simply ends there.
	/// </summary>
	public bool TransmissionWarranty;
	public String m_sUserAgent;
	public int m_iTimeoutDnsResolve;
	public int m_iTimeoutConnection;
	public int m_iTimeoutSendHeaderAndContent;
	public int m_iTimeoutReceiveOneBuffer;

	private Uri m_pUri;
	private MemoryStream m_pRequestStream;
	private CSocket m_pSocket;
	private SslStream m_pSslStream;
	private byte[] m_aBuffer = new byte[CCommunication.ReadBufferSize];
	private int m_iOffset;
	private int m_iCount;

	public static CHttpWebRequest Create(String sUrl)
	{
		CHttpWebRequest pRequest = new CHttpWebRequest();
		pRequest.m_pUri = new Uri(sUrl);
		pRequest.Method = "GET";
		return pRequest;
	}

	/// <summary>
	/// The body is kept until GetResponse sends it, so the caller may close the stream.
	/// </summary>
	public Stream GetRequestStream()
	{
		if (m_pRequestStream == null) m_pRequestStream = new MemoryStream();
		return m_pRequestStream;
	}

	/// <summary>
	/// Resolves, connects, sends the header and the body, reads the answer's header; its body is
	/// pumped into the response's sliding stream by a worker thread. Answers from 400 on throw a
	/// CWebException that carries the response.
	/// </summary>
	public CHttpWebResponse GetResponse()
	{
		try
		{
			Task<IPAddress[]> pResolve = Dns.GetHostAddressesAsync(m_pUri.DnsSafeHost);
			if (!pResolve.Wait(Timeout(m_iTimeoutDnsResolve))) throw new CWebException("Timeout resolving " + m_pUri.DnsSafeHost + ".");
			IPAddress pAddress = Array.Find(pResolve.Result, p => p.AddressFamily == AddressFamily.InterNetwork) ?? pResolve.Result[0];

			m_pSocket = new CSocket(pAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			Task pConnect = Task.Run(() => m_pSocket.Connect(new IPEndPoint(pAddress, m_pUri.Port)));
			if (!pConnect.Wait(Timeout(m_iTimeoutConnection))) throw new CWebException("Timeout connecting to " + m_pUri.Authority + ".");
			m_pSocket.m_pSocket.SendTimeout = m_iTimeoutSendHeaderAndContent;
			m_pSocket.m_pSocket.ReceiveTimeout = m_iTimeoutReceiveOneBuffer;
			if (m_pUri.Scheme == "https")
			{
				m_pSslStream = new SslStream(new NetworkStream(m_pSocket.m_pSocket, false));
				m_pSslStream.AuthenticateAsClient(m_pUri.DnsSafeHost);
			}

			byte[] aBody = m_pRequestStream == null ? new byte[0] : m_pRequestStream.ToArray();
			if (SendGZipEncoded && aBody.Length > 0)
			{
				MemoryStream pCompressed = new MemoryStream();
				using (GZipStream pZip = new GZipStream(pCompressed, CompressionMode.Compress, true)) pZip.Write(aBody, 0, aBody.Length);
				aBody = pCompressed.ToArray();
			}

			StringBuilder pHeader = new StringBuilder();
			pHeader.Append(Method + " " + m_pUri.PathAndQuery + " HTTP/1.1\r\nHost: " + m_pUri.Authority + "\r\nConnection: close\r\n");
			if (ContentType != null) pHeader.Append("Content-Type: " + ContentType + "\r\n");
			if (AcceptLanguage != null) pHeader.Append("Accept-Language: " + AcceptLanguage + "\r\n");
			if (m_sUserAgent != null) pHeader.Append("User-Agent: " + m_sUserAgent + "\r\n");
			if (AcceptGZipEncoding) pHeader.Append("Accept-Encoding: gzip, deflate\r\n");
			if (SendGZipEncoded && aBody.Length > 0) pHeader.Append("Content-Encoding: gzip\r\n");
			bool bChunked = SendChunked && m_pRequestStream != null;
			if (bChunked) pHeader.Append("Transfer-Encoding: chunked\r\n");
			else if (m_pRequestStream != null || Method != "GET") pHeader.Append("Content-Length: " + aBody.Length + "\r\n");
			pHeader.Append("\r\n");
			Send(Encoding.ASCII.GetBytes(pHeader.ToString()), 0, pHeader.Length);
			for (int i = 0; i < aBody.Length; i += CCommunication.ReadBufferSize)
			{
				int iSize = Math.Min(CCommunication.ReadBufferSize, aBody.Length - i);
				if (bChunked) Send(Encoding.ASCII.GetBytes(iSize.ToString("X") + "\r\n"), 0, iSize.ToString("X").Length + 2);
				Send(aBody, i, iSize);
				if (bChunked) Send(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
			}
			if (bChunked) Send(Encoding.ASCII.GetBytes("0\r\n\r\n"), 0, 5);

			CHttpWebResponse pResponse = new CHttpWebResponse();
			string[] aStatus = ReadLine().Split(new char[] { ' ' }, 3);
			pResponse.StatusCode = int.Parse(aStatus[1]);
			pResponse.m_sStatusMessage = aStatus.Length > 2 ? aStatus[2] : "";
			for (string sLine = ReadLine(); sLine.Length > 0; sLine = ReadLine())
			{
				int iColon = sLine.IndexOf(':');
				string sName = sLine.Substring(0, iColon).Trim().ToLower();
				string sValue = sLine.Substring(iColon + 1).Trim();
				if (sName == "content-type") pResponse.m_sContentType = sValue;
				else if (sName == "content-encoding") pResponse.m_sContentEncoding = sValue;
				else if (sName == "content-length") pResponse.m_iContentLength = int.Parse(sValue);
				else if (sName == "transfer-encoding") pResponse.m_bChunked = sValue.ToLower().Contains("chunked");
			}
			pResponse.m_bGZipEncoding = pResponse.m_sContentEncoding.ToLower().Contains("gzip");
			pResponse.m_bDeflateEncoding = pResponse.m_sContentEncoding.ToLower().Contains("deflate");
			pResponse.m_pResponseStream = new CSlidingStream(4 * CCommunication.ReadBufferSize, pResponse.m_bGZipEncoding || pResponse.m_bDeflateEncoding);
			pResponse.m_pResponseStream.m_bDebug = m_bDebug;
			Thread pThread = new Thread(ReceiveMainLoop);
			pThread.Name = "CHttpWebRequest::ReceiveMainLoop";
			pThread.IsBackground = true;
			pThread.Start(pResponse);

			if (pResponse.StatusCode >= 400)
			{
				CWebException pException = new CWebException("The remote server returned an error: (" + pResponse.StatusCode + ") " + pResponse.m_sStatusMessage + ".");
				pException.Response = pResponse;
				throw pException;
			}
			return pResponse;
		}
		catch (Exception e)
		{
			if (e is AggregateException) e = e.InnerException;
			if (m_bDebug) CDebug.Debug("CHttpWebRequest::GetResponse: " + m_pUri + " " + e.Message);
			CWebException pWebException = e as CWebException;
			if (pWebException == null || pWebException.Response == null) Close();
			throw pWebException ?? new CWebException(e.Message);
		}
	}

	/// <summary>
	/// Copies the body, by its length, by its chunks or up to the end of the connection, into the
	/// response's sliding stream; a failure reaches the reader as the stream's exception.
	/// </summary>
	private void ReceiveMainLoop(object pArgument)
	{
		CHttpWebResponse pResponse = pArgument as CHttpWebResponse;
		CSlidingStream pStream = pResponse.m_pResponseStream;
		try
		{
			byte[] aChunk = new byte[CCommunication.ReadBufferSize];
			int iLeft = pResponse.m_iContentLength == null ? int.MaxValue : (int)pResponse.m_iContentLength;
			while (iLeft > 0)
			{
				if (pResponse.m_bChunked)
				{
					iLeft = Convert.ToInt32(ReadLine().Split(';')[0].Trim(), 16);
					if (iLeft == 0) break;
				}
				while (iLeft > 0)
				{
					int iRead = Read(aChunk, Math.Min(iLeft, aChunk.Length));
					if (iRead <= 0)
					{
						if (TransmissionWarranty && (pResponse.m_bChunked || pResponse.m_iContentLength != null)) throw new Exception("Connection closed before the whole answer was received.");
						iLeft = 0;
						break;
					}
					pStream.Write(aChunk, 0, iRead);
					iLeft -= iRead;
				}
				if (pResponse.m_bChunked)
				{
					ReadLine();
					iLeft = 1;
				}
			}
		}
		catch (Exception e)
		{
			CDebug.Debug("CHttpWebRequest::ReceiveMainLoop: " + e.Message);
			pStream.m_sException = e.Message;
		}
		Close();
		try { pStream.Write(new byte[0], 0, 0); } catch (Exception) { }
	}

	private static int Timeout(int iTimeout)
	{
		return iTimeout <= 0 ? -1 : iTimeout;
	}

	private void Send(byte[] aBuffer, int iOffset, int iSize)
	{
		if (m_pSslStream != null)
		{
			m_pSslStream.Write(aBuffer, iOffset, iSize);
			return;
		}
		while (iSize > 0)
		{
			int iSent = m_pSocket.Send(aBuffer, iOffset, iSize, SocketFlags.None);
			iOffset += iSent;
			iSize -= iSent;
		}
	}

	/// <summary>
	/// Up to iSize bytes of what is buffered, refilling the buffer from the connection when it is
	/// empty; 0 at the end of the connection.
	/// </summary>
	private int Read(byte[] aTarget, int iSize)
	{
		if (m_iOffset >= m_iCount)
		{
			m_iOffset = 0;
			m_iCount = m_pSslStream != null ? m_pSslStream.Read(m_aBuffer, 0, m_aBuffer.Length) : m_pSocket.Receive(m_aBuffer, m_aBuffer.Length, SocketFlags.None);
			if (m_iCount <= 0) return 0;
		}
		int iRead = Math.Min(iSize, m_iCount - m_iOffset);
		Array.Copy(m_aBuffer, m_iOffset, aTarget, 0, iRead);
		m_iOffset += iRead;
		return iRead;
	}

	private string ReadLine()
	{
		StringBuilder pLine = new StringBuilder();
		byte[] aByte = new byte[1];
		while (true)
		{
			if (Read(aByte, 1) <= 0) throw new Exception("Connection closed by the server.");
			if (aByte[0] == '\n') return pLine.ToString().TrimEnd('\r');
			pLine.Append((char)aByte[0]);
		}
	}

	private void Close()
	{
		try { if (m_pSslStream != null) m_pSslStream.Close(); } catch (Exception) { }
		try { if (m_pSocket != null) m_pSocket.m_pSocket.Close(); } catch (Exception) { }
	}
}
