using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

/// <summary>
/// The talk with the back-office server: registry download, document, inventory and log upload,
/// the server's last sequence, the sync check and the PIN activation. Every message is a Packet
/// sent by CMobile.Send; the sync runs under m_pSyncMutex with the device's session.
/// </summary>
internal partial class CFunctions
{
    #region Sync

    public static void SyncMainLoop(object pArguments)
    {
        try
        {
            object[] aArguments = pArguments as object[];
            SyncMainLoop((SyncType)aArguments[0], (Boolean)aArguments[1], (Boolean)aArguments[2], (Boolean)aArguments[3],
                aArguments[4] as SyncCompleteDelegate, aArguments[5] as object[], aArguments[6] as Hashtable);
        }
        catch (Exception e) { CDebug.Show("Sistemska napaka." + " [" + e.Message + "]", CDebug.Error); }
    }

    /// <summary>
    /// Runs the parts that iSyncType names, in order: registry, documents (all unsynched ones or
    /// only the specified ones), inventories, the changed log, the server's sync state. The first
    /// failure ends the sync; its text is kept in m_sLastSyncError and the session is dropped.
    /// </summary>
    public static Boolean __SyncMainLoop(SyncType iSyncType, Boolean bAlertErrors, Boolean bAlertNotices, Boolean bDisplayProgress,
        SyncCompleteDelegate pSyncCompleteFunction, object[] aSyncCompleteArguments,
        System.Collections.Hashtable pOnlySpecifiedDocuments)
    {
        Boolean bSynched = false;
        m_pSyncMutex.WaitOne();
        try
        {
            m_sLastSyncError = null;
            if (m_pSyncServiceSession == null)
                m_pSyncServiceSession = CreateSyncSession();
            TSession pSession = m_pSyncServiceSession;

            if ((iSyncType & SyncType.Registry) != 0)
            {
                if (bDisplayProgress) CWndProgress.SetDescription("Poteka prenos šifrantov.");
                SyncRegistry(pSession, iSyncType & SyncType.Registry);
            }
            if ((iSyncType & SyncType.Documents) != 0)
            {
                if (bDisplayProgress) CWndProgress.SetDescription("Poteka prenos dokumentov.");
                TransferDocuments(pSession, pOnlySpecifiedDocuments);
            }
            if ((iSyncType & SyncType.Inventory) != 0)
            {
                if (bDisplayProgress) CWndProgress.SetDescription("Poteka prenos inventur.");
                foreach (String sFile in CDirectory.GetFiles(CMobile.MOBILE_INVENTORYFOLDER, "*.xml"))
                    Upload(pSession, new CCommunicationDocument(), "Inventory", new FileInfo(sFile).Name, CFile.ReadAllBytes(sFile));
            }
            if ((iSyncType & SyncType.ChangedLog) != 0)
                TransferChangedLog(pSession);
            if ((iSyncType & SyncType.GetSync) != 0)
            {
                if (bDisplayProgress) CWndProgress.SetDescription("Poteka pridobivanje stanja sinhronizacije.");
                GetSync(pSession);
            }
            bSynched = true;
        }
        catch (Exception e)
        {
            m_sLastSyncError = e.Message;
            m_pSyncServiceSession = null;
            CDebug.Debug("CFunctions::__SyncMainLoop: " + e.Message);
            CDebug.Write("CFunctions::__SyncMainLoop: " + e.Message);
        }
        m_pSyncMutex.ReleaseMutex();

        if (bDisplayProgress)
            CWndProgress.Hide();
        if (!bSynched && bAlertErrors)
            CDebug.Show("Napaka pri prenosu podatkov." + "\r\n" + "Opis napake" + ": " + m_sLastSyncError, CDebug.Error);
        else if (bSynched && bAlertNotices)
            CDebug.Show("Prenos podatkov je uspešno končan.", CDebug.Notice);
        if (pSyncCompleteFunction != null)
            Application.Context.RunOnUiThread(new Action(delegate { pSyncCompleteFunction(bSynched, aSyncCompleteArguments); }));
        return bSynched;
    }

    /// <summary>
    /// The sync's session: the device's account after the PIN activation, else the service account.
    /// </summary>
    private static TSession CreateSyncSession()
    {
        XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
        String sComputerUsername = CXml.XmlToString(pMobile.GetAttribute("sComputerUsername"));
        if (sComputerUsername == null || sComputerUsername.Equals(""))
            return CMobile.CreateServiceSession();
        TSession pSession = CMobile.Login(CXml.XmlToString(pMobile.GetAttribute("sServiceAddress")), sComputerUsername,
            CXml.XmlToString(pMobile.GetAttribute("sComputerPassword")), CXml.XmlToString(pMobile.GetAttribute("sProxyAppKey")), true);
        if (pSession == null)
            throw new Exception(CMobile.m_sLastError);
        return pSession;
    }

    /// <summary>
    /// True when the device has a server and its own account, so that it can sync on its own.
    /// </summary>
    internal static Boolean IsActivated()
    {
        XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
        return pMobile.GetAttribute("sServiceAddress") != "" && pMobile.GetAttribute("sComputerUsername") != "";
    }

    /// <summary>
    /// Writes the registry files that the server sends for the asked types (a Packet as the file
    /// stores it, or the file's bytes in aData), then reloads them on the UI thread.
    /// </summary>
    private static void SyncRegistry(TSession pSession, SyncType iSyncType)
    {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].SetAttribute("sType", "Registry");
        pRequest["Packet"].SetAttribute("iSyncType", CXml.ObjToXml((long)iSyncType));
        XmlDocument pAnswer = CMobile.Send(pSession.m_sServiceAddress, pSession, pRequest);
        foreach (XmlNode pNode in pAnswer["Packet"].ChildNodes)
        {
            XmlElement pFile = pNode as XmlElement;
            if (pFile == null || pFile.Name != "File")
                continue;
            String sFile = CMobile.m_sDataFolder + "/" + pFile.GetAttribute("sName");
            if (pFile.HasAttribute("aData"))
            {
                CFile.WriteAllBytes(sFile, CXml.XmlToObj(typeof(byte[]), pFile.GetAttribute("aData")) as byte[]);
                continue;
            }
            XmlDocument pDocument = new XmlDocument();
            pDocument.AppendChild(pDocument.ImportNode(pFile["Packet"], true));
            CXml.Save(pDocument, sFile);
        }

        // The load types share the sync types' bits, but for the buyer statistics, four bits lower.
        long iLoad = ((long)iSyncType & 0x23FFFFF0) | (((long)iSyncType & (long)(SyncType.BuyerStats | SyncType.BuyerStatsValues)) >> 4);
        Application.Context.RunOnUiThread(new Action(delegate { CMobile.Instance.LoadRegistry((CMobile.LoadRegistryType)iLoad); }));
    }

    /// <summary>
    /// The documents not yet synched: the files in the documents folders that are not in Synched/.
    /// </summary>
    internal static ArrayList GetUnsynchedDocuments()
    {
        ArrayList aDocuments = new ArrayList();
        foreach (String sComputerFolder in CDirectory.GetDirectories(CMobile.MOBILE_DOCUMENTSFOLDER))
        {
            foreach (String sFolder in CDirectory.GetDirectories(sComputerFolder))
            {
                foreach (String sFile in CDirectory.GetFiles(sFolder, "*.xml"))
                {
                    String[] aName = new FileInfo(sFile).Name.Split('.');
                    TDocumentInfo pDocumentInfo = new TDocumentInfo();
                    if (aName.Length == 3 && int.TryParse(aName[0], out pDocumentInfo.m_iComputer) && int.TryParse(aName[1], out pDocumentInfo.m_iSequence))
                        aDocuments.Add(pDocumentInfo);
                }
            }
        }
        return aDocuments;
    }

    /// <summary>
    /// Uploads each document and moves it to Synched/ once the server has it. The marker
    /// "&lt;computer&gt;.Synched" that the exit looks for stands only while nothing is left to send.
    /// </summary>
    private static void TransferDocuments(TSession pSession, Hashtable pOnlySpecifiedDocuments)
    {
        ArrayList aDocuments = pOnlySpecifiedDocuments == null ? GetUnsynchedDocuments() : new ArrayList(pOnlySpecifiedDocuments.Keys);
        UpdateSynchedMarkers();
        foreach (TDocumentInfo pDocumentInfo in aDocuments)
        {
            Mutex pMutex = CMobile.DocumentMutex(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence);
            pMutex.WaitOne();
            try
            {
                String sFile = pDocumentInfo.m_sRealDocumentFile;
                // A document that waits for its fiscal verification goes once it has its EOR.
                if (sFile != null && !pDocumentInfo.m_bSynched && !CFile.Exists(CFiscalSync.QueueFile(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence)))
                {
                    CCommunicationDocument pRequest = new CCommunicationDocument();
                    pRequest["Packet"].SetAttribute("iComputer", CXml.ObjToXml(pDocumentInfo.m_iComputer));
                    pRequest["Packet"].SetAttribute("iSequence", CXml.ObjToXml(pDocumentInfo.m_iSequence));
                    Upload(pSession, pRequest, "Document", new FileInfo(sFile).Name, CFile.ReadAllBytes(sFile));
                    CDirectory.CreateDirectory(new FileInfo(pDocumentInfo.m_sSynchedDocumentFile).DirectoryName);
                    CFile.Move(sFile, pDocumentInfo.m_sSynchedDocumentFile);
                }
                pMutex.ReleaseMutex();
            }
            catch (Exception e)
            {
                pMutex.ReleaseMutex();
                throw e;
            }
        }
        UpdateSynchedMarkers();
    }

    private static void UpdateSynchedMarkers()
    {
        ArrayList aDocuments = GetUnsynchedDocuments();
        foreach (String sComputerFolder in CDirectory.GetDirectories(CMobile.MOBILE_DOCUMENTSFOLDER))
        {
            String sComputer = new DirectoryInfo(sComputerFolder).Name;
            String sMarker = String.Format("{0}/{1}.Synched", CMobile.MOBILE_DOCUMENTSFOLDER, sComputer);
            Boolean bLeft = false;
            foreach (TDocumentInfo pDocumentInfo in aDocuments)
                bLeft |= pDocumentInfo.m_iComputer.ToString() == sComputer;
            if (bLeft && CFile.Exists(sMarker))
                CFile.Delete(sMarker);
            else if (!bLeft && !CFile.Exists(sMarker))
                CFile.Create(sMarker).Close();
        }
    }

    private static XmlDocument Upload(TSession pSession, CCommunicationDocument pRequest, String sType, String sName, byte[] aData)
    {
        pRequest["Packet"].SetAttribute("sType", sType);
        pRequest["Packet"].SetAttribute("sName", sName);
        pRequest["Packet"].SetAttribute("aData", CXml.ObjToXml(aData));
        return CMobile.Send(pSession.m_sServiceAddress, pSession, pRequest);
    }

    /// <summary>
    /// Sends what the program's log (debug.txt) got since the last time; the length already sent
    /// is kept in the sync folder.
    /// </summary>
    private static void TransferChangedLog(TSession pSession)
    {
        String sSentFile = CMobile.MOBILE_SYNCFOLDER + "/debug.txt.sent";
        if (!CFile.Exists(CMobile.DEBUGFILE))
            return;
        byte[] aLog = CFile.ReadAllBytes(CMobile.DEBUGFILE);
        long iSent = CFile.Exists(sSentFile) ? long.Parse(CFile.ReadAllText(sSentFile)) : 0;
        if (iSent > aLog.Length)
            iSent = 0;
        if (iSent == aLog.Length)
            return;
        byte[] aChanged = new byte[aLog.Length - iSent];
        Array.Copy(aLog, iSent, aChanged, 0, aChanged.Length);
        Upload(pSession, new CCommunicationDocument(), "ChangedLog", "debug.txt", aChanged);
        CFile.WriteAllText(sSentFile, aLog.Length.ToString(), Encoding.ASCII);
    }

    /// <summary>
    /// The last sequence that the server has of this device's documents, kept in the last
    /// sequence folder when it is past the local one, so that numbering goes on after it.
    /// </summary>
    private static void GetSync(TSession pSession)
    {
        CCommunicationDocument pRequest = new CCommunicationDocument();
        pRequest["Packet"].SetAttribute("sType", "GetSync");
        XmlDocument pAnswer = CMobile.Send(pSession.m_sServiceAddress, pSession, pRequest);
        int iComputer = CXml.XmlToInt32(pAnswer["Packet"].GetAttribute("iComputer"));
        int iLastSequence = CXml.XmlToInt32(pAnswer["Packet"].GetAttribute("iLastSequence"));
        String sFile = CMobile.MOBILE_LASTSEQUENCEFOLDER + "/" + iComputer;
        int iLocal = Math.Max(CIndex.LastSequence(iComputer, true), CFile.Exists(sFile) ? int.Parse(CFile.ReadAllText(sFile)) : 0);
        if (iLastSequence > iLocal)
            CFile.WriteAllText(sFile, iLastSequence.ToString(), Encoding.ASCII);
    }

    #endregion

    #region Sync check

    /// <summary>
    /// Sends the documents of the index from the date on; the server answers those it lacks. They
    /// go back out of Synched/, so that the next sync sends them again, and the result is shown.
    /// </summary>
    public static void SyncCheckMainLoop(object pArguments)
    {
        object[] aArguments = pArguments as object[];
        Boolean bAlert = (Boolean)aArguments[1];
        Boolean bDisplayProgress = (Boolean)aArguments[2];
        try
        {
            DateTime pFromDate = ((DateTime)aArguments[0]).Date;
            int iDocuments = 0;
            int iMissing = 0;
            m_pSyncMutex.WaitOne();
            try
            {
                if (m_pSyncServiceSession == null)
                    m_pSyncServiceSession = CreateSyncSession();
                CCommunicationDocument pRequest = new CCommunicationDocument();
                pRequest["Packet"].SetAttribute("sType", "SyncCheck");
                pRequest["Packet"].SetAttribute("pFromDate", CXml.ObjToXml(pFromDate));
                CIndex.WaitMutex();
                try
                {
                    foreach (CIndex.TIndexRow pIndexRow in CIndex.m_aDocumentsByDate.Values)
                    {
                        if (pIndexRow.m_pCreated < pFromDate)
                            continue;
                        XmlElement pDocument = pRequest.CreateElement("Document");
                        pDocument.SetAttribute("iComputer", CXml.ObjToXml(pIndexRow.m_iComputer));
                        pDocument.SetAttribute("iSequence", CXml.ObjToXml(pIndexRow.m_iSequence));
                        pRequest["Packet"].AppendChild(pDocument);
                        iDocuments++;
                    }
                }
                finally
                {
                    CIndex.ReleaseMutex();
                }
                XmlDocument pAnswer = CMobile.Send(m_pSyncServiceSession.m_sServiceAddress, m_pSyncServiceSession, pRequest);

                foreach (XmlNode pNode in pAnswer["Packet"].SelectNodes("Missing"))
                {
                    TDocumentInfo pDocumentInfo = new TDocumentInfo();
                    pDocumentInfo.m_iComputer = CXml.XmlToInt32(((XmlElement)pNode).GetAttribute("iComputer"));
                    pDocumentInfo.m_iSequence = CXml.XmlToInt32(((XmlElement)pNode).GetAttribute("iSequence"));
                    if (pDocumentInfo.m_bSynched)
                        CFile.Move(pDocumentInfo.m_sSynchedDocumentFile, pDocumentInfo.m_sRootDocumentFile);
                    iMissing++;
                }
                UpdateSynchedMarkers();
                m_pSyncMutex.ReleaseMutex();
            }
            catch (Exception e)
            {
                m_pSyncServiceSession = null;
                m_pSyncMutex.ReleaseMutex();
                throw e;
            }

            if (bDisplayProgress)
                CWndProgress.Hide();
            if (bAlert && iMissing == 0)
                CDebug.Show("Preverjanje sinhronizacije je končano. Vsi dokumenti (" + iDocuments + ") so na strežniku.", CDebug.Notice);
            else if (bAlert)
                CDebug.Show("Preverjanje sinhronizacije je končano. Na strežniku manjka dokumentov: " + iMissing + " od " + iDocuments + ". Pri naslednjem prenosu dokumentov bodo poslani ponovno.", CDebug.Warning);
        }
        catch (Exception e)
        {
            CDebug.Debug("CFunctions::SyncCheckMainLoop: " + e.Message);
            if (bDisplayProgress)
                CWndProgress.Hide();
            if (bAlert)
                CDebug.Show("Napaka pri preverjanju sinhronizacije." + "\r\n" + "Opis napake" + ": " + e.Message, CDebug.Error);
        }
    }

    #endregion

    #region PIN

    /// <summary>
    /// Sends the PIN to the server at the service address; its answer, the device's account, goes
    /// into the service settings, and the login page then downloads the registry with it.
    /// </summary>
    public static void ActivatePinMainLoop(String sPin)
    {
        try
        {
            XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].SetAttribute("sType", "ActivatePin");
            pRequest["Packet"].SetAttribute("sPin", CXml.ObjToXml(sPin));
            XmlDocument pAnswer = CMobile.Send(CXml.XmlToString(pMobile.GetAttribute("sServiceAddress")), null, pRequest);

            pMobile.SetAttribute("sComputerUsername", pAnswer["Packet"].GetAttribute("sComputerUsername"));
            pMobile.SetAttribute("sComputerPassword", pAnswer["Packet"].GetAttribute("sComputerPassword"));
            COptions.SaveOptions();
            m_pSyncServiceSession = null;

            Application.Context.RunOnUiThread(new Action(ActivatePin_Completed_Successfully));
        }
        catch (Exception e)
        {
            CDebug.Debug("CFunctions::ActivatePinMainLoop: " + e.Message);
            Application.Context.RunOnUiThread(new Action(ActivatePin_Completed_Error));
            CDebug.Show("Aktivacija naprave ni uspela." + "\r\n" + "Opis napake" + ": " + e.Message, CDebug.Error);
        }
    }

    #endregion
}
