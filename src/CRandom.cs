using System;
using System.Text;

/// <summary>
/// Random strings and numbers from the program's one generator.
/// </summary>
internal class CRandom
{
	public const String BigChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
	public const String Numbers = "0123456789";

	public static String GetString(String sChars, int iLength)
	{
		StringBuilder pBuilder = new StringBuilder(iLength);
		for (int i = 0; i < iLength; i++)
		{
			pBuilder.Append(sChars[CMobile.GetRandom(0, sChars.Length)]);
		}
		return pBuilder.ToString();
	}

	public static int GetInteger(int iMin, int iMax)
	{
		return CMobile.GetRandom(iMin, iMax);
	}
}
