// Stand-in for the tax authority (FURS) on loopback: the fiscal verification service (SOAP echo, business premise
// and invoice requests, signed with XMLDSig: checked, answered with a new EOR or an FURS Error) and the certificate
// enrolment (a form post with a reference number and password from References.txt, answered with a PKCS#12 issued
// by a test CA that is made at the first run and kept in the temp folder).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Furs
{
	public static class FursService
	{
		const string NS = "http://www.fu.gov.si/";
		static HttpListener s_pListener;
		static X509Certificate2 s_pCa;

		/// <summary>The ZOI of the last invoice that got an EOR.</summary>
		public static string LastProtectedID;

		/// <summary>Listens on 127.0.0.1 (port 0: any free port) and returns the port.</summary>
		public static int Start(int iPort)
		{
			if (iPort == 0)
			{
				TcpListener pFree = new TcpListener(IPAddress.Loopback, 0);
				pFree.Start();
				iPort = ((IPEndPoint)pFree.LocalEndpoint).Port;
				pFree.Stop();
			}
			s_pListener = new HttpListener();
			s_pListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
			s_pListener.Start();
			HttpListener pListener = s_pListener;
			new Thread(() => Serve(pListener)) { IsBackground = true, Name = "FursService" }.Start();
			return iPort;
		}

		public static void Stop()
		{
			s_pListener?.Close();
			s_pListener = null;
		}

		static void Serve(HttpListener pListener)
		{
			while (pListener.IsListening)
			{
				HttpListenerContext pContext;
				try { pContext = pListener.GetContext(); }
				catch { return; }
				try
				{
					string sBody = new StreamReader(pContext.Request.InputStream, Encoding.UTF8).ReadToEnd();
					byte[] aAnswer;
					if (pContext.Request.Url.AbsolutePath.Contains("certreq"))
						aAnswer = Enroll(sBody, pContext.Response);
					else
					{
						pContext.Response.ContentType = "text/xml; charset=utf-8";
						aAnswer = Encoding.UTF8.GetBytes(Fiscal(sBody));
					}
					pContext.Response.ContentLength64 = aAnswer.Length;
					pContext.Response.OutputStream.Write(aAnswer, 0, aAnswer.Length);
				}
				catch (Exception e)
				{
					pContext.Response.StatusCode = 500;
					Console.Error.WriteLine("FursService: " + e.Message);
				}
				pContext.Response.Close();
			}
		}

		/// <summary>action=doEnroll&amp;user=REF&amp;password=PW: a PKCS#12 for a known pair, else the HTML error page.</summary>
		static byte[] Enroll(string sForm, HttpListenerResponse pResponse)
		{
			string sUser = Regex.Match(sForm, "(^|&)user=([^&]*)").Groups[2].Value;
			string sPassword = Regex.Match(sForm, "(^|&)password=([^&]*)").Groups[2].Value;
			foreach (string sLine in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "References.txt")))
			{
				string[] aPair = sLine.Split(' ');
				if (!sLine.StartsWith("#") && aPair.Length == 2 && aPair[0] == sUser && aPair[1] == sPassword)
				{
					pResponse.ContentType = "application/x-pkcs12";
					return IssueCertificate(sUser, sPassword);
				}
			}
			pResponse.ContentType = "text/html; charset=utf-8";
			return Encoding.UTF8.GetBytes("<html><body><div class=\"well text-danger\"><p>Referenčna številka ali geslo ni pravilno.</p></div></body></html>");
		}

		/// <summary>A PKCS#12 (RSA 2048) for the reference, issued by the test CA; the tax number is the part before "-".</summary>
		public static byte[] IssueCertificate(string sReference, string sPassword)
		{
			X509Certificate2 pCa = Ca();
			using RSA pKey = RSA.Create(2048);
			CertificateRequest pRequest = new CertificateRequest("CN=" + sReference + ", OU=" + sReference.Split('-')[0] + ", O=Stand-in, C=SI", pKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			byte[] aSerial = RandomNumberGenerator.GetBytes(8);
			using X509Certificate2 pCertificate = pRequest.Create(pCa, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5), aSerial).CopyWithPrivateKey(pKey);
			return pCertificate.Export(X509ContentType.Pkcs12, sPassword);
		}

		static X509Certificate2 Ca()
		{
			lock (NS)
			{
				string sFile = Path.Combine(Path.GetTempPath(), "furs-stand-in-ca.pfx");
				if (s_pCa == null && File.Exists(sFile)) s_pCa = X509CertificateLoader.LoadPkcs12FromFile(sFile, "");
				if (s_pCa == null)
				{
					using RSA pKey = RSA.Create(2048);
					CertificateRequest pRequest = new CertificateRequest("CN=Tax CA Test, O=Stand-in, C=SI", pKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
					pRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
					using X509Certificate2 pCa = pRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
					File.WriteAllBytes(sFile, pCa.Export(X509ContentType.Pkcs12, ""));
					s_pCa = X509CertificateLoader.LoadPkcs12FromFile(sFile, "");
				}
				return s_pCa;
			}
		}

		/// <summary>Echo, business premise and invoice requests; answers as FURS does, an Error element on a fault.</summary>
		static string Fiscal(string sBody)
		{
			XmlDocument pXml = new XmlDocument() { PreserveWhitespace = true, XmlResolver = null };
			pXml.LoadXml(sBody);
			XmlNamespaceManager pNs = new XmlNamespaceManager(pXml.NameTable);
			pNs.AddNamespace("fu", NS);
			pNs.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);

			XmlNode pEcho = pXml.SelectSingleNode("//fu:EchoRequest", pNs);
			if (pEcho != null)
				return Envelope("<fu:EchoResponse>" + SecurityElement.Escape(pEcho.InnerText) + "</fu:EchoResponse>");

			XmlElement pData = (XmlElement)(pXml.SelectSingleNode("//fu:BusinessPremiseRequest", pNs) ?? pXml.SelectSingleNode("//fu:InvoiceRequest", pNs));
			if (pData == null)
				return Envelope(Error("InvoiceResponse", "s001", "Sporočilo ni v skladu z XML shemo."));
			string sAnswer = pData.LocalName.Replace("Request", "Response");

			// The signature: enveloped, made with the key of a certificate that the test CA issued.
			XmlElement pSignature = pData.SelectSingleNode("ds:Signature", pNs) as XmlElement;
			X509Certificate2 pCertificate = null;
			bool bSigned = false;
			if (pSignature != null)
			{
				SignedXml pSignedXml = new SignedXml(pXml);
				pSignedXml.LoadXml(pSignature);
				XmlNode pX509 = pSignature.SelectSingleNode(".//ds:X509Certificate", pNs);
				if (pX509 != null)
				{
					pCertificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(pX509.InnerText));
					X509Chain pChain = new X509Chain();
					pChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
					pChain.ChainPolicy.CustomTrustStore.Add(Ca());
					pChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
					bSigned = pChain.Build(pCertificate) && pSignedXml.CheckSignature(pCertificate, true);
				}
			}
			if (!bSigned)
				return Envelope(Error(sAnswer, "s002", "Podpis sporočila ni veljaven."));

			string sTaxNumber = pData.SelectSingleNode(".//fu:TaxNumber", pNs)?.InnerText;
			if (!pCertificate.Subject.Contains("OU=" + sTaxNumber + ","))
				return Envelope(Error(sAnswer, "s004", "Davčna številka v sporočilu se ne ujema z davčno številko v certifikatu."));

			if (sAnswer == "BusinessPremiseResponse")
			{
				if (pData.SelectSingleNode(".//fu:BusinessPremiseID", pNs)?.InnerText.Length > 0 && pData.SelectSingleNode(".//fu:BPIdentifier/*", pNs) != null)
					return Envelope("<fu:BusinessPremiseResponse Id=\"data\">" + Header() + "</fu:BusinessPremiseResponse>");
				return Envelope(Error(sAnswer, "s001", "Podatki o poslovnem prostoru niso popolni."));
			}

			string sProtectedID = pData.SelectSingleNode(".//fu:ProtectedID", pNs)?.InnerText ?? "";
			if (!Regex.IsMatch(sProtectedID, "^[0-9a-f]{32}$") || pData.SelectSingleNode(".//fu:InvoiceAmount", pNs) == null || pData.SelectSingleNode(".//fu:TaxesPerSeller", pNs) == null)
				return Envelope(Error(sAnswer, "s001", "Podatki računa niso popolni."));
			LastProtectedID = sProtectedID;
			return Envelope("<fu:InvoiceResponse Id=\"data\">" + Header() + "<fu:UniqueInvoiceID>" + Guid.NewGuid() + "</fu:UniqueInvoiceID></fu:InvoiceResponse>");
		}

		static string Header()
		{
			return "<fu:Header><fu:MessageID>" + Guid.NewGuid() + "</fu:MessageID><fu:DateTime>" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss") + "</fu:DateTime></fu:Header>";
		}

		static string Error(string sAnswer, string sCode, string sMessage)
		{
			return "<fu:" + sAnswer + " Id=\"data\">" + Header() + "<fu:Error><fu:ErrorCode>" + sCode + "</fu:ErrorCode><fu:ErrorMessage>" + sMessage + "</fu:ErrorMessage></fu:Error></fu:" + sAnswer + ">";
		}

		static string Envelope(string sBody)
		{
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:fu=\"" + NS + "\"><soap:Body>" + sBody + "</soap:Body></soap:Envelope>";
		}
	}
}
