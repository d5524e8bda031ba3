using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

public partial class CMobile
{
	/// <summary>
	/// The display commands imported on the display settings page.
	/// </summary>
	internal static string MOBILE_DISPLAYFILE
	{
		get { return MOBILE_DISPLAYSFOLDER + "Display.xml"; }
	}

	/// <summary>
	/// Builds m_pDisplay from the display settings (Options/Display) and the imported commands: a
	/// Command's sValue (byte values in braces, "{27}{64}", other text as it is) or else its
	/// sCharacters stands for its sCommand. The size is the commands' iWidth x iHeight (20 x 2). A
	/// display that fails to start is kept with its error, which a test then shows.
	/// </summary>
	internal void InitializeDisplays()
	{
		string l_sMessage;
		try
		{
			if (CMobile.m_pDisplay != null) CMobile.m_pDisplay.Die();
			CMobile.m_pDisplay = null;
			XmlElement l_pOptions = COptions.m_pOptions["Options"]["Display"];
			if (l_pOptions == null || CXml.XmlToNInt32(l_pOptions.GetAttribute("iConnectionType")) != (int)CPageDisplays.ConnectionType.USB || l_pOptions.GetAttribute("sPort") == "") return;
			CDisplay l_pDisplay = new CDisplay();
			XmlDocument l_pXml = new XmlDocument();
			if (CFile.Exists(MOBILE_DISPLAYFILE)) CXml.Load(l_pXml, MOBILE_DISPLAYFILE);
			XmlElement l_pXmlDisplay = l_pXml["Display"] ?? l_pXml.CreateElement("Display");
			foreach (XmlNode l_pNode in l_pXmlDisplay.ChildNodes)
			{
				XmlElement l_pCommand = l_pNode as XmlElement;
				if (l_pCommand == null || l_pCommand.Name != "Command") continue;
				string l_sValue = l_pCommand.GetAttribute("sValue");
				List<byte> l_aBytes = new List<byte>(Encoding.UTF8.GetBytes(l_sValue == "" ? l_pCommand.GetAttribute("sCharacters") : ""));
				foreach (Match l_pMatch in Regex.Matches(l_sValue, @"\{(\d+)\}|[^{]+|\{"))
				{
					l_aBytes.AddRange(l_pMatch.Groups[1].Success ? new byte[] { byte.Parse(l_pMatch.Groups[1].Value) } : Encoding.UTF8.GetBytes(l_pMatch.Value));
				}
				l_pDisplay.AddTranslation(l_pCommand.GetAttribute("sCommand"), l_aBytes);
			}
			int l_iWidth = l_pXmlDisplay.HasAttribute("iWidth") ? CXml.XmlToNInt32(l_pXmlDisplay.GetAttribute("iWidth")) : 20;
			int l_iHeight = l_pXmlDisplay.HasAttribute("iHeight") ? CXml.XmlToNInt32(l_pXmlDisplay.GetAttribute("iHeight")) : 2;
			int l_iBaudRate = l_pOptions.HasAttribute("iBaudRate") ? CXml.XmlToNInt32(l_pOptions.GetAttribute("iBaudRate")) : 9600;
			if (!l_pDisplay.Initialize(l_pOptions.GetAttribute("sPort"), l_iWidth, l_iHeight, (CUsb.UsbChipset)CXml.XmlToNInt32(l_pOptions.GetAttribute("iUsbChipset")), l_iBaudRate) && l_pDisplay.m_sLastError == null)
			{
				l_pDisplay.m_sLastError = "Ne najdem izbranega prikazovalnika.";
			}
			CMobile.m_pDisplay = l_pDisplay;
		}
		catch (System.Exception __pException)
		{
			l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(l_sMessage);
			CDebug.Write(l_sMessage);
			CDebug.SendMail("Debug report", l_sMessage);
			CDebug.Show(l_sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Builds m_pScanner from the scanner settings (Options/Scanner); sTranslator, when set, names the
	/// CBarcodeTranslators class that translates its codes. A Bluetooth scanner starts connecting.
	/// </summary>
	internal void InitializeScanners()
	{
		string l_sMessage;
		try
		{
			if (CMobile.m_pScanner != null) CMobile.m_pScanner.Die();
			CMobile.m_pScanner = null;
			XmlElement l_pOptions = COptions.m_pOptions["Options"]["Scanner"];
			if (l_pOptions == null || CXml.XmlToNInt32(l_pOptions.GetAttribute("iConnectionType")) == (int)CScanner.ConnectionType.NotAvailable) return;
			CScanner l_pScanner = new CScanner();
			l_pScanner.m_iType = (CScanner.ConnectionType)CXml.XmlToNInt32(l_pOptions.GetAttribute("iConnectionType"));
			l_pScanner.m_sPortName = CXml.XmlToString(l_pOptions.GetAttribute("sPort"));
			l_pScanner.m_bUseReflection = CXml.XmlToNBoolean(l_pOptions.GetAttribute("bUseReflection"));
			l_pScanner.m_bSecureConnection = CXml.XmlToNBoolean(l_pOptions.GetAttribute("bSecureConnection"));
			l_pScanner.m_iPrefix = (ValueType)CXml.XmlToObj(typeof(byte), l_pOptions.GetAttribute("iPrefix"));
			l_pScanner.m_iSuffix = (ValueType)CXml.XmlToObj(typeof(byte), l_pOptions.GetAttribute("iSuffix"));
			if (l_pOptions.HasAttribute("iWaitTime")) l_pScanner.m_iWaitTime = CXml.XmlToNInt32(l_pOptions.GetAttribute("iWaitTime"));
			if (l_pOptions.GetAttribute("sTranslator") != "")
			{
				l_pScanner.m_pTranslator = (CScanner.BarcodeTranslator)Activator.CreateInstance(typeof(CBarcodeTranslators).GetNestedType(l_pOptions.GetAttribute("sTranslator")));
			}
			l_pScanner.Initialize();
			CMobile.m_pScanner = l_pScanner;
		}
		catch (System.Exception __pException)
		{
			l_sMessage = __pException.Message + "(" + __pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(l_sMessage);
			CDebug.Write(l_sMessage);
			CDebug.SendMail("Debug report", l_sMessage);
			CDebug.Show(l_sMessage, CDebug.Error);
		}
	}
}
