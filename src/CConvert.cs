/*
 * Converts a hexadecimal string to a decimal string of any length. It keeps base-10 digits with
 * the least significant first, and for each hex digit multiplies them by 16 and adds that digit.
 * Invalid input, including a null string, is reported through CDebug and yields null.
 */
using System;
using System.Collections.Generic;

class CConvert
{
	public static string HexToBigInt(string sHex)
	{
		try
		{
			int iCarry;
			List<int> aBigInt = new List<int>(0);

			foreach (char cHex in sHex)
			{
				// Throws FormatException on any non-hex character. The catch turns that into a
				// null result.
				iCarry = Convert.ToInt32(cHex.ToString(), 16);

				// Example: for "1F", the '1' gives [1]. Then 'F' (15) gives 1*16+15 = 31, which
				// stores digit 1 and carries 3, giving [1,3] and the result "31".
				for (int i = 0; i < aBigInt.Count; i++)
				{
					int iBigInt = aBigInt[i] * 16 + iCarry;
					aBigInt[i] = iBigInt % 10;
					iCarry = iBigInt / 10;
				}

				while (iCarry > 0)
				{
					aBigInt.Add(iCarry % 10);
					iCarry = iCarry / 10;
				}
			}

			List<char> pResult = new List<char>();
			for (int i = 0; i < aBigInt.Count; i++)
			{
				int iBigInt = aBigInt[i];
				pResult.Insert(0, (char)(iBigInt + 48));
			}

			string sResult = new string(pResult.ToArray());
			// Zeros such as "00" never add a digit, so the result would be empty. Only an empty
			// input returns "".
			if (sResult.Length == 0 && sHex.Length > 0)
				sResult = "0";

			return sResult;
		}
		catch (Exception pException) { string sLog = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace; CDebug.Debug(sLog); CDebug.Write(sLog); CDebug.SendMail("Debug report", sLog); CDebug.Show(sLog, CDebug.Error); }
		return null;
	}
}
