/*
 * Converts loosely typed values, typically database column values, into typed results. The IsEmpty
 * and IsNull checks separate null, DBNull and empty strings. The ObjTo groups differ in how they
 * treat null: the P methods return a null nullable, the N methods return zero or false, and the
 * plain methods have no null handling. Nbsp turns empty values into an HTML placeholder for
 * display.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;

/// <summary>
/// Syntax conversion methods.
/// </summary>
internal class CSyntax
{
    #region Comparaison functions

    /// <summary>
    /// Checks an object to see if it is empty.
    /// </summary>
    /// <param name="pObject">Object to test.</param>
    /// <returns>True, if the object is null or empty string.</returns>
    public static bool IsEmpty(object pObject)
    {
        // Equals("") is true only for an empty string instance, so whitespace, DBNull or 0 count
        // as not empty.
        return pObject == null || pObject.Equals("");
    }

    /// <summary>
    /// Checks an object in the database to see if it is null.
    /// </summary>
    /// <param name="pObject">Object to test.</param>
    /// <returns>True, if the object is DBNull or null.</returns>
    public static bool IsNull(object pObject)
    {
        // DBNull.Value is the single DBNull instance, so Equals matches any DBNull a data reader
        // returns.
        return pObject == null || DBNull.Value.Equals(pObject);
    }

    #endregion






    #region Object convert functions

    public static string ObjToString(object pObject)
    {
        string sString;
        if (IsNull(pObject))
            sString = null;
        else
            sString = pObject as string;
        return sString;
    }

    public static short? ObjToPInt16(object pObject)
    {
        short? pNumber;
        if (pObject == null)
            pNumber = default(short?);
        else
            pNumber = (short)pObject;
        return pNumber;
    }

    public static int? ObjToPInt32(object pObject)
    {
        int? pNumber;
        if (pObject == null)
            pNumber = default(int?);
        else
            pNumber = (int)pObject;
        return pNumber;
    }

    public static long? ObjToPInt64(object pObject)
    {
        long? pNumber;
        if (pObject == null)
            pNumber = default(long?);
        else
            pNumber = (long)pObject;
        return pNumber;
    }

    public static decimal? ObjToPDecimal(object pObject)
    {
        decimal? pNumber;
        if (pObject == null)
            pNumber = default(decimal?);
        else
            pNumber = (decimal)pObject;
        return pNumber;
    }

    public static byte? ObjToPByte(object pObject)
    {
        byte? pNumber;
        if (pObject == null)
            pNumber = default(byte?);
        else
            pNumber = (byte)pObject;
        return pNumber;
    }

    public static char? ObjToPChar(object pObject)
    {
        char? pChar;
        if (pObject == null)
            pChar = default(char?);
        else
            pChar = (char)pObject;
        return pChar;
    }

    public static double? ObjToPDouble(object pObject)
    {
        double? pDouble;
        if (pObject == null)
            pDouble = default(double?);
        else
            pDouble = (double)pObject;
        return pDouble;
    }

    public static bool? ObjToPBoolean(object pObject)
    {
        bool? pBoolean;
        if (pObject == null)
            pBoolean = default(bool?);
        else
            pBoolean = (bool)pObject;
        return pBoolean;
    }

    public static DateTime? ObjToPDateTime(object pObject)
    {
        DateTime? pDateTime;
        if (pObject == null)
            pDateTime = default(DateTime?);
        else
            pDateTime = (DateTime)pObject;
        return pDateTime;
    }

    public static int ObjToNInt32(object pObject)
    {
        int iNumber;
        if (pObject == null)
            iNumber = 0;
        else
            iNumber = (int)pObject;
        return iNumber;
    }

    public static decimal ObjToNDecimal(object pObject)
    {
        decimal pNumber;
        if (pObject == null)
            pNumber = 0;
        else
            pNumber = (decimal)pObject;
        return pNumber;
    }

    public static bool ObjToNBoolean(object pObject)
    {
        bool bBoolean;
        if (pObject == null)
            bBoolean = false;
        else
            bBoolean = (bool)pObject;
        return bBoolean;
    }

    public static byte ObjToNByte(object pObject)
    {
        byte btByte;
        if (pObject == null)
            btByte = 0;
        else
            btByte = (byte)pObject;
        return btByte;
    }

    public static long ObjToNInt64(object pObject)
    {
        long lNumber;
        if (pObject == null)
            lNumber = 0L;
        else
            lNumber = (long)pObject;
        return lNumber;
    }

    public static int ObjToInt32(object pObject)
    {
        // With no null check, a null argument makes the unboxing throw NullReferenceException and
        // a wrong type throws InvalidCastException.
        int iReturn = (int)pObject;
        return iReturn;
    }

    public static decimal ObjToDecimal(object pObject)
    {
        decimal pReturn = (decimal)pObject;
        return pReturn;
    }

    public static DateTime ObjToDateTime(object pObject)
    {
        DateTime pDateTime = (DateTime)pObject;
        return pDateTime;
    }


    public static bool ObjToBoolean(object pObject)
    {
        bool bReturn = (bool)pObject;
        return bReturn;
    }

    public static byte[] ObjToByteArray(object pObject)
    {
        // Returns null for null and for any object that is not a byte array, without throwing.
        byte[] abyTemp = pObject as byte[];
        return abyTemp;
    }

    #endregion

    #region Data conversion for display

    /// <summary>
    /// null or an empty string becomes the &amp;nbsp; entity so an empty table cell keeps its
    /// layout; any other value uses ToString, so 0 prints as "0".
    /// </summary>
    public static string Nbsp(object pValue)
    {
        string sString;
        if (pValue != null && !pValue.Equals(""))
            sString = pValue.ToString();
        else
            sString = "&nbsp;";
        return sString;
    }

    #endregion
} // END Class CSyntax
