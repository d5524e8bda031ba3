using System;
using System.Net;
using System.Text;
using System.Xml;

public partial class CMobile
{
	//----- SYNC SECTION -----
	//===== BEGIN =====

	/// <summary>
	/// Logs in on the back-office server with the service account or, when bComputer is set, with
	/// the device's account; null with m_sLastError when the login fails.
	/// </summary>
	internal static TSession Login(string sAddress, string sUsername, string sPassword, string sProxyAppKey, bool bComputer)
	{
		try
		{
			CCommunicationDocument l_pRequest = new CCommunicationDocument();
			l_pRequest["Packet"].SetAttribute("sType", "Login");
			l_pRequest["Packet"].SetAttribute("sUsername", CXml.ObjToXml(sUsername));
			l_pRequest["Packet"].SetAttribute("sPassword", CXml.ObjToXml(sPassword));
			l_pRequest["Packet"].SetAttribute("sProxyAppKey", CXml.ObjToXml(sProxyAppKey));
			l_pRequest["Packet"].SetAttribute("bComputer", CXml.ObjToXml(bComputer));
			XmlDocument l_pAnswer = Send(sAddress, null, l_pRequest);

			TSession l_pSession = new TSession();
			l_pSession.m_sServiceAddress = sAddress;
			l_pSession.m_sServiceUsername = sUsername;
			l_pSession.m_sSession = CXml.XmlToString(l_pAnswer["Packet"].GetAttribute("sSession"));
			return l_pSession;
		}
		catch (System.Exception __pException)
		{
			CMobile.m_sLastError = "Prijava na strežnik ni uspela." + " [" + __pException.Message + "]";
			CDebug.Debug("CMobile::Login: " + __pException.Message);
		}
		return null;
	}

	/// <summary>
	/// Sends a Packet to the back-office server and returns its answer. The message carries the
	/// session and a new transaction id; when no answer comes it is sent once more with the same
	/// id, so the server does its work once. An answer that reports an error throws its text.
	/// </summary>
	internal static XmlDocument Send(string sAddress, TSession pSession, XmlDocument pRequest)
	{
		if (sAddress == null || sAddress.Equals(""))
		{
			throw new System.Exception("Naslov strežnika ni nastavljen. Preverite nastavitve.");
		}
		if (sAddress.Contains("://") == false)
		{
			sAddress = "http://" + sAddress;
		}
		XmlElement l_pMobile = COptions.m_pOptions["Options"]["Mobile"];
		pRequest["Packet"].SetAttribute("sTransactionId", GetTransactionId(pSession));
		if (pSession != null)
		{
			pRequest["Packet"].SetAttribute("sSession", pSession.m_sSession);
		}

		XmlDocument l_pAnswer = null;
		for (int l_iAttempt = 1; l_pAnswer == null; l_iAttempt++)
		{
			try
			{
				CHttpWebRequest l_pHttpWebRequest = CHttpWebRequest.Create(sAddress);
				l_pHttpWebRequest.Method = "POST";
				l_pHttpWebRequest.m_iTimeoutDnsResolve = Timeout(l_pMobile, "iTimeoutDnsResolve", 30000);
				l_pHttpWebRequest.m_iTimeoutConnection = Timeout(l_pMobile, "iConnectionTimeout", 10000);
				l_pHttpWebRequest.m_iTimeoutSendHeaderAndContent = Timeout(l_pMobile, "iTimeoutSendHeaderAndContent", 300000);
				l_pHttpWebRequest.m_iTimeoutReceiveOneBuffer = Timeout(l_pMobile, "iTimeoutReceiveOneBuffer", 30000);
				l_pHttpWebRequest.ContentType = "text/xml";
				l_pHttpWebRequest.Proxy = new WebProxy();
				l_pHttpWebRequest.AcceptLanguage = CTranslator.m_aLanguages;
				l_pHttpWebRequest.SendChunked = true;
				l_pHttpWebRequest.SendGZipEncoded = true;
				l_pHttpWebRequest.AcceptGZipEncoding = true;
				l_pHttpWebRequest.TransmissionWarranty = true;
				l_pHttpWebRequest.m_sUserAgent = "TS Mobile " + CMobile.Version();

				XmlTextWriter l_pWriter = new XmlTextWriter(l_pHttpWebRequest.GetRequestStream(), Encoding.UTF8);
				pRequest.Save(l_pWriter);
				l_pWriter.Close();

				CHttpWebResponse l_pResponse = l_pHttpWebRequest.GetResponse();
				XmlDocument l_pDocument = new XmlDocument();
				l_pDocument.XmlResolver = null;
				l_pDocument.Load(l_pResponse.GetResponseStream());
				l_pAnswer = l_pDocument;
			}
			catch (System.Exception __pException)
			{
				CDebug.Debug("CMobile::Send: Attempt " + l_iAttempt + ": " + __pException.Message);
				if (l_iAttempt >= 2)
				{
					throw new System.Exception("Napaka pri povezavi na strežnik." + " [" + __pException.Message + "]");
				}
			}
		}

		if (CXml.XmlToNInt32(l_pAnswer.DocumentElement.GetAttribute("iResult")) != CCommunication.Successful)
		{
			string l_sMessage = l_pAnswer.DocumentElement.GetAttribute("sMessage");
			throw new System.Exception(l_sMessage.Equals("") ? "Neznan odgovor strežnika." : l_sMessage);
		}
		return l_pAnswer;
	}

	/// <summary>
	/// A timeout of the service settings in ms, or the default when it is not set.
	/// </summary>
	private static int Timeout(XmlElement pMobile, string sAttribute, int iDefault)
	{
		int l_iTimeout = CXml.XmlToNInt32(pMobile.GetAttribute(sAttribute));
		return l_iTimeout > 0 ? l_iTimeout : iDefault;
	}

	//===== END =====
	//----- END OF SECTION -----
}
