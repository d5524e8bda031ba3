using System;
using System.Collections;
using System.Xml;

/// <summary>
/// Texts of the user interface in the device's language. Lang.xml in the data folder holds them
/// as &lt;Packet sLanguage="..."&gt;&lt;Translation sKey="..." sText="..."/&gt;&lt;/Packet&gt;; a key it
/// lacks, or no file, keeps the program's own (Slovenian) text.
/// </summary>
class CTranslator
{
	/// <summary>
	/// Accept-Language of the program's web requests: the language of Lang.xml, else Slovenian.
	/// </summary>
	public static string m_aLanguages = "sl";

	private static Hashtable m_pTranslations = null;
	private static object m_pLock = new object();

	public static string Translate(string sKey, string sText)
	{
		try
		{
			lock (m_pLock)
			{
				// The file is read once, at the first call after the data folder is known.
				if (m_pTranslations == null && CMobile.m_sDataFolder != null)
				{
					LoadTranslations();
				}
				if (m_pTranslations != null && m_pTranslations.ContainsKey(sKey))
				{
					return (string)m_pTranslations[sKey];
				}
			}
		}
		catch (Exception e)
		{
			CDebug.Debug("CTranslator::Translate: " + e.Message);
		}
		return sText;
	}

	private static void LoadTranslations()
	{
		Hashtable pTranslations = new Hashtable();
		m_pTranslations = pTranslations;
		if (CFile.Exists(CMobile.MOBILE_TRANSLATIONSFILE) == false)
		{
			return;
		}
		XmlDocument pDocument = new XmlDocument();
		CXml.Load(pDocument, CMobile.MOBILE_TRANSLATIONSFILE);
		XmlElement pPacket = pDocument["Packet"];
		if (pPacket.GetAttribute("sLanguage") != "")
		{
			m_aLanguages = (string)CXml.XmlToObj(typeof(string), pPacket.GetAttribute("sLanguage"));
		}
		foreach (XmlNode pNode in pPacket.ChildNodes)
		{
			XmlElement pTranslation = pNode as XmlElement;
			if (pTranslation != null)
			{
				pTranslations[(string)CXml.XmlToObj(typeof(string), pTranslation.GetAttribute("sKey"))] = (string)CXml.XmlToObj(typeof(string), pTranslation.GetAttribute("sText"));
			}
		}
	}
}
