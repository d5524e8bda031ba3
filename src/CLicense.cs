using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

/// <summary>
/// The licence: the modules it holds and their validity per key (computer, cashier, office).
/// The licence text comes from the settings through LoadLicense: base64 of the 3DES-encrypted
/// (CLicenseKeys) XML &lt;License sUsername sPassword&gt;&lt;Module sModule sKey pExpire/&gt;&lt;/License&gt;,
/// which holds only for the licence user and password that the settings give. A module or key
/// that the licence doesn't hold is invalid and long expired.
/// </summary>
internal class CLicense
{
	public class LicenseEventArgs : EventArgs
	{
		public String Username;
		public String Password;
		public String License;
	}

	public class CModule
	{
		public String Key;
		public bool Valid;
		public int DaysToExpire;
	}

	public delegate void LicenseEventHandler(Object pSender, LicenseEventArgs pEventArgs);

	public static event LicenseEventHandler LoadLicense;
	public static event EventHandler LicenseError;
	public static event EventHandler LicenseLoaded;

	public static String LastError;

	private static Dictionary<String, List<CModule>> m_pModules = new Dictionary<String, List<CModule>>();

	/// <summary>
	/// Asks for the licence, reads its modules and raises LicenseLoaded, or LicenseError with
	/// LastError when there is none or it doesn't hold.
	/// </summary>
	public static void Load()
	{
		m_pModules = new Dictionary<String, List<CModule>>();
		try
		{
			LicenseEventArgs pEventArgs = new LicenseEventArgs();
			if (LoadLicense != null) LoadLicense(null, pEventArgs);
			if (pEventArgs.License == null || pEventArgs.License.Equals(""))
			{
				throw new Exception("Licenca ne obstaja.");
			}

			byte[] aKey = { CLicenseKeys.LICENSE_KEY_0, CLicenseKeys.LICENSE_KEY_1, CLicenseKeys.LICENSE_KEY_2, CLicenseKeys.LICENSE_KEY_3, CLicenseKeys.LICENSE_KEY_4, CLicenseKeys.LICENSE_KEY_5, CLicenseKeys.LICENSE_KEY_6, CLicenseKeys.LICENSE_KEY_7, CLicenseKeys.LICENSE_KEY_8, CLicenseKeys.LICENSE_KEY_9, CLicenseKeys.LICENSE_KEY_10, CLicenseKeys.LICENSE_KEY_11, CLicenseKeys.LICENSE_KEY_12, CLicenseKeys.LICENSE_KEY_13, CLicenseKeys.LICENSE_KEY_14, CLicenseKeys.LICENSE_KEY_15, CLicenseKeys.LICENSE_KEY_16, CLicenseKeys.LICENSE_KEY_17, CLicenseKeys.LICENSE_KEY_18, CLicenseKeys.LICENSE_KEY_19, CLicenseKeys.LICENSE_KEY_20, CLicenseKeys.LICENSE_KEY_21, CLicenseKeys.LICENSE_KEY_22, CLicenseKeys.LICENSE_KEY_23 };
			byte[] aIV = { CLicenseKeys.LICENSE_IV_0, CLicenseKeys.LICENSE_IV_1, CLicenseKeys.LICENSE_IV_2, CLicenseKeys.LICENSE_IV_3, CLicenseKeys.LICENSE_IV_4, CLicenseKeys.LICENSE_IV_5, CLicenseKeys.LICENSE_IV_6, CLicenseKeys.LICENSE_IV_7 };
			byte[] aLicense = Convert.FromBase64String(pEventArgs.License);
			XmlDocument pXml = new XmlDocument();
			using (TripleDES pDes = TripleDES.Create())
			{
				pXml.LoadXml(Encoding.UTF8.GetString(pDes.CreateDecryptor(aKey, aIV).TransformFinalBlock(aLicense, 0, aLicense.Length)));
			}

			XmlElement pRoot = pXml["License"];
			if (pRoot.GetAttribute("sUsername") != pEventArgs.Username || pRoot.GetAttribute("sPassword") != pEventArgs.Password)
			{
				throw new Exception("Licenca ni izdana za tega uporabnika.");
			}
			foreach (XmlElement pModule in pRoot.GetElementsByTagName("Module"))
			{
				String sModule = pModule.GetAttribute("sModule");
				if (!m_pModules.ContainsKey(sModule)) m_pModules[sModule] = new List<CModule>();
				CModule pEntry = new CModule();
				pEntry.Key = pModule.GetAttribute("sKey");
				pEntry.DaysToExpire = (CXml.XmlToDateTime(pModule.GetAttribute("pExpire")).Date - DateTime.Today).Days;
				pEntry.Valid = pEntry.DaysToExpire >= 0;
				m_pModules[sModule].Add(pEntry);
			}
		}
		catch (Exception e)
		{
			m_pModules = new Dictionary<String, List<CModule>>();
			LastError = e.Message;
			if (LicenseError != null) LicenseError(null, EventArgs.Empty);
			return;
		}
		if (LicenseLoaded != null) LicenseLoaded(null, EventArgs.Empty);
	}

	public static String[] Modules()
	{
		return new List<String>(m_pModules.Keys).ToArray();
	}

	public static List<CModule> Modules(String sModule)
	{
		return m_pModules.ContainsKey(sModule) ? m_pModules[sModule] : new List<CModule>();
	}

	public static CModule Modules(String sModule, ValueType iKey)
	{
		foreach (CModule pModule in Modules(sModule))
		{
			if (pModule.Key == Convert.ToString(iKey)) return pModule;
		}
		CModule pMissing = new CModule();
		pMissing.Key = Convert.ToString(iKey);
		pMissing.Valid = false;
		pMissing.DaysToExpire = (DateTime.MinValue - DateTime.Today).Days;
		return pMissing;
	}
}
