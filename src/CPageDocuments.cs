/*
 * Shows a document list page: a data grid of documents for one day or a date period, date
 * navigation buttons, rows of checkboxes that filter document types, and a bottom button bar. One
 * instance is kept in a static field, and the constructor builds the layout, buttons, checkboxes,
 * grid columns and a list dialog only once. InitializeScreen, run on resize and on the
 * page-visible event, places the checkboxes by screen width and switches between day and period
 * controls. InitializeDocuments clears the grid and starts a background loader, and
 * InitializeDocuments_Completed then binds the loaded m_pDataTable to the grid. ImportCashier,
 * CopyDocument and PrintDocument_Completed match the ReturnFunction signature, so other pages can
 * call back into this page with a document.
 */
using QuareTra;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Environment = System.Environment;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

internal partial class CPageDocuments : CPage
{
    #region Delegates

    /// <summary>
    /// Callback shape used after a print or document action: bPrinted reports whether printing
    /// happened, and aArguments carries the caller's values, with a TDocumentInfo at index 0 in the
    /// handlers below. ImportCashier, CopyDocument and PrintDocument_Completed all match it.
    /// </summary>
    public delegate bool ReturnFunction(bool bPrinted, object[] aArguments);

    #endregion
    #region Variables
    #region Static

    /// <summary>
    /// The single page instance, assigned by the first constructor run; the Instance getter creates
    /// it lazily.
    /// </summary>
    public static CPageDocuments m_pInstance;
    /// <summary>
    /// Unscaled cell widths for one checkbox/label pair. The layout markup uses them directly, and
    /// InitializeScreen multiplies their sum (70) by CMobile.m_iSizeFactor to decide how many pairs
    /// fit across the screen.
    /// </summary>
    public static int DOCUMENTTYPE_CHECKBOX_WIDTH = 20;
    public static int DOCUMENTTYPE_LABEL_WIDTH = 50;

    #endregion
    #region Global

    public int m_iCashier;
    /// <summary>
    /// When this list or m_iDocumentType is non-null, InitializeScreen hides the whole
    /// document-type filter area. Reset sets both to null, which makes the filter visible again.
    /// </summary>
    public List<int> m_aDocumentTypes;
    /// <summary>
    /// Stored as ValueType so that null can mean "no fixed type"; a boxed value here hides the type
    /// checkboxes.
    /// </summary>
    public ValueType m_iDocumentType;
    public ValueType m_pDate;
    /// <summary>
    /// True puts the page in period mode (from/to date buttons); false puts it in single-day mode
    /// (previous, today, date, next). SwitchPeriod flips it, and Reset returns it to false.
    /// </summary>
    public bool m_bPeriod;
    /// <summary>
    /// When true, InitializeScreen hides the period-summary button cell; the Submit cell itself is
    /// not changed there.
    /// </summary>
    public bool m_bDisplaySubmit;
    /// <summary>
    /// Return target and callback state for a caller of this page; Reset clears the return page and
    /// the argument array.
    /// </summary>
    public CPage m_pReturnPage;
    public ReturnFunction m_pReturnFunction;
    public object[] m_aReturnFunctionArguments;
    public CFunctions.TDocumentInfo m_pDocumentInfo;

    #endregion
    #region Window

    /// <summary>
    /// Panel built from table markup. Each cell with an id is reached through the indexer, as in
    /// m_pLayout["pToday"], which gives an element with Controls, Label and m_bVisible.
    /// </summary>
    public CPanel m_pLayout;

    #endregion
    #region Page

    /// <summary>
    /// The grid, its adapter and the table it shows. All three are detached or nulled before every
    /// reload, and InitializeDocuments_Completed binds them again.
    /// </summary>
    public CDataGrid m_pDataGrid;
    public DataTable m_pDataTable;
    public DataGridAdapter m_pDataGridAdapter;

    /// <summary>
    /// Every button below subscribes the same OnSubmit handler, which receives the pressed button
    /// as its sender.
    /// </summary>
    public CButton m_pCancel;

    public CButton m_pPreview;
    public CButton m_pPeriodPreview;

    public CButton m_pSubmit;

    public CButton m_pPreviousDay;
    public CButton m_pToday;
    public CButton m_pNextDay;
    public CButton m_pSelectDate;
    public CButton m_pSelectFromDate;
    public CButton m_pSelectToDate;

    /// <summary>
    /// m_pCurrentDate is shown on the single-day button. m_pFromDate and m_pToDate are shown on the
    /// period buttons; InitializeDates formats all three.
    /// </summary>
    public DateTime m_pCurrentDate;
    public DateTime m_pFromDate;
    public DateTime m_pToDate;

    public CButton m_pPeriod;

    /// <summary>
    /// One checkbox per document type. Each saves its Checked state to the options and reloads the
    /// list (see OnValueChanged). InitializeScreen decides which ones are shown and in which cell.
    /// </summary>
    public CCheckBox m_pDocumentTypeReceipt;
    public CCheckBox m_pDocumentTypePackingList;
    public CCheckBox m_pDocumentTypeComissionPackingList;
    public CCheckBox m_pDocumentTypeOrder;
    public CCheckBox m_pDocumentTypeGiveBack;
    public CCheckBox m_pDocumentTypePayIn;
    public CCheckBox m_pDocumentTypeFinalize;

    #endregion
    #region Alert dialog

    /// <summary>
    /// Items in this adapter become the rows of m_pAlertDialog; choosing a row goes to
    /// OnItemClicked.
    /// </summary>
    public ArrayAdapter<object> m_pArrayAdapter;
    public AlertDialog m_pAlertDialog;

    #endregion
    #endregion
    #region Constructor

    /// <summary>
    /// Builds every control and layout cell once. Later calls find m_pInstance set and return
    /// before anything is created.
    /// </summary>
    public CPageDocuments() : base()
    {
        try
        {
            // A second construction returns an object with no layout or controls, so the page is
            // meant to be reached through Instance.
            if (m_pInstance != null)
            {
                return;
            }

            // Assigned before any control is built, so if a later step throws, the partly built
            // page stays the instance and Instance will not construct it again.
            m_pInstance = this;

            // Static event subscription: whenever CWndMobile raises PageAfterVisible, this
            // instance re-runs InitializeScreen.
            CWndMobile.PageAfterVisible += new EventHandler(OnPageAfterVisible);

            // Font size, in px, of the document-type label cells in the markup below.
            int iFont = 8;

            // -------------------
            // "Window" definition
            // -------------------
            this.m_pLayout = new CPanel();
            // Row order: title bar, date row (from-date, previous, today, selected date, flexible
            // gap, next, to-date), column headers, the grid cell with height "*", the filter
            // title, two filter rows of seven checkbox/label pairs, and the button bar. Filter
            // cell ids follow pDocumentType[row][column] and pDocumentTypeTitle[row][column], with
            // rows 0..1 and columns 0..6. These ranges must match the loops in InitializeScreen.
            // Header widths 100/30/140/80/80 equal the grid column widths at a size factor of 1.
            this.m_pLayout.Initialize(
                "<table>" +
                "<tr height=\"20px\">" +
                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Pregled dokumentov</td>" +
                "</tr>" +
                "<tr height=\"1px\" bgcolor=\"#E0E0E0\"></tr>" +
                "<tr height=\"42px\" bgcolor=\"#E0E0E0\">" +
                    "<td width=\"100px\" id=\"pSelectFromDate\"></td>" +
                    "<td width=\"50px\" id=\"pPreviousDay\"></td>" +
                    "<td width=\"1px\"></td>" +
                    "<td width=\"50px\" id=\"pToday\"></td>" +
                    "<td width=\"1px\"></td>" +
                    "<td width=\"100px\" id=\"pSelectDate\"></td>" +
                    "<td width=\"*\"></td>" +
                    "<td width=\"50px\" id=\"pNextDay\"></td>" +
                    "<td width=\"100px\" id=\"pSelectToDate\"></td>" +
                "</tr>" +
                "<tr height=\"1px\" bgcolor=\"#E0E0E0\"></tr>" +
                "<tr height=\"13px\" bgcolor=\"#ADADAD\">" +
                    "<td width=\"100px\" style=\"font-size: 11px\">Dokument</td>" +
                    "<td width=\"30px\" style=\"font-size: 11px\">Dan</td>" +
                    "<td width=\"140px\" style=\"font-size: 11px\">Datum</td>" +
                    "<td width=\"80px\" style=\"font-size: 11px\">Tip</td>" +
                    "<td width=\"80px\" style=\"font-size: 11px; padding-right: 10px\" align=\"right\">Znesek</td>" +
                "</tr>" +
                "<tr height=\"*\">" +
                    "<td id=\"pDataGrid\" width=\"*\"></td>" +
                "</tr>" +
                "<tr height=\"10px\" style=\"border-top: 1px solid #808080\" bgcolor=\"#E0E0E0\" id=\"pDocumentTypeTitle\">" +
                    "<td width=\"*\" style=\"font-size: 8px\">Prikazani tipi dokumentov</td>" +
                "</tr>" +
                "<tr height=\"35px\" bgcolor=\"#E0E0E0\" id=\"pDocumentType[0]\">" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[0][0]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[0][0]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[0][1]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[0][1]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[0][2]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[0][2]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[0][3]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[0][3]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[0][4]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[0][4]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[0][5]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[0][5]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[0][6]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[0][6]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                "</tr>" +
                "<tr height=\"35px\" id=\"pDocumentType[1]\" bgcolor=\"#E0E0E0\">" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[1][0]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[1][0]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[1][1]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[1][1]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[1][2]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[1][2]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[1][3]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[1][3]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[1][4]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[1][4]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[1][5]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[1][5]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + "px\" id=\"pDocumentType[1][6]\"></td>" +
                    "<td width=\"" + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH + "px\" valign=\"absmiddle\" id=\"pDocumentTypeTitle[1][6]\" style=\"padding-left: 3px; font-size: " + iFont + "px\"></td>" +
                "</tr>" +
                "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
                "<tr height=\"42px\" bgcolor=\"#606060\">" +
                    "<td width=\"25%\" style=\"max-width: 70px\" id=\"pCancel\"></td>" +
                    "<td width=\"25%\" style=\"max-width: 70px\" id=\"pPeriod\"></td>" +
                    "<td width=\"*\"></td>" +
                    "<td width=\"25%\" style=\"max-width: 70px\" id=\"pPeriodPreview\"></td>" +
                    "<td width=\"25%\" style=\"max-width: 70px\" id=\"pPreview\"></td>" +
                    "<td width=\"25%\" style=\"max-width: 70px\" id=\"pSubmit\"></td>" +
                "</tr>" +
"</table>"
            );

            // The layout must be in the page before its cells receive the controls created below.
            this.Controls.Add(this.m_pLayout);

            // Cancel, Submit, Preview, PeriodPreview and Period are placed in the bottom bar cells
            // of the same ids.
            this.m_pCancel = new CButton();
            this.m_pCancel.Text = "Zapri";
            CMobile.ButtonStyle(this.m_pCancel, CMobile.ButtonType.Function);
            this.m_pCancel.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pCancel"].Controls.Add(this.m_pCancel);

            // --------------
            // Submit button
            // -------------
            this.m_pSubmit = new CButton();
            this.m_pSubmit.Text = "Potrdi";
            CMobile.ButtonStyle(this.m_pSubmit, CMobile.ButtonType.Submit);
            this.m_pSubmit.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pSubmit"].Controls.Add(this.m_pSubmit);

            this.m_pPreview = new CButton();
            this.m_pPreview.Text = "Predogled dokumenta";
            CMobile.ButtonStyle(this.m_pPreview, CMobile.ButtonType.Function);
            this.m_pPreview.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pPreview"].Controls.Add(this.m_pPreview);

            this.m_pPeriodPreview = new CButton();
            this.m_pPeriodPreview.Text = "Seštevek dokumentov";
            CMobile.ButtonStyle(this.m_pPeriodPreview, CMobile.ButtonType.Function);
            this.m_pPeriodPreview.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pPeriodPreview"].Controls.Add(this.m_pPeriodPreview);

            this.m_pPeriod = new CButton();
            this.m_pPeriod.Text = "Obdobje";
            CMobile.ButtonStyle(this.m_pPeriod, CMobile.ButtonType.Function);
            this.m_pPeriod.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pPeriod"].Controls.Add(this.m_pPeriod);

            // The date navigation buttons get centred text; the arrow buttons also get a larger
            // bold font.
            this.m_pToday = new CButton();
            this.m_pToday.Text = "Danes";
            CMobile.ButtonStyle(this.m_pToday, CMobile.ButtonType.Function);
            this.m_pToday.m_pVerticalAlignment = StringAlignment.Center;
            this.m_pToday.m_pHorizontalAlignment = StringAlignment.Center;
            this.m_pToday.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pToday"].Controls.Add(this.m_pToday);

            this.m_pPreviousDay = new CButton();
            this.m_pPreviousDay.Text = "<";
            this.m_pPreviousDay.Submit += new EventHandler(this.OnSubmit);
            CMobile.ButtonStyle(this.m_pPreviousDay, CMobile.ButtonType.Function);
            this.m_pPreviousDay.m_pVerticalAlignment = StringAlignment.Center;
            this.m_pPreviousDay.m_pHorizontalAlignment = StringAlignment.Center;
            this.m_pPreviousDay.Font = new Font("Arial", 10, FontStyle.Bold);
            this.m_pLayout["pPreviousDay"].Controls.Add(this.m_pPreviousDay);

            this.m_pNextDay = new CButton();
            this.m_pNextDay.Text = ">";
            CMobile.ButtonStyle(this.m_pNextDay, CMobile.ButtonType.Function);
            this.m_pNextDay.m_pVerticalAlignment = StringAlignment.Center;
            this.m_pNextDay.m_pHorizontalAlignment = StringAlignment.Center;
            this.m_pNextDay.Submit += new EventHandler(this.OnSubmit);
            this.m_pNextDay.Font = new Font("Arial", 10, FontStyle.Bold);
            this.m_pLayout["pNextDay"].Controls.Add(this.m_pNextDay);

            // The three date buttons start empty; InitializeDates writes their text from
            // m_pCurrentDate, m_pFromDate and m_pToDate.
            this.m_pSelectDate = new CButton();
            this.m_pSelectDate.Text = "";
            CMobile.ButtonStyle(this.m_pSelectDate, CMobile.ButtonType.Function);
            this.m_pSelectDate.m_pVerticalAlignment = StringAlignment.Center;
            this.m_pSelectDate.m_pHorizontalAlignment = StringAlignment.Center;
            this.m_pSelectDate.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pSelectDate"].Controls.Add(this.m_pSelectDate);

            this.m_pSelectFromDate = new CButton();
            this.m_pSelectFromDate.Text = "";
            CMobile.ButtonStyle(this.m_pSelectFromDate, CMobile.ButtonType.Function);
            this.m_pSelectFromDate.m_pVerticalAlignment = StringAlignment.Center;
            this.m_pSelectFromDate.m_pHorizontalAlignment = StringAlignment.Center;
            this.m_pSelectFromDate.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pSelectFromDate"].Controls.Add(this.m_pSelectFromDate);

            this.m_pSelectToDate = new CButton();
            this.m_pSelectToDate.Text = "";
            CMobile.ButtonStyle(this.m_pSelectToDate, CMobile.ButtonType.Function);
            this.m_pSelectToDate.m_pVerticalAlignment = StringAlignment.Center;
            this.m_pSelectToDate.m_pHorizontalAlignment = StringAlignment.Center;
            this.m_pSelectToDate.Submit += new EventHandler(this.OnSubmit);
            this.m_pLayout["pSelectToDate"].Controls.Add(this.m_pSelectToDate);

            // -----------------------
            // Display receipt checkox
            // -----------------------
            this.m_pDocumentTypeReceipt = new CCheckBox();
            this.m_pDocumentTypeReceipt.Text = "Račun";
            this.m_pDocumentTypeReceipt.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pDocumentTypeReceipt.BackColor = CColorTranslator.FromHtml("#E0E0E0");

            // --------------------------
            // Display packing list check
            // --------------------------
            this.m_pDocumentTypePackingList = new CCheckBox();
            this.m_pDocumentTypePackingList.Text = "Dobavnica";
            this.m_pDocumentTypePackingList.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pDocumentTypePackingList.BackColor = CColorTranslator.FromHtml("#E0E0E0");

            // ---------------------------------
            // Display comission packing list check
            // ------------------------------------
            this.m_pDocumentTypeComissionPackingList = new CCheckBox();
            this.m_pDocumentTypeComissionPackingList.Text = "Komisijska dobavnica";
            this.m_pDocumentTypeComissionPackingList.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pDocumentTypeComissionPackingList.BackColor = CColorTranslator.FromHtml("#E0E0E0");

            // -------------------------
            // Display order check
            // -------------------------
            this.m_pDocumentTypeOrder = new CCheckBox();
            this.m_pDocumentTypeOrder.Text = "Naročilo";
            this.m_pDocumentTypeOrder.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pDocumentTypeOrder.BackColor = CColorTranslator.FromHtml("#E0E0E0");

            // --------------------------
            // Display give back check
            // --------------------------
            this.m_pDocumentTypeGiveBack = new CCheckBox();
            this.m_pDocumentTypeGiveBack.Text = "Vračilo";
            this.m_pDocumentTypeGiveBack.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pDocumentTypeGiveBack.BackColor = CColorTranslator.FromHtml("#E0E0E0");

            // --------------------------
            // Display payin check
            // -------------------------
            this.m_pDocumentTypePayIn = new CCheckBox();
            this.m_pDocumentTypePayIn.Text = "Potrdilo o vplačilu";
            this.m_pDocumentTypePayIn.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pDocumentTypePayIn.BackColor = CColorTranslator.FromHtml("#E0E0E0");

            // --------------------------
            // Display finalize check
            // -------------------------
            this.m_pDocumentTypeFinalize = new CCheckBox();
            this.m_pDocumentTypeFinalize.Text = "Zaključek";
            this.m_pDocumentTypeFinalize.ValueChanged += new EventHandler(this.OnValueChanged);
            this.m_pDocumentTypeFinalize.BackColor = CColorTranslator.FromHtml("#E0E0E0");


            // ------------
            // Alert dialog
            // ------------

            this.m_pArrayAdapter = new ArrayAdapter<object>(global::Android.App.Application.Context, global::Android.Resource.Layout.SimpleListItem1);

            // The dialog is created once here and reused; only the contents of m_pArrayAdapter
            // change.
            AlertDialog.Builder pAlert = new AlertDialog.Builder(global::Application.Context);
            pAlert.SetTitle("Izberite vrsto seštevka dokumentov");
            // The negative button has a no-op handler; the dialog closes on its own when a dialog
            // button is pressed.
            pAlert.SetNegativeButton("Prekliči", OnNegativeButtonClicked);

            // Binds the adapter as the dialog's item list, so a tap on a row calls OnItemClicked.
            pAlert.SetAdapter(this.m_pArrayAdapter, OnItemClicked);
            this.m_pAlertDialog = pAlert.Create();

            // ---------
            // Data grid
            // ---------
            this.m_pDataGrid = new CDataGrid();
            this.m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
            this.m_pLayout["pDataGrid"].Controls.Add(this.m_pDataGrid);
            // Keeps the list scrollbar visible instead of letting it fade out.
            this.m_pDataGrid.m_pListView.ScrollbarFadingEnabled = false;

            // -------------
            // DocumentColumn
            // --------------
            CDataGridColumn pDocumentColumn = new CDataGridColumn();
            pDocumentColumn.HeaderText = "Dokument";
            pDocumentColumn.MappingName = "sDocument";
            pDocumentColumn.Width = (int)(CMobile.m_iSizeFactor * 100);
            this.m_pDataGrid.AddColumn(pDocumentColumn);

            // ----------
            // DayColumn
            // ---------
            CDataGridColumn pDayColumn = new CDataGridColumn();
            pDayColumn.HeaderText = "Dan";
            pDayColumn.MappingName = "sDay";
            pDayColumn.Width = (int)(CMobile.m_iSizeFactor * 30);
            this.m_pDataGrid.AddColumn(pDayColumn);

            // -------------
            // CreatedColumn
            // -------------
            CDataGridColumn pCreatedColumn = new CDataGridColumn();
            pCreatedColumn.HeaderText = "Datum";
            pCreatedColumn.MappingName = "sCreated";
            pCreatedColumn.Width = (int)(CMobile.m_iSizeFactor * 140);
            this.m_pDataGrid.AddColumn(pCreatedColumn);

            // -----------
            // TypeColumn
            // -----------
            CDataGridColumn pTypeColumn = new CDataGridColumn();
            pTypeColumn.HeaderText = "Tip";
            pTypeColumn.MappingName = "sType";
            pTypeColumn.Width = (int)(CMobile.m_iSizeFactor * 80);
            this.m_pDataGrid.AddColumn(pTypeColumn);

            // ------------
            // TotalColumn
            // ------------
            CDataGridColumn pTotalColumn = new CDataGridColumn();
            pTotalColumn.HeaderText = "Znesek";
            pTotalColumn.MappingName = "sTotal";
            pTotalColumn.Width = (int)(CMobile.m_iSizeFactor * 80);
            this.m_pDataGrid.AddColumn(pTotalColumn);
            // The right padding mirrors the header cell's padding-right of 10px, so amounts line
            // up under the header.
            pTotalColumn.Padding = new Padding(0, 0, (int)(CMobile.m_iSizeFactor * 10), 0);
            // Runs only after all five columns have been added to the grid.
            this.InitializeColumns();

            // On every resize InitializeScreen runs again, so the checkbox pairs reflow to the new
            // width.
            this.Resize += new EventHandler(OnResize);
        }
        catch (Exception pException)
        {
            // Error path used throughout the class: the message joins the exception text, its
            // stack trace and the current environment stack. It is logged, written, mailed as a
            // debug report and shown, and then the method returns normally.
            string sMessage = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }
    #endregion
    #region Properties

    /// <summary>
    /// Lazily creates the page on first access. Because the constructor reports its own errors, the
    /// getter normally returns the instance even when building it failed partway.
    /// </summary>
    public static CPageDocuments Instance
    {
        get
        {
            try
            {
                if (CPageDocuments.m_pInstance == null)
                {
                    CPageDocuments.m_pInstance = new CPageDocuments();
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
            return CPageDocuments.m_pInstance;
        }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Does nothing; pressing the cancel button only dismisses the summary dialog.
    /// </summary>
    public void OnNegativeButtonClicked(object a, DialogClickEventArgs e)
    {
        return;
    }

    /// <summary>
    /// Lays out the filter checkboxes for the current width and licensed modules, then shows or
    /// hides the filter rows, the date controls and the summary button. It can run many times (on
    /// resize, on page-visible, and from SwitchPeriod), so every step either overwrites state or
    /// moves controls only when needed.
    /// </summary>
    public void InitializeScreen()
    {
        try
        {
            // The cashier XML is the source of the module flags checked below.
            XmlElement pXmlCashier = CPageCashier.Instance.m_pXmlCashier;

            // Get screen resolution
            CScreen.TResolution pResolution = CScreen.GetResolution();
            int iWidth = pResolution.m_iWidth;

            // Build array of document types we wish to display.
            ArrayList aDocumentTypes = new ArrayList();
            aDocumentTypes.Add(this.m_pDocumentTypeReceipt);

            if (CCommon.HasModule("TS_MobilePackingList", pXmlCashier))
            {
                aDocumentTypes.Add(this.m_pDocumentTypePackingList);
            }

            if (CCommon.HasModule("TS_MobileComissionPackingList", pXmlCashier))
            {
                aDocumentTypes.Add(this.m_pDocumentTypeComissionPackingList);
            }

            if (CCommon.HasModule("TS_MobileOrder", pXmlCashier))
            {
                aDocumentTypes.Add(this.m_pDocumentTypeOrder);
            }

            if (CCommon.HasModule("TS_MobileGiveBack", pXmlCashier))
            {
                aDocumentTypes.Add(this.m_pDocumentTypeGiveBack);
            }

            if (CCommon.HasModule("TS_MobilePayIn", pXmlCashier))
            {
                aDocumentTypes.Add(this.m_pDocumentTypePayIn);
            }

            aDocumentTypes.Add(this.m_pDocumentTypeFinalize);

            // Clears all 2×7 label cells first, so labels from an earlier, wider or narrower
            // placement do not remain in cells that are now empty.
            for (int i = 0; i <= 1; i ++)
            {
                for (int j = 0; j <= 6; j ++)
                {
                    (this.m_pLayout["pDocumentTypeTitle[" + i + "][" + j + "]"].Label as Label).Text = null;
                }
            }

            // iX is the filter row (0 or 1) and iY the column within that row; the placement is
            // row-major.
            int iX = 0;
            int iY = 0;

            for (int i = 0; i < aDocumentTypes.Count; i ++)
            {
                CCheckBox pCheckBox = aDocumentTypes[i] as CCheckBox;

                (this.m_pLayout["pDocumentTypeTitle[" + iX + "][" + iY + "]"].Label as Label).Text = pCheckBox.Text;

                // A checkbox already in its target cell is left alone. One sitting in another cell
                // is removed from that parent and then added here, because the same control can
                // only be in one cell.
                CPanel.Element pElement = this.m_pLayout["pDocumentType[" + iX + "][" + iY + "]"];
                if (pCheckBox.Parent != null && !pElement.Controls.Contains(pCheckBox))
                {
                    pCheckBox.Parent.Controls.Remove(pCheckBox);
                }

                if (pCheckBox.Parent == null)
                {
                    pElement.Controls.Add(pCheckBox);
                }

                // Stops on the last checkbox before advancing, so iX keeps the row of the last
                // placed item. Without this, a last item that exactly filled row 0 would move iX
                // to 1 and reveal an empty second row.
                if (aDocumentTypes.Count - 1 == i)
                {
                    break;
                }

                iY ++;

                // Width of one pair in device units. For example, with factor 1.5 a pair takes 70
                // × 1.5 = 105; the (int) cast truncates fractions, so a factor of 1.25 gives 87.
                decimal iSpace = (decimal)(CPageDocuments.DOCUMENTTYPE_CHECKBOX_WIDTH + CPageDocuments.DOCUMENTTYPE_LABEL_WIDTH) * CMobile.m_iSizeFactor;
                // Wraps when the next column's right edge would pass the screen width. With width
                // 480 and a pair width of 105, columns 0..3 end at 105, 210, 315 and 420; column 4
                // would end at 525 > 480, so each row holds four pairs. At most seven checkboxes
                // exist, matching the seven cells per row.
                if ((iY + 1) * (int)iSpace > iWidth)
                {
                    iY = 0;
                    iX ++;
                }

                // Only two filter rows exist in the markup, so placement stops when the row index
                // would reach 2, and the remaining checkboxes are not placed.
                if (iX == 2)
                {
                    break;
                }
            }

            // A preset type or type list hides the filter area. Otherwise row 1 is shown only when
            // placement reached it. If iX ended at 2, none of these branches runs and the previous
            // visibility stays.
            if (this.m_iDocumentType != null || this.m_aDocumentTypes != null)
            {
                this.m_pLayout["pDocumentTypeTitle"].m_bVisible = false;
                this.m_pLayout["pDocumentType[0]"].m_bVisible = false;
                this.m_pLayout["pDocumentType[1]"].m_bVisible = false;
            }
            else if (iX == 0)
            {
                this.m_pLayout["pDocumentTypeTitle"].m_bVisible = true;
                this.m_pLayout["pDocumentType[0]"].m_bVisible = true;
                this.m_pLayout["pDocumentType[1]"].m_bVisible = false;
            }
            else if (iX == 1)
            {
                this.m_pLayout["pDocumentTypeTitle"].m_bVisible = true;
                this.m_pLayout["pDocumentType[0]"].m_bVisible = true;
                this.m_pLayout["pDocumentType[1]"].m_bVisible = true;
            }

            // ------------------
            // Period switch type
            // ------------------

            if (this.m_bPeriod)
            {
                this.m_pPeriod.BackColor = Color.Blue;
                this.m_pPeriod.ForeColor = Color.White;

                this.m_pLayout["pPreviousDay"].m_bVisible = false;
                this.m_pLayout["pToday"].m_bVisible = false;
                this.m_pLayout["pSelectDate"].m_bVisible = false;
                this.m_pLayout["pNextDay"].m_bVisible = false;
                this.m_pLayout["pSelectFromDate"].m_bVisible = true;
                this.m_pLayout["pSelectToDate"].m_bVisible = true;

                this.InitializeDates();
            }
            else
            {
                this.m_pPeriod.BackColor = Color.DarkBlue;
                this.m_pPeriod.ForeColor = Color.White;

                this.m_pLayout["pPreviousDay"].m_bVisible = true;
                this.m_pLayout["pToday"].m_bVisible = true;
                this.m_pLayout["pSelectDate"].m_bVisible = true;
                this.m_pLayout["pNextDay"].m_bVisible = true;
                this.m_pLayout["pSelectFromDate"].m_bVisible = false;
                this.m_pLayout["pSelectToDate"].m_bVisible = false;

                this.InitializeDates();
            }

            // The summary button is visible exactly when m_bDisplaySubmit is false.
            bool bValue = true;
            if (this.m_bDisplaySubmit)
            {
                bValue = false;
            }
            this.m_pLayout["pPeriodPreview"].m_bVisible = bValue;

            // --------------
            // Memory garbage
            // --------------

            decimal iMemoryBefore = new decimal(GC.GetTotalMemory(true));
            CDebug.Debug("GC: Collected garbage. Current total memory usage is " + (iMemoryBefore / 1024 / 1024).ToString("F4", new CultureInfo("en-US")) + " MB.");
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
    /// Writes the three date button texts. Day and month are not zero-padded, so day 5 of month 3
    /// is shown as "5.3." followed by the year.
    /// </summary>
    public void InitializeDates()
    {
        try
        {
            this.m_pSelectFromDate.Text = "od" + " " + this.m_pFromDate.Day + "." + this.m_pFromDate.Month + "." + this.m_pFromDate.Year;
            this.m_pSelectToDate.Text = "do" + " " + this.m_pToDate.Day + "." + this.m_pToDate.Month + "." + this.m_pToDate.Year;

            String sValue = null;
            // Each DayOfWeek value matches exactly one of these seven checks, so sValue always
            // holds a weekday abbreviation before the date is appended.
            if (this.m_pCurrentDate.DayOfWeek == DayOfWeek.Monday)
            {
                sValue = "Pon";
            }
            if (this.m_pCurrentDate.DayOfWeek == DayOfWeek.Tuesday)
            {
                sValue = "Tor";
            }
            if (this.m_pCurrentDate.DayOfWeek == DayOfWeek.Wednesday)
            {
                sValue = "Sre";
            }
            if (this.m_pCurrentDate.DayOfWeek == DayOfWeek.Thursday)
            {
                sValue = "Čet";
            }
            if (this.m_pCurrentDate.DayOfWeek == DayOfWeek.Friday)
            {
                sValue = "Pet";
            }
            if (this.m_pCurrentDate.DayOfWeek == DayOfWeek.Saturday)
            {
                sValue = "Sob";
            }
            if (this.m_pCurrentDate.DayOfWeek == DayOfWeek.Sunday)
            {
                sValue = "Ned";
            }
            sValue = sValue + " " + this.m_pCurrentDate.Day + "." + this.m_pCurrentDate.Month + "." + this.m_pCurrentDate.Year;

            this.m_pSelectDate.Text = sValue;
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
    /// Returns right away. PrintMainLoop runs on a new thread and receives the boxed type wrapped
    /// in a one-element object array.
    /// </summary>
    public void Print(ValueType iType)
    {
        try
        {
            Thread pThread = new Thread(new ParameterizedThreadStart(this.PrintMainLoop));
            pThread.Name = "CPageDocuments::PrintMainLoop";
            pThread.Start(new object[] { iType });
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
    /// Opens the print preview with the text at index 0. Anything other than a StringBuilder there
    /// returns false, but only after the progress window has been hidden.
    /// </summary>
    public bool Print_Preview(object[] aArguments)
    {
        try
        {
            CWndProgress.Hide();

            StringBuilder pOutput = aArguments[0] as StringBuilder;
            if (pOutput == null)
            {
                return false;
            }

            // The preview is reset before its fields are set, and its return page is this page, so
            // closing the preview comes back to the document list.
            CPagePrintPreview.Instance.Reset();
            CPagePrintPreview.Instance.m_pPrinter = CMobile.m_pPrinter;
            CPagePrintPreview.Instance.m_pOutput = pOutput;
            CPagePrintPreview.Instance.m_pReturnPage = CPageDocuments.Instance;

            CWndMobile.SelectPage(CPagePrintPreview.Instance);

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
    /// Clears the caller-specific settings before the page is reused: no preset document types, day
    /// mode, no submit mode and no return target. Dates, checkbox states and loaded data are left
    /// as they are.
    /// </summary>
    public void Reset()
    {
        try
        {
            this.m_aDocumentTypes = null;
            this.m_iDocumentType = null;
            this.m_pDate = null;
            this.m_bPeriod = false;
            this.m_bDisplaySubmit = false;
            this.m_pReturnPage = null;
            this.m_pDocumentInfo = null;
            this.m_pReturnPage = null;
            this.m_aReturnFunctionArguments = null;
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
    /// Starts a reload. The progress window is shown first, the page is registered with CWndMobile,
    /// and the grid is detached from its old adapter and table, so no stale rows show while
    /// InitializeDocumentsMainLoop runs on its own thread.
    /// </summary>
    public void InitializeDocuments()
    {
        try
        {
            CWndProgress.SetDescription("Poteka nalaganje podatkov.");
            CWndProgress.Show();

            // Uses Instance rather than this; both refer to the same object once construction has
            // finished.
            CWndMobile.AddPage(CPageDocuments.Instance);

            this.m_pDataGrid.SetAdapter(null);
            this.m_pDataGridAdapter = null;
            this.m_pDataTable = null;

            // Long work.
            Thread pThread = new Thread(new ThreadStart(this.InitializeDocumentsMainLoop));
            pThread.Name = "CPageDocuments::InitializeDocumentsMainLoop";
            pThread.Start();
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
    /// Binds whatever InitializeDocumentsMainLoop stored in m_pDataTable, so it must run only after
    /// that table has been assigned.
    /// </summary>
    public void InitializeDocuments_Completed()
    {
        try
        {
            // ---------
            // Datagrid
            // ---------
            this.InitializeDates();

            // A new adapter is created for each load rather than reused, because the table object
            // is replaced on every reload.
            this.m_pDataGridAdapter = new System.Windows.Forms.DataGridAdapter(this.m_pDataGrid, this.m_pDataTable);
            this.m_pDataGrid.SetAdapter(this.m_pDataGridAdapter);

            this.m_pDataGrid.Refresh();

            // Counts rows through DefaultView, so only visible rows count. The first row is
            // selected only when at least one exists; an empty result leaves nothing selected.
            if (this.m_pDataTable.DefaultView.Count > 0)
            {
                this.m_pDataGrid.SelectRow(0);
            }

            // --------------
            // Memory garbage
            // --------------

            decimal iMemoryBefore = new decimal(GC.GetTotalMemory(true));
            CDebug.Debug("GC: Collected garbage. Current total memory usage is " + (iMemoryBefore / 1024 / 1024).ToString("F4", new CultureInfo("en-US")) + " MB.");

            // The progress window shown by InitializeDocuments is hidden only at the end of this
            // successful path.
            CWndProgress.Hide();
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
    /// ReturnFunction handler that ignores bPrinted. It empties the grid, then passes the
    /// TDocumentInfo from index 0 to the cashier page's ImportCashier with false. It returns true
    /// once that call returns, without checking its result.
    /// </summary>
    public bool ImportCashier(bool bPrinted, object[] aArguments)
    {
        try
        {
            this.m_pDataGrid.SetAdapter(null);
            this.m_pDataGridAdapter = null;
            this.m_pDataTable = null;
            this.m_pDataGrid.Refresh();

            CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;
            CPageCashier.Instance.ImportCashier(false, new object[] { pDocumentInfo });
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
    /// Same pattern as ImportCashier, but it hands the document to the static
    /// CPageCashier.CopyDocument.
    /// </summary>
    public bool CopyDocument(bool bPrinted, object[] aArguments)
    {
        try
        {
            this.m_pDataGrid.SetAdapter(null);
            this.m_pDataGridAdapter = null;
            this.m_pDataTable = null;
            this.m_pDataGrid.Refresh();

            CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;
            CPageCashier.CopyDocument(false, new object[] { pDocumentInfo });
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
    /// After a print, raises the document's copy counter, but only when the print happened and the
    /// indexed type is a sales invoice, a credit note to a customer or a POS trade. Other types, or
    /// bPrinted false, return true with no change.
    /// </summary>
    public bool PrintDocument_Completed(bool bPrinted, object[] aArguments)
    {
        try
        {
            if (bPrinted)
            {
                CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;
                // The index row is looked up by the computer and sequence pair stored in the
                // document info.
                CIndex.TIndexRow pIndexRow = CIndex.GetIndexRow(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence);
                if (pIndexRow.m_iType == (int)CCollection.DocumentType.SalesInvoice || pIndexRow.m_iType == (int)CCollection.DocumentType.CreditNoteToCustomer || pIndexRow.m_iType == (int)CCollection.DocumentType.POSTrade)
                {
                    CFunctions.IncrementCopy(pDocumentInfo);
                }
            }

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
    /// Flips between day and period mode. InitializeScreen runs first, so the right date buttons
    /// and texts are visible before the list reloads for the new range.
    /// </summary>
    public void SwitchPeriod()
    {
        try
        {
            bool bValue = false;
            if (!this.m_bPeriod)
            {
                bValue = true;
            }
            this.m_bPeriod = bValue;

            this.InitializeScreen();
            this.InitializeDocuments();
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
    #region Events

    /// <summary>
    /// Reflows the filter checkboxes whenever the page size changes.
    /// </summary>
    public void OnResize(object a, EventArgs e)
    {
        try
        {
            this.InitializeScreen();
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
    /// Raised through the static CWndMobile event subscribed in the constructor; it re-runs the
    /// same layout pass as a resize.
    /// </summary>
    public void OnPageAfterVisible(object pSender, EventArgs e)
    {
        try
        {
            this.InitializeScreen();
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
    /// Tells the checkboxes apart by reference. The matching one saves its Checked value as a
    /// bDisplay… attribute under Options/PageDocuments, writes the options out, and reloads the
    /// list, so every toggle costs a save and a full reload. A sender that is none of the seven
    /// checkboxes does nothing.
    /// </summary>
    public void OnValueChanged(object a, EventArgs e)
    {
        try
        {
            if (a == (object)this.m_pDocumentTypeReceipt)
            {
                COptions.m_pOptions["Options"]["PageDocuments"].SetAttribute("bDisplayReceipt", CXml.ObjToXml(this.m_pDocumentTypeReceipt.Checked));
                COptions.SaveOptions();
                this.InitializeDocuments();
            }
            else if (a == (object)this.m_pDocumentTypePackingList)
            {
                COptions.m_pOptions["Options"]["PageDocuments"].SetAttribute("bDisplayPackingList", CXml.ObjToXml(this.m_pDocumentTypePackingList.Checked));
                COptions.SaveOptions();
                this.InitializeDocuments();
            }
            else if (a == (object)this.m_pDocumentTypeComissionPackingList)
            {
                COptions.m_pOptions["Options"]["PageDocuments"].SetAttribute("bDisplayComissionPackingList", CXml.ObjToXml(this.m_pDocumentTypeComissionPackingList.Checked));
                COptions.SaveOptions();
                this.InitializeDocuments();
            }
            else if (a == (object)this.m_pDocumentTypeOrder)
            {
                COptions.m_pOptions["Options"]["PageDocuments"].SetAttribute("bDisplayOrder", CXml.ObjToXml(this.m_pDocumentTypeOrder.Checked));
                COptions.SaveOptions();
                this.InitializeDocuments();
            }
            else if (a == (object)this.m_pDocumentTypeGiveBack)
            {
                COptions.m_pOptions["Options"]["PageDocuments"].SetAttribute("bDisplayGiveBack", CXml.ObjToXml(this.m_pDocumentTypeGiveBack.Checked));
                COptions.SaveOptions();
                this.InitializeDocuments();
            }
            else if (a == (object)this.m_pDocumentTypePayIn)
            {
                COptions.m_pOptions["Options"]["PageDocuments"].SetAttribute("bDisplayPayIn", CXml.ObjToXml(this.m_pDocumentTypePayIn.Checked));
                COptions.SaveOptions();
                this.InitializeDocuments();
            }
            else if (a == (object)this.m_pDocumentTypeFinalize)
            {
                COptions.m_pOptions["Options"]["PageDocuments"].SetAttribute("bDisplayFinalize", CXml.ObjToXml(this.m_pDocumentTypeFinalize.Checked));
                COptions.SaveOptions();
                this.InitializeDocuments();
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
}
