using System;
using System.Xml;

/// <summary>
/// The program's upgrade package, from the back-office server, and the address of the helper
/// apps' downloads.
/// </summary>
internal partial class CFunctions
{
    /// <summary>
    /// Where the helper apps are downloaded from: Options/Mobile@sDownloadsAddress, else the
    /// vendor's download host over HTTPS, so the account's credentials never go in plain text.
    /// </summary>
    public static String DownloadsAddress()
    {
        String sAddress = CXml.XmlToString(COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sDownloadsAddress"));
        if (sAddress == null || sAddress.Equals(""))
            return "https://downloads.vendor.example/";
        return sAddress.EndsWith("/") ? sAddress : sAddress + "/";
    }

    /// <summary>
    /// Asks the server (with the sync's session when none is given) for the newest program
    /// package and writes it as TSMobileDroid.apk; the ready marker stands only once the file is
    /// whole. A failure is shown when bAlert is set.
    /// </summary>
    public static Boolean __DownloadVersion(TSession pServiceSession, Boolean bAlert, Boolean bDisplayProgress)
    {
        try
        {
            if (bDisplayProgress)
                CWndProgress.SetDescription("Poteka prenos nove verzije programa.");
            if (CFile.Exists(CMobile.DOWNLOADS_VERSIONREADYFILE)) CFile.Delete(CMobile.DOWNLOADS_VERSIONREADYFILE);
            if (pServiceSession == null)
                pServiceSession = CreateSyncSession();

            CCommunicationDocument pRequest = new CCommunicationDocument();
            pRequest["Packet"].SetAttribute("sType", "Version");
            pRequest["Packet"].SetAttribute("sVersion", CMobile.Version());
            XmlDocument pAnswer = CMobile.Send(pServiceSession.m_sServiceAddress, pServiceSession, pRequest);
            byte[] aData = CXml.XmlToObj(typeof(byte[]), pAnswer["Packet"].GetAttribute("aData")) as byte[];

            CMobile.m_pApkFileMutex.WaitOne();
            try
            {
                CFile.WriteAllBytes(CMobile.DOWNLOADS_FOLDER + "/TSMobileDroid.apk", aData);
                CFile.Create(CMobile.DOWNLOADS_VERSIONREADYFILE).Close();
            }
            finally
            {
                CMobile.m_pApkFileMutex.ReleaseMutex();
            }
            return true;
        }
        catch (Exception e)
        {
            CDebug.Debug("CFunctions::__DownloadVersion: " + e.Message);
            if (bAlert)
                CDebug.Show("Napaka pri prenosu datoteke." + " [" + e.Message + "]", CDebug.Error);
        }
        return false;
    }
}
