/*
 * Runs the login page of the mobile app as a lazily created singleton, from which the user picks a
 * user button, logs in as service, enters a PIN or exits. OnSubmit routes each click, and most
 * routes fill the shared CPageInput singleton and switch to it. The entered value then comes back
 * through the stored return function: ServiceUserLogin, Pin or Login. InitializePage rebuilds the
 * page and is re-run after settings load and after relevant registry reloads. Exit checks each
 * numbered cashier folder for a ".Synched" marker file and either closes at once or offers a
 * document sync first. Every method reports its own exceptions through CDebug rather than passing
 * them to the caller.
 */
using QuareTra;
using System;
using System.Collections;
using System.Xml;

    partial class CPageLogin : CPage
    {
        #region Static datamembers
        /// <summary>
        /// Reference to the only instance of the singleton class CPageLogin.
        /// </summary>
        public static CPageLogin m_pInstance = null;
        #endregion

        #region Static properties
        /// <summary>
        /// Returns a reference to the only instance of the singleton class.
        /// </summary>
        public static CPageLogin Instance
        {
            // Creates the instance on first access. If the constructor throws, the error is
            // reported and the getter returns null, because m_pInstance was never assigned.
            get
            {
                try
                {
                    // Create an instance if it hasnt been created.
                    if (m_pInstance == null)
                    {
                        m_pInstance = new CPageLogin();
                    }
                }
                catch (Exception exception)
                {
                    // The report holds the exception message and its own stack trace, then the
                    // current call stack. It is written to the debug log and the write log,
                    // mailed, and shown as an error dialog. The same pattern is used in every
                    // catch block below.
                    String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                        "\n\nSTACK TRACE: \n" +
                        Environment.StackTrace;
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
                return m_pInstance;
            }
        }
        #endregion

        #region Datamembers
        /// <summary>
        /// Layout panel for the page.
        /// </summary>
        public CPanel m_pLayout = null;
        /// <summary>
        /// Panel containing the users.
        /// </summary>
        public CPanel m_pUsers = null;
        /// <summary>
        /// Exit button.
        /// </summary>
        public CButton m_pExit = null;
        /// <summary>
        /// Login as service.
        /// </summary>
        public CButton m_pService = null;
        /// <summary>
        /// Stores the user buttons.
        /// </summary>
        public Hashtable m_pUsersButtons = null;
        /// <summary>
        /// Stores the max users per page.
        /// </summary>
        public int m_iMaxUsers = 0;
        /// <summary>
        /// Raise window for creating pin.
        /// </summary>
        public CButton m_pPin = null;
        /// <summary>
        /// Last ask upgrade version check DateTime.
        /// </summary>
        public ValueType m_pLastAskUpgradeVersion = null;
        #endregion

        #region Methods
        /// <summary>
        /// Runs after the class is added to the queue.
        /// </summary>
        /// <return>True if initialization succeeded</return>
        public override bool InitializePage()
        {
            // Rebuilds the user buttons, sets whether the PIN container is visible, hides the
            // progress window and, at most every four hours, asks about an upgrade. Returns false
            // only when an exception was caught and reported.
            try
            {
                // Initialize users
                InitializeUsers(true);

                // Interrupt if service without pin
                if (CXml.XmlToObj(typeof(String), (COptions.m_pOptions["Options"])["Mobile"].GetAttribute("sServiceAddress")) as String == null ||
                    CXml.XmlToObj(typeof(String), (COptions.m_pOptions["Options"])["Mobile"].GetAttribute("sServiceAddress")) as String == "" ||
                    CXml.XmlToObj(typeof(String), (COptions.m_pOptions["Options"])["Mobile"].GetAttribute("sComputerUsername")) as String == null ||
                    CXml.XmlToObj(typeof(String), (COptions.m_pOptions["Options"])["Mobile"].GetAttribute("sComputerUsername")) as String == "" ||
                    CMobile.m_pComputersIndex.Count == 0)
                {
                    // The PIN container is shown when the Mobile options lack a non-empty service
                    // address or computer username, or when no computers are indexed. If all three
                    // are present, it is hidden.
                    this.m_pLayout["pPinContainer"].m_bVisible = true;
                }
                else
                {
                    this.m_pLayout["pPinContainer"].m_bVisible = false;
                }

                // Hide progress
                CWndProgress.Hide();

                // Test for newer version
                if(m_pLastAskUpgradeVersion == null || (DateTime.Now - (DateTime)m_pLastAskUpgradeVersion).TotalHours >= 4)
                {
                    // The timestamp is stored before AskUpgradeVersion is called, so the four-hour
                    // wait starts even if that call throws. With null on the first run it always
                    // asks. Example: last asked at 09:00; a re-init at 12:30 is 3.5 h later and is
                    // skipped, while one at 13:00 is 4 h later and asks again.
                    m_pLastAskUpgradeVersion = DateTime.Now;
                    CFunctions.AskUpgradeVersion();
                }
                // True tells the caller that the whole initialization ran without an exception.
                return true;
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            return false;
        }

        /// <summary>
        /// Service login.
        /// </summary>
        /// <param name="bDialogResult">true if you want action</param>
        /// <param name="aArguments">service code</param>
        public void ServiceUserLogin(bool bDialogResult, Object[] aArguments)
        {
            try
            {
                // A false result means the input page was left without confirming, so the method
                // only returns to the login page.
                if (bDialogResult)
                {
                    // Get service code
                    String sServiceCode = CPageInput.Instance.m_pValue as String;
                    // The first argument is the activation code that OnSubmit generated and showed
                    // to the user. It is checked together with the code the user typed.
                    String sCode = aArguments[0] as String;

                    // Verify service code
                    if (CCommon.VerifyServiceCode(sCode, sServiceCode, null))
                    {
                        // On success, a user element is built by hand instead of taken from the
                        // user list. It gets iUser -1, the service username and title, an empty
                        // password, a null cipher and bServiceUser true.
                        XmlDocument xDoc = new XmlDocument();
                        xDoc.AppendChild(xDoc.CreateElement("User"));
                        xDoc["User"].SetAttribute("iUser", CXml.ObjToXml(-1));
                        xDoc["User"].SetAttribute("sUsername", CXml.ObjToXml(CCommon.SERVICEUSER_USERNAME));
                        xDoc["User"].SetAttribute("sPassword", CXml.ObjToXml(""));
                        xDoc["User"].SetAttribute("sTitle", CXml.ObjToXml(CCommon.SERVICEUSER_TITLE));
                        xDoc["User"].SetAttribute("sCipher", CXml.ObjToXml(null));
                        // bServiceUser marks this element as the service login.
                        xDoc["User"].SetAttribute("bServiceUser", CXml.ObjToXml(true));
                        // The Permissions child is added but left empty.
                        xDoc["User"].AppendChild(xDoc.CreateElement("Permissions"));

                        // Set user
                        CMobile.m_pXmlUser = xDoc["User"];

                        // Select main page
                        CWndMobile.SelectPage(CPageMain.Instance);
                    }
                    else
                    {
                        // Select page
                        CWndMobile.SelectPage(Instance);

                        // Show
                        CDebug.Show("Vnešeno servisno geslo je napačno.", CDebug.Error);
                    }
                }
                else
                {
                    // Select page
                    CWndMobile.SelectPage(Instance);
                }

            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Shows you label dialog for exiting application.
        /// </summary>
        public void Exit()
        {
            // Before closing the app, looks for cashier document folders that have not been
            // synched.
            try
            {
                #region Test to see if documents are synched
                // Stays false unless at least one numbered folder lacks its marker file.
                Boolean bFoundNotSynchedDocuments = false;
                // The check has its own try so that a failure while scanning is only logged and
                // mailed, with no dialog. Exit then carries on using whatever the flag held at
                // that point.
                try
                {

                    // Get all document directories
                    String[] aFolders = CDirectory.GetDirectories(CMobile.MOBILE_DOCUMENTSFOLDER);

                    // Every folder is checked; finding an unsynced one does not stop the loop.
                    for (int i = 0; i < aFolders.Length; i++)
                    {
                        // Get the cashier
                        String sCashierId = aFolders[i];

                        // Test for name
                        int iCashierId = 0;
                        // Only the last segment of the directory path is used as the cashier id.
                        String sCashierDirectory = new System.IO.DirectoryInfo(sCashierId).Name;
                        // Folders whose names are not integers are skipped without affecting the
                        // flag.
                        try { iCashierId = Int32.Parse(sCashierDirectory); }
                        catch (Exception) { continue; }

                        // Get synched file
                        String sFileName = String.Format("{0}/{1}.Synched", CMobile.MOBILE_DOCUMENTSFOLDER, iCashierId);

                        // Test for file
                        if (!CFile.Exists(sFileName))
                        {
                            // The marker file is looked for next to the folders, not inside them.
                            // Example: folder "007" parses to 7, so
                            // "MOBILE_DOCUMENTSFOLDER/7.Synched" must exist. If it is missing, the
                            // flag is set.
                            bFoundNotSynchedDocuments = true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    String sMessage = String.Format(
                        "CPageLogin::Exit: Error checking if documents are synched. {0} {1}",
                        exception.Message,
                        exception.StackTrace);
                    CDebug.Write(sMessage);
                    CDebug.Debug(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                }
                #endregion

                // Ask for closing
                if (bFoundNotSynchedDocuments)
                {
                    String sDescription =
                            "Prenos dokumentov na strežnik ni bil narejen. " +
                            "Prenos je nujno potreben za preprečitev morebitne izgube podatkov." +
                            "\r\n\r\n" +
                            "Ali želite narediti prenos dokumentov na strežnik zdaj?";
                    // A warning question is shown with CMobile.Die and Exit_SyncDocuments as its
                    // two answer handlers. The app either closes now or starts a document sync
                    // first.
                    CDebug.Question(sDescription, CDebug.Warning, true, CMobile.Die, Exit_SyncDocuments);
                }
                else
                {
                    // Every numbered folder has its marker, or there are no such folders, so the
                    // app closes without asking.
                    CMobile.Die();
                }
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Runs on application close.
        /// </summary>
        public void Exit_SyncDocuments()
        {
            // Starts a sync of document transfer plus the changed log at once.
            // Exit_SyncDocuments_Complete is the completion callback that decides whether to
            // close.
            try
            {
                // Sync; manualy start tasks
                CFunctions.Sync(
                    CFunctions.SyncType.TransferDocuments | CFunctions.SyncType.ChangedLog,
                    true,// Yes! Start the task now
                    false,
                    true,
                    Exit_SyncDocuments_Complete,
                    null,
                    null);
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Runs after Exit_SyncDocuments completes.
        /// </summary>
        /// <param name="bSuccessful">Was the sync saccessful</param>
        /// <param name="aArguments">Not needed</param>
        public void Exit_SyncDocuments_Complete(bool bSuccessful, Object[] aArguments)
        {
            // Closes the app only after the sync reports success.
            try
            {
                // Test if succeeded
                if (bSuccessful)
                {
                    // If the sync fails, nothing is done here and the app stays open.
                    CMobile.Die();
                }
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Activates pin
        /// </summary>
        /// <param name="bDialogResult">Is the action wanted.</param>
        /// <param name="aArguments">Not needed.</param>
        public void Pin(bool bDialogResult, Object[] aArguments)
        {
            // Called by the input page with the result of the PIN prompt.
            try
            {
                // A cancelled prompt only switches back to the login page.
                if (bDialogResult)
                {
                    // The typed PIN is read from the shared input page, not from aArguments.
                    String sPin = CPageInput.Instance.m_pValue as String;
                    // A null or empty PIN shows an error and returns without switching pages or
                    // activating anything.
                    if (sPin == null || sPin.Equals(""))
                    {
                        // The message is shown as an error dialog.
                        CDebug.Show("Pin ni vnešen.", CDebug.Error);
                        return;
                    }

                    // The login page is selected before the PIN is activated.
                    CWndMobile.SelectPage(CPageLogin.Instance);
                    CFunctions.ActivatePin(sPin);
                }
                else
                {
                    // Select page
                    CWndMobile.SelectPage(CPageLogin.Instance);
                }

            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Runs when page is activated.
        /// </summary>
        public void Activated()
        {
            // Starts two separate immediate syncs, registry first and then GetSync. Neither has a
            // completion callback, so this method does not wait for them.
            try
            {
                // Sync; manualy start tasks
                CFunctions.Sync(
                    CFunctions.SyncType.Registry,
                    true,// Yes! Start the task now
                    false,
                    true,
                    null,
                    null,
                    null);

                // Second sync of the pair, started right after the registry sync is requested.
                CFunctions.Sync(
                    CFunctions.SyncType.GetSync,
                    true,// Yes! Start the task now
                    false,
                    true,
                    null,
                    null,
                    null);
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Runs when you click a submit element.
        /// </summary>
        /// <param name="pSender">Sender</param>
        /// <param name="pEventArgs">Event arguments</param>
        public void OnSubmit(Object pSender, EventArgs pEventArgs)
        {
            // Compares the sender with the exit, service and PIN buttons and then with each user
            // button. Only the exit branch returns early. After the service or PIN branch, the
            // user-button loop still runs but finds no match.
            try
            {
                // Exit button clicked
                if (pSender == this.m_pExit)
                {
                    // The exit path then depends on whether unsynced documents are found.
                    Exit();
                    return;
                }

                // Service button clicked
                if (pSender == this.m_pService)
                {
                    // Set settings
                    CPageInput.Instance.Reset();

                    // Create code
                    String sCode = CCommon.GenerateActivationCode();

                    // The input page is configured for a string, starting with no value, after its
                    // Reset call.
                    CPageInput.Instance.m_pType = typeof(String);
                    CPageInput.Instance.m_pValue = null;
                    CPageInput.Instance.m_sDescription =
                        "Vnesite servisno geslo" +
                        "\r\n" +
                        "Aktivacijska koda" + ": " + sCode;
                    // The generated code is stored as the argument so that ServiceUserLogin can
                    // check the typed service code against the same code the user saw.
                    CPageInput.Instance.m_pReturnFunction = ServiceUserLogin;
                    CPageInput.Instance.m_aArguments = new Object[] { sCode };

                    // Select page
                    CWndMobile.SelectPage(CPageInput.Instance);
                }

                // If clicked pin
                if (pSender == this.m_pPin)
                {
                    // Set settings
                    CPageInput.Instance.Reset();
                    // Same setup as the service prompt but without arguments, because Pin reads
                    // only the typed value.
                    CPageInput.Instance.m_pType = typeof(String);
                    CPageInput.Instance.m_pValue = null;
                    CPageInput.Instance.m_sDescription = "Vnesite PIN";
                    // Pin receives the result when the input page finishes.
                    CPageInput.Instance.m_pReturnFunction = Pin;

                    // Select page
                    CWndMobile.SelectPage(CPageInput.Instance);
                }

                // Check if we clicked a user button only if there are users
                if (CMobile.m_pUsers != null)
                {
                    // Each value in m_pUsersButtons is taken as a CButton and compared with the
                    // sender. The loop breaks at the first match.
                    foreach (DictionaryEntry pEntry in this.m_pUsersButtons)
                    {
                        // Convert it
                        CButton pButton = pEntry.Value as CButton;

                        // If this is the one we clicked
                        if (pSender == pButton)
                        {
                            // Get data
                            XmlElement xUserElement = pButton.m_pData as XmlElement;

                            // Set settings
                            CPageInput.Instance.Reset();
                            // The prompt names the user by the title stored in the button's user
                            // element.
                            CPageInput.Instance.m_pType = typeof(String);
                            CPageInput.Instance.m_pValue = null;
                            CPageInput.Instance.m_sDescription =
                                "Vnesite geslo" +
                                "\r\n" +
                                "Uporabniško ime" + ": " + CXml.XmlToObj(typeof(String), xUserElement.Attributes["sTitle"].Value) as String;
                            // Masks the typed text.
                            CPageInput.Instance.m_bPassword = true;
                            // If the stored password, lowercased, passes CValidators.IsInteger
                            // with false as its second argument, the numeric keypad is forced.
                            // Example: "1234" forces the keypad, "abc1" does not.
                            if (CValidators.IsInteger((CXml.XmlToObj(typeof(String), xUserElement.Attributes["sPassword"].Value) as String).ToLower(), false))
                            {
                                // Set only on the integer branch; otherwise the value is whatever
                                // the Reset call left.
                                CPageInput.Instance.m_bForceKeypad = true;
                            }
                            // Login receives the user element as its argument, so it can check the
                            // typed password against that element.
                            CPageInput.Instance.m_pReturnFunction = Login;
                            CPageInput.Instance.m_aArguments = new Object[] { xUserElement };

                            // Select page
                            CWndMobile.SelectPage(CPageInput.Instance);

                            // Exit
                            break;
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Runs when page is resized.
        /// </summary>
        /// <param name="pSender">Sender</param>
        /// <param name="pEventArgs">Event arguments</param>
        public void OnResize(Object pSender, EventArgs pEventArgs)
        {
            try
            {
                // Re-lays out the user buttons with false, unlike the true passed from
                // InitializePage.
                InitializeUsers(false);
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Runs when registry is reloaded.
        /// </summary>
        /// <param name="a">sender</param>
        /// <param name="b">Event args</param>
        public void OnAfterLoadRegistry(object a, CMobile.AfterLoadRegistryEventArgs b)
        {
            try
            {
                // Re-initializes only when the reload includes computers, users or cashiers.
                // Example: a reload flagged Users plus another type qualifies, while one without
                // any of the three is ignored.
                if ((b.m_iLoadRegistryType & CMobile.LoadRegistryType.Computers) == CMobile.LoadRegistryType.Computers ||
                    (b.m_iLoadRegistryType & CMobile.LoadRegistryType.Users) == CMobile.LoadRegistryType.Users ||
                    (b.m_iLoadRegistryType & CMobile.LoadRegistryType.Cashiers) == CMobile.LoadRegistryType.Cashiers)
                {
                    // Re-running InitializePage rebuilds the buttons, rechecks PIN visibility and
                    // may ask about an upgrade if four hours have passed.
                    this.InitializePage();
                }
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        /// <summary>
        /// Runs when settings are loaded.
        /// </summary>
        /// <param name="a">Sender</param>
        /// <param name="b">Event arguments</param>
        public void OnAfterLoadSettings(object a, EventArgs b)
        {
            try
            {
                // Every settings load re-initializes the page, with no check of what changed.
                CDebug.Debug("CPageLogin::OnAfterLoadSettings: Processing after load settings.");

                // Select page
                this.InitializePage();
            }
            catch (Exception exception)
            {
                String sMessage = exception.Message + "(" + exception.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" +
                    Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
        #endregion
    }
