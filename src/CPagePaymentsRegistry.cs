/*
 * Lists the payments stored on the server for the registry page's session in a three-column grid.
 * It lets the user add, edit or delete a payment through the payment editor page, and either
 * returns to the registry page or hands the chosen payment id to a caller's callback. SelectPage
 * clears the grid and starts a worker thread that builds a DataTable from Payment.xml. The worker
 * then switches back to the UI thread, where SelectPage_Successful binds the data or
 * SelectPage_Failed returns to the registry page. One instance is kept in a static field, and
 * m_pReturnFunction decides whether the page acts as a picker with a visible Submit button or as a
 * plain editor.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Android.Views;

internal partial class CPagePaymentsRegistry : CPage
{
    /// <summary>
    /// Set by the constructor before any control is built, so a second constructor call sees it and
    /// returns at once with an empty page; callers should go through Instance.
    /// </summary>
    public static CPagePaymentsRegistry m_pInstance;

    /// <summary>
    /// When set, the page works as a picker: InitializePage shows Submit and turns Close into a
    /// cancel button, and OnSubmit calls this with (true, {id}) or (false, null) and then clears
    /// it, so each assignment serves one return.
    /// </summary>
    public ReturnFunction m_pReturnFunction;
    public bool m_bAutoSubmit;

    public CPanel m_pLayout;
    public CDataGrid m_pDataGrid;
    /// <summary>
    /// Filled on the worker thread and published only once complete; it is null while loading and
    /// after the page is left. Grid row indexes refer to its DefaultView, which is sorted, not to
    /// Rows.
    /// </summary>
    public DataTable m_pDataTable;
    public DataGridAdapter m_pDataGridAdapter;

    // ACTIVE OBJECTS

    public CButton m_pClose;

    public CButton m_pSubmit;
    public CButton m_pUpdate;
    public CButton m_pAdd;

    // DATA OBJECTS

    public TSession m_pServiceSession;

    public CButton m_pDelete;

    // METHODS

    public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);

    public CPagePaymentsRegistry() : base()
    {
        try
        {
            // The guard keeps the single shared page from being rebuilt and its controls added
            // twice.
            if (m_pInstance != null)
            {
                return;
            }
            m_pInstance = this;

            m_pLayout = new CPanel();
            // The cell ids pDataGrid, pClose, pAdd, pUpdate, pDelete and pSubmit are looked up
            // through m_pLayout's indexer below and in InitializePage, so they must match those
            // strings exactly.
            m_pLayout.Initialize(
                "<table>" +
                "<tr height=\"20px\">" +
                "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Urejanje plačil</td>" +
                "</tr>" +
                "<tr height=\"*\">" +
                "<td width=\"*\">" +
                "<table>" +
                "<tr height=\"*\">" +
                "<td width=\"*\">" +
                "<table>" +
                "<tr height=\"21px\" bgcolor=\"#ADADAD\">" +
                "<td width=\"*\" style=\"font-size: 11px\">Naziv</td>" +
                "<td width=\"" + 60 + "px\" style=\"font-size: 11px\" align=\"center\">Zaporedje</td>" +
                "<td width=\"" + 60 + "px\" style=\"font-size: 11px; padding-right: 10px\">Vrednost</td>" +
                "</tr>" +
                "<tr height=\"*\">" +
                "<td id=\"pDataGrid\" width=\"*\"></td>" +
                "</tr>" +
                "<tr height=\"1px\">" +
                "<td width=\"*\"></td>" +
                "</tr>" +
                "</table>" +
                "</td>" +
                "</tr>" +
                "</table>" +
                "</td>" +
                "</tr>" +
                "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\">" +
                "</tr>" +
                "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pClose\">" +
                "</td>" +
                "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pAdd\">" +
                "</td>" +
                "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pUpdate\">" +
                "</td>" +
                "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pDelete\">" +
                "</td>" +
                "<td width=\"*\">" +
                "</td>" +
                "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pSubmit\">" +
                "</td>" +
                "</tr>" +
                "</table>"
                );

            Controls.Add(m_pLayout);

            // ACTIVE OBJECTS

            m_pClose = new CButton();
            // The label is left empty here because InitializePage sets the text and style on each
            // show, depending on whether a caller is waiting.
            m_pClose.Text = "";
            // All five buttons share OnSubmit, which tells them apart by comparing the sender with
            // each field.
            m_pClose.Submit += OnSubmit;
            m_pLayout["pClose"].Controls.Add(m_pClose);

            m_pDelete = new CButton();
            m_pDelete.Text = "Izbriši plačilo";
            CMobile.ButtonStyle(m_pDelete, CMobile.ButtonType.Delete);
            m_pDelete.Submit += OnSubmit;
            m_pLayout["pDelete"].Controls.Add(m_pDelete);

            m_pSubmit = new CButton();
            m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
            m_pSubmit.Submit += OnSubmit;
            m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

            m_pUpdate = new CButton();
            m_pUpdate.Text = "Uredi plačilo";
            CMobile.ButtonStyle(m_pUpdate, CMobile.ButtonType.Function);
            m_pUpdate.Submit += OnSubmit;
            m_pLayout["pUpdate"].Controls.Add(m_pUpdate);

            m_pAdd = new CButton();
            m_pAdd.Text = "Dodaj novo plačilo";
            CMobile.ButtonStyle(m_pAdd, CMobile.ButtonType.Function);
            m_pAdd.Submit += OnSubmit;
            m_pLayout["pAdd"].Controls.Add(m_pAdd);


            // DATA OBJECTS

            m_pDataGrid = new CDataGrid();
            // Row height and column widths scale with the screen's size factor; InitializeColumns
            // applies the same numbers again.
            m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            m_pDataGrid.m_pListView.ScrollbarFadingEnabled = false;

            // Naslov

            CDataGridColumn pDateColumn = new CDataGridColumn();
            // Columns are added in the order title, sort, value, and InitializeColumns addresses
            // them by index 0, 1 and 2, so reordering them here breaks that method.
            pDateColumn.HeaderText = "Plačilo";
            // Each MappingName must equal a column name created in SelectPageMainLoop, or the grid
            // cell stays empty.
            pDateColumn.MappingName = "sTitle";
            pDateColumn.Width = (int)(CMobile.m_iSizeFactor * 50);
            pDateColumn.BackgroundColor = System.Drawing.Color.White;
            pDateColumn.ForegroundColor = System.Drawing.Color.Black;
            pDateColumn.SelectionBackgroundColor = System.Drawing.Color.Blue;
            pDateColumn.SelectionForegroundColor = System.Drawing.Color.White;
            pDateColumn.m_bFill = true;
            m_pDataGrid.AddColumn(pDateColumn);

            CDataGridColumn pSortColumn = new CDataGridColumn();
            pSortColumn.HeaderText = "Zaporedje";
            pSortColumn.MappingName = "iSort";
            pSortColumn.Width = (int)(CMobile.m_iSizeFactor * 60);
            pSortColumn.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            m_pDataGrid.AddColumn(pSortColumn);

            CDataGridColumn pValueColumn = new CDataGridColumn();
            pValueColumn.HeaderText = "Vrednost";
            pValueColumn.MappingName = "iValue";
            pValueColumn.Width = (int)(CMobile.m_iSizeFactor * 60);
            // With the sl-SI culture a value of 12.5 shows as "12,5000" and 12.34567 as
            // "12,34567": there are at least four decimals, a fifth only when it is not zero, and
            // a comma as the separator.
            pValueColumn.Format = "0.0000#";
            pValueColumn.FormatInfo = new CultureInfo("sl-SI");
            pValueColumn.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // The right padding keeps the right-aligned values clear of the edge, matching the
            // 10px padding of the header cell in the layout.
            System.Windows.Forms.Padding pPadding = new System.Windows.Forms.Padding(0, 0, (int)(CMobile.m_iSizeFactor * 10), 0);
            pValueColumn.Padding = pPadding;
            m_pDataGrid.AddColumn(pValueColumn);

            InitializeColumns();
        }
        catch (Exception b)
        {
            // Every handler in this class reports a failure the same way: the message, the
            // exception's stack and the current stack are logged, written, mailed and shown. The
            // constructor therefore never throws, even when it leaves the page half built.
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// Lazily creates the page on first access; there is no locking, so it is meant to be read from
    /// the UI thread.
    /// </summary>
    public static new CPagePaymentsRegistry Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPagePaymentsRegistry();
                }
            }
            catch (Exception b)
            {
                string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
                CDebug.Debug(sReport);
                CDebug.Write(sReport);
                CDebug.SendMail("Debug report", sReport);
                CDebug.Show(sReport, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// Must run on the UI thread. It shows the progress window and drops the previous session and
    /// data. The adapter is detached before the table is cleared, so the grid never reads a table
    /// that is being replaced while the worker loads a new one.
    /// </summary>
    public new void SelectPage()
    {
        try
        {
            CWndProgress.Show();
            m_pServiceSession = null;
            m_pDataGrid.SetAdapter(null);
            m_pDataGridAdapter = null;
            m_pDataTable = null;
            Thread pThread = new Thread(SelectPageMainLoop);
            pThread.Name = "CPagePaymentsRegistry::SelectPageMainLoop";
            pThread.Start();
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// Runs on the UI thread after a load error: it closes the progress window and goes back to the
    /// registry page without showing this one.
    /// </summary>
    public new void SelectPage_Failed()
    {
        try
        {
            CWndProgress.Hide();
            CWndMobile.SelectPage(CPageRegistry.Instance, false);
            return;
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// Runs on the UI thread once m_pDataTable is complete. It binds a new adapter to that table,
    /// registers the page and then shows it.
    /// </summary>
    public new void SelectPage_Successful()
    {
        try
        {
            CWndProgress.Hide();
            CWndMobile.AddPage(Instance);
            m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
            m_pDataGrid.SetAdapter(m_pDataGridAdapter);
            m_pDataGrid.Refresh();
            // Selecting the first row lets Submit, Update and Delete work without a tap; on an
            // empty list nothing is selected and those buttons report that no payment is chosen.
            if (m_pDataTable.DefaultView.Count > 0)
            {
                m_pDataGrid.SelectRow(0);
            }
            // GetTotalMemory(true) collects garbage before measuring, and the byte count is
            // divided by 1024 twice; for example 52,428,800 bytes is logged as 50.0000 MB.
            decimal fGCBefore = (decimal)System.GC.GetTotalMemory(true);
            decimal fKB = 1024;
            decimal fMB = 1024;
            decimal fMemoryAvailable = fGCBefore / fMB / fKB;
            CDebug.Debug("GC: Collected garbage. Current total memory usage is " + fMemoryAvailable.ToString("F4", new CultureInfo("en-US")) + " MB.");
            CWndMobile.SelectPage(Instance);
            return;
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// Called when the page is shown. With a waiting caller, Close becomes a cancel button and
    /// Submit is visible; without one, Close is a plain function button and Submit's cell is
    /// hidden.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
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
            InitializeScreen();
            return true;
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }

        // Reached only after an exception has been reported, telling the caller that the page
        // could not be prepared.
        return false;
    }

    public void InitializeScreen()
    {
        try
        {
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    public void OnSubmit(object pSender, EventArgs pEventArgs)
    {
        try
        {
            if (pSender == m_pSubmit)
            {
                // A negative SelectedRow means no row is selected.
                if (m_pDataGrid.SelectedRow < 0)
                {
                    CDebug.Show("Plačilo ni izbrano.", CDebug.Error);
                    return;
                }
                int iRowIndex = m_pDataGrid.SelectedRow;
                // The index is looked up in DefaultView because the grid shows the sorted view;
                // the value is taken from the underlying Row and unboxed as int.
                int iPayment = (int)m_pDataTable.DefaultView[iRowIndex].Row["iPayment"];

                // The grid data is released before leaving, so the next visit reloads it through
                // SelectPage instead of showing stale rows.
                m_pDataGrid.SetAdapter(null);
                m_pDataGridAdapter = null;
                m_pDataTable = null;
                m_pDataGrid.Refresh();

                decimal fGCBefore = (decimal)System.GC.GetTotalMemory(true);
                decimal fKB = 1024;
                decimal fMB = 1024;
                decimal fMemoryAvailable = fGCBefore / fMB / fKB;
                CDebug.Debug("GC: Collected garbage. Current total memory usage is " + fMemoryAvailable.ToString("F4", new CultureInfo("en-US")) + " MB.");

                m_bAutoSubmit = false;
                if (m_pReturnFunction == null)
                {
                    CWndMobile.SelectPage(CPageRegistry.Instance, false);
                }
                else
                {
                    // The picker's caller receives true and the chosen id; the callback is then
                    // cleared so a later Close without a new caller returns to the registry page.
                    m_pReturnFunction(true, new object[] { iPayment });
                    m_pReturnFunction = null;
                }
            }
            if (pSender == m_pClose)
            {
                m_pDataGrid.SetAdapter(null);
                m_pDataGridAdapter = null;
                m_pDataTable = null;
                m_pDataGrid.Refresh();

                decimal fGCBefore = (decimal)System.GC.GetTotalMemory(true);
                decimal fKB = 1024;
                decimal fMB = 1024;
                decimal fMemoryAvailable = fGCBefore / fMB / fKB;
                CDebug.Debug("GC: Collected garbage. Current total memory usage is " + fMemoryAvailable.ToString("F4", new CultureInfo("en-US")) + " MB.");

                m_bAutoSubmit = false;
                if (m_pReturnFunction == null)
                {
                    CWndMobile.SelectPage(CPageRegistry.Instance, false);
                }
                else
                {
                    // A cancelled pick reports false with no arguments.
                    m_pReturnFunction(false, null);
                    m_pReturnFunction = null;
                }
            }
            if (pSender == m_pUpdate)
            {
                if (m_pDataGrid.SelectedRow < 0)
                {
                    CDebug.Show("Plačilo ni izbrano.", CDebug.Error);
                    return;
                }
                int iRowIndex = m_pDataGrid.SelectedRow;
                int iPayment = (int)m_pDataTable.DefaultView[iRowIndex].Row["iPayment"];

                // The editor gets the payment id, this page's session and AddPayment as its return
                // callback, so its result comes back through AddPayment.
                CPageAddPayment.Instance.m_iPayment = iPayment;
                CPageAddPayment.Instance.m_pServiceSession = m_pServiceSession;
                CPageAddPayment.Instance.m_pReturnFunction = AddPayment;
                CWndMobile.SelectPage(CPageAddPayment.Instance, true);
            }
            if (pSender == m_pAdd)
            {
                // A null id tells the editor to create a new payment rather than load one.
                CPageAddPayment.Instance.m_iPayment = null;
                CPageAddPayment.Instance.m_pServiceSession = m_pServiceSession;
                CPageAddPayment.Instance.m_pReturnFunction = AddPayment;
                CWndMobile.SelectPage(CPageAddPayment.Instance, true);
            }
            if (pSender == m_pDelete)
            {
                if (m_pDataGrid.SelectedRow < 0)
                {
                    CDebug.Show("Plačilo ni izbrano.", CDebug.Error);
                    return;
                }
                int iRowIndex = m_pDataGrid.SelectedRow;
                int iPayment = (int)m_pDataTable.DefaultView[iRowIndex].Row["iPayment"];
                string sQuestion = "Ali ste prepričani, da želite izbrisati plačilo?";
                // The id is read now, so the confirmation acts on the row that was selected when
                // Delete was pressed; Delete receives it as aArguments[0] only if the user
                // confirms.
                CDebug.Question(sQuestion, CDebug.Warning, true, null, Delete, new object[] { iPayment });
            }
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    public void OnValueChanged(object pSender, EventArgs pEventArgs)
    {
        try
        {
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// Sizes the grid with the screen's size factor.
    /// </summary>
    public void InitializeColumns()
    {
        try
        {
            // Reapplies the constructor's row height and widths from the current size factor; it
            // expects all three columns to exist already.
            m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
            m_pDataGrid.m_aColumns[0].Width = (int)(CMobile.m_iSizeFactor * 50);
            m_pDataGrid.m_aColumns[1].Width = (int)(CMobile.m_iSizeFactor * 60);
            m_pDataGrid.m_aColumns[2].Width = (int)(CMobile.m_iSizeFactor * 60);
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// Takes the registry page's session and reads the payments that the server holds, in their
    /// order in the cashier.
    /// </summary>
    public void SelectPageMainLoop()
    {
        try
        {
            // Runs on the worker thread. The session is taken from the registry page each time, so
            // reloads follow whatever session that page now holds.
            m_pServiceSession = CPageRegistry.Instance.m_pServiceSession;
            DataTable pDataTable = new DataTable();
            pDataTable.Columns.Add("iPayment", typeof(int));
            pDataTable.Columns.Add("sTitle", typeof(string));
            pDataTable.Columns.Add("iSort", typeof(int));
            pDataTable.Columns.Add("iValue", typeof(decimal));
            // Each Payment element of the returned document becomes one row. Its attributes are
            // converted with the nullable converters, in the order iPayment, sTitle, iSort,
            // iValue, which matches the columns above.
            foreach (System.Xml.XmlElement pXmlPayment in CPageRegistry.Rows(m_pServiceSession, "Payment.xml").SelectNodes("Payment"))
            {
                pDataTable.Rows.Add(CXml.XmlToNInt32(pXmlPayment.GetAttribute("iPayment")), pXmlPayment.GetAttribute("sTitle"), CXml.XmlToNInt32(pXmlPayment.GetAttribute("iSort")), CXml.XmlToNDecimal(pXmlPayment.GetAttribute("iValue")));
            }
            // Rows are ordered by iSort, and rows with the same iSort are ordered by title;
            // payments with sort 1 named "B" and "A" show as "A", then "B".
            pDataTable.DefaultView.Sort = "iSort, sTitle";
            // The table is assigned to the field only after it is fully built, so the UI thread
            // never sees a half-filled table.
            m_pDataTable = pDataTable;
            // Grid and window calls must happen on the UI thread, so completion is posted there.
            Application.Context.RunOnUiThread(SelectPage_Successful);
        }
        catch (Exception b)
        {
            // Load errors are logged and shown but not mailed, and the page falls back to the
            // registry through SelectPage_Failed.
            CDebug.Debug("CPagePaymentsRegistry::SelectPageMainLoop: " + b.Message);
            CDebug.Show(b.Message, CDebug.Error);
            Application.Context.RunOnUiThread(SelectPage_Failed);
        }
    }

    /// <summary>
    /// After the payment editor: a stored payment is synced back with the registry page and the
    /// list is read again; otherwise the list shows as it was.
    /// </summary>
    public void AddPayment(bool bDialogResult, object[] aArguments)
    {
        try
        {
            // A cancelled editor only brings this page back; the list already loaded is kept.
            if (!bDialogResult)
            {
                CWndMobile.SelectPage(Instance, false);
                return;
            }
            // The Payments bit is ORed in so that sync types already pending on the registry page
            // are kept.
            CPageRegistry.Instance.m_iSyncType |= CFunctions.SyncType.Payments;
            // Reloads the list so a new or changed payment appears in its sorted place.
            SelectPage();
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    /// <summary>
    /// The confirmed delete: aArguments[0] is the payment's id.
    /// </summary>
    public bool Delete(object[] aArguments)
    {
        try
        {
            // The id is unboxed from the argument that OnSubmit packed when the user pressed
            // Delete.
            int iPayment = (int)aArguments[0];
            // The first delegate removes the Payment element with this id from Payment.xml for the
            // current session. The second reuses AddPayment(true, null), which marks payments for
            // sync and reloads the list.
            CPageRegistry.Request(delegate { CPageRegistry.Delete(m_pServiceSession, "Payment.xml", "Payment", iPayment); }, delegate { AddPayment(true, null); }, null);
            // True only means the request was issued without an exception.
            return true;
        }
        catch (Exception b)
        {
            string sReport = b.Message + "(" + b.StackTrace + ")" + "\n\n" + "STACK TRACE: " + "\n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
        return false;
    }
}
