using System;

/// <summary>
/// Product versions: ours, the one in a downloaded assembly, and their comparison.
/// </summary>
internal class CVersion
{
	public static String GetProductVersion()
	{
		throw new NotImplementedException("area: sync");
	}

	public static String GetProductVersion(String sFile)
	{
		throw new NotImplementedException("area: sync");
	}

	public static bool IsNewerVersion(String sVersion, String sCurrentVersion)
	{
		throw new NotImplementedException("area: sync");
	}
}
