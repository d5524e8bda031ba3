/*
 * Converts between typed values and the strings stored in XML, and loads, saves and formats
 * XmlDocument objects. XmlToObj is the central parser that the typed XmlTo wrappers call, and
 * ObjToXml writes the matching text forms. GetDateTime reads the fixed date layout ObjToXml
 * writes. Documents arrive from bytes through ByteArrayToXml and CreateXmlDocument or from files
 * through Load, and go back to files through Save; external resources are not resolved when
 * loading.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;


class CXml
{
    //Member variables
    private static Mutex m_pMutex = new Mutex();

    /// <summary>
    /// Swaps in a mutex supplied by the caller for the one created when the class is first used.
    /// </summary>
    public static void Initialize(Mutex pMutex)
    {
        m_pMutex = pMutex;
    }

    /// <summary>
    /// Parses sValue as pType. A string type returns sValue unchanged, even when it is null or
    /// empty, while for every other type a null or empty sValue gives null. Integers parse with the
    /// current culture and decimal with en-US. A bool is true only for "1", byte[] is base64,
    /// DateTime goes through GetDateTime, and a Type is looked up by short name. Unlisted names and
    /// unsupported types yield null, and parse failures throw to the caller.
    /// </summary>
    public static object XmlToObj(Type pType, string sValue)
    {
        object oReturn = null;
        if (pType == typeof(string))
            oReturn = sValue;
        else if (sValue != "" && sValue != null)
        {
            if (pType == typeof(int))
                oReturn = int.Parse(sValue);
            else if (pType == typeof(long))
                oReturn = long.Parse(sValue);
            else if (pType == typeof(byte))
                oReturn = byte.Parse(sValue);
            else if (pType == typeof(decimal))
                oReturn = decimal.Parse(sValue, new CultureInfo("en-US"));
            else if (pType == typeof(DateTime))
                oReturn = CXml.GetDateTime(sValue);
            else if (pType == typeof(Type))
            {
                if (sValue == "String") oReturn = typeof(string);
                else if (sValue == "Int16") oReturn = typeof(Int16);
                else if (sValue == "Int32") oReturn = typeof(Int32);
                else if (sValue == "Int64") oReturn = typeof(Int64);
                else if (sValue == "Decimal") oReturn = typeof(decimal);
                else if (sValue == "Double") oReturn = typeof(double);
                else if (sValue == "DateTime") oReturn = typeof(DateTime);
                else if (sValue == "Boolean") oReturn = typeof(bool);
                else if (sValue == "ByteArray") oReturn = typeof(byte[]);
            }
            else if (pType == typeof(byte[]))
                oReturn = Convert.FromBase64String(sValue);
            else if (pType == typeof(bool))
                oReturn = (sValue == "1");
            else
                oReturn = null;
        }
        return oReturn;
    }

    /// <summary>
    /// The inverse of XmlToObj: null gives "", bool "1"/"0", decimal en-US, DateTime
    /// yyyy-MM-ddTHH:mm:ss, byte[] base64, Type its short name.
    /// </summary>
    public static string ObjToXml(object pObject)
    {
        if (pObject == null)
            return "";
        if (pObject is bool)
            return ((bool)pObject) ? "1" : "0";
        if (pObject is decimal)
            return ((decimal)pObject).ToString(new CultureInfo("en-US"));
        if (pObject is DateTime)
            return ((DateTime)pObject).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        if (pObject is byte[])
            return Convert.ToBase64String((byte[])pObject);
        if (pObject is Type)
            return ((Type)pObject) == typeof(byte[]) ? "ByteArray" : ((Type)pObject).Name;
        return Convert.ToString(pObject, CultureInfo.InvariantCulture);
    }

    public static string XmlToString(string pObject)
    {
        string sReturn = (string)CXml.XmlToObj(typeof(string), pObject);
        return sReturn;
    }

    /// <summary>
    /// XmlToDecimal, XmlToBoolean, XmlToDateTime and XmlToInt32 unbox XmlToObj's result directly.
    /// Empty or null input, which yields null, therefore throws on the cast.
    /// </summary>
    public static decimal XmlToDecimal(string pObject)
    {
        decimal dReturn = (decimal)CXml.XmlToObj(typeof(decimal), pObject);
        return dReturn;
    }

    public static bool XmlToBoolean(string pObject)
    {
        bool bReturn = (bool)CXml.XmlToObj(typeof(bool), pObject);
        return bReturn;
    }

    public static DateTime XmlToDateTime(string pObject)
    {
        DateTime dReturn = (DateTime)CXml.XmlToObj(typeof(DateTime), pObject);
        return dReturn;
    }

    public static int XmlToInt32(string pObject)
    {
        int iReturn = (int)CXml.XmlToObj(typeof(int), pObject);
        return iReturn;
    }

    public static byte[] XmlToByteArray(string pObject)
    {
        byte[] blReturn = CSyntax.ObjToByteArray(CXml.XmlToObj(typeof(byte[]), pObject));
        return blReturn;
    }

    /// <summary>
    /// Casting to a nullable type accepts null, so these wrappers return null for empty or null
    /// input instead of throwing.
    /// </summary>
    public static int? XmlToPInt32(string pObject)
    {
        int? iReturn = (int?)CXml.XmlToObj(typeof(int), pObject);
        return iReturn;
    }

    public static bool? XmlToPBoolean(string pObject)
    {
        bool? bReturn = (bool?)CXml.XmlToObj(typeof(bool), pObject);
        return bReturn;
    }

    public static DateTime? XmlToPDateTime(string pObject)
    {
        DateTime? dReturn = (DateTime?)CXml.XmlToObj(typeof(DateTime), pObject);
        return dReturn;
    }

    public static decimal? XmlToPDecimal(string pObject)
    {
        decimal? dReturn = (decimal?)CXml.XmlToObj(typeof(decimal), pObject);
        return dReturn;
    }

    public static byte? XmlToPByte(string pObject)
    {
        byte? bReturn = (byte?)CXml.XmlToObj(typeof(byte), pObject);
        return bReturn;
    }

    /// <summary>
    /// The N wrappers hand XmlToObj's result, which is null for empty input, to the matching
    /// CSyntax converter, and that converter decides what empty becomes.
    /// </summary>
    public static decimal XmlToNDecimal(string pObject)
    {
        decimal dReturn = CSyntax.ObjToNDecimal(CXml.XmlToObj(typeof(decimal), pObject));
        return dReturn;
    }

    public static int XmlToNInt32(string pObject)
    {
        int iReturn = CSyntax.ObjToNInt32(CXml.XmlToObj(typeof(int), pObject));
        return iReturn;
    }

    public static Int64 XmlToNInt64(string pObject)
    {
        Int64 iReturn = CSyntax.ObjToNInt64(CXml.XmlToObj(typeof(Int64), pObject));
        return iReturn;
    }

    public static byte XmlToNByte(string pObject)
    {
        byte bReturn = CSyntax.ObjToNByte(CXml.XmlToObj(typeof(byte), pObject));
        return bReturn;
    }

    public static bool XmlToNBoolean(string pObject)
    {
        bool bReturn = CSyntax.ObjToNBoolean(CXml.XmlToObj(typeof(bool), pObject));
        return bReturn;
    }

    /// <summary>
    /// Reads fixed positions of the yyyy-MM-ddTHH:mm:ss layout that ObjToXml writes: year at 0,
    /// month at 5, day at 8, hour at 11, minute at 14 and second at 17. Separators are not checked,
    /// and anything after the first 19 characters, such as fractional seconds or a zone suffix, is
    /// ignored. Null, a short string or an out-of-range value returns the default set on the first
    /// line.
    /// </summary>
    public static DateTime GetDateTime(String sDateTime)
    {
        DateTime dtmReturn = new DateTime(1970, 1, 1, 0, 0, 0);
        if (sDateTime != null)
        {
            try
            {
                int iYear = 0;
                int iMonth = 0;
                int iDay = 0;
                int iHour = 0;
                int iMinute = 0;
                int iSecond = 0;

                //XML DATETIME FORMAT SUCH AS "2013-01-01T00:00:00"
                iYear = int.Parse(sDateTime.Substring(0, 4));
                iMonth = int.Parse(sDateTime.Substring(5, 2));
                iDay = int.Parse(sDateTime.Substring(8, 2));
                iHour = int.Parse(sDateTime.Substring(11, 2));
                iMinute = int.Parse(sDateTime.Substring(14, 2));
                iSecond = int.Parse(sDateTime.Substring(17, 2));

                DateTime pTemp = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
                dtmReturn = pTemp;
            }
            catch (Exception)
            {
            }
        }
        return dtmReturn;
    }

    /// <summary>
    /// Returns the value unchanged, and null stays null.
    /// </summary>
    public static String Escape(String sValue)
    {
        if (sValue == null)
            return null;
        else
            return sValue;
    }

    public static String EscapeText(String sValue)
    {
        if (sValue == null)
            return null;
        else
        {
            // & is replaced first so that the ampersands of the &lt; and &gt; entities added next
            // are not escaped again. Only these three characters change, and quotes are left as
            // they are.
            sValue = sValue.Replace("&", "&amp;");
            sValue = sValue.Replace("<", "&lt;");
            sValue = sValue.Replace(">", "&gt;");

            return sValue;
        }
    }

    public static String Beauty(XmlDocument pDocument)
    {
        // Writes the document through an indenting XmlWriter into a StringBuilder, without an XML
        // declaration. The writer is closed before sb is read so that all buffered output has
        // reached it.
        StringBuilder sb = new StringBuilder();
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.OmitXmlDeclaration = true;
        settings.Indent = true;
        XmlWriter writer = XmlWriter.Create(sb, settings);
        pDocument.Save(writer);
        writer.Close();
        string sReturn = sb.ToString();
        return sReturn;
    }

    public static string ByteArrayToXml(byte[] aContent)
    {
        // ==========================================================================
        // Convert the bytearray to a string. Remove the BOM if it exists.
        // ==========================================================================
        try
        {
            byte[] baBom = UTF8Encoding.UTF8.GetPreamble();
            int i;

            System.Boolean fFoundBom = false;
            // The preamble is stripped only when the content is longer than it and starts with it.
            // Content that is exactly the preamble is decoded with the preamble kept.
            if (aContent.Length > baBom.Length && baBom.Length > 0)
            {
                fFoundBom = true;
                for (i = 0; i < baBom.Length; i++)
                    if (aContent[i] != baBom[i])
                        fFoundBom = false;
            }

            string sReturn = null;
            if (fFoundBom)
                sReturn = UTF8Encoding.UTF8.GetString(aContent, baBom.Length, aContent.Length - baBom.Length);
            else
                sReturn = UTF8Encoding.UTF8.GetString(aContent, 0, aContent.Length);

            return sReturn;
        }
        catch (System.Exception pException)
        {
            throw (pException);
        }
    }

    public static XmlDocument CreateXmlDocument(byte[] aContent)
    {
        try
        {
            string sContent = CXml.ByteArrayToXml(aContent);

            XmlDocument pXmlDocument = new XmlDocument();
            // With no resolver, external resources the document references are not fetched while
            // parsing.
            pXmlDocument.XmlResolver = null;
            pXmlDocument.LoadXml(sContent);

            return pXmlDocument;
        }
        catch (System.Exception pException)
        {
            throw (pException);
        }
    }

    public static void Save(XmlDocument pDocument, string sFile)
    {
        try
        {
            CTraceLog.Log("5739A829", "CXml::Save: [" + sFile + "]");
            // GetBytes adds no byte order mark, so the file holds the bare UTF-8 of OuterXml and
            // replaces any existing file. Failures are reported with the CTraceLog contents and
            // then rethrown.
            byte[] by = UTF8Encoding.UTF8.GetBytes(pDocument.OuterXml);
            File.WriteAllBytes(sFile, by);
        }
        catch (Exception Exc)
        {
            String sError = "CXml::Save: " + Exc.Message + " " + Exc.StackTrace + "\r\n\r\n" +
                                "TRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\n" +
                                "STACK TRACE:\r\n" + Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            throw Exc;
        }
    }

    public static void Load(XmlDocument pDocument, string sFile)
    {
        try
        {
            CTraceLog.Log("5739A825", "CXml::Load: [" + sFile + "]");
            // The file is read into memory first so that loading does not block
            // when another thread is attempting to read the file.
            byte[] by = File.ReadAllBytes(sFile);
            MemoryStream sm = new MemoryStream(by);
            // As in CreateXmlDocument, clearing the resolver keeps external resources from being
            // fetched. A failure is reported with the trace log and rethrown, as in Save.
            pDocument.XmlResolver = null;
            pDocument.Load(sm);
        }
        catch (Exception Exc)
        {
            String sError = "CXml::Load: " + Exc.Message + " " + Exc.StackTrace + "\r\n\r\n" +
                                "TRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\n" +
                                "STACK TRACE:\r\n" + Environment.StackTrace;

            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            throw Exc;
        }
    }
};
