/*
 * Turns digit strings into text for a barcode font and computes EAN check digits. EAN13ToTTF and
 * EAN8ToTTF validate the digits, append a check digit with the same weighting EANChecksum uses,
 * and map each digit to a character by adding an offset. Code128ToTTF builds a list of character
 * codes, adds a modulo 103 checksum and a closing code, then casts each code to a char. The
 * converters return an empty string for input that does not qualify and null after a caught
 * exception, while EANChecksum returns -1 instead.
 */
using System;
using System.Collections.Generic;

class CBarcodes
{
    //EAN13ToTTF
    public static string EAN13ToTTF(String sBarcode)
    {
        // Needs exactly 12 digits and returns 15 characters: the first digit as itself, the second
        // shifted to 'A'..'J', digits 3 to 7 shifted by 65 or 75 as the leading digit dictates,
        // then '*', then digits 8 to 13 (check digit last) shifted to 'a'..'j', then '+'. Other
        // lengths or a non-digit give an empty string, and null input throws inside the try and
        // gives null.
        Int32 i;
        String sReturn = "";
        Int32 iTotal = 0;
        try
        {
            if (sBarcode.Length == 12)
            {
                // i reaches 13 only if all 12 characters lie in the ASCII digit range 48..57; a
                // non-digit sets it to 0, which the test below relies on.
                for (i = 1; i <= 12; i++)
                {
                    Int32 iValue = Convert.ToChar(sBarcode.Substring(i - 1, 1));
                    if (iValue < 48 || iValue > 57)
                    {
                        i = 0;
                        break;
                    }
                }
                if (i == 13)
                {
                    // Even positions 12..2 are summed and tripled, then odd positions 11..1 are
                    // added. For 123456789012 that is 22 × 3 = 66, plus 26, total 92, so the check
                    // digit is (10 - 2) % 10 = 8; the outer % 10 makes a total ending in 0 give 0
                    // rather than 10.
                    for (i = 12; i >= 1; i -= 2)
                        iTotal = iTotal + Int32.Parse(sBarcode.Substring(i - 1, 1));
                    iTotal = iTotal * 3;
                    for (i = 11; i >= 1; i -= 2)
                        iTotal = iTotal + Int32.Parse(sBarcode.Substring(i - 1, 1));

                    sBarcode = sBarcode + ((10 - (iTotal % 10)) % 10);
                    sReturn = sBarcode.Substring(0, 1) + Convert.ToChar(Int32.Parse(sBarcode.Substring(1, 1)) + 65);
                    // The leading digit chooses, for each of positions 3 to 7, the 65 offset
                    // ('A'..'J') or the 75 offset ('K'..'T'), as EAN-13 encodes the first digit
                    // through the left half. For leading digit 1 the offsets are 65, 75, 65, 75,
                    // 75, so 1234567890128 becomes 1CDOFQR*ijabci+.
                    int iLeft = Int32.Parse(sBarcode.Substring(0, 1));
                    for (i = 3; i <= 7; i++)
                    {
                        bool bOdd = false;
                        int iRight = i;
                        switch (iRight - 3)
                        {
                            case 0:
                                if (iLeft >= 0 && iLeft <= 3)
                                    bOdd = true;
                                break;
                            case 1:
                                switch (iLeft)
                                {
                                    case 0:
                                    case 4:
                                    case 7:
                                    case 8:
                                        bOdd = true;
                                        break;
                                }
                                break;
                            case 2:
                                switch (iLeft)
                                {
                                    case 0:
                                    case 1:
                                    case 4:
                                    case 5:
                                    case 9:
                                        bOdd = true;
                                        break;
                                }
                                break;
                            case 3:
                                switch (iLeft)
                                {
                                    case 0:
                                    case 2:
                                    case 5:
                                    case 6:
                                    case 7:
                                        bOdd = true;
                                        break;
                                }
                                break;
                            case 4:
                                switch (iLeft)
                                {
                                    case 0:
                                    case 3:
                                    case 6:
                                    case 8:
                                    case 9:
                                        bOdd = true;
                                        break;
                                }
                                break;
                        }

                        if (bOdd)
                            sReturn = sReturn + Convert.ToChar(Int32.Parse(sBarcode.Substring(i - 1, 1)) + 65);
                        else
                            sReturn = sReturn + Convert.ToChar(Int32.Parse(sBarcode.Substring(i - 1, 1)) + 75);
                    }
                    sReturn = sReturn + "*";
                    for (i = 8; i <= 13; i++)
                        sReturn = sReturn + Convert.ToChar(Int32.Parse(sBarcode.Substring(i - 1, 1)) + 97);
                    sReturn = sReturn + "+";
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
        return sReturn;
    }

    //EAN8ToTTF
    public static string EAN8ToTTF(String sBarcode)
    {
        // EAN-8 version: it needs exactly 7 digits and appends the check digit. The output is ':'
        // plus digits 1 to 4 shifted to 'A'..'J', then '*', then digits 5 to 8 shifted to
        // 'a'..'j', then '+', with no parity table. Failures behave as in EAN13ToTTF.
        Int32 i;
        String sReturn = "";
        Int32 iTotal = 0;
        try
        {
            sReturn = "";
            if (sBarcode.Length == 7)
            {
                for (i = 1; i <= 7; i++)
                {
                    Int32 iValue = Convert.ToChar(sBarcode.Substring(i - 1, 1));
                    if (iValue < 48 || iValue > 57)
                    {
                        i = 0;
                        break;
                    }
                }
                if (i == 8)
                {
                    // Weight 3 falls on positions 7, 5, 3 and 1. For 1234567 that is 16 × 3 = 48,
                    // plus 6 + 4 + 2 = 12, total 60, check digit 0, so the output is :BCDE*fgha+.
                    for (i = 7; i > 0; i -= 2)
                        iTotal = iTotal + Int32.Parse(sBarcode.Substring(i - 1, 1));
                    iTotal = iTotal * 3;
                    for (i = 6; i > 0; i -= 2)
                        iTotal = iTotal + Int32.Parse(sBarcode.Substring(i - 1, 1));

                    sBarcode = sBarcode + ((10 - (iTotal % 10)) % 10);
                    sReturn = ":";
                    for (i = 1; i <= 4; i++)
                        sReturn = sReturn + Convert.ToChar(Int32.Parse(sBarcode.Substring(i - 1, 1)) + 65);
                    sReturn = sReturn + "*";
                    for (i = 5; i <= 8; i++)
                        sReturn = sReturn + Convert.ToChar(Int32.Parse(sBarcode.Substring(i - 1, 1)) + 97);
                    sReturn = sReturn + "+";
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
        return sReturn;
    }

    //EANChecksum
    public static Int32 EANChecksum(String sBarcode)
    {
        // Returns just the check digit. A 13 or 8 character input is cut to 12 or 7, so its last
        // character is ignored and the digit is recomputed. Any other resulting length returns -1,
        // as does a non-digit, whose parse exception is logged through CDebug.Debug. The 12 digit
        // loop weights even positions by 3, so 123456789012 gives 8.
        Int32 i;
        Int32 iTotal = 0;
        try
        {
            if (sBarcode.Length == 13)
                sBarcode = sBarcode.Substring(0, 12);
            if (sBarcode.Length == 8)
                sBarcode = sBarcode.Substring(0, 7);

            if (sBarcode.Length == 12)
            {
                iTotal = 0;
                int iDigit = 0;
                for (i = sBarcode.Length; i >= 1; i--)
                {
                    iDigit = Convert.ToInt32(sBarcode.Substring(i - 1, 1));
                    if (i % 2 == 0)
                        iTotal = iTotal + (iDigit * 3);
                    else
                        iTotal = iTotal + iDigit;
                }

                int iReturn = ((10 - (iTotal % 10)) % 10);
                return iReturn;
            }
            else
                //EAN-8 INCLUDES 7 SIGNIFICANT DIGITS
                if (sBarcode.Length == 7)
                {
                    iTotal = 0;

                    //ODD DIGITS = 3, EVEN DIGITS = 1
                    for (i = 7; i > 0; i -= 2)
                        iTotal = iTotal + Int32.Parse(sBarcode.Substring(i - 1, 1));

                    iTotal = iTotal * 3;

                    for (i = 6; i > 0; i -= 2)
                        iTotal = iTotal + Int32.Parse(sBarcode.Substring(i - 1, 1));

                    iTotal = ((10 - (iTotal % 10)) % 10);

                    return iTotal;
                }
        }
        catch (Exception exc)
        {
            CDebug.Debug("CBarcodes::EANChecksum: " + exc.Message);
        }
        return -1;  //FAILED TO CALCULATE CHECKSUM
    }

    //Code128ToTTF
    public static string Code128ToTTF(String sBarcode)
    {
        Int32 i;
        String sReturn = "";
        try
        {
            List<Int32> aCodes = new List<Int32>();
            bool bUnicode = false;
            Int32 iTotal = 0;

            String sText = sBarcode;

            if (sText.Length > 0)
            {
                i = 1;
                while (true)
                {
                    if (i > sText.Length)
                        break;
                    if ((sText[i - 1] >= 32 && sText[i - 1] <= 126) || sText[i - 1] == 198)
                        i++;
                    else
                    {
                        i = 0;
                        break;
                    }
                }
                aCodes.Clear();
                // Only input passing the check above (characters 32..126 or code 198) is encoded;
                // anything else leaves aCodes empty and returns "". When bUnicode is true each
                // character becomes its own code, and when it is false two characters are combined
                // into one code.
                bUnicode = true;
                if (i > 0)
                {
                    int N;
                    i = 1;
                    while (i <= sText.Length)
                    {
                        // In single-character mode N is 4 at the start or when i + 3 equals the
                        // length, otherwise 6, and is passed to Module1.Code128ToTTF_Testnum. A
                        // negative result switches to pair mode, emitting 210 at the start or 204
                        // mid-string; otherwise the start gets 209.
                        if (bUnicode)
                        {
                            N = 4;
                            if (i == 1 || i + 3 == sText.Length)
                                N = 4;
                            else
                                N = 6;
                            N = Module1.Code128ToTTF_Testnum(N, sText, i);

                            if (N < 0)
                            {
                                if (i == 1)
                                    aCodes.Add(210);
                                else
                                    aCodes.Add(204);
                                bUnicode = false;
                            }
                            else if (i == 1)
                                aCodes.Add(209);
                        }

                        // In pair mode, a negative Testnum result for 2 turns the next two
                        // characters into a value via Code128ToTTF_Myval and i advances by 2. The
                        // value is mapped to a code by adding 32 below 95 and 105 from 95 up, so
                        // value 12 gives 44. Otherwise 205 switches back, and the block below
                        // emits the current character in this same pass.
                        if (!bUnicode)
                        {
                            N = 2;
                            N = Module1.Code128ToTTF_Testnum(N, sText, i);
                            if (N < 0)
                            {
                                Int32 iChar = Module1.Code128ToTTF_Myval(sText.Substring(i - 1, 2));
                                if (iChar < 95)
                                    iChar += 32;
                                else
                                    iChar += 105;
                                aCodes.Add(iChar);
                                i = i + 2;
                            }
                            else
                            {
                                aCodes.Add(205);
                                bUnicode = true;
                            }
                        }
                        if (bUnicode)
                        {
                            Int32 iChar = (Int32)sText[i - 1];
                            aCodes.Add(iChar);
                            i = i + 1;
                        }
                    }
                    // Each code is turned back into its value by subtracting 32 below 127 and 105
                    // otherwise, then weighted by position, with the opening code and the first
                    // data code both weighing 1. Since i - 1 is 0 at i == 1, that branch seeds the
                    // total. For codes 209, 65, 66 the values 104, 33, 34 give 1, then 34, then
                    // 102, which is stored as code 207 before closing code 211.
                    for (i = 1; i <= aCodes.Count; i++) //calculate the checksum
                    {
                        Int32 iChar = aCodes[i - 1];
                        if (iChar < 127)
                            iChar = iChar - 32;
                        else
                            iChar = iChar - 105;
                        if (i == 1)
                            iTotal = iChar;
                        iTotal = (iTotal + (i - 1) * iChar) % 103;
                    }
                    if (iTotal < 95)
                        iTotal = iTotal + 32;
                    else
                        iTotal = iTotal + 105;
                    aCodes.Add(iTotal);
                    aCodes.Add(211);
                }
            }
            sReturn = "";
            for (i = 0; i < aCodes.Count; i++)
            {
                sReturn += (Char)aCodes[i];
            }
        }
        catch (Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            return null;
        }
        return sReturn;
    }
};
