/*
 * Shows one partner's cost centres in a grid, filters them by text typed on an on-screen keyboard,
 * and returns the chosen one to a caller. Before showing the page, the caller sets m_iPartner,
 * m_sPartnerTitle and m_pReturnFunction. InitializePage then clears the filter, sets the title and
 * fills the grid. Each key press edits the filter text and rebuilds the grid from
 * CMobile.m_pPartnersToCostCentersIndex, selecting the first match. Both buttons go through
 * OnSubmit, which calls the return function, and each member reports exceptions through CDebug,
 * including a debug mail.
 */
using QuareTra;
using System;
using System.Net;
using System.Web;
using System.Security;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Android.Content;
using Android.Content.Res;
using Android.Bluetooth;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Android.Media;
using Environment = System.Environment;
using Toast = Android.Widget.Toast;
using WebClient = System.Net.WebClient;

partial class CPagePartnersCostCenters : CPage
{
    /// <summary>
    /// Shared single instance: the constructor stores itself here the first time, and any later
    /// construction returns before building controls, so only the first object is usable.
    /// </summary>
    public static CPagePartnersCostCenters m_pInstance;

    /// <summary>
    /// Boxed key into CMobile.m_pPartnersToCostCentersIndex; while it is null the grid stays empty.
    /// </summary>
    public ValueType m_iPartner;
    public string m_sPartnerTitle;
    /// <summary>
    /// Invoked by OnSubmit; if it is still null when a button is pressed, the call throws and the
    /// error goes through the catch block's CDebug report.
    /// </summary>
    public ReturnFunction m_pReturnFunction;
    public CPanel m_pLayout;
    public CDataGrid m_pDataGrid;
    public DataTable m_pDataTable;
    public DataGridAdapter m_pDataGridAdapter;
    public CButton m_pCancel;
    public CButton m_pSubmit;
    public CTouchKeyboard m_pTouchKeyboard;
    /// <summary>
    /// Label in the layout's pInput cell whose text is the current filter, edited only by
    /// OnMouseDown and reset by InitializePage.
    /// </summary>
    public CLabel m_pInput;

    #region Static Properties

    /// <summary>
    /// Creates the page lazily on first access, and the constructor in turn assigns m_pInstance.
    /// </summary>
    public static CPagePartnersCostCenters Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    m_pInstance = new CPagePartnersCostCenters();
                }
            }
            catch (Exception ex)
            {
                string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    #endregion

    /// <summary>
    /// OnSubmit passes false with null on cancel, or true with a one-element array holding the
    /// selected cost centre's int id.
    /// </summary>
    public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);

    /// <summary>
    /// Returns false only when an exception was caught; clearing the filter first makes the rebuilt
    /// grid list every cost centre of the partner.
    /// </summary>
    public override bool InitializePage()
    {
        try
        {
            m_pInput.Text = "";

            m_pLayout["pTitle"].Label.Text = "Izberite stroškovno mesto partnerja" + ": " + m_sPartnerTitle;

            InitializeCostCenters();
            return true;
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return false;
    }

    public void OnAfterLoadRegistry(object pSender, CMobile.AfterLoadRegistryEventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Settings can load after construction, so columns are set up again here, and the guard in
    /// InitializeColumns stops a second title column.
    /// </summary>
    public void OnAfterLoadSettings(object pSender, System.EventArgs e)
    {
        try
        {
            CDebug.Debug("CPagePartnersCostCenters::OnAfterLoadSettings: Processing after load settings.");
            InitializeColumns();
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Applies one key to the filter: "{BACKSPACE}" drops the last character and does nothing on
    /// empty text, while any other key string is appended whole.
    /// </summary>
    public void OnMouseDown(Object pSender, CTouchKeyboard.TouchKeyboardEventArgs e)
    {
        try
        {
            string sText = m_pInput.Text;
            string sKey = e.m_sKey;
            switch (sKey)
            {
                case "{BACKSPACE}":
                    if (sText.Length > 0)
                    {
                        sText = sText.Substring(0, sText.Length - 1);
                    }

                    break;
                default:
                    sText += sKey;
                    break;
            }
            m_pInput.Text = sText;
            e.m_bSendKeys = false;
            // The grid is refiltered on every key, so typing "c" then "e" narrows the list to
            // titles containing "ce".
            InitializeCostCenters();
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public CPagePartnersCostCenters()
    {
        try
        {
            // Guards the singleton so event handlers and controls are wired only once.
            if (m_pInstance != null) return;
            m_pInstance = this;

            m_pLayout = new CPanel();
            // Cell ids in this markup (pTitle, pInput, pDataGrid, pTouchKeyboard, pCancel,
            // pSubmit) are the keys later used with m_pLayout[...] to reach each cell.
            m_pLayout.Initialize(
                "<table bgcolor=\"#B5BDFF\">" +
                    "<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\" id=\"pTitle\"></td></tr>" +
                    "<tr height=\"30px\"><td width=\"*\" id=\"pInput\" style=\"font-size: 14px\" bgcolor=\"#FFFFFF\"></td></tr>" +
                    "<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>" +
                    "<tr height=\"*\"><td width=\"*\" id=\"pTouchKeyboard\"></td></tr>" +
                    "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
                    "<tr height=\"42px\" bgcolor=\"#606060\"><td width=\"70px\" id=\"pCancel\"></td><td width=\"*\"></td><td width=\"70px\" id=\"pSubmit\"></td></tr>" +
                "</table>");
            Controls.Add(m_pLayout);

            m_pInput = m_pLayout["pInput"].Label;

            m_pDataGrid = new CDataGrid();
            // Row height scales with the device factor; for example, a factor of 1.5 gives
            // (int)(30 * 1.5) = 45.
            m_pDataGrid.RowHeight = (int)(30 * CMobile.m_iSizeFactor);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

            m_pCancel = new CButton();
            m_pCancel.Text = "Prekliči";
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
            m_pLayout["pCancel"].Controls.Add(m_pCancel);
            // Cancel and Submit share OnSubmit, which tells them apart by comparing the sender
            // with m_pCancel.
            m_pCancel.Submit += new EventHandler(OnSubmit);

            m_pSubmit = new CButton();
            m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
            m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
            m_pSubmit.Submit += new EventHandler(OnSubmit);

            // The keyboard is built only when CMobile holds a keyboard definition; without it,
            // nothing can change the filter and the list always shows every cost centre.
            if (CMobile.Instance.m_pTouchKeyboard != null)
            {
                m_pTouchKeyboard = new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboard.DocumentElement);
                m_pTouchKeyboard.MouseDown += OnMouseDown;
                m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
            }

            // Columns are also set up here so that the grid has its title column before any
            // settings load.
            InitializeColumns();

            CMobile.Instance.AfterLoadRegistry += new CMobile.AfterLoadRegistryEventHandler(OnAfterLoadRegistry);
            CMobile.Instance.AfterLoadSettings += new EventHandler(OnAfterLoadSettings);
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void InitializeColumns()
    {
        try
        {
            // Makes the method idempotent: the constructor and OnAfterLoadSettings both call it.
            if (m_pDataGrid.m_aColumns.Count > 0) return;

            DataGridColumn pColumnTitle = new CDataGridColumn();
            pColumnTitle.HeaderText = "Stroškovno mesto";
            pColumnTitle.MappingName = "sTitle";
            pColumnTitle.m_bFill = true;
            m_pDataGrid.AddColumn(pColumnTitle);
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The partner's cost centres (PartnersCostCenters.xml: iPartnersCostCenter, iPartner, sTitle)
    /// whose title holds the typed text.
    /// </summary>
    public void InitializeCostCenters()
    {
        try
        {
            // A fresh table is built on every call, so rows from an earlier partner or filter
            // never carry over.
            m_pDataTable = new DataTable();
            m_pDataTable.Columns.Add("iPartnersCostCenter", typeof(int));
            m_pDataTable.Columns.Add("sTitle", typeof(string));
            // The as cast turns a non-ArrayList entry into null, and null is iterated as an empty
            // list on the next line.
            System.Collections.ArrayList aCostCenters = m_iPartner == null ? null : CMobile.m_pPartnersToCostCentersIndex[m_iPartner] as System.Collections.ArrayList;
            foreach (System.Xml.XmlElement pXmlCostCenter in aCostCenters ?? new System.Collections.ArrayList())
            {
                // Case-insensitive substring test; an empty filter matches every title because
                // IndexOf of "" returns 0.
                if (pXmlCostCenter.GetAttribute("sTitle").IndexOf(m_pInput.Text ?? "", StringComparison.OrdinalIgnoreCase) < 0) continue;
                // Values are added in the table's column order: the id first, then the title that
                // the grid column maps by name.
                m_pDataTable.Rows.Add(CXml.XmlToNInt32(pXmlCostCenter.GetAttribute("iPartnersCostCenter")), pXmlCostCenter.GetAttribute("sTitle"));
            }
            // A new adapter replaces the previous one so the grid shows the rebuilt table.
            m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
            m_pDataGrid.SetAdapter(m_pDataGridAdapter);
            // Preselecting the first match lets Submit work right after filtering without a tap on
            // the grid.
            if (m_pDataTable.Rows.Count > 0) m_pDataGrid.SelectRow(0);
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnSubmit(object pSender, EventArgs e)
    {
        try
        {
            // A negative SelectedRow shows an error, and the return function is not called;
            // otherwise the selected row's id is read from the current m_pDataTable, the table the
            // grid was last bound to.
            if (pSender == m_pCancel) m_pReturnFunction(false, null);
            else if (m_pDataGrid.SelectedRow < 0) CDebug.Show("Stroškovno mesto ni izbrano.", CDebug.Error);
            else m_pReturnFunction(true, new object[] { (int)m_pDataTable.Rows[m_pDataGrid.SelectedRow]["iPartnersCostCenter"] });
        }
        catch (Exception ex)
        {
            string sMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
}
