/*
 * Keeps one process-wide table of CHtmlPrinter objects keyed by title, reached through the static
 * Instance property, which builds the object on first use. AddPrinter creates a printer and stores
 * it under its title, ClearPrinters empties the table, and the static Die walks the table and
 * calls Die on each stored printer. Most methods catch their own exceptions, report them through
 * CDebug and return their default result; Die discards its exceptions silently.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Net;
using Android.Content;

using Android.Webkit;

using Android.Util;
using Android.Print;
using Android.Runtime;
using Java.IO;
using System.Collections;
using System.Collections.Generic;

class CHtmlPrinters : System.IDisposable
{
    /// <summary>
    /// Shared instance, set by the first constructor call, so Instance and Die both read the table
    /// from it.
    /// </summary>
    public static CHtmlPrinters m_pInstance = null;
    /// <summary>
    /// Maps a printer title (string key) to its CHtmlPrinter; written by AddPrinter and emptied by
    /// ClearPrinters.
    /// </summary>
    public System.Collections.Hashtable m_pPrinters;


    public CHtmlPrinters()
    {
        string error = null;

        // An exception becomes a report of its message, its stack trace and the current stack
        // trace, passed to CDebug and not rethrown; the other methods use the same handler.
        try
        {
            // Only the first object built registers itself as m_pInstance and creates the table; a
            // later construction returns here and leaves its own m_pPrinters unset.
            if (m_pInstance != null)
                return;

            m_pInstance = this;

            m_pPrinters = new System.Collections.Hashtable();

        }
        catch (System.Exception ex) { error = string.Concat(string.Concat(string.Concat(ex.Message + "(", ex.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace); CDebug.Debug(error); CDebug.Write(error); CDebug.SendMail("Debug report", error); CDebug.Show(error, CDebug.Error); }
    }

    /// <summary>
    /// Releases the resources held by this class.
    /// </summary>
    private void Cleanup()
    {
        string error  = null;
        try
        {

        }
        catch (System.Exception ex) { error = string.Concat(string.Concat(string.Concat(ex.Message + "(", ex.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace); CDebug.Debug(error); CDebug.Write(error); CDebug.SendMail("Debug report", error); CDebug.Show(error, CDebug.Error); }
    }

    /// <summary>
    /// Disposable related garbage collection of this class.
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
        // When disposing is false nothing is released.
        if (disposing)
        {
            Cleanup();
        }
    }

    /// <summary>
    /// Dispose this object.
    /// </summary>
    public void Dispose()
    {
        // Runs Cleanup through the virtual overload, then tells the GC no finalization is needed.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public static CHtmlPrinters Instance
    {
        get 
	    {
            string error = null;

            try
            {
                // Builds the instance lazily on first access; the constructor also assigns
                // m_pInstance itself.
                if (m_pInstance == null)
                    m_pInstance = new CHtmlPrinters();
            }
            catch (System.Exception ex) { error = string.Concat(string.Concat(string.Concat(ex.Message + "(", ex.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace); CDebug.Debug(error); CDebug.Write(error); CDebug.SendMail("Debug report", error); CDebug.Show(error, CDebug.Error); }

            return m_pInstance;
	    }
    }
    public void ClearPrinters()
    {
        string error = null;

        try
        {
            // Removes the entries only; the printers themselves are not told to Die.
            this.m_pPrinters.Clear();
        }
        catch (System.Exception ex) { error = string.Concat(string.Concat(string.Concat(ex.Message + "(", ex.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace); CDebug.Debug(error); CDebug.Write(error); CDebug.SendMail("Debug report", error); CDebug.Show(error, CDebug.Error); }
    }
    public CHtmlPrinter AddPrinter(HtmlPrinterType iType, string sTitle)
    {
        string error = null;
        CHtmlPrinter pRet = null;

        try
        {
            pRet = new CHtmlPrinter(iType, sTitle);
            // Indexer assignment replaces any printer already stored under the same title, so each
            // title maps to one printer. A null title makes the Hashtable throw here; the handler
            // reports it and the printer built on the line above is still returned, unstored.
            m_pPrinters[sTitle] = pRet;
        }
        catch (System.Exception ex) { error = string.Concat(string.Concat(string.Concat(ex.Message + "(", ex.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace); CDebug.Debug(error); CDebug.Write(error); CDebug.SendMail("Debug report", error); CDebug.Show(error, CDebug.Error); }

        return pRet;
    }

    public static List<string> GetSystemPrinters()
    {
        String error = null;
        List<string> lstRet = null;

        try
        {
            lstRet = new List<string>();
        }
        catch (System.Exception ex) { error = string.Concat(string.Concat(string.Concat(ex.Message + "(", ex.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace); CDebug.Debug(error); CDebug.Write(error); CDebug.SendMail("Debug report", error); CDebug.Show(error, CDebug.Error); }

        return lstRet;
    }
    public static string GetDefaultPrinter()
    {
        string error = null;
        string sRet = null;

        try
        {
        }
        catch (System.Exception ex) { error = string.Concat(string.Concat(string.Concat(ex.Message + "(", ex.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace); CDebug.Debug(error); CDebug.Write(error); CDebug.SendMail("Debug report", error); CDebug.Show(error, CDebug.Error); }

        return sRet;
    }
    /// <summary>
    /// Stops each stored printer. The first exception ends the loop, so later printers are skipped;
    /// an entry whose value is not a CHtmlPrinter leaves pPrinter null and throws on the Die call.
    /// </summary>
    static public void Die()
    {
        try
        {
            // Reading Instance creates the object and an empty table if none exists yet. Each
            // Hashtable item enumerates as a boxed DictionaryEntry, which is unboxed to reach the
            // printer.
            foreach (var pPrinterEntry in Instance.m_pPrinters)
            {
                // get pair
                CHtmlPrinter pPrinter = (pPrinterEntry as DictionaryEntry?)?.Value as CHtmlPrinter;
                // have, kill

                pPrinter.Die();
            }
        }
        catch (Exception ex) { }
    }


}
