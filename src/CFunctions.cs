/*
 * Gathers the app's static helpers for syncing, finalizing, locating document files, checking for
 * upgrades and downloading add-on packages. Long operations start on named background threads,
 * with their arguments packed into object arrays in a fixed order that the thread entry unpacks.
 * Results that touch the UI go back through RunOnUiThread or completion handlers. Named mutexes
 * serialise syncing, version downloads and reads of the downloaded package. Static flags carry
 * state from a starter to its completion handler, such as whether a non-info finalize succeeded or
 * an upgrade check is already running.
 */
using Java;

#region CFunctions

#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections;

#endregion

internal partial class CFunctions
{
    public static TSession m_pSyncServiceSession = null;
    /// <summary>
    /// Boxed DateTime of the last successful GetSync run, or null before the first one; GetSync
    /// compares it with the current time to skip repeat syncs within ten seconds.
    /// </summary>
    public static ValueType m_pLastGetDocumentGetSync = null;
    /// <summary>
    /// Named system mutex, so it is shared by every holder of the same name; SyncMainLoop releases
    /// it when the sync path throws.
    /// </summary>
    public static Mutex m_pSyncMutex = new Mutex(false, "TSMobileSyncMutex");
    public static String m_sLastSyncError = null;
    public static String m_sLastFiscalSyncError = null;
    public static String m_sLastAppendSyncDocumentError = null;
    /// <summary>
    /// Cleared by Finalize before each run, then checked and cleared again by
    /// FinalizeFifo_Completed to decide whether to offer sending documents to the server.
    /// </summary>
    public static Boolean m_bSuccessfulNonInfoFinalizes = false;

    /// <summary>
    /// Named mutex held for the whole of DownloadVersion, so only one version download runs at a
    /// time across holders of the name.
    /// </summary>
    public static Mutex m_pDownloadVersionMutex = new Mutex(false, "TSMobileDownloadVersionMutex");
    /// <summary>
    /// Set by AskUpgradeVersion to keep a second check from starting; cleared by
    /// AskUpgradeVersionMainLoop_Completed, or by AskUpgradeVersionMainLoop when its outer handler
    /// catches an exception.
    /// </summary>
    public static bool m_bAskUpgradeVersionInProgress = false;
    public static String m_sLastDownloadDocumentError = null;

    /// <summary>
    /// Bit flags that can be OR'ed to choose what a sync covers; the base type is long because
    /// InventoryStorages needs a bit above the 32-bit range.
    /// </summary>
    public enum SyncType : long
    {
        None                = 0,
        Documents           = 0x00000001,
        /// <summary>
        /// Alias with the same value as Documents, so the two cannot be told apart when tested.
        /// </summary>
        TransferDocuments   = Documents,
        ChangedLog          = 0x00000002,
        Archive             = 0x00000004,
        Inventory           = 0x00000008,
        Data                = 0x00200000,
        GetSync             = 0x08000000,
        AutoSync            = 0x10000000,
        InventoryItems      = 0x20000000,
        InventoryStorages   = 0x100000000,
        Settings            = 0x00100000,

        Computers           = 0x00000010,
        Regions             = 0x00000020,
        Users               = 0x00000040,
        Cashiers            = 0x00000080,
        Offices             = 0x00000100,
        Companies           = 0x00000200,
        TouchKeyboards      = 0x00000400,
        PriceActions        = 0x00000800,
        Taxes               = 0x00001000,
        Units               = 0x00002000,
        ItemsData           = 0x00008000,
        Barcodes            = 0x00010000,
        Payments            = 0x00020000,
        Partners            = 0x00040000,
        Countries           = 0x00080000,
        Storages            = 0x00400000,
        TaxClauses          = 0x00800000,
        PartnersCostCenters = 0x01000000,
        FursOffices         = 0x02000000,
        FiscalSync          = 0x04000000,
        Items               = 0x00004000,
        BuyerStats          = 0x40000000,
        BuyerStatsValues    = 0x80000000,

        /// <summary>
        /// Composite mask used by All; test a member against a combined value with bitwise AND
        /// rather than with equality.
        /// </summary>
        Registry            = 0x1E3FFFFF0,
        /// <summary>
        /// Union of the document, archive, inventory and registry masks.
        /// </summary>
        All                 = Documents | Archive | Inventory | Registry
    }

    /// <summary>
    /// Callback signature that Sync accepts, taking a success flag and the caller's own argument
    /// array.
    /// </summary>
    public delegate void SyncCompleteDelegate(Boolean bSuccessful, object[] aArguments);

    /// <summary>
    /// Moves sFile into the recycle-bin folder under the file name of sHintTargetFile, adding a
    /// numeric suffix until the name is free. For example, if a.xml and a.xml.1 already exist
    /// there, the file becomes a.xml.2.
    /// </summary>
    public static void RecycleFile(String sFile, String sHintTargetFile)
    {
        long iCounter = 0;
        String sTargetFile;
        while (true)
        {
            // Only the file name of the hint is kept, so its directory part has no effect on where
            // the file lands.
            sTargetFile = CMobile.MOBILE_RECYCLEBINFOLDER + "/" + (new FileInfo(sHintTargetFile)).Name;
            // The first try uses the bare name; each later try appends the current counter.
            if (iCounter > 0)
                sTargetFile += "." + iCounter;
            if (!CFile.Exists(sTargetFile))
                break;
            iCounter++;
        }
        CFile.Move(sFile, sTargetFile);
    }

    /// <summary>
    /// Starts a sync on a background thread and returns at once without a result; the callback, its
    /// arguments and the optional document filter travel with the thread arguments.
    /// </summary>
    public static void Sync(SyncType iSyncType, Boolean bAlertErrors, Boolean bAlertNotices, Boolean bDisplayProgress,
        SyncCompleteDelegate pSyncCompleteFunction = null, object[] aSyncCompleteArguments = null,
        System.Collections.Hashtable pOnlySpecifiedDocuments = null)
    {
        try
        {
            Thread pSyncThread = new Thread(SyncMainLoop); pSyncThread.Name = "CFunctions::SyncMainLoop";
            // The order in this array must match what the thread entry unpacks: sync type, the
            // three flags, callback, callback arguments, then the document filter.
            pSyncThread.Start(new object[] { iSyncType, bAlertErrors, bAlertNotices, bDisplayProgress, pSyncCompleteFunction, aSyncCompleteArguments, pOnlySpecifiedDocuments });
        }
        catch (Exception e)
        {
            // A failure to start the thread is reported four ways: debug log, written log, mailed
            // report and an on-screen error; the same block recurs in most methods here.
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Blocking form of the sync: it optionally opens the progress window with a preparation
    /// message, then runs __SyncMainLoop on the caller's thread and returns its result.
    /// </summary>
    public static Boolean SyncMainLoop(SyncType iSyncType, Boolean bAlertErrors, Boolean bAlertNotices, Boolean bDisplayProgress,
        SyncCompleteDelegate pSyncCompleteFunction, object[] aSyncCompleteArguments,
        System.Collections.Hashtable pOnlySpecifiedDocuments)
    {
        try
        {
            if (bDisplayProgress)
            {
                CWndProgress.Show();
                CWndProgress.SetDescription("Priprava na začetek prenosa podatkov.");
            }
            // GetSync calls this method directly, so that sync runs on the caller's thread rather
            // than a new one.
            Boolean bSynched = __SyncMainLoop(iSyncType, bAlertErrors, bAlertNotices, bDisplayProgress, pSyncCompleteFunction, aSyncCompleteArguments, pOnlySpecifiedDocuments);
            return bSynched;
        }
        catch (Exception e)
        {
            // On any exception the shared sync mutex is released before reporting, and the method
            // falls through to return false.
            m_pSyncMutex.ReleaseMutex();

            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Runs a GetSync-only sync at most once per ten seconds. If the last success was at t=0 s and
    /// this is called at t=7 s, 7000 ms is not over 10000, so it returns true without syncing; at
    /// t=11 s it syncs again.
    /// </summary>
    public static Boolean GetSync()
    {
        if (m_pLastGetDocumentGetSync == null || ((TimeSpan)(DateTime.Now - (DateTime)m_pLastGetDocumentGetSync)).TotalMilliseconds > 10 * 1000)
        {
            // The timestamp is updated only after a successful sync, so a failure leaves the next
            // call free to retry at once.
            if (!SyncMainLoop(SyncType.GetSync, true, false, true, null, null, null))
                return false;
            m_pLastGetDocumentGetSync = DateTime.Now;
        }
        return true;
    }

    /// <summary>
    /// Locates a document file on disk from its computer number and sequence, looking in the root
    /// folder, the Synched folder and at .Old copies.
    /// </summary>
    public class TDocumentInfo
    {
        public int m_iComputer;
        public int m_iSequence;

        /// <summary>
        /// Path of the document in its root folder. Documents are grouped one hundred per folder:
        /// computer 3 with sequence 1234 gives folder value 12, the string 12XX formatted by
        /// CFormat.Format, and the file name 3.00001234.xml.
        /// </summary>
        public String m_sRootDocumentFile
        {
            get
            {
                int iFolder = this.m_iSequence / 100;
                // The XX suffix is appended before formatting, so the folder name carries the
                // hundreds number followed by the literal XX.
                String sFolder = String.Format("{0}/{1}/{2}", CMobile.MOBILE_DOCUMENTSFOLDER, this.m_iComputer, CFormat.Format(iFolder + "XX", CFormat.Right, "0", 10));
                String sFile = String.Format("{0}.{1:00000000}.xml", this.m_iComputer, this.m_iSequence);
                String sDocument = String.Format("{0}/{1}", sFolder, sFile);
                return sDocument;
            }
        }

        /// <summary>
        /// Same folder as m_sRootDocumentFile, with a Synched subfolder inserted before the file
        /// name; m_bSynched relies on that folder name.
        /// </summary>
        public String m_sSynchedDocumentFile
        {
            get
            {
                int iFolder = this.m_iSequence / 100;
                String sFolder = String.Format("{0}/{1}/{2}", CMobile.MOBILE_DOCUMENTSFOLDER, this.m_iComputer, CFormat.Format(iFolder + "XX", CFormat.Right, "0", 10));
                String sFile = String.Format("{0}.{1:00000000}.xml", this.m_iComputer, this.m_iSequence);
                String sDocument = String.Format("{0}/Synched/{1}", sFolder, sFile);
                return sDocument;
            }
        }

        /// <summary>
        /// Returns the existing file for this document: the root path first, then the Synched path.
        /// Only if neither exists does it try to restore a .Old copy, and it returns null when
        /// nothing is found. If both paths exist, the root one wins.
        /// </summary>
        public String m_sRealDocumentFile
        {
            get
            {
                String sRootDocument = this.m_sRootDocumentFile;
                if (CFile.Exists(sRootDocument)) return sRootDocument;

                String sSynchedDocument = this.m_sSynchedDocumentFile;
                if (CFile.Exists(sSynchedDocument)) return sSynchedDocument;

                // The per-document mutex keeps the .Old restore from racing with other code that
                // takes the same document mutex.
                Mutex pMutex = CMobile.DocumentMutex(this.m_iComputer, this.m_iSequence);
                try
                {
                    pMutex.WaitOne();

                    // A leftover .Old file is moved back into place, and the path is returned only
                    // if the move actually produced the file.
                    if (CFile.Exists(sRootDocument + ".Old"))
                    {
                        CFile.Move(sRootDocument + ".Old", sRootDocument);
                        if (CFile.Exists(sRootDocument))
                        {
                            pMutex.ReleaseMutex();
                            return sRootDocument;
                        }
                    }
                    if (CFile.Exists(sSynchedDocument + ".Old"))
                    {
                        CFile.Move(sSynchedDocument + ".Old", sSynchedDocument);
                        if (CFile.Exists(sSynchedDocument))
                        {
                            pMutex.ReleaseMutex();
                            return sSynchedDocument;
                        }
                    }

                    pMutex.ReleaseMutex();
                }
                catch (Exception e)
                {
                    pMutex.ReleaseMutex();
                    throw e;
                }

                // Reached when neither the live files nor any .Old copy exist, so callers must
                // handle a null path.
                return null;
            }
        }

        /// <summary>
        /// True only when the found file lives in a folder named Synched; a missing document counts
        /// as not synched.
        /// </summary>
        public Boolean m_bSynched
        {
            get
            {
                String sRealDocument = this.m_sRealDocumentFile;
                if (sRealDocument == null || sRealDocument.Equals(""))
                    return false;
                // DirectoryInfo built on a file path still gives the containing folder as Parent,
                // and that folder's name is what is compared here.
                if (new DirectoryInfo(sRealDocument).Parent.Name == "Synched")
                    return true;
                return false;
            }
        }
    }

    public class AlreadySynchedException : Exception
    {
        public AlreadySynchedException(String sMessage) : base(sMessage) { }
    }

    /// <summary>
    /// One finalize request, as held in the fifo list that the FinalizeFifo handlers pass around.
    /// </summary>
    public class TFinalize
    {
        public int m_iCashier;
        public int m_iYear;
        public int m_iMonth;
        public int m_iDay;
        public Boolean m_bInfo;
        /// <summary>
        /// Set by FinalizeFifo_FinalizeAgain_Positive before the fifo loop is restarted.
        /// </summary>
        public Boolean m_bForceFinalizeAgain;
        /// <summary>
        /// Boxed dates, so null can stand for an unset bound.
        /// </summary>
        public ValueType m_pInfoFromDate;
        public ValueType m_pInfoToDate;
    }

    public class TNextDocument
    {
        public String m_sDocument;
        public ValueType m_iDocument;
        public ValueType m_iFursOffice;
    }

    #region LastArchive

    /// <summary>
    /// Returns the highest archive sequence for a computer. It first reads a cached number from the
    /// last-archive file; if reading or parsing fails, the file is deleted and the loop retries,
    /// which then falls through to a scan. The scan looks at every file two levels under the
    /// computer's archive folder and takes the second dot-separated part of its name, so
    /// 3.00000057.xml yields 57. It returns 0 when nothing is found.
    /// </summary>
    public static int LastArchive(int iComputer)
    {
        String sLastArchiveFile;
        while (true)
        {
            // Checked on every pass, so a missing data folder aborts with an exception before any
            // file is touched.
            if (!CDirectory.Exists(CMobile.m_sDataFolder))
                throw new Exception("Ne najdem podatkovne mape programa. Preverite, če je podatkovna kartica vstavljena.");

            // If last archive info file exists
            sLastArchiveFile = String.Format("{0}/{1}", CMobile.MOBILE_LASTARCHIVEFOLDER, iComputer);
            if (CFile.Exists(sLastArchiveFile))
            {
                TextReader pLastArchiveFileReader = null;
                try
                {
                    pLastArchiveFileReader = new StreamReader(sLastArchiveFile);
                    String sLastArchive = pLastArchiveFileReader.ReadToEnd();
                    pLastArchiveFileReader.Close();

                    // A file holding anything other than an integer throws here and goes to the
                    // recovery path below.
                    return int.Parse(sLastArchive);
                }
                catch (Exception e)
                {
                    CDebug.Debug(e.Message);
                    try
                    {
                        pLastArchiveFileReader.Close();
                    }
                    catch (Exception ee)
                    {
                        CDebug.Debug(ee.Message);
                    }
                    try
                    {
                        CFile.Delete(sLastArchiveFile);
                        // After the bad file is deleted the loop restarts; the next pass finds no
                        // file and breaks out to the scan.
                        continue;
                    }
                    catch (Exception ee)
                    {
                        CDebug.Debug(ee.Message);
                        // If the bad file cannot be deleted, the method gives up with an exception
                        // instead of looping.
                        throw new Exception("Napaka pri računanju naslednje proste sekvence.");
                    }
                }
            }
            // Reached only when no cached file exists at the start of the pass.
            break;
        }

        // Compute last archive by scanning archived documents
        if (!CFile.Exists(sLastArchiveFile))
        {
            int iLastArchive = 0;

            String sComputerDirectory = String.Format("{0}/{1}", CMobile.MOBILE_ARCHIVEFOLDER, iComputer);
            // A computer with no archive folder skips the scan and gets 0.
            if (CDirectory.Exists(sComputerDirectory))
            {
                String[] aFoldersInComputerDirectory = CDirectory.GetDirectories(sComputerDirectory);
                for (int i = 0; i < aFoldersInComputerDirectory.Length; i++)
                {
                    String sFolderInComputerDirectory = aFoldersInComputerDirectory[i];
                    // Only files directly inside each subfolder are read; deeper levels are not
                    // visited.
                    String[] aFoldersInFolderInComputerDirectory = CDirectory.GetFiles(sFolderInComputerDirectory);
                    for (int j = 0; j < aFoldersInFolderInComputerDirectory.Length; j++)
                    {
                        String sFolderInFolderInComputerDirectory = aFoldersInFolderInComputerDirectory[j];
                        String sFileName = (new FileInfo(sFolderInFolderInComputerDirectory)).Name;
                        try
                        {
                            // Names without a second dot-separated part, or with a non-numeric
                            // one, throw and are skipped by the empty catch.
                            int iArchive = int.Parse(sFileName.Split(new char[] { '.' })[1]);
                            if (iArchive > iLastArchive)
                                iLastArchive = iArchive;
                        }
                        catch (Exception e) { }
                    }
                }
            }

            return iLastArchive;
        }
        else throw new Exception("Napaka pri iskanju zaporedne sekvence zadnjega dokumenta.");
    }

    #endregion

    /// <summary>
    /// Opens progress when asked, then starts SyncCheckMainLoop on a background thread with the
    /// start date and both flags packed in that order.
    /// </summary>
    public static void SyncCheck(ValueType pFromDate, Boolean bAlert, Boolean bDisplayProgress)
    {
        try
        {
            if (bDisplayProgress)
                CWndProgress.Show();
            // The description is set whenever bAlert is true, whatever the value of
            // bDisplayProgress.
            if (bAlert)
                CWndProgress.SetDescription("Poteka preverjanje podatkov sinhronizacije.");
            Thread pThread = new Thread(SyncCheckMainLoop); pThread.Name = "CFunctions::SyncCheckMainLoop";
            pThread.Start(new object[] { pFromDate, bAlert, bDisplayProgress });
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    #region PIN

    /// <summary>
    /// Opens the progress window and starts device activation on a background thread, passing the
    /// PIN as the only array element.
    /// </summary>
    public static void ActivatePin(String sPin)
    {
        try
        {
            CWndProgress.Show(0);
            CWndProgress.SetDescription("Poteka aktivacija naprave.");
            Thread pThread = new Thread(ActivatePinMainLoop); pThread.Name = "CFunctions::ActivatePinMainLoop";
            pThread.Start(new object[] { sPin });
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /// <summary>
    /// Thread entry: unpacks the PIN from the argument array and calls the string overload; any
    /// exception is shown as a system error instead of ending the thread with an unhandled error.
    /// </summary>
    public static void ActivatePinMainLoop(object pArguments)
    {
        try
        {
            Object[] aObjectArguments = pArguments as object[];
            String sPin = aObjectArguments[0] as String;
            ActivatePinMainLoop(sPin);
        }
        catch (Exception e) { CDebug.Show("Sistemska napaka." + " [" + e.Message + "]", CDebug.Error); }
    }

    /// <summary>
    /// Hides progress and tells the login page that the device is activated.
    /// </summary>
    public static void ActivatePin_Completed_Successfully()
    {
        try
        {
            CWndProgress.Hide();
            CPageLogin.Instance.Activated();
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Error path that only hides the progress window.
    /// </summary>
    public static void ActivatePin_Completed_Error()
    {
        try
        {
            CWndProgress.Hide();
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    #endregion

    #region Finalize

    /// <summary>
    /// Clears the success flag before starting FinalizeMainLoop, so FinalizeFifo_Completed reacts
    /// only to successes from this run.
    /// </summary>
    public static void Finalize(int iCashier, Boolean bInfo, CPage pReturnPage, ValueType pInfoFromDate, ValueType pInfoToDate)
    {
        try
        {
            m_bSuccessfulNonInfoFinalizes = false;
            Thread pThread = new Thread(FinalizeMainLoop); pThread.Name = "CFunctions::FinalizeMainLoop";
            pThread.Start(new object[] { iCashier, bInfo, pReturnPage, pInfoFromDate, pInfoToDate });
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Handler for a yes answer to finalizing again. aArguments holds the fifo list, the return
    /// page and the TFinalize, in that order. It marks the request as forced and restarts the fifo
    /// loop on a new thread with the same list.
    /// </summary>
    public static Boolean FinalizeFifo_FinalizeAgain_Positive(object[] aArguments)
    {
        try
        {
            System.Collections.ArrayList pFifo = aArguments[0] as System.Collections.ArrayList; CPage pReturnPage = aArguments[1] as CPage; TFinalize pFinalize = aArguments[2] as TFinalize;
            pFinalize.m_bForceFinalizeAgain = true;
            Thread pThread = new Thread(FinalizeFifoMainLoop); pThread.Name = "CFunctions::FinalizeFifoMainLoop";
            pThread.Start(new object[] { pFifo, pReturnPage });
            return true;
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Handler for a no answer: the request is taken out of the fifo before the loop restarts, so
    /// the loop goes on with the remaining requests.
    /// </summary>
    public static Boolean FinalizeFifo_FinalizeAgain_Negative(object[] aArguments)
    {
        try
        {
            System.Collections.ArrayList pFifo = aArguments[0] as System.Collections.ArrayList; TFinalize pFinalize = aArguments[2] as TFinalize; CPage pReturnPage = aArguments[1] as CPage;
            // Remove matches by reference, so the TFinalize must be the same instance that sits in
            // the list.
            pFifo.Remove(pFinalize);
            Thread pThread = new Thread(FinalizeFifoMainLoop); pThread.Name = "CFunctions::FinalizeFifoMainLoop";
            pThread.Start(new object[] { pFifo, pReturnPage });
            return true;
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Restarts the fifo loop on a new thread with the list and return page exactly as given.
    /// </summary>
    public static Boolean FinalizeFifo_Restart(Boolean bPrinted, object[] aArguments)
    {
        try
        {
            System.Collections.ArrayList pFifo = aArguments[0] as System.Collections.ArrayList; CPage pReturnPage = aArguments[1] as CPage;
            Thread pThread = new Thread(FinalizeFifoMainLoop); pThread.Name = "CFunctions::FinalizeFifoMainLoop";
            pThread.Start(new object[] { pFifo, pReturnPage });
            return true;
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Runs after the fifo finishes: it hides progress and, if a non-info finalize succeeded, asks
    /// whether to send documents now, passing CPageMain.Instance.SyncDocuments as the handler.
    /// </summary>
    public static void FinalizeFifo_Completed()
    {
        try
        {
            CWndProgress.Hide();

            if (m_bSuccessfulNonInfoFinalizes == true)
            {
                // Cleared before asking, so a second completion does not ask again.
                m_bSuccessfulNonInfoFinalizes = false;
                String sMessage = "Ali želite narediti prenos dokumentov na strežnik? Prenos je nujno potreben za preprečitev morebitne izgube podatkov.";
                CDebug.Question(sMessage, CDebug.Warning, true, null, CPageMain.Instance.SyncDocuments);
            }
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    #endregion

    #region Download Version

    /// <summary>
    /// Serialises version downloads through m_pDownloadVersionMutex and returns the result of
    /// __DownloadVersion; on an exception it releases the mutex, shows and logs the error and
    /// returns false.
    /// </summary>
    public static Boolean DownloadVersion(TSession pServiceSession, Boolean bAlert, Boolean bDisplayProgress)
    {
        try
        {
            Boolean bSynched = false;
            m_pDownloadVersionMutex.WaitOne();
            bSynched = __DownloadVersion(pServiceSession, bAlert, bDisplayProgress);
            m_pDownloadVersionMutex.ReleaseMutex();
            return bSynched;
        }
        catch (Exception e)
        {
            m_pDownloadVersionMutex.ReleaseMutex();
            CDebug.Show("Neznana napaka pri nadgradnji programa." + "\r\n" + "Opis napake" + ": " + e.Message, CDebug.Error);
            CDebug.Debug("CFunctions::DownloadVersion: " + e.Message + " " + e.StackTrace);
            CDebug.Write("CFunctions::DownloadVersion: " + e.Message + " " + e.StackTrace);
            CDebug.SendMail("Debug report", "CFunctions::DownloadVersion: " + e.Message + " " + e.StackTrace);
        }
        return false;
    }

    /// <summary>
    /// Starts the system package installer on the downloaded package, but only when both the
    /// version-ready marker and the package file exist.
    /// </summary>
    public static void UpgradeVersion()
    {
        try
        {
            String sTargetFile = String.Format("{0}/TSMobileDroid.apk", CMobile.DOWNLOADS_FOLDER);
            if (CFile.Exists(CMobile.DOWNLOADS_VERSIONREADYFILE) && CFile.Exists(sTargetFile))
            {
                try
                {
                    Android.Content.Intent pIntent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                    pIntent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(sTargetFile)), "application/vnd.android.package-archive");
                    // NewTask is needed because the activity is started from an application
                    // context rather than from an activity.
                    pIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
                    Application.Context.StartActivity(pIntent);
                    return;
                }
                catch (Exception e)
                {
                    CDebug.Show("Napaka pri nadgradnji programa." + " " + "[" + e.Message + "]", CDebug.Error);
                }
            }
            else CDebug.Show("Neznana napaka pri nadgradnji programa.", CDebug.Error);
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Starts the background upgrade check unless one is already running; the flag stays set until
    /// the check's completion handler runs on the UI thread.
    /// </summary>
    public static void AskUpgradeVersion()
    {
        try
        {
            if (m_bAskUpgradeVersionInProgress == true)
                return;
            m_bAskUpgradeVersionInProgress = true;

            new Thread(AskUpgradeVersionMainLoop).Start();
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Background check for a newer downloaded version. Under the package mutex it opens the
    /// downloaded package as a zip, finds the main assembly entry, extracts it to the temp folder
    /// and compares its product version with the running one. The outcome is posted to the UI
    /// thread through AskUpgradeVersionMainLoop_Completed. It stays false if the files are missing,
    /// the entry is absent, the version is unreadable or not newer, or any step throws.
    /// </summary>
    public static void AskUpgradeVersionMainLoop()
    {
        try
        {
            Boolean bUpgrade = false;
            FileStream pFileStream = null;
            Java.Util.Zip.ZipInputStream pZipInputStream = null;
            try
            {
                // Held while the package is read, so another holder of this mutex cannot change it
                // mid-read.
                CMobile.m_pApkFileMutex.WaitOne();

                // If version file exists, decompress and check
                String sTargetFile = CMobile.DOWNLOADS_FOLDER + "/TSMobileDroid.apk";
                if (CFile.Exists(CMobile.DOWNLOADS_VERSIONREADYFILE) && CFile.Exists(sTargetFile))
                {
                    CDebug.Debug("CFunctions::AskUpgradeVersionMainLoop: Found version file. Decompressing it to check if we need to ask for upgrade.");
                    pFileStream = new FileStream(sTargetFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                    pZipInputStream = new Java.Util.Zip.ZipInputStream(pFileStream);
                    Java.Util.Zip.ZipEntry pZipEntry;
                    while ((pZipEntry = pZipInputStream.NextEntry) != null)
                    {
                        if (pZipEntry.Name == "assemblies/TSMobile.dll")
                        {
                            CDebug.Debug("CFunctions::AskUpgradeVersionMainLoop: Found TSMobile.dll inside version file. Decompressing it.");
                            String sTargetFile__ = String.Format("{0}/TSMobile-Droid.dll", CMobile.MOBILE_TEMPFOLDER);
                            // Any earlier extract is deleted first, so the version is read from
                            // this package only.
                            if (CFile.Exists(sTargetFile__))
                                CFile.Delete(sTargetFile__);

                            FileStream pTargetFileStream = new FileStream(sTargetFile__, FileMode.Create, FileAccess.Write, FileShare.None);

                            byte[] aBuffer = new byte[1024];
                            while (true)
                            {
                                // Copies in 1024-byte chunks until the zip stream reports no more
                                // bytes for the current entry.
                                int iReadBytes = pZipInputStream.Read(aBuffer, 0, aBuffer.Length);
                                if (iReadBytes <= 0)
                                    break;
                                pTargetFileStream.Write(aBuffer, 0, iReadBytes);
                            }

                            pTargetFileStream.Close();

                            CDebug.Debug("CFunctions::AskUpgradeVersionMainLoop: Getting product version from TSMobile.dll.");
                            // The version is read from the extracted copy on disk rather than from
                            // the zip stream.
                            String sVersion = CVersion.GetProductVersion(sTargetFile__);
                            if (sVersion == null || sVersion.Equals(""))
                            {
                                CDebug.Debug("CFunctions::AskUpgradeVersionMainLoop: Unable to read version from file " + sTargetFile__ + ".");
                                CDebug.Write("CFunctions::AskUpgradeVersionMainLoop: Unable to read version from file " + sTargetFile__ + ".");
                            }
                            else if (CVersion.IsNewerVersion(sVersion, CMobile.Version()))
                            {
                                CDebug.Debug("CFunctions::AskUpgradeVersionMainLoop: Version in version file is newer than our version. Ask for upgrade.");
                                bUpgrade = true;
                            }
                            else CDebug.Debug("CFunctions::AskUpgradeVersionMainLoop: Version in version file is not newer than our version. No need to upgrade.");
                            // Only the first matching entry is examined; the scan stops after it.
                            break;
                        }
                    }
                    pZipInputStream.Close();
                    pFileStream.Close();
                }

                CMobile.m_pApkFileMutex.ReleaseMutex();
            }
            catch (Exception e)
            {
                // On failure the mutex is released and both streams are closed, each close guarded
                // so that a second error is swallowed.
                CMobile.m_pApkFileMutex.ReleaseMutex();
                if (pZipInputStream != null)
                {
                    try { pZipInputStream.Close(); pZipInputStream = null; } catch (Exception ee) { }
                }
                if (pFileStream != null)
                {
                    try { pFileStream.Close(); pFileStream = null; } catch (Exception ee) { }
                }
                CDebug.Debug("CFunctions::AskUpgradeVersion: " + e.Message);
                CDebug.Write("CFunctions::AskUpgradeVersion: " + e.Message);
            }
            // The result is posted to the UI thread because the completion handler can open a
            // question dialog.
            CAction pRunFunctionAction = new CAction(AskUpgradeVersionMainLoop_Completed); Object[] aArguments = new object[] { bUpgrade };
            Java.Lang.IRunnable pRunnableUi = new CRunnable(pRunFunctionAction, aArguments);
            Application.Context.RunOnUiThread(pRunnableUi);
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            // Clearing the flag here lets a later check start when this thread failed before the
            // completion handler could run.
            m_bAskUpgradeVersionInProgress = false;
        }
    }

    #endregion

    #region Download Team Viewer Addon

    /// <summary>
    /// Downloads a support package and writes a ready marker. The marker is deleted first and
    /// created again only after a successful download, so its presence means the package finished
    /// downloading. Returns false if the marker cannot be deleted or the download fails.
    /// </summary>
    public static Boolean DownloadTeamViewer()
    {
        try
        {
            // Delete ready file
            try
            {
                if (CFile.Exists(CMobile.DOWNLOADS_TEAMVIEWERREADYFILE)) CFile.Delete(CMobile.DOWNLOADS_TEAMVIEWERREADYFILE);
            }
            catch (Exception e)
            {
                CDebug.Show("Naslov pri dostopanju do datoteke za prenos." + " [" + e.Message + "]", CDebug.Error);
                return false;
            }

            // Download file
            try
            {
                String sTargetFile = CMobile.DOWNLOADS_FOLDER + "/TeamViewer.QuickSupport.apk";

                WebClient pWebClient = new WebClient();
                pWebClient.Credentials = new NetworkCredential("<USERNAME>", "<PASSWORD>");
                // The base address from DownloadsAddress is joined to the file name by plain
                // string concatenation.
                pWebClient.DownloadFile(DownloadsAddress() + @"TeamViewer.QuickSupport.apk", sTargetFile);
            }
            catch (Exception e)
            {
                CDebug.Show("Napaka pri prenosu datoteke." + " [" + e.Message + "]", CDebug.Error);
                return false;
            }

            // Write ready file
            FileStream pTargetFileStream = null;
            try
            {
                // Create returns an open stream that is closed at once; only the existence of the
                // empty file matters.
                CFile.Create(CMobile.DOWNLOADS_TEAMVIEWERREADYFILE).Close();
            }
            catch (Exception e)
            {
                CDebug.Debug(e.Message);
                try
                {
                    pTargetFileStream.Close();
                }
                catch (Exception ee)
                {
                    CDebug.Debug(ee.Message);
                }
            }

            // Done
            return true;
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Same marker sequence as DownloadTeamViewer, but the package is chosen by the device
    /// manufacturer, lower-cased and matched against four names. Any other manufacturer returns
    /// false with the marker already deleted and nothing downloaded.
    /// </summary>
    public static Boolean DownloadTeamViewerAddon()
    {
        try
        {
            // Delete ready file
            try
            {
                if (CFile.Exists(CMobile.DOWNLOADS_TEAMVIEWERADDONREADYFILE)) CFile.Delete(CMobile.DOWNLOADS_TEAMVIEWERADDONREADYFILE);
            }
            catch (Exception e)
            {
                CDebug.Show("Naslov pri dostopanju do datoteke za prenos." + " [" + e.Message + "]", CDebug.Error);
                return false;
            }

            // Download file
            try
            {
                String sTargetFile = null;

                if (Android.OS.Build.Manufacturer.ToLower() == "samsung")
                    sTargetFile = CMobile.DOWNLOADS_FOLDER + "/TeamViewer.QuickSupport.Samsung.apk";
                else if (Android.OS.Build.Manufacturer.ToLower() == "lge")
                    sTargetFile = CMobile.DOWNLOADS_FOLDER + "/TeamViewer.QuickSupport.LG.apk";
                else if (Android.OS.Build.Manufacturer.ToLower() == "lenovo")
                    sTargetFile = CMobile.DOWNLOADS_FOLDER + "/TeamViewer.QuickSupport.Lenovo.apk";
                else if (Android.OS.Build.Manufacturer.ToLower() == "huawei")
                    sTargetFile = CMobile.DOWNLOADS_FOLDER + "/TeamViewer.QuickSupport.Huawei.apk";
                if (sTargetFile == null)
                    return false;

                WebClient pWebClient = new WebClient();
                pWebClient.Credentials = new NetworkCredential("<USERNAME>", "<PASSWORD>");
                // The manufacturer is tested again here, and this chain must stay in step with the
                // earlier choice of target file.
                if (Android.OS.Build.Manufacturer.ToLower() == "samsung")
                    pWebClient.DownloadFile(DownloadsAddress() + @"TeamViewer.QuickSupport.Samsung.apk", sTargetFile);
                else if (Android.OS.Build.Manufacturer.ToLower() == "lge")
                    pWebClient.DownloadFile(DownloadsAddress() + @"TeamViewer.QuickSupport.LG.apk", sTargetFile);
                else if (Android.OS.Build.Manufacturer.ToLower() == "lenovo")
                    pWebClient.DownloadFile(DownloadsAddress() + @"TeamViewer.QuickSupport.Lenovo.apk", sTargetFile);
                else if (Android.OS.Build.Manufacturer.ToLower() == "huawei")
                    pWebClient.DownloadFile(DownloadsAddress() + @"TeamViewer.QuickSupport.Huawei.apk", sTargetFile);
            }
            catch (Exception e)
            {
                CDebug.Show("Napaka pri prenosu datoteke." + " [" + e.Message + "]", CDebug.Error);
                return false;
            }

            // Write ready file
            FileStream pTargetFileStream = null;
            try
            {
                CFile.Create(CMobile.DOWNLOADS_TEAMVIEWERADDONREADYFILE).Close();
            }
            catch (Exception e)
            {
                CDebug.Debug(e.Message);
                try
                {
                    pTargetFileStream.Close();
                }
                catch (Exception ee)
                {
                    CDebug.Debug(ee.Message);
                }
            }

            // Done
            return true;
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return false;
    }

    #endregion

    #region Download Barcode Scanner

    /// <summary>
    /// Downloads the scanner package with the same delete, download, create-marker sequence as the
    /// other download helpers.
    /// </summary>
    public static Boolean DownloadBarcodeScanner()
    {
        try
        {
            // Delete ready file
            try
            {
                if (CFile.Exists(CMobile.DOWNLOADS_BARCODESCANNERREADYFILE)) CFile.Delete(CMobile.DOWNLOADS_BARCODESCANNERREADYFILE);
            }
            catch (Exception e)
            {
                CDebug.Show("Naslov pri dostopanju do datoteke za prenos." + " [" + e.Message + "]", CDebug.Error);
                return false;
            }

            // Download file
            try
            {
                String sTargetFile = CMobile.DOWNLOADS_FOLDER + "/BarcodeScanner.apk";

                WebClient pWebClient = new WebClient();
                pWebClient.Credentials = new NetworkCredential("<USERNAME>", "<PASSWORD>");
                pWebClient.DownloadFile(DownloadsAddress() + @"BarcodeScanner.apk", sTargetFile);
            }
            catch (Exception e)
            {
                CDebug.Show("Napaka pri prenosu datoteke." + " [" + e.Message + "]", CDebug.Error);
                return false;
            }

            // Write ready file
            FileStream pTargetFileStream = null;
            try
            {
                CFile.Create(CMobile.DOWNLOADS_BARCODESCANNERREADYFILE).Close();
            }
            catch (Exception e)
            {
                CDebug.Debug(e.Message);
                try
                {
                    pTargetFileStream.Close();
                }
                catch (Exception ee)
                {
                    CDebug.Debug(ee.Message);
                }
            }

            // Done
            return true;
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return false;
    }

    #endregion

    #region Missing members

    /// <summary>
    /// Runs on the UI thread after the upgrade check: it clears the in-progress flag and, when
    /// aArguments[0] is true, asks whether to install now with UpgradeVersion as the handler.
    /// </summary>
    public static Boolean AskUpgradeVersionMainLoop_Completed(object[] aArguments)
    {
        try
        {
            m_bAskUpgradeVersionInProgress = false;
            // The unboxing cast requires aArguments[0] to be a Boolean, as
            // AskUpgradeVersionMainLoop supplies.
            if ((Boolean)aArguments[0] == true)
            {
                CDebug.Question("Na voljo je nova verzija programa. Ali jo želite namestiti zdaj?", CDebug.Notice, true, null, UpgradeVersion);
            }
            return true;
        }
        catch (Exception e)
        {
            String sError = e.Message + "(" + e.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        return false;
    }

    #endregion
}

#endregion
