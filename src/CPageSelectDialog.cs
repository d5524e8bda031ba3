/*
 * A shared selection page shows a one-column list of caller-supplied items and reports the chosen
 * row back through a callback. Before calling SelectPage, a caller fills m_aItems, m_sTitle and
 * m_pReturnFunction, and may also set m_aArguments and m_pRefreshFunction. SelectPage shows a
 * progress window and builds a DataTable on a worker thread. The worker then posts
 * SelectPage_Successful or SelectPage_Failed to the UI thread. The success path binds the table to
 * the grid, selects the first row and brings the page up. Button presses go through OnSubmit to
 * Submit, Cancel or the refresh callback, and Reset clears the items, title and both callbacks
 * between uses.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using Android.Views;

partial class CPageSelectDialog : CPage
{
    /// <summary>
    /// Shared instance, assigned by the first constructor run and returned by Instance.
    /// </summary>
    public static CPageSelectDialog m_pInstance = null;

    /// <summary>
    /// Submit calls this with true and the saved m_aArguments; Cancel calls it with false and null.
    /// </summary>
    public ReturnFunction m_pReturnFunction;
    public Boolean m_bAutoSubmit;
    /// <summary>
    /// Each entry becomes one row: the object itself goes in the pValue column and its ToString()
    /// text in sValue.
    /// </summary>
    public ArrayList m_aItems;
    public String m_sTitle;
    /// <summary>
    /// Caller data handed back to the return function on submit and to the refresh callback; Submit
    /// and Cancel both clear it.
    /// </summary>
    public Object[] m_aArguments;
    /// <summary>
    /// When non-null, InitializeScreen shows the refresh button, and pressing it calls this with
    /// true and m_aArguments.
    /// </summary>
    public ReturnFunction m_pRefreshFunction;

    /// <summary>
    /// After a submit with a return function set, this holds the selected item's m_pValue; Cancel
    /// sets both this and m_pComboBoxItem to null.
    /// </summary>
    public Object m_pValue;
    public CComboBoxItem m_pComboBoxItem;

    public CPanel m_pLayout;
    
    public CDataGrid m_pDataGrid;
    /// <summary>
    /// The table and adapter exist only from a successful load until Submit or Cancel. SelectPage,
    /// Submit and Cancel all detach the adapter from the grid and null both fields.
    /// </summary>
    public DataTable m_pDataTable;
    public DataGridAdapter m_pDataGridAdapter;

    public CButton m_pClose;
    public CButton m_pSubmit;
    public CButton m_pRefresh;

    public delegate void ReturnFunction(Boolean bDialogResult, Object[] aArguments);

    public CPageSelectDialog()
    {
        try
        {
            // Only the first object built becomes the shared instance; a later constructor call
            // returns here before any field or control is created.
            if (m_pInstance != null) return;
            m_pInstance = this;

            m_aItems = new ArrayList();

            m_pLayout = new CPanel();
            // Rows are a title bar, a header above the grid cell, and a bottom bar. The bar holds
            // close on the left, a hidden refresh cell, a flexible spacer and submit on the right.
            // The ids are looked up later through the layout indexer.
            m_pLayout.Initialize(
                "<table>" +
                "<tr height=\"20px\">" +
                "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\" id=\"pTitle\"></td>" +
                "</tr>" +
                "<tr height=\"*\"><td width=\"*\"><table><tr height=\"*\"><td width=\"*\"><table><tr height=\"21px\" bgcolor=\"#ADADAD\"><td width=\"*\" style=\"font-size: 11px\">Naziv</td></tr><tr height=\"*\">" +
                "<td id=\"pDataGrid\" width=\"*\"></td>" +
                "</tr>" +
                "<tr height=\"1px\">" +
                "<td width=\"*\"></td>" +
                "</tr>" +
                "</table></td></tr></table></td></tr><tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr><tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                "<td width=\"" + 70 + "px\" id=\"pClose\"></td>" +
                "<td width=\"" + 70 + "px\" id=\"pRefresh\" style=\"display: none\"></td>" +
                "<td width=\"*\"></td>" +
                "<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" +
                "</tr>" +
                "</table>");
            Controls.Add(m_pLayout);

            m_pClose = new CButton();
            m_pClose.Text = "Prekliči";
            CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Cancel);
            // All three buttons share OnSubmit, which tells them apart by comparing the sender.
            m_pClose.Submit += OnSubmit;
            m_pLayout["pClose"].Controls.Add(m_pClose);

            m_pSubmit = new CButton();
            m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
            m_pSubmit.Submit += OnSubmit;
            m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

            m_pRefresh = new CButton();
            m_pRefresh.Text = "Osveži";
            CMobile.ButtonStyle(m_pRefresh, CMobile.ButtonType.Function);
            m_pRefresh.Submit += OnSubmit;
            m_pLayout["pRefresh"].Controls.Add(m_pRefresh);

            m_pDataGrid = new CDataGrid();
            // Row height scales with the size factor; for example, a factor of 2 gives (int)(30 *
            // 2) = 60.
            m_pDataGrid.RowHeight = (int)((decimal)30 * CMobile.m_iSizeFactor);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            DataGridColumn pColumn = new CDataGridColumn();
            pColumn.HeaderText = "";
            // Must match the text column name created in SelectPageMainLoop.
            pColumn.MappingName = "sValue";
            pColumn.Width = (int)((decimal)50 * CMobile.m_iSizeFactor);
            pColumn.BackgroundColor = Color.White;
            pColumn.ForegroundColor = Color.Black;
            pColumn.SelectionBackgroundColor = Color.Blue;
            pColumn.SelectionForegroundColor = Color.White;
            pColumn.m_bFill = true;
            m_pDataGrid.AddColumn(pColumn);

            // This must follow AddColumn, because InitializeColumns walks the grid's existing
            // columns.
            InitializeColumns();
        }
        catch (Exception pException)
        {
            // The message and exception trace plus the current stack are logged, written, mailed
            // and shown. The exception is not rethrown, so construction finishes with whatever was
            // built.
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public static CPageSelectDialog Instance
    {
        get
        {
            try
            {
                // The page is created lazily on first access.
                if (m_pInstance == null) m_pInstance = new CPageSelectDialog();
            }
            catch (Exception pException)
            {
                String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    public void SelectPage()
    {
        try
        {
            CWndProgress.Show();
            // The old adapter and table are dropped before the worker starts, so the grid no
            // longer holds the previous list while the new one is built.
            m_pDataGrid.SetAdapter(null);
            m_pDataGridAdapter = null;
            m_pDataTable = null;
            // The table is built off the UI thread, and the progress window stays up until one of
            // the two posted callbacks hides it.
            Thread pThread = new Thread(SelectPageMainLoop);
            pThread.Name = "CPageSelectDialog::SelectPageMainLoop";
            pThread.Start();
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void SelectPageMainLoop()
    {
        try
        {
            Stopwatch pTimer = new Stopwatch();
            pTimer.Start();

            // A fresh table is built on every call. pValue keeps the item object under
            // MappingType.Hidden, and only sValue has a grid column.
            m_pDataTable = new DataTable();
            // The sl-SI culture governs string comparison and sorting within the table.
            m_pDataTable.Locale = new CultureInfo("sl-SI");
            DataColumn pColumn = m_pDataTable.Columns.Add("pValue", typeof(System.Object));
            pColumn.ReadOnly = true;
            pColumn.ColumnMapping = MappingType.Hidden;
            pColumn = m_pDataTable.Columns.Add("sValue", typeof(String));
            pColumn.ReadOnly = true;

            for (Int32 i = 0; i < m_aItems.Count; i++)
            {
                Object pItem = m_aItems[i];
                // A null entry throws here on ToString(), which falls to the catch and posts
                // SelectPage_Failed instead.
                Object[] aRow = { pItem, pItem.ToString() };
                m_pDataTable.Rows.Add(aRow);
            }

            // Grid binding and page switching are posted to the UI thread rather than run on this
            // worker.
            Action pAction = SelectPage_Successful;
            Application.Context.RunOnUiThread(pAction);

            // The timer stops after the post, so the logged time covers building the table, not
            // the UI binding.
            pTimer.Stop();
            CDebug.Debug("CPageSelectDialog::SelectPageMainLoop: Loaded values in " + pTimer.ElapsedMilliseconds + "ms.");
        }
        catch (Exception pException)
        {
            // Only the message is shown on this path, without the mail report used elsewhere.
            CDebug.Show(pException.Message, CDebug.Error);

            Action pAction = SelectPage_Failed;
            Application.Context.RunOnUiThread(pAction);
        }
    }

    public void SelectPage_Failed()
    {
        try
        {
            // Only the progress window is hidden; no page is added or shown.
            CWndProgress.Hide();
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void SelectPage_Successful()
    {
        try
        {
            CWndProgress.Hide();

            // The page is added before binding. Row 0 is preselected only when the view has rows,
            // so with an empty list Submit finds no selection and reports an error.
            CWndMobile.AddPage(Instance);
            m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
            m_pDataGrid.SetAdapter(m_pDataGridAdapter);
            m_pDataGrid.Refresh();
            if (m_pDataTable.DefaultView.Count > 0) m_pDataGrid.SelectRow(0);

            // GC.GetTotalMemory(true) forces a collection before measuring. For example, 3145728
            // bytes / 1024 / 1024 prints as 3.0000 with F4 and the en-US dot separator.
            Decimal nMemoryBytes = (Decimal)GC.GetTotalMemory(true);
            Decimal nMemoryMegabytes = nMemoryBytes / (Decimal)1024 / (Decimal)1024;
            CDebug.Debug("GC: Collected garbage. Current total memory usage is " + nMemoryMegabytes.ToString("F4", new CultureInfo("en-US")) + " MB.");

            CWndMobile.SelectPage(Instance);
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public override Boolean InitializePage()
    {
        try
        {
            // m_sTitle must be set before the page initializes; the refresh button's visibility is
            // set next.
            m_pLayout["pTitle"].Label.Text = m_sTitle;

            InitializeScreen();

            return true;
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }

        return false;
    }

    public void Reset()
    {
        try
        {
            // m_aArguments, m_pValue and m_pComboBoxItem are left as they are.
            m_aItems.Clear();
            m_sTitle = null;
            m_pReturnFunction = null;
            m_bAutoSubmit = false;
            m_pRefreshFunction = null;
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void Submit()
    {
        try
        {
            // A negative SelectedRow means nothing is selected, so the page stays open with an
            // error message.
            if (m_pDataGrid.SelectedRow < 0)
            {
                CDebug.Show("Vrednost ni izbrana.", CDebug.Error);
                return;
            }

            Int32 iCurrentRow = m_pDataGrid.SelectedRow;
            // The grid row index is resolved through DefaultView, and pValue returns the original
            // item object rather than its text.
            Object pValue = m_pDataTable.DefaultView[iCurrentRow].Row["pValue"];

            // The table is released before the callback runs, so the callback cannot read the list
            // from the grid.
            m_pDataGrid.SetAdapter(null);
            m_pDataGridAdapter = null;
            m_pDataTable = null;
            m_pDataGrid.Refresh();

            Decimal nMemoryBytes = (Decimal)GC.GetTotalMemory(true);
            Decimal nMemoryMegabytes = nMemoryBytes / (Decimal)1024 / (Decimal)1024;
            CDebug.Debug("GC: Collected garbage. Current total memory usage is " + nMemoryMegabytes.ToString("F4", new CultureInfo("en-US")) + " MB.");

            m_bAutoSubmit = false;

            // Arguments are moved to a local and cleared before the callback, so a callback that
            // reopens the dialog with new arguments keeps them.
            Object[] aArguments = m_aArguments;
            m_aArguments = null;

            // Without a return function the selection goes unreported, and m_pValue keeps its
            // earlier value.
            if (m_pReturnFunction != null)
            {
                // The selected item is read as a CComboBoxItem: m_pValue takes its inner value and
                // m_pComboBoxItem the item itself.
                m_pValue = (pValue as CComboBoxItem).m_pValue;
                m_pComboBoxItem = pValue as CComboBoxItem;
                m_pReturnFunction(true, aArguments);
            }
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void Cancel()
    {
        try
        {
            m_pDataGrid.SetAdapter(null);
            m_pDataGridAdapter = null;
            m_pDataTable = null;
            m_pDataGrid.Refresh();

            Decimal nMemoryBytes = (Decimal)GC.GetTotalMemory(true);
            Decimal nMemoryMegabytes = nMemoryBytes / (Decimal)1024 / (Decimal)1024;
            CDebug.Debug("GC: Collected garbage. Current total memory usage is " + nMemoryMegabytes.ToString("F4", new CultureInfo("en-US")) + " MB.");

            m_bAutoSubmit = false;

            m_pValue = null;
            m_pComboBoxItem = null;
            m_aArguments = null;

            // The callback gets false and null, not the saved arguments, which were already
            // cleared above.
            if (m_pReturnFunction != null) m_pReturnFunction(false, null);
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void InitializeScreen()
    {
        try
        {
            Boolean bRefresh = false;
            if (m_pRefreshFunction != null) bRefresh = true;
            // The refresh cell starts hidden in the layout markup and is shown only when a refresh
            // callback is set.
            m_pLayout["pRefresh"].m_bVisible = bRefresh;
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OnSubmit(Object pSender, EventArgs pEventArgs)
    {
        try
        {
            // The checks are independent, and a given sender matches at most one button.
            if (pSender == m_pSubmit) Submit();
            if (pSender == m_pClose) Cancel();
            // Refresh passes true and the current arguments but leaves the table and selection in
            // place; any reload is up to the callback.
            if (pSender == m_pRefresh && m_pRefreshFunction != null) m_pRefreshFunction(true, m_aArguments);
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OnValueChanged(Object pSender, EventArgs pEventArgs)
    {
        try
        {
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// The values stand in the middle of their rows, a little off the left edge.
    /// </summary>
    public void InitializeColumns()
    {
        try
        {
            foreach (DataGridColumn pColumn in m_pDataGrid.m_aColumns)
            {
                pColumn.TextAlign = ContentAlignment.MiddleLeft;
                // The left padding scales with the size factor; for example, a factor of 2 gives
                // 8.
                pColumn.Padding = new Padding((int)((decimal)4 * CMobile.m_iSizeFactor), 0, 0, 0);
            }
        }
        catch (Exception pException)
        {
            String sException = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
}
