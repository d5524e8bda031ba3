/*
 * Runs a single-instance page where the user picks where an inventory count or a stock shift takes
 * place: a company, a source storage, a target storage for shifts, and a free-text notice.
 * InitializePage reads storage rows from XML files into m_aInventoryStorages and calls
 * InitializeScreen. InitializeScreen shows or hides layout rows depending on whether any rows were
 * loaded, whether a company is chosen, and m_iType. Every button the constructor creates goes to
 * OnSubmit, which opens the shared select dialog or input page with a callback on this class; each
 * callback reselects this page, stores the choice in the button's m_pData and redraws. Reset
 * clears m_iType, m_aArguments and m_pReturnFunction, so set them after Reset; Submit validates,
 * copies the choices into m_pStorage, m_pTargetStorage and m_sNotice, and calls
 * m_pReturnFunction(true, …), while Cancel calls it with false.
 */
using QuareTra;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

partial class CPageInventoryLocation : CPage
{
    #region "    public TInventoryStorage"
    /// <summary>
    /// Informacije o skladišču artikla.
    /// </summary>
    public class TInventoryStorage
    {
        /// <summary>
        /// Groups storages under a company. It is compared case-insensitively through ToUpper when
        /// companies and storages are listed, and rows whose title is null or empty are left out of
        /// both lists.
        /// </summary>
        public string m_sCompanyTitle;
        /// <summary>
        /// InitializePage fills the id and title from the sStorageId and sStorageTitle attributes;
        /// the title is the text shown in the storage dialog and on the buttons.
        /// </summary>
        public string m_sStorageId;
        public string m_sStorageTitle;
        /// <summary>
        /// InitializePage never fills the two target fields, so they stay null on every loaded row.
        /// Only the object built for the target button sets them, and that object leaves
        /// m_sStorageId and m_sStorageTitle null instead.
        /// </summary>
        public string m_sTargetStorageId;
        public string m_sTargetStorageTitle;
    }
    #endregion

    /// <summary>
    /// The shape used for the caller's callback: bDialogResult is false for Cancel and true only
    /// after Submit passes validation, and aArguments is whatever was stored in m_aArguments.
    /// </summary>
    public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
    /// <summary>
    /// Backing field for Instance. The constructor also assigns it, so whichever page is
    /// constructed first becomes the shared one.
    /// </summary>
    public static CPageInventoryLocation m_pInstance;
    /// <summary>
    /// Chooses the title texts, the storage row labels, and whether the target storage row is shown
    /// and required. After Reset it is Unknown, which sets no titles and never shows or checks the
    /// target row.
    /// </summary>
    public CPageInventory.InventoryType m_iType;
    /// <summary>
    /// Handed back unchanged to m_pReturnFunction on both Cancel and Submit.
    /// </summary>
    public object[] m_aArguments;
    public ReturnFunction m_pReturnFunction;
    //
    public TInventoryStorage m_pStorage;
    /// <summary>
    /// Results of Submit. They are written only when storages are loaded and every required choice
    /// passes validation. In notice-only mode Submit leaves both as they were, and Reset does not
    /// clear them either.
    /// </summary>
    public TInventoryStorage m_pTargetStorage;
    /// <summary>
    /// Readonly, so the reference never changes; InitializePage clears and refills it. An empty
    /// list puts the page into notice-only mode: the company and storage rows stay hidden and
    /// Submit requires a notice instead.
    /// </summary>
    public readonly List<TInventoryStorage> m_aInventoryStorages = new List<TInventoryStorage>();
    //
    public string m_sNotice;
    //
    public CPanel m_pLayout;
    public CButton m_pCancel;
    public CButton m_pSubmit;
    public CButton m_pAddress;
    public CButton m_pCity;
    public CButton m_pNotice;
    /// <summary>
    /// Each choice button keeps its selection in m_pData. The company button holds the title
    /// string, the storage button holds a row object from m_aInventoryStorages, and the target
    /// button holds a separate TInventoryStorage with only the target fields and company set.
    /// </summary>
    public CButton m_pInventoryCompany;
    public CButton m_pInventoryStorage;
    public CButton m_pInventoryTargetStorage;

    /// <summary>
    /// Creates the page on first access. If the constructor throws, the report is logged, mailed
    /// and shown, and the getter returns whatever m_pInstance holds at that point.
    /// </summary>
    public static CPageInventoryLocation Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPageInventoryLocation();
                }
            }
            catch (Exception pException)
            {
                // The report joins the exception message, its own stack trace in parentheses, and
                // the current call stack. It goes to debug output, the log, mail and an error box,
                // and every method here ends with the same block.
                string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// Returns at once when an instance already exists, so a second construction gives a page with
    /// no layout or buttons while Instance keeps the first. m_pInstance is assigned before any
    /// control is built, and the catch swallows build errors.
    /// </summary>
    public CPageInventoryLocation()
    {
        try
        {
            if (m_pInstance != null) return;
            m_pInstance = this;

            m_pLayout = new CPanel();
            // Cells and rows are later found by id through the panel indexer. The company, storage
            // and target storage rows and their 2px spacer rows start hidden with display: none,
            // and InitializeScreen switches them through m_bVisible. The notice row has no
            // display: none and is always turned on. The bottom bar places Cancel at the left and
            // Submit at the right, separated by a flexible cell.
            m_pLayout.Initialize
            (
                "<table>" +
                "<tr height=\"20px\">" +
                "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\" id=\"pTitle\"></td>" +
                "</tr>" +
                "<tr height=\"" + 2 + "px\" id=\"pInventoryCompanyEmptySpaceContainer\" style=\"display: none\">" +
                "</tr>" +
                    "<tr height=\"" + 42 + "px\" id=\"pInventoryCompanyContainer\" style=\"display: none\">" +
                    "<td width=\"" + 120 + "px\" style=\"font-size: 10px;\">" + "Podjetje" + "</td>" +
                    "<td width=\"" + "*" + "\" style=\"max-width: 220px\" id=\"pInventoryCompany\"></td>" +
                    "</tr>" +
                "<tr height=\"" + 2 + "px\" id=\"pInventoryStorageEmptySpaceContainer\" style=\"display: none\">" +
                "</tr>" +
                    "<tr height=\"" + 42 + "px\" id=\"pInventoryStorageContainer\" style=\"display: none\">" +
                    "<td width=\"" + 120 + "px\" style=\"font-size: 10px;\" id=\"pInventoryStorageTitle\"></td>" +
                    "<td width=\"" + "*" + "\" style=\"max-width: 220px\" id=\"pInventoryStorage\"></td>" +
                    "</tr>" +
                "<tr height=\"" + 2 + "px\" id=\"pInventoryTargetStorageEmptySpaceContainer\" style=\"display: none\">" +
                "</tr>" +
                    "<tr height=\"" + 42 + "px\" id=\"pInventoryTargetStorageContainer\" style=\"display: none\">" +
                    "<td width=\"" + 120 + "px\" style=\"font-size: 10px;\" id=\"pInventoryTargetStorageTitle\"></td>" +
                    "<td width=\"" + "*" + "\" style=\"max-width: 220px\" id=\"pInventoryTargetStorage\"></td>" +
                    "</tr>" +
                "<tr height=\"" + 2 + "px\" id=\"pNoticeEmptySpaceContainer\">" +
                "</tr>" +
                    "<tr height=\"" + 42 + "px\" id=\"pNoticeContainer\">" +
                    "<td width=\"" + 120 + "px\" style=\"font-size: 10px;\">" + "Opombe" + "</td>" +
                    "<td width=\"" + "*" + "\" style=\"max-width: 220px\" id=\"pNotice\"></td>" +
                    "</tr>" +
                "<tr height=\"" + "*" + "\">" +
                "</tr>" +
                "<tr height=\"" + 1 + "px\" bgcolor=\"" + "#606060" + "\">" +
                "</tr>" +
                "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                "<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" +
                "<td width=\"" + "*" + "\"></td>" +
                "<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" +
                "</tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);

            m_pCancel = new CButton();
            m_pCancel.Text = "Prekliči";
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
            // Every button uses the same OnSubmit handler, which tells them apart by comparing
            // pSender by reference.
            m_pCancel.Submit += new EventHandler(OnSubmit);
            m_pCancel.m_iSubmitType = CButton.SubmitType.KeyUp;
            m_pLayout["pCancel"].Controls.Add(m_pCancel);
            //
            m_pSubmit = new CButton();
            m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
            m_pSubmit.Submit += new EventHandler(OnSubmit);
            m_pSubmit.m_iSubmitType = CButton.SubmitType.KeyUp;
            m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
            //
            m_pNotice = new CButton();
            // The notice button starts blank. Its text and m_pData later hold the entered notice,
            // which OnSubmit reads from m_pData, not from Text.
            m_pNotice.Text = "";
            CMobile.ButtonStyle(m_pNotice, CMobile.ButtonType.Function);
            m_pNotice.Submit += new EventHandler(OnSubmit);
            m_pNotice.m_iSubmitType = CButton.SubmitType.KeyUp;
            m_pLayout["pNotice"].Controls.Add(m_pNotice);
            //
            m_pInventoryCompany = new CButton();
            // These startup labels are replaced by the "Izberite …" prompts whenever Reset runs.
            m_pInventoryCompany.Text = "Podjetje";
            CMobile.ButtonStyle(m_pInventoryCompany, CMobile.ButtonType.Function);
            m_pInventoryCompany.Submit += new EventHandler(OnSubmit);
            m_pInventoryCompany.m_iSubmitType = CButton.SubmitType.KeyUp;
            m_pLayout["pInventoryCompany"].Controls.Add(m_pInventoryCompany);
            //
            m_pInventoryStorage = new CButton();
            m_pInventoryStorage.Text = "Skladišče";
            CMobile.ButtonStyle(m_pInventoryStorage, CMobile.ButtonType.Function);
            m_pInventoryStorage.Submit += new EventHandler(OnSubmit);
            m_pInventoryStorage.m_iSubmitType = CButton.SubmitType.KeyUp;
            m_pLayout["pInventoryStorage"].Controls.Add(m_pInventoryStorage);
            //
            m_pInventoryTargetStorage = new CButton();
            m_pInventoryTargetStorage.Text = "Skladišče";
            CMobile.ButtonStyle(m_pInventoryTargetStorage, CMobile.ButtonType.Function);
            m_pInventoryTargetStorage.Submit += new EventHandler(OnSubmit);
            m_pInventoryTargetStorage.m_iSubmitType = CButton.SubmitType.KeyUp;
            m_pLayout["pInventoryTargetStorage"].Controls.Add(m_pInventoryTargetStorage);
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Clears the caller context and every choice back to its prompt. It does not touch
    /// m_aInventoryStorages, m_pStorage, m_pTargetStorage or m_sNotice, and it does not call
    /// InitializeScreen, so row visibility stays as it was until InitializePage or a selection
    /// callback redraws.
    /// </summary>
    public void Reset()
    {
        try
        {
            m_iType = CPageInventory.InventoryType.Unknown;
            m_aArguments = null;
            m_pReturnFunction = null;
            //
            m_pNotice.Text = null;
            m_pNotice.m_pData = null;
            m_pInventoryCompany.Text = "Izberite podjetje";
            m_pInventoryCompany.m_pData = null;
            m_pInventoryStorage.Text = "Izberite skladišče";
            m_pInventoryStorage.m_pData = null;
            m_pInventoryTargetStorage.Text = "Izberite skladišče";
            m_pInventoryTargetStorage.m_pData = null;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Redraws from state alone and can be called any number of times. For example, Shift with
    /// storages loaded and a company chosen shows the company, source and target rows. Inventory in
    /// the same state shows company and storage only. With no storages loaded and no company data,
    /// as after Reset, only the notice row is visible.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            if (m_iType == CPageInventory.InventoryType.Inventory)
            {
                ((Label)m_pLayout["pTitle"].Label).Text = "Lokacija inventure";
            }
            else if (m_iType == CPageInventory.InventoryType.Shift)
            {
                ((Label)m_pLayout["pTitle"].Label).Text = "Nastavitve premika";
            }
            //
            bool bTargetStorageEnabled, bStorageEnabled, bInventoryCompanyEnabled;
            //
            bool bNoticeEnabled = true;
            // Everything except the notice starts hidden and is switched on only by the checks
            // below.
            bInventoryCompanyEnabled = false;
            bStorageEnabled = false;
            bTargetStorageEnabled = false;
            //
            if (m_aInventoryStorages.Count > 0)
            {
                bInventoryCompanyEnabled = true;
            }
            //
            if (m_pInventoryCompany.m_pData != null)
            {
                bStorageEnabled = true;
                if (m_iType == CPageInventory.InventoryType.Shift)
                {
                    bTargetStorageEnabled = true;
                }
            }
            //
            m_pLayout["pNoticeEmptySpaceContainer"].m_bVisible = bNoticeEnabled;
            m_pLayout["pNoticeContainer"].m_bVisible = bNoticeEnabled;
            m_pLayout["pInventoryCompanyEmptySpaceContainer"].m_bVisible = bInventoryCompanyEnabled;
            m_pLayout["pInventoryCompanyContainer"].m_bVisible = bInventoryCompanyEnabled;
            m_pLayout["pInventoryStorageEmptySpaceContainer"].m_bVisible = bStorageEnabled;
            m_pLayout["pInventoryStorageContainer"].m_bVisible = bStorageEnabled;
            m_pLayout["pInventoryTargetStorageEmptySpaceContainer"].m_bVisible = bTargetStorageEnabled;
            m_pLayout["pInventoryTargetStorageContainer"].m_bVisible = bTargetStorageEnabled;
            // In Shift mode the storage row is relabelled as the source. The target label is set
            // only here, because that row is shown only for Shift.
            if (m_iType == CPageInventory.InventoryType.Inventory)
            {
                ((Label)m_pLayout["pInventoryStorageTitle"].Label).Text = "Skladišče";
            }
            else if (m_iType == CPageInventory.InventoryType.Shift)
            {
                ((Label)m_pLayout["pInventoryStorageTitle"].Label).Text = "Izvorno skladišče";
                ((Label)m_pLayout["pInventoryTargetStorageTitle"].Label).Text = "Ciljno skladišče";
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    #region "    public void SetNotice(bool bDialogResult, object[] aArguments)"
    /// <summary>
    /// Callback of the input page. It reselects this page whatever the outcome; only on OK is the
    /// entered value copied into the notice button's Text and m_pData. A value that is not a string
    /// becomes null through the as cast, which clears the notice.
    /// </summary>
    public void SetNotice(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(Instance, false);
            if (bDialogResult)
            {
                string sReply = CPageInput.Instance.m_pValue as string;
                m_pNotice.Text = sReply;
                m_pNotice.m_pData = sReply;
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void RefreshInventoryItemsFiles(bool bDialogResult, object[] aArguments)"
    /// <summary>
    /// Osveži podatke artiklov za inventuro.
    /// </summary>
    public void RefreshInventoryItemsFiles(bool bDialogResult, object[] aArguments)
    {
        try
        {
            if (bDialogResult)
            {
                // Starts an InventoryItems sync with RefreshInventoryItemsFiles_Complete as the
                // completion callback, forwarding no arguments; nothing happens when bDialogResult
                // is false.
                CFunctions.Sync(CFunctions.SyncType.InventoryItems, true, false, true, RefreshInventoryItemsFiles_Complete, null, null);
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void RefreshInventoryItemsFiles_Complete(bool bSuccessful, object[] aArguments)"
    public void RefreshInventoryItemsFiles_Complete(bool bSuccessful, object[] aArguments)
    {
        try
        {
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void SetInventoryCompany(bool bDialogResult, object[] aArguments)"
    /// <summary>
    /// Callback of the company dialog. Any accepted pick, even the same company again, resets both
    /// storage choices to their prompts because those rows belong to the earlier company.
    /// InitializeScreen then reveals the storage rows, since company data is now set.
    /// </summary>
    public void SetInventoryCompany(bool bDialogResult, object[] aArguments)
    {
        try
        {
            CWndMobile.SelectPage(Instance, false);
            if (bDialogResult)
            {
                string sReply = CPageSelectDialog.Instance.m_pValue as string;
                m_pInventoryCompany.Text = sReply;
                m_pInventoryCompany.m_pData = sReply;
                m_pInventoryStorage.Text = "Izberite skladišče";
                m_pInventoryStorage.m_pData = null;
                m_pInventoryTargetStorage.Text = "Izberite skladišče";
                m_pInventoryTargetStorage.m_pData = null;
                InitializeScreen();
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void SetInventoryCompany()"
    /// <summary>
    /// Adds one dialog entry per distinct company title, ignoring case and keeping the spelling of
    /// the first row seen. For example, rows titled "Alfa", "ALFA" and "Beta" give the entries Alfa
    /// and Beta. Both the value and the text are the title string that the callback reads back.
    /// </summary>
    public void SetInventoryCompany()
    {
        try
        {
            CPageSelectDialog.Instance.Reset();
            CPageSelectDialog.Instance.m_sTitle = "Izberite podjetje";
            // The storage dialog uses this same dialog instance with other callbacks, so both are
            // set again every time it opens.
            CPageSelectDialog.Instance.m_pReturnFunction = new CPageSelectDialog.ReturnFunction(SetInventoryCompany);
            CPageSelectDialog.Instance.m_pRefreshFunction = new CPageSelectDialog.ReturnFunction(RefreshInventoryCompanies);
            //
            string sCompany;
            Hashtable aCompanies = new Hashtable();
            for (int iInventoryStorage = 0; iInventoryStorage < m_aInventoryStorages.Count; iInventoryStorage++)
            {
                TInventoryStorage pInventoryStorage = m_aInventoryStorages[iInventoryStorage];
                sCompany = pInventoryStorage.m_sCompanyTitle;
                if (sCompany == null || sCompany.Equals("")) continue;
                // The Hashtable is keyed by the upper-cased title and used only as a seen-set; a
                // later row whose title differs only in case is skipped.
                if (aCompanies[sCompany.ToUpper()] != null) continue;
                aCompanies[sCompany.ToUpper()] = true;
                //
                CPageSelectDialog.Instance.m_aItems.Add(new CComboBoxItem(sCompany, sCompany));
            }
            CPageSelectDialog.Instance.SelectPage();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void RefreshInventoryCompanies(bool bDialogResult, object[] aArguments)"
    /// <summary>
    /// Refresh callback of the company dialog. It syncs InventoryStorages, not items, because the
    /// company list is built from the storage rows.
    /// </summary>
    public void RefreshInventoryCompanies(bool bDialogResult, object[] aArguments)
    {
        try
        {
            if (bDialogResult)
            {
                CFunctions.Sync(CFunctions.SyncType.InventoryStorages, true, false, true, RefreshInventoryCompanies_Complete, null, null);
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void RefreshInventoryCompanies_Complete(bool bSuccessful, object[] aArguments)"
    /// <summary>
    /// InitializePage rebuilds the list and the screen before SetInventoryCompany refills the
    /// dialog from it, so the reopened dialog shows the synced companies. Nothing is reopened when
    /// the sync fails.
    /// </summary>
    public void RefreshInventoryCompanies_Complete(bool bSuccessful, object[] aArguments)
    {
        try
        {
            if (bSuccessful)
            {
                InitializePage();
                SetInventoryCompany();
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void SetInventoryStorage(StorageType iStorageType)"
    public enum StorageType { Source, Target };
    /// <summary>
    /// Lists only the storages whose company title equals the chosen company, ignoring case;
    /// company "Alfa" matches rows titled "ALFA". Each entry's value is the row object itself, so a
    /// source choice refers directly into m_aInventoryStorages.
    /// </summary>
    public void SetInventoryStorage(StorageType iStorageType)
    {
        try
        {
            string sCompany = m_pInventoryCompany.m_pData as string;
            if (sCompany == null || sCompany.Equals(""))
            {
                // With no company set, an error is shown and no dialog opens.
                CDebug.Show("Podjetje ni izbrano.", CDebug.Error);
                return;
            }
            //
            CPageSelectDialog.Instance.Reset();
            CPageSelectDialog.Instance.m_sTitle = "Izberite skladišče";
            CPageSelectDialog.Instance.m_pReturnFunction = new CPageSelectDialog.ReturnFunction(SetInventoryStorage);
            CPageSelectDialog.Instance.m_pRefreshFunction = new CPageSelectDialog.ReturnFunction(RefreshInventoryStorages);
            // The StorageType travels in the dialog's arguments, which is how the shared callback
            // and the refresh path know which button to fill.
            CPageSelectDialog.Instance.m_aArguments = new object[] { iStorageType };
            //
            TInventoryStorage pInventoryStorage;
            for (int iInventoryStorage = 0; iInventoryStorage < m_aInventoryStorages.Count; iInventoryStorage++)
            {
                pInventoryStorage = m_aInventoryStorages[iInventoryStorage];
                if (pInventoryStorage.m_sCompanyTitle == null || pInventoryStorage.m_sCompanyTitle.Equals("")) continue;
                if (pInventoryStorage.m_sCompanyTitle.ToUpper() != sCompany.ToUpper()) continue;
                CPageSelectDialog.Instance.m_aItems.Add(new CComboBoxItem(pInventoryStorage, pInventoryStorage.m_sStorageTitle));
            }
            CPageSelectDialog.Instance.SelectPage();
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void RefreshInventoryStorages(bool bDialogResult, object[] aArguments)"
    /// <summary>
    /// Passes aArguments, which hold the StorageType, to Sync alongside
    /// RefreshInventoryStorages_Complete, which reads aArguments[0] as that type.
    /// </summary>
    public void RefreshInventoryStorages(bool bDialogResult, object[] aArguments)
    {
        try
        {
            if (bDialogResult)
            {
                CFunctions.Sync(CFunctions.SyncType.InventoryStorages, true, false, true, RefreshInventoryStorages_Complete, aArguments, null);
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    #region "    public void OnSubmit(object pSender, EventArgs pEventArgs)"
    /// <summary>
    /// Ob pritisku na gumb;
    /// </summary>
    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        // The sender checks are separate ifs, but a sender can match only one button. Cancel and
        // Submit do nothing at all while m_pReturnFunction is null.
        try
        {
            if (pSender == m_pCancel && m_pReturnFunction != null)
            {
                m_pReturnFunction(false, m_aArguments);
            }
            //
            if (pSender == m_pSubmit && m_pReturnFunction != null)
            {
                // Each choice is read from its button's m_pData, not from its text, so a prompt
                // text never counts as a selection.
                string sNotice = m_pNotice.m_pData as string;
                TInventoryStorage pStorage = m_pInventoryStorage.m_pData as TInventoryStorage;
                TInventoryStorage pTargetStorage = m_pInventoryTargetStorage.m_pData as TInventoryStorage;
                // With storages loaded, the company and storages are required; with none, only the
                // notice is. For example, Shift with a company and source chosen but no target
                // shows "Ciljno skladišče ni izbrano." and returns without calling back.
                if (m_aInventoryStorages.Count > 0)
                {
                    // Equals("") catches an empty company title passed back from the dialog, which
                    // would otherwise pass the null check.
                    if (m_pInventoryCompany.m_pData == null || m_pInventoryCompany.m_pData.Equals(""))
                    {
                        CDebug.Show("Podjetje ni izbrano.", CDebug.Error);
                        return;
                    }
                    // For type Unknown no message is shown, but Submit still returns here without
                    // calling back.
                    if (pStorage == null)
                    {
                        if (m_iType == CPageInventory.InventoryType.Inventory)
                        {
                            CDebug.Show("Skladišče ni izbrano.", CDebug.Error);
                        }
                        else if (m_iType == CPageInventory.InventoryType.Shift)
                        {
                            CDebug.Show("Izvorno skladišče ni izbrano.", CDebug.Error);
                        }
                        return;
                    }
                    if (m_iType == CPageInventory.InventoryType.Shift && pTargetStorage == null)
                    {
                        CDebug.Show("Ciljno skladišče ni izbrano.", CDebug.Error);
                        return;
                    }
                    // Results are copied only after every check passes, so a rejected Submit
                    // leaves the earlier m_pStorage and m_pTargetStorage in place. For Inventory,
                    // m_pTargetStorage becomes whatever the hidden target button holds, normally
                    // null after Reset.
                    m_pStorage = pStorage;
                    m_pTargetStorage = pTargetStorage;
                }
                else
                {
                    // In notice-only mode the notice is the only input, so an empty or missing one
                    // is rejected.
                    if (sNotice == null || sNotice.Equals(""))
                    {
                        CDebug.Show("Opombe niso vnešene.", CDebug.Error);
                        return;
                    }
                }
                // Set in both modes; with storages loaded an unset notice stores null here.
                m_sNotice = sNotice;
                m_pReturnFunction(true, m_aArguments);
            }
            if (pSender == m_pNotice)
            {
                // Opens the input page for a string, prefilled with the current notice, with
                // SetNotice as its callback. For type Unknown no description is set.
                CPageInput.Instance.Reset();
                CPageInput.Instance.m_pType = typeof(string);
                CPageInput.Instance.m_pValue = m_pNotice.m_pData as string;
                if (m_iType == CPageInventory.InventoryType.Inventory)
                {
                    CPageInput.Instance.m_sDescription = "Vpišite opombe";
                }
                else if (m_iType == CPageInventory.InventoryType.Shift)
                {
                    CPageInput.Instance.m_sDescription = "Vpišite opombe";
                }
                CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetNotice);
                CPageInput.Instance.m_aArguments = null;
                CWndMobile.SelectPage(CPageInput.Instance);
            }
            if (pSender == m_pInventoryCompany)
            {
                SetInventoryCompany();
            }
            if (pSender == m_pInventoryStorage)
            {
                SetInventoryStorage(StorageType.Source);
            }
            if (pSender == m_pInventoryTargetStorage)
            {
                SetInventoryStorage(StorageType.Target);
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion

    /// <summary>
    /// Loads the storages that the InventoryStorages sync keeps in the inventory storages folder:
    /// each file a Packet of InventoryStorage rows (sCompanyTitle, sStorageId, sStorageTitle).
    /// </summary>
    public override bool InitializePage()
    {
        // Files whose root has no Packet element make pDocument["Packet"] null. The exception then
        // stops the load, keeps the rows read so far, skips InitializeScreen and returns false.
        // Button selections are not touched, so the storage button's m_pData may still refer to a
        // row object from before the reload.
        try
        {
            m_aInventoryStorages.Clear();
            // Every .xml file in the folder is read, in the order GetFiles returns them, and rows
            // from all files are merged into one list.
            string[] asFiles = CDirectory.GetFiles(CMobile.MOBILE_INVENTORYSTORAGESFOLDER, "*.xml");
            for (int iFile = 0; iFile < asFiles.Length; iFile++)
            {
                System.Xml.XmlDocument pDocument = new System.Xml.XmlDocument();
                CXml.Load(pDocument, asFiles[iFile]);
                // ChildNodes can include comments and whitespace; the as cast below turns those
                // into null so they are skipped.
                foreach (System.Xml.XmlNode pNode in pDocument["Packet"].ChildNodes)
                {
                    System.Xml.XmlElement pRow = pNode as System.Xml.XmlElement;
                    // Rows flagged with bDeleted are left out, so they never appear as companies
                    // or storages.
                    if (pRow == null || CXml.XmlToNBoolean(pRow.GetAttribute("bDeleted"))) continue;
                    TInventoryStorage pInventoryStorage = new TInventoryStorage();
                    pInventoryStorage.m_sCompanyTitle = pRow.GetAttribute("sCompanyTitle");
                    pInventoryStorage.m_sStorageId = pRow.GetAttribute("sStorageId");
                    pInventoryStorage.m_sStorageTitle = pRow.GetAttribute("sStorageTitle");
                    m_aInventoryStorages.Add(pInventoryStorage);
                }
            }
            // Redraws after loading, because whether any rows were found decides between the
            // storage mode and the notice-only mode.
            InitializeScreen();
            return true;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
        return false;
    }

    /// <summary>
    /// Return function of the storage dialog; aArguments[0] is the StorageType. A target storage
    /// is kept in its own object with the chosen storage as its target, which is where
    /// NewInventory_SetLocation reads it.
    /// </summary>
    public void SetInventoryStorage(bool bDialogResult, object[] aArguments)
    {
        try
        {
            // The page is reselected before the result is checked, so Cancel also returns here
            // with the choices unchanged.
            CWndMobile.SelectPage(Instance, false);
            if (bDialogResult)
            {
                TInventoryStorage pStorage = CPageSelectDialog.Instance.m_pValue as TInventoryStorage;
                // The Source button keeps the list row itself as its data.
                if ((StorageType)aArguments[0] == StorageType.Source)
                {
                    m_pInventoryStorage.Text = pStorage.m_sStorageTitle;
                    m_pInventoryStorage.m_pData = pStorage;
                }
                else
                {
                    // For a target, the chosen row's id and title are moved into the target fields
                    // of a new object, and the row in the list is left unchanged. Its m_sStorageId
                    // and m_sStorageTitle stay null.
                    TInventoryStorage pTargetStorage = new TInventoryStorage();
                    pTargetStorage.m_sCompanyTitle = pStorage.m_sCompanyTitle;
                    pTargetStorage.m_sTargetStorageId = pStorage.m_sStorageId;
                    pTargetStorage.m_sTargetStorageTitle = pStorage.m_sStorageTitle;
                    m_pInventoryTargetStorage.Text = pStorage.m_sStorageTitle;
                    m_pInventoryTargetStorage.m_pData = pTargetStorage;
                }
                InitializeScreen();
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void RefreshInventoryStorages_Complete(bool bSuccessful, object[] aArguments)
    {
        try
        {
            // The list is reloaded and the dialog reopened only after a successful sync; on
            // failure the page stays as it was.
            if (bSuccessful)
            {
                // As for the companies: the list is reloaded and the dialog reopened for the same
                // storage button.
                InitializePage();
                SetInventoryStorage((StorageType)aArguments[0]);
            }
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}
