using System;
using System.Xml;

public partial class CMobile
{
	/// <summary>
	/// Rebuilds the printer table from Options/Printer: one raw printer titled by its port, with the address, type,
	/// resolution, line width, logging and the translations of the saved command file: each Command's "&lt;sCommand&gt;"
	/// becomes its sValue, or its sCharacters when sValue is empty. No connection or no port leaves the table empty.
	/// </summary>
	internal void InitializePrinters()
	{
		System.String l_sMessage;
		try
		{
			CHtmlPrinters.Die();
			CHtmlPrinters.Instance.ClearPrinters();
			XmlElement l_pXml = COptions.m_pOptions["Options"]["Printer"];
			if (l_pXml == null) return;
			string l_sPort = CXml.XmlToObj(typeof(string), l_pXml.GetAttribute("sPort")) as string;
			if (CXml.XmlToNInt32(l_pXml.GetAttribute("iConnectionType")) == (int)CPagePrinters.ConnectionType.NotAvailable || l_sPort == null || l_sPort == "") return;

			CHtmlPrinter l_pPrinter = CHtmlPrinters.Instance.AddPrinter(HtmlPrinterType.Raw, l_sPort);
			l_pPrinter.m_sAddress = CXml.XmlToObj(typeof(string), l_pXml.GetAttribute("sAddress")) as string;
			l_pPrinter.m_sType = CXml.XmlToObj(typeof(string), l_pXml.GetAttribute("sType")) as string;
			l_pPrinter.m_bUseReflection = CXml.XmlToNBoolean(l_pXml.GetAttribute("bUseReflection"));
			l_pPrinter.m_bSecureConnection = CXml.XmlToNBoolean(l_pXml.GetAttribute("bSecureConnection"));
			if (l_pXml.GetAttribute("iDpi") != "") l_pPrinter.m_iDpi = CXml.XmlToNInt32(l_pXml.GetAttribute("iDpi"));
			l_pPrinter.m_iRawWidth = l_pXml.GetAttribute("iRawWidth") != "" ? CXml.XmlToNInt32(l_pXml.GetAttribute("iRawWidth")) : 32;
			l_pPrinter.m_bLog = CXml.XmlToNBoolean(l_pXml.GetAttribute("bLog"));
			l_pPrinter.m_sLogsFolder = CMobile.MOBILE_TEMPFOLDER;

			string l_sFile = CMobile.MOBILE_PRINTERSFOLDER + l_pXml.GetAttribute("sCommandsFilename");
			if (l_pXml.GetAttribute("sCommandsFilename") == "" || CFile.Exists(l_sFile) == false) return;
			XmlDocument l_pCommands = new XmlDocument();
			CXml.Load(l_pCommands, l_sFile);
			l_pPrinter.m_pXmlPrinter = l_pCommands["Printer"];
			foreach (XmlNode l_pNode in l_pCommands["Printer"].ChildNodes)
			{
				XmlElement l_pCommand = l_pNode as XmlElement;
				if (l_pCommand == null || l_pCommand.Name != "Command") continue;
				string l_sValue = CXml.XmlToObj(typeof(string), l_pCommand.GetAttribute("sValue")) as string;
				if (l_sValue == "") l_sValue = CXml.XmlToObj(typeof(string), l_pCommand.GetAttribute("sCharacters")) as string;
				l_pPrinter.AddTranslation("<" + l_pCommand.GetAttribute("sCommand") + ">", l_sValue);
			}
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
