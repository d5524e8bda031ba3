using System;

/// <summary>
/// Random strings and numbers.
/// </summary>
internal class CRandom
{
	public const String BigChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
	public const String Numbers = "0123456789";

	public static String GetString(String sChars, int iLength)
	{
		throw new NotImplementedException("area: sync");
	}

	public static int GetInteger(int iMin, int iMax)
	{
		throw new NotImplementedException("area: sync");
	}
}
