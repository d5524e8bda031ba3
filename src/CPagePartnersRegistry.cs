/*
 * Shows a touch-screen page that lists partners, filters them as the user types, and lets the user
 * pick, add, edit or delete one. InitializePage clears the state and calls InitializePartners.
 * That method starts a worker thread, and the thread builds a DataTable from the registry page's
 * session. The table is handed back on the UI thread through InitializePartners_Completed, or
 * InitializePartners_Failed if reading fails. All buttons share OnSubmit, which tells them apart
 * by sender. Edits and deletes end in AddPartner, which flags a partner sync on the registry page.
 * Whether a caller set m_pReturnFunction decides if the page closes to the registry page or
 * reports the chosen partner id back to that caller.
 */
using QuareTra;
using System;
using System.Data;
using System.Threading;

using System.Windows.Forms;


internal partial class CPagePartnersRegistry : CPage
{
    /// <summary>
    /// Callback set by a caller that wants a partner picked; OnSubmit and the close path invoke it
    /// once and then set it to null, so the next opening runs in standalone mode unless the caller
    /// sets it again.
    /// </summary>
    public ReturnFunction m_pReturnFunction;
    public bool m_bAutoSubmit;

    public CPanel m_pLayout;

    public CDataGrid m_pDataGrid;
    /// <summary>
    /// Rows are read through DefaultView, which is sorted by sPartnerInfo and filtered by the typed
    /// text, so a grid row index is a DefaultView index, not a Rows index.
    /// </summary>
    public DataTable m_pDataTable;
    public DataGridAdapter m_pDataGridAdapter;

    public CButton m_pClose;
    public CButton m_pSubmit;

    public CButton m_pUpdate;
    public CButton m_pAdd;
    public CButton m_pDelete;

    public CTouchKeyboard m_pTouchKeyboard;
    public CLabel m_pInput;

    /// <summary>
    /// Taken from CPageRegistry on the worker thread and passed to CPageAddPartner and to the
    /// delete request.
    /// </summary>
    public TSession m_pServiceSession;

    /// <summary>
    /// Set by the constructor itself, so a second direct construction returns early with no
    /// controls built; code should go through Instance.
    /// </summary>
    public static CPagePartnersRegistry m_pInstance = null;
    public static new CPagePartnersRegistry Instance
    {
        get
        {
            string sException;

            try
            {
                if (m_pInstance == null)
                    m_pInstance = new CPagePartnersRegistry();
            }
            catch (Exception err)
            {
                sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);    
            }

            return m_pInstance;
        }
    }

    #region "Base Class Functions"

    /// <summary>
    /// The caller must set m_pReturnFunction before this runs, because it decides the close
    /// button's caption and style and whether the submit cell is shown. Clearing m_pInput here
    /// matches the unfiltered view of the freshly loaded table.
    /// </summary>
    public override bool InitializePage()
    {
        string sException;

        try
        {
            m_pInput.Text = "";

            m_pServiceSession = null;

            if (m_pReturnFunction != null)
            {
                m_pClose.Text = "Prekliči";
                CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Cancel);

                m_pLayout["pSubmit"].m_bVisible = true;
            }
            else
            {
                m_pClose.Text = "Zapri";
                CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Function);

                m_pLayout["pSubmit"].m_bVisible = false;
            }

            InitializePartners();

            InitializeScreen();

            return true;
        }
        catch (Exception err)
        {
            sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);    
        }

        return false;
    }

    public void InitializePartners()
    {
        string sException;

        try
        {
            CWndProgress.Show();

            // The grid is detached before the table is dropped, so it never draws from a table
            // that is about to be replaced while the worker runs.
            m_pDataGrid.SetAdapter(null);
            m_pDataGridAdapter = null;
            m_pDataTable = null;

            // The progress window stays up until Completed or Failed hides it on the UI thread.
            Thread pThread = new Thread(new ThreadStart(InitializePartnersMainLoop));
            pThread.Name = "CPagePartnersRegistry::InitializePartnersMainLoop";
            pThread.Start();
        }
        catch (Exception err)
        {
            sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);    
        }
    }

    public void InitializePartners_Failed()
    {
        string sException;

        try
        {
            CWndProgress.Hide();

            // A failed load leaves this page and returns to the registry page.
            CWndMobile.SelectPage(CPageRegistry.Instance, false);
        }
        catch (Exception err)
        {
            sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void InitializePartners_Completed()
    {
        string sException;

        try
        {
            CWndProgress.Hide();

            // m_pDataTable was assigned by the worker before it posted this call, so it is
            // non-null here.
            m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);

            m_pDataGrid.SetAdapter(m_pDataGridAdapter);
            m_pDataGrid.Refresh();

            // An empty list selects nothing, so SelectedRow stays negative and the guards in
            // OnSubmit reject submit, update and delete.
            if (m_pDataTable.DefaultView.Count > 0)
                m_pDataGrid.SelectRow(0);

            decimal current, max;
            decimal mb = 1024;
            max = mb * 1024;
            // GetTotalMemory(true) forces a collection before measuring; for example 5,242,880
            // bytes / 1024 / 1024 gives 5.0000 MB, formatted with en-US so the decimal separator
            // is a dot.
            current = System.GC.GetTotalMemory(true);
            decimal sizeMB = current / (1024) / (1024);
            CDebug.Debug("GC: Collected garbage. Current total memory usage is "
                        + sizeMB.ToString("F4", new System.Globalization.CultureInfo("en-US"))
                        + " MB.");

            InitializeScreen();
        }
        catch (Exception err)
        {
            sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void InitializeScreen()
    {
        string sException;

        try
        {

        }
        catch (Exception err)
        {
            sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    #endregion

    #region "Event Functions"
    /// <summary>
    /// Single handler for every button wired by AddButton; each block compares pSender with one
    /// button field.
    /// </summary>
    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        string sException;

        try
        {
            if (pSender == m_pSubmit)
            {
                int iSelectedRow = m_pDataGrid.SelectedRow;
                if (iSelectedRow < 0)
                {
                    CDebug.Show("Partner ni izbran.", CDebug.Error);
                    return;
                }

                // The id is read before the table is dropped below, because after m_pDataTable is
                // null this lookup could not run.
                int iPartner = (int)m_pDataTable.DefaultView[iSelectedRow].Row["iPartner"];
                
                // Same teardown as the close path: detach the grid, drop the table and force a
                // collection, so the next InitializePage starts from an empty grid.
                m_pDataGrid.SetAdapter(null);
                m_pDataGridAdapter = null;
                m_pDataTable = null;

                m_pDataGrid.Refresh();

                decimal max, current;
                decimal mb = 1024;
                max = mb * 1024;
                current = System.GC.GetTotalMemory(true);
                decimal sizeMB = current / (1024) / (1024);
                CDebug.Debug("GC: Collected garbage. Current total memory usage is "
                            + sizeMB.ToString("F4", new System.Globalization.CultureInfo("en-US"))
                            + " MB.");

                m_bAutoSubmit = false;

                if (m_pReturnFunction == null)
                {
                    CWndMobile.SelectPage(CPageRegistry.Instance, false);
                }
                else
                {
                    Object[] aArguments = {
                                               iPartner
                                           };
                    
                    // The caller receives true and a one-element array holding the partner id as a
                    // boxed int.
                    m_pReturnFunction(true, aArguments);
                    m_pReturnFunction = null;
                }
            }

            if (pSender == m_pClose)
            {
                m_pDataGrid.SetAdapter(null);
                m_pDataGridAdapter = null;
                m_pDataTable = null;
                m_pDataGrid.Refresh();

                decimal max, current;
                decimal mb = 1024;
                max = mb * 1024;
                current = System.GC.GetTotalMemory(true);
                decimal sizeMB = current / (1024) / (1024);
                CDebug.Debug("GC: Collected garbage. Current total memory usage is "
                            + sizeMB.ToString("F4", new System.Globalization.CultureInfo("en-US"))
                            + " MB.");

                m_bAutoSubmit = false;

                if (m_pReturnFunction == null)
                {
                    CWndMobile.SelectPage(CPageRegistry.Instance, false);
                }
                else
                {
                    // Cancelling reports false with no arguments.
                    m_pReturnFunction(false, null);
                    m_pReturnFunction = null;
                }
            }

            if (pSender == m_pUpdate)
            {
                int iSelectedRow = m_pDataGrid.SelectedRow;
                if (iSelectedRow < 0)
                {
                    CDebug.Show("Partner ni izbran.", CDebug.Error);
                    return;
                }
                int iPartner = (int)m_pDataTable.DefaultView[iSelectedRow].Row["iPartner"];

                // The editor gets the id, the session and AddPartner as its callback; SelectPage
                // is passed true when moving to the editor.
                CPageAddPartner.Instance.m_iPartner = iPartner;
                CPageAddPartner.Instance.m_pServiceSession = m_pServiceSession;
                CPageAddPartner.Instance.m_pReturnFunction = AddPartner;
                CWndMobile.SelectPage(CPageAddPartner.Instance, true);
            }

            if (pSender == m_pAdd)
            {
                string input = m_pInput.Text;
                // The typed filter text becomes the editor's starting input only when it is
                // non-empty; otherwise m_sInput is not touched.
                if (input != null && !input.Equals(""))
                {
                    CPageAddPartner.Instance.m_sInput = input;
                }
                
                // A null m_iPartner is what the editor receives for a new partner, where Update
                // passes an existing id.
                CPageAddPartner.Instance.m_iPartner = null;
                CPageAddPartner.Instance.m_pServiceSession = m_pServiceSession;

                CPageAddPartner.Instance.m_pReturnFunction = AddPartner;
                CWndMobile.SelectPage(CPageAddPartner.Instance, true);
            }

            if (pSender == m_pDelete)
            {
                int iSelectedRow = m_pDataGrid.SelectedRow;
                if (iSelectedRow < 0)
                {
                    CDebug.Show("Partner ni izbran.", CDebug.Error);
                    return;
                }
                int iPartner = (int)m_pDataTable.DefaultView[iSelectedRow].Row["iPartner"];

                string sQuestion = "Ali ste prepričani, da želite izbrisati partnerja?";
                object[] aArguments = {
                                           iPartner
                                       };
                // Delete is handed over as the callback together with the id packed as
                // aArguments[0], which is the layout Delete expects.
                CDebug.Question(sQuestion, CDebug.Warning, true, null, Delete, aArguments);
            }

        }
        catch (Exception err)
        {
            sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Each key press from the touch keyboard edits m_pInput and then reapplies the grid filter;
    /// m_pDataTable must already be loaded when keys arrive.
    /// </summary>
    public void OnMouseDown(Object pSender, CTouchKeyboard.TouchKeyboardEventArgs pEventArgs)
    {
        string input;
        try
        {
            input = m_pInput.Text;
            String character = pEventArgs.m_sKey;
            // Backspace on empty text leaves it empty, because of the Length check.
            if (character == "{BACKSPACE}")
            {
                if (input.Length > 0)
                {
                    input = input.Substring(0, input.Length - 1);
                }
            }
            else
            {
                input += character;
            }
            m_pInput.Text = input;
            // Clearing m_bSendKeys stops the key from also being sent on as a normal keystroke.
            pEventArgs.m_bSendKeys = false;

            if (input != null && !input.Equals(""))
            {
                string pattern = "";
                // Escapes the text for a DataView LIKE filter. *, %, [ and ] are wrapped in
                // brackets so they match literally, and a single quote is doubled to stay inside
                // the quoted literal. For example O'Br* becomes O''Br[*], giving sPartnerInfo LIKE
                // '%O''Br[*]%'.
                foreach (char ch in input)
                {
                    if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                        pattern += "[" + ch + "]";
                    else if (ch == '\'')
                        pattern += "''";
                    else
                        pattern += ch;
                }
                m_pDataTable.DefaultView.RowFilter = "sPartnerInfo LIKE '%"+ pattern + "%'";
            }
            else
            {
                // An empty string removes the filter and shows every row again.
                m_pDataTable.DefaultView.RowFilter = "";
            }

            m_pDataGrid.Refresh();

            // The first visible row is reselected after each filter change, so the selection never
            // points past the end of a shrunk view.
            if (m_pDataTable.DefaultView.Count > 0)
                m_pDataGrid.SelectRow(0);
        }
        catch (Exception err)
        {
            string sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        string sException;

        try
        {

        }
        catch (Exception err)
        {
            sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    #endregion

    /// <summary>
    /// Signature shared by this page's callers and by AddPartner, which CPageAddPartner invokes
    /// when its editor finishes.
    /// </summary>
    public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);

    /// <summary>
    /// Builds the layout from markup. The cell ids in it (pInput, pDataGrid, pTouchKeyboard,
    /// pClose, pAdd, pUpdate, pDelete, pSubmit) are the keys later passed to m_pLayout, so renaming
    /// one breaks the lookup that uses it.
    /// </summary>
    public CPagePartnersRegistry()
    {
        try
        {
            if (m_pInstance != null)
                return;
            m_pInstance = this;

            m_pLayout = new CPanel();
            m_pLayout.Initialize(
                "<table bgcolor=\"#B5BDFF\">" +
                    "<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Urejanje partnerjev</td></tr>" +
                    "<tr height=\"30px\"><td width=\"*\" id=\"pInput\" style=\"font-size: 14px\" bgcolor=\"#FFFFFF\"></td></tr>" +
                    "<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>" +
                    "<tr height=\"*\"><td width=\"*\" id=\"pTouchKeyboard\"></td></tr>" +
                    "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
                    "<tr height=\"42px\" bgcolor=\"#606060\">" +
                        "<td width=\"20%\" style=\"max-width: 70px\" id=\"pClose\"></td>" +
                        "<td width=\"20%\" style=\"max-width: 70px; padding-left: 1px\" id=\"pAdd\"></td>" +
                        "<td width=\"20%\" style=\"max-width: 70px; padding-left: 1px\" id=\"pUpdate\"></td>" +
                        "<td width=\"20%\" style=\"max-width: 70px; padding-left: 1px\" id=\"pDelete\"></td>" +
                        "<td width=\"*\"></td>" +
                        "<td width=\"20%\" style=\"max-width: 70px\" id=\"pSubmit\"></td>" +
                    "</tr>" +
                "</table>");
            Controls.Add(m_pLayout);

            m_pInput = m_pLayout["pInput"].Label;

            // The close button's text is left empty here because InitializePage sets it on each
            // opening.
            m_pClose = AddButton("pClose", "", CMobile.ButtonType.Function);
            m_pAdd = AddButton("pAdd", "Dodaj novega partnerja", CMobile.ButtonType.Function);
            m_pUpdate = AddButton("pUpdate", "Uredi partnerja", CMobile.ButtonType.Function);
            m_pDelete = AddButton("pDelete", "Izbriši partnerja", CMobile.ButtonType.Delete);
            m_pSubmit = AddButton("pSubmit", "Potrdi", CMobile.ButtonType.Submit);

            m_pDataGrid = new CDataGrid();
            // Row height scales with the device size factor; for example a factor of 1.5 gives 45
            // pixels.
            m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
            DataGridColumn pColumn = new CDataGridColumn();
            pColumn.HeaderText = "Partner";
            // The single column maps to sPartnerInfo and fills the grid width; this is the same
            // column that sorting and filtering use.
            pColumn.MappingName = "sPartnerInfo";
            pColumn.m_bFill = true;
            m_pDataGrid.AddColumn(pColumn);

            // The keyboard needs its layout from the registry (the keyboard files).
            if (CMobile.Instance.m_pTouchKeyboard != null)
            {
                // Without a shared keyboard layout no keyboard is created, so OnMouseDown never
                // fires and the list cannot be filtered.
                m_pTouchKeyboard = new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboard.DocumentElement);
                m_pTouchKeyboard.MouseDown += OnMouseDown;
                m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
            }
        }
        catch (Exception err)
        {
            string sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// Styles the button, subscribes OnSubmit to its Submit event, and places it in the named
    /// layout cell, which must exist in the markup.
    /// </summary>
    private CButton AddButton(string sCell, string sText, CMobile.ButtonType iType)
    {
        CButton pButton = new CButton();
        pButton.Text = sText;
        CMobile.ButtonStyle(pButton, iType);
        pButton.Submit += new EventHandler(OnSubmit);
        m_pLayout[sCell].Controls.Add(pButton);
        return pButton;
    }

    /// <summary>
    /// Takes the registry page's session and reads the partners that the server holds; each row's
    /// sPartnerInfo (cipher, title, address, post, tax number) is what the typed text filters.
    /// </summary>
    public void InitializePartnersMainLoop()
    {
        try
        {
            // Runs on the worker thread; the table is filled completely in a local variable and
            // only then stored, so the UI thread never sees it half built.
            m_pServiceSession = CPageRegistry.Instance.m_pServiceSession;
            DataTable pDataTable = new DataTable();
            pDataTable.Columns.Add("iPartner", typeof(int));
            pDataTable.Columns.Add("sPartnerInfo", typeof(string));
            foreach (System.Xml.XmlElement pXmlPartner in CPageRegistry.Rows(m_pServiceSession, "Partners.xml").SelectNodes("Partner"))
            {
                // The id goes through CXml.XmlToNInt32, and OnSubmit later casts the cell straight
                // to int.
                pDataTable.Rows.Add(CXml.XmlToNInt32(pXmlPartner.GetAttribute("iPartner")), CPageAddPartner.PartnerInfo(pXmlPartner));
            }
            pDataTable.DefaultView.Sort = "sPartnerInfo";
            m_pDataTable = pDataTable;
            // Grid and progress work has to run on the UI thread, so the worker posts back to
            // Completed instead of touching controls itself.
            Application.Context.RunOnUiThread(InitializePartners_Completed);
        }
        catch (Exception err)
        {
            CDebug.Debug("CPagePartnersRegistry::InitializePartnersMainLoop: " + err.Message);
            CDebug.Show(err.Message, CDebug.Error);
            Application.Context.RunOnUiThread(InitializePartners_Failed);
        }
    }

    /// <summary>
    /// After the partner editor: a stored partner is synced back with the registry page and the
    /// list is read again; otherwise the list shows as it was.
    /// </summary>
    public void AddPartner(bool bDialogResult, object[] aArguments)
    {
        try
        {
            // bDialogResult is passed on to SelectPage, so only a stored change leads to a reload.
            CWndMobile.SelectPage(Instance, bDialogResult);
            if (bDialogResult)
                CPageRegistry.Instance.m_iSyncType |= CFunctions.SyncType.Partners;
        }
        catch (Exception err)
        {
            string sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// The confirmed delete: aArguments[0] is the partner's id.
    /// </summary>
    public bool Delete(object[] aArguments)
    {
        try
        {
            // The id arrives as the boxed int packed by OnSubmit, so the direct cast matches.
            int iPartner = (int)aArguments[0];
            // The success delegate reuses AddPartner(true, null), so a delete both flags a partner
            // sync and reloads the list the same way an edit does.
            CPageRegistry.Request(delegate { CPageRegistry.Delete(m_pServiceSession, "Partners.xml", "Partner", iPartner); }, delegate { AddPartner(true, null); }, null);
            // True is returned once Request returns without throwing; an exception during the
            // request setup falls to the catch and gives false.
            return true;
        }
        catch (Exception err)
        {
            string sException = err.Message + "(" + err.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
        return false;
    }
}
