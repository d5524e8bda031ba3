using System;
using System.Xml;

/// <summary>
/// Shared helpers: module checks on cashiers, price rounding and the service-user code.
/// </summary>
internal class CCommon
{
	public static String SERVICEUSER_USERNAME;
	public static String SERVICEUSER_TITLE;

	public static bool HaveModule(String sModule, XmlDocument pCashiers)
	{
		throw new NotImplementedException("area: login");
	}

	public static bool HasModule(String sModule, XmlElement pCashier)
	{
		throw new NotImplementedException("area: login");
	}

	public static String PRICE_ROUNDSTR(decimal iValue, String sFormat)
	{
		throw new NotImplementedException("area: login");
	}

	public static bool VerifyServiceCode(String sCode, String sServiceCode, Object pReserved)
	{
		throw new NotImplementedException("area: login");
	}

	public static String GenerateActivationCode()
	{
		throw new NotImplementedException("area: login");
	}
}
