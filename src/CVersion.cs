using System;
using System.Diagnostics;

/// <summary>
/// Product versions: ours, the one in a downloaded assembly, and their comparison.
/// </summary>
internal class CVersion
{
	public static String GetProductVersion()
	{
		return GetProductVersion(typeof(CVersion).Assembly.Location);
	}

	/// <summary>
	/// The product version of an assembly file; null when it has none.
	/// </summary>
	public static String GetProductVersion(String sFile)
	{
		return FileVersionInfo.GetVersionInfo(sFile).ProductVersion;
	}

	/// <summary>
	/// True when sVersion is a later version than sCurrentVersion (dotted numbers; anything
	/// after a '+' or '-' is left out).
	/// </summary>
	public static bool IsNewerVersion(String sVersion, String sCurrentVersion)
	{
		return Version.Parse(sVersion.Split('+', '-')[0]) > Version.Parse(sCurrentVersion.Split('+', '-')[0]);
	}
}
