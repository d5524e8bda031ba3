/*
 * Classes implementing CScanner.BarcodeTranslator, each turning a scanned string into another
 * string form by padding, trimming, hex-to-decimal conversion or reordering of hex digits and
 * bits. Every Translate body runs inside a try block and returns null on any exception, so null or
 * malformed input gives null, and callers must treat null as a failed translation.
 */
using System;

    class CBarcodeTranslators
    {

        #region Translation 1

        public class Translator1 : CScanner.BarcodeTranslator
        {
            public String Translate(String sBarcode)
            {
                try
                {
                    // Strings of up to 8 characters are left-padded with '0', e.g. "123" becomes
                    // "00000123"; longer ones are handed to Module1.Right with length 8.
                    if (sBarcode.Length <= 8)
                    {
                        return sBarcode.PadLeft(8, '0');
                    }
                    else
                    {
                        return Module1.Right(sBarcode, 8);
                    }
                }
                catch (Exception) { return null; }
            }

        }

        #endregion

        #region Translation 2

        public class Translator2 : CScanner.BarcodeTranslator
        {
            public string Translate(String sBarcode)
            {
                try
                {
                    string sResult;
                    // A 6-character string that CValidators.IsInteger accepts is returned
                    // unchanged; anything else is read as hexadecimal, so "1234567" is taken as
                    // 0x1234567 and becomes "19088743" before Module1.Right is applied with length
                    // 6.
                    if ((sBarcode.Length == 6) && CValidators.IsInteger(sBarcode, false))
                    {
                        return sBarcode;
                    }
                    else
                    {
                        // Convert.ToInt64 with base 16 throws on non-hex characters or on more
                        // than 16 digits, which the catch turns into null; 16 digits with the top
                        // bit set give a negative decimal.
                        string sLongResult = Convert.ToInt64(sBarcode, 16).ToString();
                        sResult = Module1.Right(sLongResult, 6);
                        return sResult;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        #endregion


        #region Translation 3


        public class Translator3 : CScanner.BarcodeTranslator
        {
            public String Translate(String sBarcode)
            {
                try
                {
                    // Reads the whole string as hexadecimal and returns its decimal text, e.g.
                    // "1A" becomes "26".
                    return Convert.ToInt64(sBarcode, 16).ToString();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        #endregion


        #region Translation 4

        public class Translator4 : CScanner.BarcodeTranslator
        {
            public String Translate(String sBarcode)
            {
                    int c;
                    string uremodule;
                    string uremodule2;
                    string sModule;
                    string sModule2;
                    string sSerial;
                    string sBin;
                    string sBin2;
                    string sFinal;
                    try
                    {
                        // Rejects input shorter than 6 characters before calling Module1.Right, so
                        // the loop below always has 6 positions to read.
                        if (sBarcode.Length < 6)
                        {
                            return null;
                        }

                        sBarcode = Module1.Right(sBarcode, 6);

                        uremodule = "";
                        uremodule2 = "";
                        sModule = "";
                        sModule2 = "";
                        sSerial = "";
                        sBin = "";
                        sBin2 = "";
                        sFinal = "";

                        for (c = 1; c <= 6; c++)
                        {
                            // Odd positions fill uremodule2 and even positions fill uremodule, so
                            // both are set only after each even position; that pair is then
                            // processed with the even-position digit appended first, and both are
                            // cleared so odd steps skip the block.
                            if (c % 2 == 0)
                            {
                                uremodule = sBarcode.Substring(c - 1, 1);
                            }
                            else
                            {
                                uremodule2 = sBarcode.Substring(c - 1, 1);
                            }
                            if ((uremodule != "") && (uremodule2 != ""))
                            {
                                // Each single character is parsed as a hex digit, so a non-hex
                                // character throws and the method returns null.
                                sBin = Module1.CBin(Convert.ToInt32(uremodule, 16), 4);
                                sBin2 = Module1.CBin(Convert.ToInt32(uremodule2, 16), 4);
                                sModule = Module1.ObrniBin(sBin);
                                sModule2 = Module1.ObrniBin(sBin2);
                                sSerial = sSerial + Module1.CHex(sModule) + Module1.CHex(sModule2);
                                uremodule = "";
                                uremodule2 = "";

                            }
                        }

                        sFinal = sSerial;

                        return sFinal;
                    }
                    catch (Exception)
                    {
                        return null;
                    }

            }
        }
        #endregion

        #region Translation Elektrina


        public class Elektrina : CScanner.BarcodeTranslator
        {
            public String Translate(String sBarcode)
            {
                try
                {
                    int c;
                    string sModule;
                    string sModule2;

                    string sModuleA = "";
                    string sModuleB;

                    string[] sArray;
                    string sFinal;
                    string sxSerial;

                    // Uses the last 6 characters; shorter input makes Substring throw, giving
                    // null.
                    sxSerial = sBarcode.Substring(sBarcode.Length - 6);
                    sArray = new string[] { sxSerial.Substring(0, 2), sxSerial.Substring(2, 2), sxSerial.Substring(4, 2) };

                    for (int i = 0; i < sArray.Length; i++)
                    {
                        string dkey = sArray[i];
                        // Each 2-character hex byte becomes an 8-bit binary string, and the loop
                        // below reverses its bits, e.g. "01" gives "00000001", then "10000000",
                        // then "80".
                        sModuleB = Convert.ToString(Convert.ToInt32(dkey, 16), 2).PadLeft(8, '0');
                        sModule = "";

                        for (c = sModuleB.Length - 1; c >= 0; c--)
                        {
                            sModule = sModule + sModuleB[c];
                        }
                        // Convert.ToString with base 16 yields lowercase hex, and the padding
                        // keeps every byte at 2 digits, so the result is always 6 characters with
                        // byte order unchanged.
                        string sModule3 = Convert.ToString(Convert.ToInt32(sModule, 2), 16).PadLeft(2,'0');
                        sModuleA = sModuleA + sModule3;
                    }
                    sModule2 = sModuleA;
                    sFinal = sModule2;

                    return sFinal;
                }
                catch (Exception)
                {
                    return null;
                }

            }
        }
        #endregion

        #region Translation Mifare

        //MIFARE 13,56MHz, ISO14443A
        public class Mifare : CScanner.BarcodeTranslator
        {
            public string Translate(String sBarcode)
            {
                string sFinal = "";
                try
                {
                    // Takes the first 8 characters as four hex bytes in reverse order, e.g.
                    // "78563412" becomes "12345678" and then "305419896"; characters past the
                    // eighth are ignored, and fewer than 8 throw, giving null.
                    string sSerial = sBarcode.Substring(6, 2) + sBarcode.Substring(4, 2) + sBarcode.Substring(2, 2) + sBarcode.Substring(0, 2);
                    sFinal = Convert.ToInt64(sSerial, 16).ToString();
                }
                catch (Exception)
                {
                    return null;
                }
                return sFinal;
            
            }
        }
        #endregion
    }
