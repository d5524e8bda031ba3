using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

/// <summary>
/// Shared helpers: the cashiers' modules and the service user's sign-in.
/// </summary>
internal class CCommon
{
	public const String SERVICEUSER_USERNAME = "servis";
	public const String SERVICEUSER_TITLE = "Servis";

	/// <summary>
	/// True when any cashier of the registry has the module.
	/// </summary>
	public static bool HaveModule(String sModule, XmlDocument pCashiers)
	{
		foreach (XmlNode pNode in pCashiers["Packet"].ChildNodes)
		{
			if (pNode is XmlElement && HasModule(sModule, (XmlElement)pNode)) return true;
		}
		return false;
	}

	/// <summary>
	/// True when the cashier's module list (sModules, separated by commas) names the module.
	/// </summary>
	public static bool HasModule(String sModule, XmlElement pCashier)
	{
		if (pCashier == null) return false;
		foreach (String sName in pCashier.GetAttribute("sModules").Split(','))
		{
			if (sName.Trim() == sModule) return true;
		}
		return false;
	}

	/// <summary>
	/// A price as the pages show it: rounded and written by the format.
	/// </summary>
	public static String PRICE_ROUNDSTR(decimal iValue, String sFormat)
	{
		return iValue.ToString(sFormat);
	}

	/// <summary>
	/// The service sign-in: the answer to an activation code is the first eight hex digits of its
	/// HMAC-SHA256 under the service secret. Without the secret no answer holds.
	/// </summary>
	public static bool VerifyServiceCode(String sCode, String sServiceCode, String sSecret)
	{
		if (sSecret == null || sCode == null || sServiceCode == null) return false;
		using (HMACSHA256 pHmac = new HMACSHA256(Encoding.UTF8.GetBytes(sSecret)))
		{
			String sAnswer = Convert.ToHexString(pHmac.ComputeHash(Encoding.UTF8.GetBytes(sCode))).Substring(0, 8);
			return sAnswer.Equals(sServiceCode.Trim(), StringComparison.OrdinalIgnoreCase);
		}
	}

	public static String GenerateActivationCode()
	{
		return CRandom.GetString(CRandom.BigChars + CRandom.Numbers, 8);
	}
}
