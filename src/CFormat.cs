/*
 * Pads, truncates, wraps and splits strings for fixed-width text. Format cuts a string to a length
 * and pads it by a delimiter, picking the side by comparing its argument with the static Left,
 * Center and Right fields. MultiLine wraps text at a width, skipping <...> tags in the count and
 * counting text inside <double> twice, and SplitValue cuts a string into fixed-size pieces. On an
 * exception each reports through CDebug, after which Format returns what it had built, MultiLine
 * an empty string and SplitValue null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// This class has a number of tools for changing string values in the program.
/// </summary>
class CFormat
{
    /// <summary>
    /// This procedure formats the given string according to given parameters.
    /// </summary>
    /// <param name="sString">String to format.</param>
    /// <param name="iAlignment">0 = Left, 1 = Center, 2 = Right.</param>
    /// <param name="sDelimiter">Character to use in padding.</param>
    /// <param name="iLength">Total length of return</param>
    /// <returns>Formatted String</returns>
    public static string Format(string sString, int iAlignment, string sDelimiter, int iLength)
    {
        // The string is first cut to iLength, then padded up to it. An alignment value matching
        // none of the three fields returns the cut string unpadded. The loops stop once the length
        // reaches iLength, so a longer delimiter can overshoot: "a" padded left to 4 with "xy"
        // gives "axyxy".
        string sReturn = null;
        try
        {
            if (sString == null)
                sString = "";
            if (iLength <= 0)
                return "";

            if (iLength < sString.Length)   //TRIM INITIAL SIZE TO MAX LENGTH
                sReturn = sString.Substring(0, iLength);
            else
                sReturn = sString;

            if (iAlignment == Left)
                while (sReturn.Length < iLength)
                    sReturn = sReturn + sDelimiter;
            else if (iAlignment == Center)
            {
                // Padding alternates end then front, starting at the end, so an odd amount leaves
                // the extra character on the right: "ab" to length 5 with "*" goes ab*, *ab*,
                // *ab**.
                int i = 0;
                while (sReturn.Length < iLength)
                {
                    switch (i)
                    {
                        //APPEND CHARACTER TO THE END OF THE STRING
                        case 0:
                            sReturn = sReturn + sDelimiter;
                            i = 1;
                            break;

                        //INSERT CHARACTER INTO FRONT OF THE STRING
                        case 1:
                            sReturn = sReturn.Insert(0, sDelimiter);
                            i = 0;
                            break;
                    }
                }
            }
            else if (iAlignment == Right)
                while (sReturn.Length < iLength)
                    sReturn = sReturn.Insert(0, sDelimiter);
        }
        catch (Exception Exc)
        {
            String sError = Exc.Message + "(" + Exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return sReturn;
    }

    /// <summary>
    /// This procedure formats the given string into a multiline string.
    /// </summary>
    /// <param name="sString">String to format.</param>
    /// <param name="iLength">Total length of each line</param>
    /// <returns>Formatted String</returns>
    public static string MultiLine(string sString, int iLength, string sNewLineCharacter)
    {
        // Carriage returns are dropped, and sNewLineCharacter marks paragraphs on input and is
        // also used for output breaks. Each paragraph is re-wrapped word by word on single spaces.
        // Tags are copied to the output unchanged; only the width count skips them.
        int iIndex;                 //NO. OF CHARACTERS IN CURRENT LINE
        int iLog;                   //LOG LENGTH FOR TAG ETC...
        string sReturn = "";        //RETURN STRING
        int i;                      //LOOP INDEX
        StringBuilder sbOut;        //OUTPUT BUFFER
        try
        {
            sbOut = new StringBuilder();
            if (sString == null || sString.Equals(""))
                sString = "";
            sString = sString.Replace("\r", "");
            sString = sString.Replace(sNewLineCharacter, "\n");
            string[] aString;
            aString = sString.Split('\n');
            // Declared outside the paragraph loop, so text after <double> keeps counting double
            // width across words and paragraphs until </double>.
            bool bTranslate = false;
            for (i = 0; i < aString.Length; i++)
            {
                if (i > 0)
                    sbOut.Append(sNewLineCharacter);
                iIndex = 0;
                string[] aLine;
                aLine = aString[i].Split(' ');
                for (int j = 0; j < aLine.Length; j++)
                {
                    //ADD TO INDEX - WORRY ABOUT WHITESPACE LATER...
                    string sWord = aLine[j];

                    bool bTag = false;
                    StringBuilder sbTag = null;
                    iLog = 0;

                    // iLog is the word's width. Characters from '<' (60) to '>' (62) form a tag
                    // name and count nothing, while others count 1, or 2 under <double>. A tag
                    // changes the width of the characters after it within the same word, so
                    // "<double>ab" counts 4.
                    for (int n = 0; n < sWord.Length; n++)
                    {
                        char c = sWord[n];

                        if (c == (char)60) //ENTERED TAG
                        {
                            sbTag = new StringBuilder();
                            bTag = true;
                        }
                        else if (c == (char)62 || c == ' ')   //END TAG WITH SPACE INSIDE
                        {
                            if (bTag)
                            {
                                string sTag = sbTag.ToString();
                                if (sTag == "double")
                                    bTranslate = true;
                                else if (sTag == "/double")
                                    bTranslate = false;

                                bTag = false;
                                sbTag = null;
                            }
                        }
                        else if (bTag)
                            sbTag.Append(c);
                        else if (bTranslate)
                            iLog = iLog + 2;
                        else
                            iLog = iLog + 1;
                    }
                    // A word moves to a new line when the line has text and the word plus its
                    // joining space would reach iLength. With iLength 10, "hell word" fits as 4 +
                    // 1 + 4 = 9, but "hello world" breaks since 5 + 5 + 1 = 11. A word that alone
                    // reaches iLength at a line start gets a break before it, and the next word
                    // then always wraps.
                    if (iIndex > 0 && iIndex + iLog + 1 >= iLength)
                    {
                        sbOut.Append(sNewLineCharacter);
                        iIndex = 0;
                    }
                    else if (iIndex == 0 && iIndex + iLog >= iLength)
                    {
                        sbOut.Append(sNewLineCharacter);
                        iIndex = 0;
                    }

                    if (iIndex > 0)
                    {
                        sWord = " " + sWord;

                        if (bTranslate)
                            iLog = iLog + 2;
                        else
                            iLog++;
                    }

                    sbOut.Append(sWord);
                    iIndex = iIndex + iLog;
                }
            }
            sReturn = sbOut.ToString();
        }
        catch (Exception Exc)
        {
            String sError = Exc.Message + "(" + Exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return sReturn;
    }

    /// <summary>
    /// Cuts sValue into consecutive pieces of iMaxChars characters with the remainder last, so
    /// "abcdefg" with 3 gives "abc", "def", "g". A null or empty value gives an empty list.
    /// </summary>
    public static List<String> SplitValue(string sValue, int iMaxChars)
    {
        try
        {
            List<String> aList = new List<String>();
            if (sValue != null)
            {
                while (sValue.Length > 0)
                {
                    if (sValue.Length > iMaxChars)
                    {
                        aList.Add(sValue.Substring(0, iMaxChars));
                        sValue = sValue.Remove(0, iMaxChars);
                    }
                    else
                    {
                        aList.Add(sValue);
                        sValue = "";
                    }
                }
            }
            return aList;
        }
        catch (Exception Exc)
        {
            String sError = Exc.Message + "(" + Exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            return null;
        }
    }

    //Variables
    public static int Left = 0;
    /// <summary>
    /// Format compares iAlignment with Left, Center and Right. They are mutable statics, so
    /// assigning them changes which numbers select each alignment.
    /// </summary>
    public static int Center = 1;
    public static int Right = 2;
};
