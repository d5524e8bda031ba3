/*
 * Holds string and number helpers for barcode and IBAN work: a digit-run test and leading-number
 * parser for Code 128 text, binary, hex and reversal conversions, a digit-by-digit modulus for
 * numbers too long for int, and a regex evaluator that turns letters into two-digit numbers.
 */
using System;
using System.Text.RegularExpressions;

internal static class Module1
{
    /// <summary>
    /// i is 1-based. Returns -1 when all mini characters starting at i are digits, and otherwise a
    /// non-negative value. Example: mini 4, chaine "12a4", i 1: "4" passes, "a" fails, so 2 is
    /// returned.
    /// </summary>
    internal static int Code128ToTTF_Testnum(int mini, string chaine, int i)
    {
        int a;
        int b;
        mini--;
        if (i + mini <= chaine.Length)
        {
            a = 0;
            while (mini >= 0 && a == 0)
            {
                if (chaine[i + mini - 1] < '0' || chaine[i + mini - 1] > '9')
                {
                    a = 1;
                    mini++;
                }
                mini--;
            }
        }

        b = mini;
        return b;
    }

    /// <summary>
    /// Collects leading characters that CValidators.IsInteger accepts and parses them, so "12ab"
    /// yields 12. With no such leading character aStr stays empty and int.Parse throws
    /// FormatException.
    /// </summary>
    internal static int Code128ToTTF_Myval(string chaine)
    {
        int a; int b;
        string aStr;
        a = 1;
        aStr = "";
        while (a <= chaine.Length)
        {
            if (CValidators.IsInteger(chaine.Substring(a - 1, 1), false))
            {
                aStr += chaine.Substring(a - 1, 1);
                a += 1;
            }
            else
            {
                break;
            }
        }
        b = int.Parse(aStr);
        return b;
    }

    internal static string Right(string str, int length)
    {
        string x;
        string aString;

        aString = str.Substring(str.Length - length, length);
        x = aString;
        return x;
    }

    /// <summary>
    /// "1010" parses as 10 and returns "A"; there is no leading-zero padding.
    /// </summary>
    internal static string CHex(string sBin)
    {
        string x;
        int n;
        n = System.Convert.ToInt32(sBin, 2);
        x = System.Convert.ToString(n, 16).ToUpper();

        return x;
    }

    internal static string ObrniBin(string Bin)
    {
        int i;
        string binString;
        string x;
        if (Bin == "")
        {
            x = "";
        }
        else
        {
            binString = "";
            for (i = Bin.Length - 1; i >= 0; i += -1)
                binString += Bin.Substring(i, 1);
            x = binString;
        }

        return x;
    }
    /// <summary>
    /// Builds bits by repeated halving, so 0 yields "0". Example: 5 with ReturnLength 8 gives
    /// "101", padded to "00000101".
    /// </summary>
    internal static string CBin(int I, int ReturnLength)
    {
        string x;
        string binString;
        binString = "";
        while (true)
        {
            if (I % 2 != 0)
                binString = "1" + binString;
            else
                binString = "0" + binString;
            I /= 2;
            if (I < 1)
                break;
        }

        if (ReturnLength > 0 && binString.Length < ReturnLength)
            binString = binString.PadLeft(ReturnLength, Convert.ToChar("0"));

        x = binString;
        return x;
    }
    /// <summary>
    /// Reduces the value one digit at a time so a long digit string never overflows int. Example:
    /// "123" mod 97 runs 1, 12, 123, and 123 reduces to 26. An empty string returns 0.
    /// </summary>
    internal static int LargeIntegerMod(string sNumberString, int iModBy)
    {
        int mod;
        int index;
        mod = 0;
        index = -1;
        int z;
        while (true)
        {
            if (index >= sNumberString.Length - 1)
                break;
            index++;
            mod = mod * 10 + int.Parse(sNumberString.Substring(index, 1));
            if (mod / iModBy < 1 && index == sNumberString.Length - 1)
            {
                z = mod;
                return z;
            }

            if (mod / iModBy >= 1)
                mod %= iModBy;
        }

        z = mod;
        return z;
    }

    internal static string ValidIbanMatchEvaluator(Match pMatch)
    {
        string x;
        // Letter code minus 55 maps 'A' (65) to "10" and 'Z' to "35"; the signature fits
        // Regex.Replace's MatchEvaluator.
        x = (pMatch.Value[0] - 55).ToString();
        return x;
    }
} // END Module Module1
