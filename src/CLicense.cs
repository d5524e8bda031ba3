using System;
using System.Collections.Generic;

/// <summary>
/// The licence: the modules it holds and their validity per key (computer, cashier, office).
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

	public static String LastError;

	public static String[] Modules()
	{
		throw new NotImplementedException("area: login");
	}

	public static List<CModule> Modules(String sModule)
	{
		throw new NotImplementedException("area: login");
	}

	public static CModule Modules(String sModule, ValueType iKey)
	{
		throw new NotImplementedException("area: login");
	}
}
