using System;
using System.Xml;

/// <summary>
/// The program's own options, TSMobile.xml in the data folder:
/// &lt;Options&gt;&lt;Mobile .../&gt;&lt;PageDocuments .../&gt;&lt;FursFiscal .../&gt;&lt;/Options&gt;. A missing file or
/// element is created empty, so a fresh device starts with no service address and no account.
/// </summary>
class COptions
{
	public static XmlDocument m_pOptions = null;

	/// <summary>
	/// Reads the file into m_pOptions; on a read failure m_pOptions stays null.
	/// </summary>
	public static void LoadOptions()
	{
		try
		{
			XmlDocument pOptions = new XmlDocument();
			if (CFile.Exists(CMobile.OPTIONSFILE))
			{
				CXml.Load(pOptions, CMobile.OPTIONSFILE);
			}
			if (pOptions["Options"] == null)
			{
				pOptions.AppendChild(pOptions.CreateElement("Options"));
			}
			bool bChanged = false;
			foreach (string sElement in new string[] { "Mobile", "PageDocuments", "FursFiscal" })
			{
				if (pOptions["Options"][sElement] == null)
				{
					pOptions["Options"].AppendChild(pOptions.CreateElement(sElement));
					bChanged = true;
				}
			}
			m_pOptions = pOptions;
			if (bChanged)
			{
				SaveOptions();
			}
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
		}
	}

	public static void SaveOptions()
	{
		try
		{
			CXml.Save(m_pOptions, CMobile.OPTIONSFILE);
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
}
