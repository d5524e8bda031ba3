/*
 * Payment page of the cashier flow: it lists one row per payment type and lets the user type an
 * amount for each row or fill one row with what is left of the document total. Finish asks the
 * cashier page to save the document once the payments cover the total. The page is a singleton
 * reached through Instance, and it works on the document in m_pPageCashier.m_pCurrentTable, whose
 * total, discount, notice and source document it reads and writes. Values are typed on the shared
 * CPageInput page and documents are chosen on CPageDocuments; each hands control back through
 * SetAmount, SetNotice or SourceDocumentSelected, which update state and redraw. InitializePage
 * must run before the page is used, and the nested DataGridMoveValueCell draws each row's "Vse
 * sem" button and passes its press to MoveValue.
 */
using QuareTra;
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Windows.Forms;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

internal partial class CPagePayment : CPage, IDisposable
{
    /// <summary>
    /// The single page object; the constructor stores itself here on first construction, and
    /// Instance creates it on demand.
    /// </summary>
    public static CPagePayment m_pInstance;
    /// <summary>
    /// Cashier page whose current document this page pays; it must be set before the page is
    /// initialized, because the Initialize methods and handlers read the document through it.
    /// </summary>
    public CPageCashier m_pPageCashier;
    /// <summary>
    /// Payment term in days; null means no term, and it is cleared on every InitializePage.
    /// </summary>
    public Int32? m_iPaymentTerm;
    public CButton m_pCancel;
    public CButton m_pFinish;

    public CButton m_pDiscount;
    public CButton m_pSourceDocument;
    public CButton m_pNotice;
    /// <summary>
    /// Sum of all rows' iAmount as last computed by InitializeScreen; MoveValue and the finish
    /// check depend on that recomputation.
    /// </summary>
    public Decimal m_iPayment;
    /// <summary>
    /// Change to give back: the amount by which m_iPayment exceeds the total in the total's own
    /// sign direction, otherwise zero.
    /// </summary>
    public Decimal m_iPayback;
    public CButton m_pPaymentTerm;

    public CPanel m_pLayout;
    public CDataGrid m_pDataGrid;
    /// <summary>
    /// Rows with iPayment, sTitle, iAmount, pMoveValue and iSort; built once in InitializePage and
    /// dropped when the payment registry is reloaded.
    /// </summary>
    public DataTable m_pDataTable;
    public DataGridAdapter m_pDataGridAdapter;

    public CPagePayment()
    {
        try
        {
            // A second construction returns here without building controls or subscribing to
            // events, so only the stored instance has a layout.
            if (m_pInstance != null)
            {
                return;
            }
            m_pInstance = this;

            // Napredni nalagalni podatki.
            CMobile.Instance.AfterLoadRegistry += new CMobile.AfterLoadRegistryEventHandler(OnAfterLoadRegistry);
            // Both handlers are attached only once, by the first instance.
            CMobile.Instance.AfterLoadSettings += new EventHandler(OnAfterLoadSettings);

            // Naložimo razporeditev prikaza.
            m_pLayout = new CPanel();
            // The ids in this markup (pTotal, pDataGrid, pPaymentTerm, pPayment, pPayback and the
            // five button cells) are looked up by name below and in InitializeScreen, so a renamed
            // id has to be changed in both places.
            m_pLayout.Initialize(
                "<table>" +
                    "<tr height=\"20px\">" +
                        "<td width=\"80px\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">" + "Plačilo" + "</td>" +
                        "<td width=\"*\" align=\"right\" style=\"font-size: 10px; color: white\" bgcolor=\"#000080\" id=\"pTotal\"></td>" +
                    "</tr>" +
                    "<tr height=\"13px\" bgcolor=\"" + ((CMobile.Style2) ? "#707070" : "#B0B0B0") + "\">" +
                        "<td width=\"*\" style=\"color: white; font-size: 10px\">" + "Opis" + "</td>" +
                        "<td width=\"70px\" style=\"color: white; font-size: 10px\">" + "Količina" + "</td>" +
                        "<td width=\"70px\" style=\"padding-right: 10px\"></td>" +
                        "<td width=\"7px\" style=\"padding-right: 10px\"></td>" +
                    "</tr>" +
                    "<tr height=\"*\">" +
                        "<td id=\"pDataGrid\" width=\"*\"></td>" +
                    "</tr>" +
                    "<tr height=\"42px\" bgcolor=\"#C4E2D4\" style=\"border-top: 1px solid #808080;\" id=\"pPaymentTermContainer\">" +
                        "<td width=\"*\">" +
                            "<table>" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\" id=\"pPaymentTerm\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                    "<tr height=\"35px\" bgcolor=\"#FFD1D1\" style=\"border-top: 1px solid #808080\">" +
                        "<td width=\"*\">" +
                            "<table bgcolor=\"#FFD1D1\">" +
                                "<tr height=\"*\">" +
                                    "<td width=\"100px\" style=\"font-weight: bold; font-size: 16px\">" + "Plačano" + "</td>" +
                                    "<td id=\"pPayment\" width=\"*\" align=\"right\" style=\"font-weight: bold; font-size: 16px; padding-right: 5px\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                    "<tr height=\"32px\" bgcolor=\"#FFD1D1\" style=\"border-bottom: 1px solid black;\">" +
                        "<td width=\"*\" style=\"padding-bottom: 2px\">" +
                            "<table bgcolor=\"#FFD1D1\">" +
                                "<tr height=\"*\">" +
                                    "<td width=\"100px\" style=\"font-size: 16px\">" + "Vračilo" + "</td>" +
                                    "<td id=\"pPayback\" width=\"*\" align=\"right\" style=\"font-size: 16px; padding-right: 5px\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                    "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr>" +
                    "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
                        "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pCancel\"></td>" +
                        "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pDiscount\"></td>" +
                        "<td width=\"*\"></td>" +
                        "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pNotice\"></td>" +
                        "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pSourceDocument\"></td>" +
                        "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pFinish\"></td>" +
                    "</tr>" +
                "</table>"
            );
            // The panel must be initialized and added before the id lookups below that place the
            // buttons in it.
            Controls.Add(m_pLayout);

            // Naredimo gumb za preklic.
            m_pCancel = new CButton();
            m_pCancel.Text = "Prekliči";
            CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
            m_pCancel.Submit += new EventHandler(OnSubmit);
            m_pLayout["pCancel"].Controls.Add(m_pCancel);

            // Naredimo gumb za referenco.
            m_pSourceDocument = new CButton();
            // Source document, notice and discount buttons start with empty text; InitializePage
            // fills them through InitializeSourceDocument, InitializeNotice and InitializeScreen.
            m_pSourceDocument.Text = "";
            m_pSourceDocument.Submit += new EventHandler(OnSubmit);
            m_pLayout["pSourceDocument"].Controls.Add(m_pSourceDocument);

            // Naredimo gumb za opombo.
            m_pNotice = new CButton();
            m_pNotice.Text = "";
            m_pNotice.Submit += new EventHandler(OnSubmit);
            m_pLayout["pNotice"].Controls.Add(m_pNotice);

            // Naredimo gumb za sprejem.
            m_pFinish = new CButton();
            m_pFinish.Text = "Zaključi";
            CMobile.ButtonStyle(m_pFinish, CMobile.ButtonType.Submit);
            m_pFinish.Submit += new EventHandler(OnSubmit);
            m_pLayout["pFinish"].Controls.Add(m_pFinish);

            // Naredimo gumb za popust.
            m_pDiscount = new CButton();
            m_pDiscount.Text = "";
            CMobile.ButtonStyle(m_pDiscount, CMobile.ButtonType.Function);
            m_pDiscount.Submit += new EventHandler(OnSubmit);
            m_pLayout["pDiscount"].Controls.Add(m_pDiscount);

            // Naredimo gumb za plačevalne pogoje.
            m_pPaymentTerm = new CButton();
            m_pLayout["pPaymentTerm"].Controls.Add(m_pPaymentTerm);
            m_pPaymentTerm.BackColor = CColorTranslator.FromHtml("#059E00");
            m_pPaymentTerm.ForeColor = Color.Black;
            m_pPaymentTerm.Font = new Font("Arial", 10.0f, FontStyle.Regular);
            // Every page button shares OnSubmit, which tells them apart by sender.
            m_pPaymentTerm.Submit += new EventHandler(OnSubmit);

            // Naredimo tabelo.
            m_pDataGrid = new CDataGrid();
            // Sizes scale with CMobile.m_iSizeFactor; for example a factor of 1.5 gives 45 px rows
            // and 105 px wide amount columns.
            m_pDataGrid.RowHeight = ((int)(CMobile.m_iSizeFactor * 30));
            // Clicks on the amount and "Vse sem" columns are routed by mapping name in
            // OnCellClick.
            m_pDataGrid.CellClick += new DataGridCellClickEventHandler(OnCellClick);
            m_pDataGrid.SelectionBackgroundColor = Color.White;
            m_pDataGrid.SelectionForegroundColor = Color.Black;
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
            m_pDataGrid.m_pListView.ScrollbarFadingEnabled = false;
            m_pDataGrid.m_pListView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            DataGridColumn pColumn;

            // Določimo stolpce.
            pColumn = new CDataGridColumn();
            pColumn.HeaderText = "Opis";
            pColumn.MappingName = "sTitle";
            pColumn.m_bFill = true;
            m_pDataGrid.AddColumn(pColumn);

            pColumn = new CDataGridColumn();
            pColumn.HeaderText = "Količina";
            pColumn.MappingName = "iAmount";
            pColumn.Width = ((int)(CMobile.m_iSizeFactor * 70));
            pColumn.BackgroundColor = CColorTranslator.FromHtml("#E0E0E0");
            pColumn.SelectionBackgroundColor = CColorTranslator.FromHtml("#E0E0E0");
            pColumn.ForegroundColor = Color.Black;
            pColumn.SelectionForegroundColor = Color.Black;
            // With sl-SI, N2 uses a dot for thousands and a comma for decimals, so 1234.5 shows as
            // "1.234,50".
            pColumn.Format = "N2";
            pColumn.FormatInfo = new System.Globalization.CultureInfo("sl-SI");
            pColumn.TextAlign = ContentAlignment.TopLeft;
            m_pDataGrid.AddColumn(pColumn);

            // This column uses DataGridMoveValueCell, so each of its cells holds a button showing
            // the row's pMoveValue text instead of plain text.
            pColumn = new DataGridColumn();
            pColumn.HeaderText = "";
            pColumn.MappingName = "pMoveValue";
            pColumn.Width = ((int)(CMobile.m_iSizeFactor * 70));
            pColumn.BackgroundColor = Color.White;
            pColumn.SelectionBackgroundColor = Color.White;
            pColumn.ForegroundColor = Color.Black;
            pColumn.SelectionForegroundColor = Color.Black;
            pColumn.TextAlign = ContentAlignment.TopLeft;
            pColumn.m_pCellType = typeof(DataGridMoveValueCell);
            pColumn.Font = new Font("Arial", 12.0f, FontStyle.Regular);
            pColumn.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
            m_pDataGrid.AddColumn(pColumn);

            pColumn = new CDataGridColumn();
            pColumn.HeaderText = "";
            // Empty mapping and 7 px width make this column a spacer at the right edge.
            pColumn.MappingName = "";
            pColumn.Width = ((int)(CMobile.m_iSizeFactor * 7));
            m_pDataGrid.AddColumn(pColumn);

            InitializeColumns();
        }
        catch (Exception e)
        {
            // Every method reports a caught exception the same way: debug output, the log, a
            // mailed report and an error message box, and then it carries on.
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    private void Destructor()
    {
        try
        {
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public static CPagePayment Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                {
                    // The constructor already stores itself in m_pInstance, so this assignment
                    // writes back the same object.
                    m_pInstance = new CPagePayment();
                }
            }
            catch (Exception e)
            {
                String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
            return m_pInstance;
        }
    }

    public void SetAmount(Int32 iRow)
    {
        try
        {
            // The row's title is only used in the prompt text.
            String sTitle = m_pDataTable.Rows[iRow]["sTitle"] as String;

            CPageInput.Instance.Reset();
            CPageInput.Instance.m_pType = typeof(Decimal);
            // A null start value leaves the input empty rather than showing the current amount.
            CPageInput.Instance.m_pValue = null;
            CPageInput.Instance.m_sDescription = "Vpišite količino\r\nPlačilo: " + sTitle;
            // Only the (bool, object[]) overload of SetAmount fits this callback; no arguments are
            // set here, so SetAmount treats the entered value as a row amount and writes it to the
            // grid's selected row.
            CPageInput.Instance.m_pReturnFunction = SetAmount;
            CWndMobile.SelectPage(CPageInput.Instance);
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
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
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public bool SourceDocumentSelected(bool bSuccessful, Object[] aArguments)
    {
        try
        {
            if (bSuccessful)
            {
                // Pridobimo vrsto.
                CFunctions.TDocumentInfo pDocumentInfo = CPageDocuments.Instance.m_pDocumentInfo;
                // The chosen document is looked up in the index by computer and sequence to get
                // its type and document text.
                CIndex.TIndexRow pIndexRow = CIndex.GetIndexRow(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence);
                
                // Najenostavnejše preverimo, če je račun in da je tudi dokument reference račun.

                // Določimo vezni dokument.
                if (m_pPageCashier.m_pCurrentTable.m_iDocumentType == (int)CCollection.DocumentType.SalesInvoice ||
                    m_pPageCashier.m_pCurrentTable.m_iDocumentType == (int)CCollection.DocumentType.CreditNoteToCustomer ||
                    m_pPageCashier.m_pCurrentTable.m_iDocumentType == (int)CCollection.DocumentType.POSTrade)
                {
                    if (pIndexRow.m_iType != (int)CCollection.DocumentType.SalesInvoice &&
                        pIndexRow.m_iType != (int)CCollection.DocumentType.CreditNoteToCustomer &&
                        pIndexRow.m_iType != (int)CCollection.DocumentType.POSTrade)
                    {
                        CDebug.Show("Storno računa ali postavke računa ima lahko vezo samo na račun.", CDebug.Error);
                        return false;
                    }
                }
                // The link is stored on the cashier's current table; this page only shows it on
                // the button.
                m_pPageCashier.m_pCurrentTable.m_iSourceComputer = pIndexRow.m_iComputer;
                m_pPageCashier.m_pCurrentTable.m_iSourceSequence = pIndexRow.m_iSequence;
                m_pPageCashier.m_pCurrentTable.m_sSourceDocument = pIndexRow.m_sDocument;
                InitializeSourceDocument();
            }
            // A cancelled choice also returns true, leaving the existing source document
            // unchanged.
            return true;
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
        return false;
    }

    public void SetNotice(bool bSuccessful, Object[] aArguments)
    {
        try
        {
            if (bSuccessful)
            {
                // Only a successful input changes the notice; either way the page switches back to
                // this one.
                String sNotice = CPageInput.Instance.m_pValue as String;
                m_pPageCashier.m_pCurrentTable.m_sNotice = sNotice;
                // InitializeNotice also refreshes the cashier page's notice display.
                InitializeNotice();
            }
            CWndMobile.SelectPage(Instance, false);
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// The document's total, what is paid so far and the change; the discount and term buttons.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            CultureInfo pCulture = new CultureInfo("sl-SI");
            // A missing total is treated as zero here, so the screen can be drawn before the
            // cashier has computed a total.
            decimal iTotal = (decimal)(m_pPageCashier.m_pCurrentTable.m_iTotal ?? 0m);
            m_iPayment = 0;
            // The paid amount is recomputed from scratch on every call, so any change to a row
            // must be followed by this method.
            foreach (DataRow pRow in m_pDataTable.Rows) m_iPayment += (decimal)pRow["iAmount"];
            // Multiplying by the total's sign lets one test cover negative totals: total 50 and
            // paid 60 gives payback 10; total -50 and paid -60 gives -1 * -10 = 10 > 0, so payback
            // -10; total -50 and paid -40 gives 0; a zero total always gives 0.
            m_iPayback = Math.Sign(iTotal) * (m_iPayment - iTotal) > 0 ? m_iPayment - iTotal : 0;
            m_pLayout["pTotal"].Label.Text = "Za plačilo: " + iTotal.ToString("N2", pCulture);
            m_pLayout["pPayment"].Label.Text = m_iPayment.ToString("N2", pCulture);
            m_pLayout["pPayback"].Label.Text = m_iPayback.ToString("N2", pCulture);
            // The discount is shown with up to two decimals, so 12.5 appears as "12,5 %".
            m_pDiscount.Text = "Popust\r\n" + m_pPageCashier.m_pCurrentTable.m_iDiscount.ToString("0.##", pCulture) + " %";
            m_pPaymentTerm.Text = "Rok plačila: " + (m_iPaymentTerm == null ? "ni določen" : m_iPaymentTerm + " dni");
            m_pDataGrid.Refresh();
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnCellClick(Object a, DataGridCellClickEventArgs b)
    {
        try
        {
            if (a == m_pDataGrid)
            {
                // While the cashier page is saving a document, clicks in the grid are ignored.
                if (m_pPageCashier.m_bAddingDocument)
                {
                    CDebug.Debug("CPageCashier: Warning, adding document. Denied further exectuion. [m_pDataGrid]");
                    return;
                }
                Int32 iRow = b.RowIndex;
                String sColumn = b.Column.MappingName;
                // A negative row index does not point at a data row, so it is ignored.
                if (iRow < 0)
                {
                    return;
                }
                if (sColumn == "iAmount")
                {
                    SetAmount(iRow);
                }
                else if (sColumn == "pMoveValue" && m_pDataTable.Rows[iRow]["pMoveValue"] is String)
                {
                    MoveValue(iRow);
                }
            }
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnAfterLoadSettings(Object a, EventArgs b)
    {
        try
        {
            CDebug.Debug("CPagePayment::OnAfterLoadSettings: Processing after load settings.");
            InitializeColumns();
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    public void OnAfterLoadRegistry(Object a, CMobile.AfterLoadRegistryEventArgs b)
    {
        try
        {
            // The registry load type is a bit mask; only a load that includes payments drops the
            // table.
            if ((b.m_iLoadRegistryType & CMobile.LoadRegistryType.Payments) == CMobile.LoadRegistryType.Payments)
            {
                // Clearing the table and adapter makes the next InitializePage rebuild the rows
                // from the reloaded payment types.
                m_pDataTable = null;
                m_pDataGrid.SetAdapter(null);
                m_pDataGridAdapter = null;
                m_pDataGrid.Refresh();
            }
        }
        catch (Exception e)
        {
            String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    protected virtual new void Dispose(bool bDisposing)
    {
        if (bDisposing)
        {
            Destructor();
        }
        // Destructor runs only on an explicit Dispose; the base class is disposed in both cases.
        base.Dispose(bDisposing);
    }

    public new void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public partial class DataGridMoveValueCell : DataGridCell
    {
        /// <summary>
        /// Number of voucher cells built in each move-value cell; each gets 100 / 3 = 33 % width by
        /// integer division.
        /// </summary>
        public static Int32 m_iVoucherButtons = 3;
        public CPanel m_pLayout;
        public CButton m_pButton;
        public Hashtable m_pVoucherButtons;

        public DataGridMoveValueCell(DataGrid pDataGrid, DataGridColumn pColumn, DataGridRow pRow)
            : base(pDataGrid, pColumn, pRow)
        {
            try
            {
            }
            catch (Exception e)
            {
                String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        public override void CreateView()
        {
            try
            {
                m_pLayout = new CPanel();
                StringBuilder pBuilder = new StringBuilder();
                pBuilder.Append("<table>" +
                    "<tr height=\"*\" id=\"pButtonContainer\">" +
                        "<td width=\"*\" id=\"pButton\"></td>" +
                    "</tr>" +
                    "<tr height=\"*\" id=\"pVoucherContainer\" style=\"display: none\">");
                // The voucher row is built hidden (display: none); only the single button row is
                // visible by default.
                for (Int32 i = 0; i < m_iVoucherButtons; i++)
                {
                    Int32 iWidth = 100 / m_iVoucherButtons;
                    pBuilder.Append("<td width=\"" + iWidth + "%\" id=\"pVoucherButton[" + i + "]\"></td>");
                }
                pBuilder.Append("</tr>" +
                "</table>");
                m_pLayout.Initialize(pBuilder.ToString());
                m_pButton = new CButton();
                // The button forwards presses to the page's MoveValue for this cell's row.
                m_pButton.Submit += new EventHandler(OnSubmit);
                m_pLayout["pButton"].Controls.Add(m_pButton);
                // The grid displays m_pView, so it must point at the panel's layout once the panel
                // is built.
                m_pView = m_pLayout.m_pAbsoluteLayout;
            }
            catch (Exception e)
            {
                String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
    }

	/// <summary>
	/// A row per payment type (Payment.xml by iSort), in the table's own order; every amount empty.
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
			// The table is built only once; later calls keep its rows and only reset their values
			// below.
			if (m_pDataTable == null)
			{
				DataTable pDataTable = new DataTable();
				pDataTable.Columns.Add("iPayment", typeof(Int32));
				pDataTable.Columns.Add("sTitle", typeof(String));
				pDataTable.Columns.Add("iAmount", typeof(Decimal));
				pDataTable.Columns.Add("pMoveValue", typeof(String));
				pDataTable.Columns.Add("iSort", typeof(Int32));
				// Child nodes that are not elements, and entries marked bDeleted, get no row.
				foreach (XmlNode pNode in CMobile.m_pPayments["Packet"].ChildNodes)
				{
					XmlElement pXmlPayment = pNode as XmlElement;
					if (pXmlPayment == null || CXml.XmlToNBoolean(pXmlPayment.GetAttribute("bDeleted"))) continue;
					// Each row starts with a zero amount and no "Vse sem" text.
					pDataTable.Rows.Add(CXml.XmlToNInt32(pXmlPayment.GetAttribute("iPayment")), pXmlPayment.GetAttribute("sTitle"), 0m, null, CXml.XmlToNInt32(pXmlPayment.GetAttribute("iSort")));
				}
				pDataTable.DefaultView.Sort = "iSort";
				// ToTable copies the rows in iSort order, so the grid follows that order and no
				// longer depends on the order in the XML.
				m_pDataTable = pDataTable.DefaultView.ToTable();
				m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
				m_pDataGrid.SetAdapter(m_pDataGridAdapter);
			}
			// The "Vse sem" key shows when the settings ask for it.
			bool bMoveValue = CXml.XmlToNBoolean(COptions.m_pOptions["Options"]["Mobile"].GetAttribute("bDisplayMoveValue"));
			foreach (DataRow pRow in m_pDataTable.Rows)
			{
				pRow["iAmount"] = 0m;
				pRow["pMoveValue"] = bMoveValue ? "Vse sem" : (object)DBNull.Value;
			}
			// Each payment starts without a term.
			m_iPaymentTerm = null;
			InitializeSourceDocument();
			InitializeNotice();
			InitializeScreen();
			return true;
		}
		catch (Exception e)
		{
			String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Cancel goes back to the cashier; the discount, term, notice and source document buttons ask
	/// for their value; finish saves the document when the payments cover its total.
	/// </summary>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Buttons do nothing while the cashier page is saving a document.
			if (m_pPageCashier.m_bAddingDocument) return;
			if (pSender == m_pCancel) CWndMobile.SelectPage(CPageCashier.Instance, false);
			else if (pSender == m_pDiscount || pSender == m_pPaymentTerm)
			{
				CPageInput.Instance.Reset();
				// Discount is taken as a decimal percentage and the term as whole days; only the
				// term may be left empty, which clears it.
				CPageInput.Instance.m_pType = pSender == m_pDiscount ? typeof(Decimal) : typeof(Int32);
				CPageInput.Instance.m_bAllowNull = pSender == m_pPaymentTerm;
				CPageInput.Instance.m_sDescription = pSender == m_pDiscount ? "Vpišite procent popusta na dokument." : "Vpišite rok plačila v dneh.";
				// The pressed button is passed as the first argument so SetAmount can tell
				// discount and term apart from a row amount.
				CPageInput.Instance.m_aArguments = new object[] { pSender };
				CPageInput.Instance.m_pReturnFunction = SetAmount;
				CWndMobile.SelectPage(CPageInput.Instance);
			}
			else if (pSender == m_pNotice)
			{
				String sNotice = m_pPageCashier.m_pCurrentTable.m_sNotice;
				// When a notice already exists the button removes it at once instead of asking for
				// new text, which matches its "Odstrani opombe" label.
				if (sNotice != null && !sNotice.Equals(""))
				{
					m_pPageCashier.SetNotice(null);
					InitializeNotice();
					return;
				}
				CPageInput.Instance.Reset();
				CPageInput.Instance.m_sDescription = "Vpišite opombe na dokumentu.";
				CPageInput.Instance.m_bCapsLock = null;
				CPageInput.Instance.m_pReturnFunction = SetNotice;
				CWndMobile.SelectPage(CPageInput.Instance);
			}
			else if (pSender == m_pSourceDocument)
			{
				CPageDocuments.Instance.Reset();
				// The document list is limited to the cashier of the current document and returns
				// to this page, calling SourceDocumentSelected with the choice.
				CPageDocuments.Instance.m_iCashier = (Int32)m_pPageCashier.m_iCashier;
				CPageDocuments.Instance.m_bDisplaySubmit = true;
				CPageDocuments.Instance.m_pReturnPage = Instance;
				CPageDocuments.Instance.m_pReturnFunction = SourceDocumentSelected;
				CWndMobile.SelectPage(CPageDocuments.Instance);
			}
			else if (pSender == m_pFinish)
			{
				// The screen is recomputed first so m_iPayment matches the rows at the moment
				// Finish is pressed.
				InitializeScreen();
				decimal iTotal = (decimal)m_pPageCashier.m_pCurrentTable.m_iTotal;
				// A payment that falls short in the total's direction is refused: total 50 and
				// paid 40 gives 1 * -10 < 0; a zero total is never refused.
				if (Math.Sign(iTotal) * (m_iPayment - iTotal) < 0)
				{
					CDebug.Show("Plačilo ne pokrije zneska dokumenta.", CDebug.Error);
					return;
				}
				// Setting the flag before saving blocks further presses and grid clicks while the
				// save runs.
				m_pPageCashier.m_bAddingDocument = true;
				CWndProgress.SetDescription("Poteka shranjevanje dokumenta.");
				CWndProgress.Show();
				m_pPageCashier.AddDocument_SaveDocument();
			}
		}
		catch (Exception e)
		{
			String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// The typed value: the selected payment's amount (SetAmount(int) passes no arguments), or the
	/// document's discount (every row again) or the payment term (arguments: the button).
	/// </summary>
	public void SetAmount(bool bDialogResult, object[] aArguments)
	{
		try
		{
			// Control returns to this page whether the input was confirmed or cancelled; a cancel
			// changes nothing.
			CWndMobile.SelectPage(Instance, false);
			if (!bDialogResult) return;
			object pSender = aArguments == null ? null : aArguments[0];
			if (pSender == m_pDiscount)
			{
				CPageCashier.TTable pTable = m_pPageCashier.m_pCurrentTable;
				pTable.m_iDiscount = (decimal)CPageInput.Instance.m_pValue;
				// A document discount changes every line, so taxes are recalculated for each row
				// of the cashier's table before the total is recomputed.
				foreach (DataRow pRow in pTable.m_pDataTable.Rows) m_pPageCashier.InitializeTaxes(pTable, pRow);
				m_pPageCashier.CalculateTotal();
				m_pPageCashier.m_pDataGrid.Refresh();
			}
			else if (pSender == m_pPaymentTerm) m_iPaymentTerm = (Int32?)CPageInput.Instance.m_pValue;
			else m_pDataTable.Rows[m_pDataGrid.SelectedRow]["iAmount"] = Math.Round((decimal)CPageInput.Instance.m_pValue, 2);
			// Redrawing here also shows the new total after a discount change.
			InitializeScreen();
		}
		catch (Exception e)
		{
			String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// "Vse sem": the row takes what the other payments leave of the total.
	/// </summary>
	public void MoveValue(Int32 iRow)
	{
		// MoveValue has no handler of its own, so its exceptions reach the caller's catch in
		// OnCellClick or in the cell's OnSubmit.
		DataRow pRow = m_pDataTable.Rows[iRow];
		// The row is zeroed and the screen recomputed so m_iPayment holds only the other rows'
		// sum.
		pRow["iAmount"] = 0m;
		InitializeScreen();
		// The row takes the remainder: total 50 with 20 paid elsewhere sets 30; if the others
		// already exceed the total the amount comes out negative.
		pRow["iAmount"] = (decimal)m_pPageCashier.m_pCurrentTable.m_iTotal - m_iPayment;
		InitializeScreen();
	}

	public void InitializeSourceDocument()
	{
		String sSourceDocument = m_pPageCashier.m_pCurrentTable.m_sSourceDocument;
		// The document text goes on a second line under the label only when one is set.
		m_pSourceDocument.Text = "Vezni dokument" + (sSourceDocument == null || sSourceDocument.Equals("") ? "" : "\r\n" + sSourceDocument);
	}

	public void InitializeNotice()
	{
		String sNotice = m_pPageCashier.m_pCurrentTable.m_sNotice;
		m_pNotice.Text = sNotice == null || sNotice.Equals("") ? "Opombe" : "Odstrani opombe";
		m_pPageCashier.InitializeNotice();
	}

	public partial class DataGridMoveValueCell : DataGridCell
	{
		public void OnSubmit(object pSender, EventArgs pEventArgs)
		{
			try
			{
				// The cell reaches the page through its singleton and identifies its row by index.
				CPagePayment.Instance.MoveValue(Row.RowIndex);
			}
			catch (Exception e)
			{
				String sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);
			}
		}

		public override void ResetSettings()
		{
			// The button text is the cell's displayed value of pMoveValue; when it is empty the
			// button row is hidden, which removes the button from rows without "Vse sem".
			m_pButton.Text = m_pDataGrid.Adapter.CellToString(Row.RowIndex, Column);
			m_pLayout["pButtonContainer"].m_bVisible = m_pButton.Text != "";
		}
	}
}
