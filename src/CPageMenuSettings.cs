/*
 * Builds and drives the settings menu page. It is a table layout with two columns of function
 * buttons and a back row, and every button is routed to one OnSubmit handler that opens another
 * page or starts an action. Four actions (program upgrade, two app installs and an add-on install)
 * run a CFunctions download on a named background thread under a progress window. Only on success
 * do they hand a *_Complete method to the UI thread. For the installs, that method opens the
 * system package installer on the downloaded APK and starts a 500 ms timer. The timer reruns
 * InitializeScreen until the package manager reports the app installed and its row hides. Every
 * method catches its exceptions and passes a report to CDebug.
 */
using QuareTra;
using System;
using System.Threading;
using System.Xml.Serialization;

using Android.Content;
using Android.OS;
using Android.Speech;

using System.Windows.Forms;

internal class CPageMenuSettings : CPage
{
    /// <summary>
    /// Singleton slot, filled by the first constructed page; Instance creates the page lazily when
    /// the slot is empty.
    /// </summary>
    public static CPageMenuSettings m_pInstance;

    public ValueType m_iCashier;

    /// <summary>
    /// Panel built from table markup; its string indexer looks up a cell or row by id, both to
    /// place buttons and to toggle row visibility.
    /// </summary>
    public CPanel m_pLayout;
    public CButton m_pSettings;
    public CButton m_pService;
    public CButton m_pFursFiscalSettings;
    public CButton m_pSyncCheck;
    public CButton m_pPrinters;
    public CButton m_pDisplays;
    public CButton m_pScanners;
    public CButton m_pBalances;
    public CButton m_pUpgrade;
    public CButton m_pInstallTeamViewer;
    public CButton m_pInstallTeamViewerAddon;
    public CButton m_pInstallBarcodeScanner;
    public CButton m_pCancel;
    public CButton m_pAbout;

    /// <summary>
    /// One polling timer per install action. None is started in the constructor: each starts only
    /// after its installer has been launched, and OnTick stops it.
    /// </summary>
    public System.Windows.Forms.Timer m_pInstallTeamViewerTimer;
    public System.Windows.Forms.Timer m_pInstallTeamViewerAddonTimer;
    public System.Windows.Forms.Timer m_pInstallBarcodeScannerTimer;
    
    /// <summary>
    /// Only the first construction builds the page. Any later one returns at once with its fields
    /// unset, so the page should always be reached through Instance.
    /// </summary>
    public CPageMenuSettings()
    {
        try
        {
            if (m_pInstance != null) return;
            m_pInstance = this;

            m_pLayout = new CPanel();
            // Left column: settings, service, sync check, fiscal settings, printers, displays and
            // about. Right column: scanners, balances, upgrade and the three install rows. Each
            // row is 41px, with a 42px bottom row for the back button. Row ids ending in
            // "Container" are the ones InitializeScreen shows or hides, and pSyncCheckContainer
            // starts with display: none.
            m_pLayout.Initialize(
                  "<table bgcolor=\"#B5BDFF\">"
                + "<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Nastavitve</td></tr>"
                + "<tr height=\"*\"><td width=\"80px\" style=\"padding: 1px\"><table cellspacing=\"1px\" bgcolor=\"#B5BDFF\"><tr height=\"41px\"><td width=\"*\" id=\"pSettings\"></td></tr><tr height=\"41px\" id=\"pServiceContainer\"><td width=\"*\" id=\"pService\"></td></tr><tr height=\"41px\" id=\"pSyncCheckContainer\" style=\"display: none\"><td width=\"*\" id=\"pSyncCheck\"></td></tr><tr height=\"41px\" id=\"pFursFiscalSettingsContainer\"><td width=\"*\" id=\"pFursFiscalSettings\"></td></tr><tr height=\"41px\"><td width=\"*\" id=\"pPrinters\"></td></tr><tr height=\"41px\"><td width=\"*\" id=\"pDisplays\"></td></tr><tr height=\"41px\"><td width=\"*\" id=\"pAbout\"></td></tr></table></td>"
                        + "<td width=\"80px\"><table cellspacing=\"1px\" bgcolor=\"#B5BDFF\"><tr height=\"41px\" id=\"pScannersContainer\"><td width=\"*\" id=\"pScanners\"></td></tr><tr height=\"41px\" id=\"pBalancesContainer\"><td width=\"*\" id=\"pBalances\"></td></tr><tr height=\"41px\"><td width=\"*\" id=\"pUpgrade\"></td></tr><tr height=\"41px\" id=\"pInstallTeamViewerContainer\"><td width=\"*\" id=\"pInstallTeamViewer\"></td></tr><tr height=\"41px\" id=\"pInstallTeamViewerAddonContainer\"><td width=\"*\" id=\"pInstallTeamViewerAddon\"></td></tr><tr height=\"41px\" id=\"pInstallBarcodeScannerContainer\"><td width=\"*\" id=\"pInstallBarcodeScanner\"></td></tr></table></td></tr>"
                + "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr><tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\"><td width=\"" + 70 + "px\" id=\"pCancel\"></td></tr>"
                + "</table>");
            Controls.Add(m_pLayout);
            
            // Every button goes through the same steps: create it, set its caption, style it as a
            // function button, put it in the cell with the matching id and hook it to OnSubmit.
            // OnSubmit tells the buttons apart by reference, so a new button also needs a branch
            // there.
            m_pSettings = new CButton();
            m_pSettings.Text = "Osnovne nastavitve";
            CMobile.ButtonStyle(m_pSettings, CMobile.ButtonType.Function);
            m_pLayout["pSettings"].Controls.Add(m_pSettings);
            m_pSettings.Submit += OnSubmit;
            
            m_pService = new CButton();
            m_pService.Text = "Nastavitve" + "\r\n" + "servisa" + " [S]";
            CMobile.ButtonStyle(m_pService, CMobile.ButtonType.Function);
            m_pLayout["pService"].Controls.Add(m_pService);
            m_pService.Submit += OnSubmit;
            
            m_pFursFiscalSettings = new CButton();
            m_pFursFiscalSettings.Text = "Nastavitve povezave" + "\r\n" + "na FURS" + " [S]";
            CMobile.ButtonStyle(m_pFursFiscalSettings, CMobile.ButtonType.Function);
            m_pLayout["pFursFiscalSettings"].Controls.Add(m_pFursFiscalSettings);
            m_pFursFiscalSettings.Submit += OnSubmit;

            m_pSyncCheck = new CButton();
            m_pSyncCheck.Text = "Preverjanje" + "\r\n" + "sinhronizacije" + " [S]";
            CMobile.ButtonStyle(m_pSyncCheck, CMobile.ButtonType.Function);
            m_pLayout["pSyncCheck"].Controls.Add(m_pSyncCheck);
            m_pSyncCheck.Submit += OnSubmit;

            m_pPrinters = new CButton();
            m_pPrinters.Text = "Tiskalniki";
            CMobile.ButtonStyle(m_pPrinters, CMobile.ButtonType.Function);
            m_pLayout["pPrinters"].Controls.Add(m_pPrinters);
            m_pPrinters.Submit += OnSubmit;

            m_pDisplays = new CButton();
            m_pDisplays.Text = "Prikazovalniki";
            CMobile.ButtonStyle(m_pDisplays, CMobile.ButtonType.Function);
            m_pLayout["pDisplays"].Controls.Add(m_pDisplays);
            m_pDisplays.Submit += OnSubmit;

            m_pAbout = new CButton();
            m_pAbout.Text = "O programu";
            CMobile.ButtonStyle(m_pAbout, CMobile.ButtonType.Function);
            m_pLayout["pAbout"].Controls.Add(m_pAbout);
            m_pAbout.Submit += OnSubmit;

            m_pScanners = new CButton();
            m_pScanners.Text = "Čitalci";
            CMobile.ButtonStyle(m_pScanners, CMobile.ButtonType.Function);
            m_pLayout["pScanners"].Controls.Add(m_pScanners);
            m_pScanners.Submit += OnSubmit;

            m_pBalances = new CButton();
            m_pBalances.Text = "Tehtnice";
            CMobile.ButtonStyle(m_pBalances, CMobile.ButtonType.Function);
            m_pLayout["pBalances"].Controls.Add(m_pBalances);
            m_pBalances.Submit += OnSubmit;

            m_pUpgrade = new CButton();
            m_pUpgrade.Text = "Nadgradnja" + "\r\n" + "programa";
            CMobile.ButtonStyle(m_pUpgrade, CMobile.ButtonType.Function);
            m_pLayout["pUpgrade"].Controls.Add(m_pUpgrade);
            m_pUpgrade.Submit += OnSubmit;
            // The internet icon marks the four buttons whose actions start a download: upgrade and
            // the three installs.
            CMobile.ButtonIcon(m_pUpgrade, CMobile.ButtonIconType.InternetWhite);

            m_pInstallTeamViewer = new CButton();
            m_pInstallTeamViewer.Text = "Namesti TeamViewer";
            CMobile.ButtonStyle(m_pInstallTeamViewer, CMobile.ButtonType.Function);
            m_pLayout["pInstallTeamViewer"].Controls.Add(m_pInstallTeamViewer);
            m_pInstallTeamViewer.Submit += OnSubmit;
            CMobile.ButtonIcon(m_pInstallTeamViewer, CMobile.ButtonIconType.InternetWhite);

            m_pInstallTeamViewerAddon = new CButton();
            m_pInstallTeamViewerAddon.Text = "Dodatek za TeamViewer";
            CMobile.ButtonStyle(m_pInstallTeamViewerAddon, CMobile.ButtonType.Function);
            m_pLayout["pInstallTeamViewerAddon"].Controls.Add(m_pInstallTeamViewerAddon);
            m_pInstallTeamViewerAddon.Submit += OnSubmit;
            CMobile.ButtonIcon(m_pInstallTeamViewerAddon, CMobile.ButtonIconType.InternetWhite);

            m_pInstallBarcodeScanner = new CButton();
            m_pInstallBarcodeScanner.Text = "Namesti Barcode Scanner";
            CMobile.ButtonStyle(m_pInstallBarcodeScanner, CMobile.ButtonType.Function);
            m_pLayout["pInstallBarcodeScanner"].Controls.Add(m_pInstallBarcodeScanner);
            m_pInstallBarcodeScanner.Submit += OnSubmit;
            CMobile.ButtonIcon(m_pInstallBarcodeScanner, CMobile.ButtonIconType.InternetWhite);

            m_pCancel = new CButton();
            m_pCancel.Text = "Nazaj";
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Function);
            m_pLayout["pCancel"].Controls.Add(m_pCancel);
            m_pCancel.Submit += OnSubmit;

            // The three install timers share OnTick, which tells them apart by sender. At 500 ms
            // the menu is rechecked twice a second while an installer may be open.
            m_pInstallTeamViewerTimer = new System.Windows.Forms.Timer();
            m_pInstallTeamViewerTimer.Interval = 500;
            m_pInstallTeamViewerTimer.Tick += OnTick;

            m_pInstallBarcodeScannerTimer = new System.Windows.Forms.Timer();
            m_pInstallBarcodeScannerTimer.Interval = 500;
            m_pInstallBarcodeScannerTimer.Tick += OnTick;

            m_pInstallTeamViewerAddonTimer = new System.Windows.Forms.Timer();
            m_pInstallTeamViewerAddonTimer.Interval = 500;
            m_pInstallTeamViewerAddonTimer.Tick += OnTick;
        }
        catch (Exception pException)
        {
            // Report text: exception message and its own stack trace, then the current stack from
            // Environment.StackTrace. It is logged, written, sent by mail and shown as an error.
            // The same block is repeated in every outer catch of this class.
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public static CPageMenuSettings Instance
    {
        get
        {
            try
            {
                // The constructor itself stores this in m_pInstance, so this assignment stores the
                // same object and later calls skip construction.
                if (m_pInstance == null) m_pInstance = new CPageMenuSettings();
            }
            catch (Exception pException)
            {
                string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
                CDebug.Debug(sMsg);
                
                CDebug.Write(sMsg);
                CDebug.SendMail("Debug report", sMsg);
                
                CDebug.Show(sMsg, CDebug.Error);

            }
            return m_pInstance;
        }
    }
    
    /// <summary>
    /// InitializeScreen catches its own exceptions, so this returns true unless the exception comes
    /// from the error reporting inside it.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            InitializeScreen();
            return true;
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);

            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);

            CDebug.Show(sMsg, CDebug.Error);
        }
        return false;
    }

    public void Upgrade()
    {
        try
        {
            // The download runs on its own thread so the UI thread stays responsive. The call
            // chain is OnSubmit → Upgrade → UpgradeMainLoop on this thread → Upgrade_Complete on
            // the UI thread.
            Thread pThread = new Thread(UpgradeMainLoop);
            pThread.Name = "CPageMenuSettings::UpgradeMainLoop";
            pThread.Start();
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public void UpgradeMainLoop()
    {
        try
        {
            CWndProgress.Show();
            CWndProgress.SetDescription("Poteka nadgradnja programa.");
            // A false result hides the progress window and ends the action, so Upgrade_Complete
            // runs only after a successful download.
            if (!CFunctions.DownloadVersion(null, true, true))
            {
                CWndProgress.Hide();
                return;
            }
            CWndProgress.Hide();

            Action pMethodDelegate = Upgrade_Complete;
            // Upgrade_Complete is posted to the UI thread instead of being called here, because
            // this method runs on the worker thread started by Upgrade.
            Application.Context.RunOnUiThread(pMethodDelegate);
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    

    public void Upgrade_Complete()
    {
        try
        {
            // Runs on the UI thread, and only after DownloadVersion returned true.
            CFunctions.UpgradeVersion();
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    

    public void SyncCheck(bool bDialogResult, object[] aArguments)
    {
        try
        {
            // Called back by CPageInput when the user finishes. Returning to this menu happens
            // first, whatever the answer.
            CWndMobile.SelectPage(Instance);

            if (bDialogResult)
            {
                // On confirmation the entered value is unboxed as DateTime, the type requested in
                // the overload below, and the check runs from that date onward. A false result
                // only returns to the menu.
                DateTime dSyncCheck = (DateTime)CPageInput.Instance.m_pValue;

                CFunctions.SyncCheck(dSyncCheck, true, true);
            }
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public void SyncCheck()
    {
        try
        {
            // Reset runs before the fields are set, so it cannot overwrite them. The page is shown
            // only after the return function is in place.
            CPageInput.Instance.Reset();
            CPageInput.Instance.m_pType = typeof(System.DateTime);
            CPageInput.Instance.m_pValue = null;
            CPageInput.Instance.m_sDescription = "Od katerega datuma dalje naj se izvede preverjanje sinhronizacije?";
            // The method group binds to the two-argument overload above, which matches the
            // callback signature CPageInput calls.
            CPageInput.Instance.m_pReturnFunction = SyncCheck;
            CWndMobile.SelectPage(CPageInput.Instance);
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public void InstallTeamViewer()
    {
        try
        {
            // Same thread pattern as Upgrade, for the remote-support app: the download runs off
            // the UI thread, and the completion step is posted back on success.
            Thread pThread = new Thread(InstallTeamViewerMainLoop);
            pThread.Name = "CPageMenuSettings::InstallTeamViewerMainLoop";
            pThread.Start();
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public void InstallTeamViewerMainLoop()
    {
        try
        {
            CWndProgress.Show();
            CWndProgress.SetDescription("Poteka namestitev programa za oddaljeno pomoč TeamViewer.");
            // A false result hides the progress window and ends the action;
            // InstallTeamViewer_Complete runs only after a successful download.
            if (!CFunctions.DownloadTeamViewer())
            {
                CWndProgress.Hide();
                return;
            }
            CWndProgress.Hide();

            Action pMethodDelegate = InstallTeamViewer_Complete;
            Application.Context.RunOnUiThread(pMethodDelegate);
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    

    public void InstallTeamViewer_Complete()
    {
        try
        {
            // The installer is opened only when both the ready marker file and the APK itself
            // exist in the downloads folder. Otherwise an error message is shown.
            string TEAMVIEWERAPP = CMobile.DOWNLOADS_FOLDER + "/" + "TeamViewer.QuickSupport.apk";

            if (CFile.Exists(CMobile.DOWNLOADS_TEAMVIEWERREADYFILE) && CFile.Exists(TEAMVIEWERAPP))
            {
                try
                {
                    Intent pIntent = new Intent(Intent.ActionView);
                    // ActionView with the package-archive MIME type and a file Uri hands the APK
                    // to the system installer. NewTask is set because the activity is started from
                    // the application context, not from an activity.
                    pIntent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(TEAMVIEWERAPP)), "application/vnd.android.package-archive");
                    pIntent.SetFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(pIntent);
                    
                    // Started only after the installer has been opened. It keeps refreshing the
                    // menu, so the install row disappears once the package shows up, and OnTick
                    // then stops it.
                    m_pInstallTeamViewerTimer.Start();
                }
                catch (Exception pException)
                {
                    // The inner catch shows only a short message with the exception text, then
                    // falls through to InitializeScreen like the other outcomes.
                    CDebug.Show("Napaka pri inštalaciji programa TeamViewer." + " [" + pException.Message + "]", CDebug.Error);
                }
            }
            else
            {
                CDebug.Show("Neznana napaka pri inštalaciji programa TeamViewer.", CDebug.Error);
            }

            // Visibility is refreshed right away, whichever branch ran.
            InitializeScreen();
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    

    public void InstallTeamViewerAddon()
    {
        try
        {
            // Same thread pattern as Upgrade, for the add-on; its completion step picks the APK by
            // device manufacturer.
            Thread pThread = new Thread(InstallTeamViewerAddonMainLoop);
            pThread.Name = "CPageMenuSettings::InstallTeamViewerAddonMainLoop";
            pThread.Start();
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public void InstallTeamViewerAddonMainLoop()
    {
        try
        {
            CWndProgress.Show();
            CWndProgress.SetDescription("Poteka namestitev dodatka za oddaljeno pomoč TeamViewer.");
            if (!CFunctions.DownloadTeamViewerAddon())
            {
                CWndProgress.Hide();
                return;
            }
            CWndProgress.Hide();

            Action pMethodDelegate = InstallTeamViewerAddon_Complete;
            Application.Context.RunOnUiThread(pMethodDelegate);
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    

    public void InstallTeamViewerAddon_Complete()
    {
        try
        {
            string TEAMVIEWERADDONAPP = null;
            // The manufacturer is compared in lower case, so mixed-case values still match. For a
            // manufacturer outside the four branches the path stays null. InitializeScreen hides
            // the add-on row for those devices, so the button is not shown there.
            if (Android.OS.Build.Manufacturer.ToLower() == "samsung")
            {
                TEAMVIEWERADDONAPP = CMobile.DOWNLOADS_FOLDER + "/" + "TeamViewer.QuickSupport.Samsung.apk";
            }
            else if (Android.OS.Build.Manufacturer.ToLower() == "lge")
            {
                TEAMVIEWERADDONAPP = CMobile.DOWNLOADS_FOLDER + "/" + "TeamViewer.QuickSupport.LG.apk";
            }
            else if (Android.OS.Build.Manufacturer.ToLower() == "lenovo")
            {
                TEAMVIEWERADDONAPP = CMobile.DOWNLOADS_FOLDER + "/" + "TeamViewer.QuickSupport.Lenovo.apk";
            }
            else if (Android.OS.Build.Manufacturer.ToLower() == "huawei")
            {
                TEAMVIEWERADDONAPP = CMobile.DOWNLOADS_FOLDER + "/" + "TeamViewer.QuickSupport.Huawei.apk";
            }

            // Needs both the add-on ready marker and the manufacturer-specific APK before it opens
            // the installer.
            if (CFile.Exists(CMobile.DOWNLOADS_TEAMVIEWERADDONREADYFILE) && CFile.Exists(TEAMVIEWERADDONAPP))
            {
                try
                {
                    Intent pIntent = new Intent(Intent.ActionView);
                    pIntent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(TEAMVIEWERADDONAPP)), "application/vnd.android.package-archive");
                    pIntent.SetFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(pIntent);

                    // Polls until InitializeScreen finds the add-on package installed and hides
                    // its row.
                    m_pInstallTeamViewerAddonTimer.Start();
                }
                catch (Exception pException)
                {
                    CDebug.Show("Napaka pri inštalaciji dodatka za TeamViewer." + " [" + pException.Message + "]", CDebug.Error);
                }
            }
            else
            {
                CDebug.Show("Neznana napaka pri inštalaciji dodatka za TeamViewer.", CDebug.Error);
            }

            InitializeScreen();
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    

    public void InstallBarcodeScanner()
    {
        try
        {
            // Same thread pattern as Upgrade, for the scanner app.
            Thread pThread = new Thread(InstallBarcodeScannerMainLoop);
            pThread.Name = "CPageMenuSettings::InstallBarcodeScannerMainLoop";
            pThread.Start();
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    public void InstallBarcodeScannerMainLoop()
    {
        try
        {
            CWndProgress.Show();
            CWndProgress.SetDescription("Poteka namestitev programa Barcode Scanner.");
            // A false result hides the progress window and ends the action; the completion step
            // runs only after a successful download.
            if (!CFunctions.DownloadBarcodeScanner())
            {
                CWndProgress.Hide();
                return;
            }
            CWndProgress.Hide();

            Action pMethodDelegate = InstallBarcodeScanner_Complete;
            Application.Context.RunOnUiThread(pMethodDelegate);
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    

    public void InstallBarcodeScanner_Complete()
    {
        try
        {
            // Fixed APK name in the downloads folder; it is used only when the scanner ready
            // marker file also exists.
            string BARCODESCANNERAPP = CMobile.DOWNLOADS_FOLDER + "/" + "BarcodeScanner.apk";

            if (CFile.Exists(CMobile.DOWNLOADS_BARCODESCANNERREADYFILE) && CFile.Exists(BARCODESCANNERAPP))
            {
                try
                {
                    Intent pIntent = new Intent(Intent.ActionView);
                    pIntent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(BARCODESCANNERAPP)), "application/vnd.android.package-archive");
                    pIntent.SetFlags(ActivityFlags.NewTask);
                    Application.Context.StartActivity(pIntent);
                    
                    // Polls until the scanner package is found and its row hides; OnTick then
                    // stops this timer.
                    m_pInstallBarcodeScannerTimer.Start();
                }
                catch (Exception pException)
                {
                    CDebug.Show("Napaka pri inštalaciji programa Barcode Scanner." + " [" + pException.Message + "]", CDebug.Error);
                }
            }
            else
            {
                CDebug.Show("Neznana napaka pri inštalaciji programa Barcode Scanner.", CDebug.Error);
            }

            InitializeScreen();
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    
    
    /// <summary>
    /// Three separate if blocks, each matching one timer by reference. Each tick reruns
    /// InitializeScreen, then stops its own timer once its row is hidden. For example, if the
    /// installer opens at 0 s and the install completes at 7 s, the tick at 7.5 s hides the row and
    /// stops the timer.
    /// </summary>
    public void OnTick(object pSender, EventArgs pArgs)
    {
        try
        {
            if (pSender == m_pInstallTeamViewerTimer)
            {
                InitializeScreen();
                
                if (!m_pLayout["pInstallTeamViewerContainer"].m_bVisible)
                {
                    m_pInstallTeamViewerTimer.Stop();
                }
            }
            if (pSender == m_pInstallTeamViewerAddonTimer)
            {
                InitializeScreen();
                
                if (!m_pLayout["pInstallTeamViewerAddonContainer"].m_bVisible)
                {
                    m_pInstallTeamViewerAddonTimer.Stop();
                }
            }
            if (pSender == m_pInstallBarcodeScannerTimer)
            {
                InitializeScreen();
                
                if (!m_pLayout["pInstallBarcodeScannerContainer"].m_bVisible)
                {
                    m_pInstallBarcodeScannerTimer.Stop();
                }
            }
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);
            
            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);
            
            CDebug.Show(sMsg, CDebug.Error);
        }
    }    

    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            // Exactly one branch matches a given button. Page buttons switch to the target page's
            // singleton Instance. Action buttons call the methods above. About shows the program
            // version as a notice. The back button returns to CPageMain.
            if (pSender == m_pSettings) CWndMobile.SelectPage(CPageSettings.Instance);
            else if (pSender == m_pService) CWndMobile.SelectPage(CPageService.Instance);
            else if (pSender == m_pFursFiscalSettings) CWndMobile.SelectPage(CPageFursFiscalSettings.Instance);
            else if (pSender == m_pSyncCheck) SyncCheck();
            else if (pSender == m_pPrinters) CWndMobile.SelectPage(CPagePrinters.Instance);
            else if (pSender == m_pDisplays) CWndMobile.SelectPage(CPageDisplays.Instance);
            else if (pSender == m_pScanners) CWndMobile.SelectPage(CPageScanners.Instance);
            else if (pSender == m_pBalances) CWndMobile.SelectPage(CPageBalances.Instance);
            else if (pSender == m_pUpgrade) Upgrade();
            else if (pSender == m_pInstallTeamViewer) InstallTeamViewer();
            else if (pSender == m_pInstallTeamViewerAddon) InstallTeamViewerAddon();
            else if (pSender == m_pInstallBarcodeScanner) InstallBarcodeScanner();
            else if (pSender == m_pAbout) CDebug.Show("TS Mobile" + "\r\n" + "Verzija" + ": " + CMobile.Version(), CDebug.Notice);
            else if (pSender == m_pCancel) CWndMobile.SelectPage(CPageMain.Instance);
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);

            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);

            CDebug.Show(sMsg, CDebug.Error);
        }
    }

    /// <summary>
    /// The [S] rows show only for the service user. An install row hides once its app is installed
    /// (the add-on only exists for four manufacturers).
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            // With no user XML the short-circuit leaves the flag false without reading the
            // attribute, so the service-only rows are hidden.
            bool bServiceUser = CMobile.m_pXmlUser != null && CXml.XmlToNBoolean(CMobile.m_pXmlUser.GetAttribute("bServiceUser"));
            m_pLayout["pServiceContainer"].m_bVisible = bServiceUser;
            m_pLayout["pSyncCheckContainer"].m_bVisible = bServiceUser;
            m_pLayout["pFursFiscalSettingsContainer"].m_bVisible = bServiceUser;

            // Read in lower case so it matches the lower-case names in the list below and the
            // package-name suffix.
            string sManufacturer = Android.OS.Build.Manufacturer.ToLower();
            Android.Content.PM.PackageManager pPackageManager = Application.Context.PackageManager;
            // A package counts as installed when the package manager returns a launch intent for
            // it. A null intent keeps the install row visible.
            m_pLayout["pInstallTeamViewerContainer"].m_bVisible = pPackageManager.GetLaunchIntentForPackage("com.teamviewer.quicksupport.market") == null;
            // Needs both a manufacturer in the list and a missing add-on package, whose name is
            // the fixed prefix plus the lower-case manufacturer. A manufacturer "Xyz" becomes
            // "xyz", is not in the list, and hides the row whatever is installed.
            m_pLayout["pInstallTeamViewerAddonContainer"].m_bVisible = Array.IndexOf(new string[] { "samsung", "lge", "lenovo", "huawei" }, sManufacturer) >= 0 && pPackageManager.GetLaunchIntentForPackage("com.teamviewer.quicksupport.addon." + sManufacturer) == null;
            // The same launch-intent test hides the scanner row once its package is installed,
            // which is what stops the scanner timer in OnTick.
            m_pLayout["pInstallBarcodeScannerContainer"].m_bVisible = pPackageManager.GetLaunchIntentForPackage("com.google.zxing.client.android") == null;
        }
        catch (Exception pException)
        {
            string sMsg = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sMsg);

            CDebug.Write(sMsg);
            CDebug.SendMail("Debug report", sMsg);

            CDebug.Show(sMsg, CDebug.Error);
        }
    }
}
