/*
 * Runs the screen where the user builds an inventory or stock-shift document, shown as a grid of
 * items backed by m_pDataTable. Barcodes come in two ways: from the scanner, through
 * ProcessScanner, then the UI thread, then ProcessBarcode; or typed into the shared CPageInput
 * singleton, which returns to SetBarcode. Both paths hand a new TItem to AddRow. Amounts and
 * titles are also asked for through CPageInput, whose return function and argument array carry
 * each answer back to a method here. m_pSettings is the shared "document open" state: while it is
 * null, InitializeScreen hides the editing controls, and the save, delete and write-barcode
 * actions refuse to run. ReloadRegistry reads the encrypted item registry files into CMobile's XML
 * item and barcode indexes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using QuareTra;
using Object = System.Object;
using Constants = Microsoft.VisualBasic.Constants;

internal partial class CPageInventory : CPage
{
  /// <summary>
  /// Set by the first constructor that runs. Any later constructor returns at once, so Instance
  /// always hands out that first page.
  /// </summary>
  public static CPageInventory m_pInstance;
  public CPanel m_pLayout;
  public CDataGrid m_pDataGrid;
  public CTouchScreen m_pTouchMenu;
  /// <summary>
  /// Rows behind the grid. Nearly every column is made ReadOnly in the constructor, so code that
  /// edits a cell must lift ReadOnly first, as SetTitle does.
  /// </summary>
  public DataTable m_pDataTable;
  public CTextBox m_pInput;
  public DataGridAdapter m_pDataGridAdapter;
  public CButton m_pDelete;
  public CButton m_pCancel;
  public CButton m_pScanBarcode;
  /// <summary>
  /// Ticks once a second; OnTick redraws the clock button from it.
  /// </summary>
  public System.Windows.Forms.Timer m_pDateTimeTimer;
  /// <summary>
  /// Cached the first time the page becomes visible, so AddDelegate is passed the same delegate
  /// instance on every later showing.
  /// </summary>
  public CScanner.ScannerDelegate m_pScannerDelegate;
  public CButton m_pUser;
  public CButton m_pDateTime;
  public CButton m_pWriteBarcode;
  public CButton m_pSearchItem;
  public CButton m_pFile;
  /// <summary>
  /// Shares OnTick with the clock timer; OnTick tells the two apart by sender. Restarted on each
  /// change to the input box, so the box is emptied 300 ms after the last change.
  /// </summary>
  public System.Windows.Forms.Timer m_pInputClearTimer;
  public CButton m_pMenu;
  public CButton m_pInventoryTitle;
  /// <summary>
  /// Null means no document is open. Most actions check it first, and Close refuses to leave while
  /// it is set.
  /// </summary>
  public CPageInventory.TSettings m_pSettings;
  public DataGridColumn m_pColumnBarcode;
  public Mutex m_pSaveInventoryMutex;
  public ArrayAdapter<Object> m_pArrayAdapter;
  public AlertDialog m_pAlertDialog;
  public CPageInventory.TItem m_pTempItem;
  public bool m_bTempLastRow;
  public bool m_bTempRefreshDataGrid;

  /// <summary>
  /// Wires the page to global events, builds the layout from table markup, fills each cell with its
  /// control, and defines the grid and data columns. Any exception is reported through CDebug
  /// instead of being thrown to the caller.
  /// </summary>
  public CPageInventory()
  {
    #region Debug

    try
    {

      #endregion

      // A second construction stops here, so the global event handlers are only ever wired to the
      // first page.
      if (m_pInstance != null) return;
      m_pInstance = this;

      m_pSaveInventoryMutex = new Mutex();

      // Both handlers are static events, so they fire for every page; OnPageAfterVisible filters
      // on its sender.
      CMobile.Instance.AfterLoadSettings += OnAfterLoadSettings;
      CWndMobile.PageAfterVisible += OnPageAfterVisible;

      #region Layout

      // Each id in this markup is the key m_pLayout["id"] uses later to place a control, so a
      // renamed id must also be renamed below. The input row starts 0 px high and pScanBarcode
      // starts hidden; InitializeScreen sets their visibility from m_pSettings.
      StringBuilder pBuilder = new StringBuilder();
      pBuilder.Append
      (
        "<table>" +
        "<tr height=\"22px\">" +
        "<td width=\"50%\">" +
        "<table>" +
        "<tr height=\"11px\">" +
        "<td width=\"*\" id=\"pInventoryTitle\"></td>" +
        "</tr>" +
        "<tr height=\"11px\">" +
        "<td width=\"*\" id=\"pDateTime\"></td>" +
        "</tr>" +
        "</table>" +
        "</td>" +
        "<td width=\"*\">" +
        "<table>" +
        "<tr height=\"11px\">" +
        "<td width=\"*\" id=\"pUser\"></td>" +
        "</tr>" +
        "<tr height=\"11px\">" +
        "<td width=\"*\" id=\"pFile\"></td>" +
        "</tr>" +
        "</table>" +
        "</td>" +
        "</tr>" +

        "<tr height=\"26px\" bgcolor=\"#ADADAD\">" +
        "<td width=\"75px\" style=\"font-size: 11px\" id=\"pBarcodeContainer\">" +
        "Barkoda" +
        "</td>" +
        "<td width=\"*\" style=\"font-size: 11px\">" +
        "Naziv" +
        "</td>" +
        "<td width=\"50px\" style=\"font-size: 11px\">" +
        "Količina"+"\r\n"+ "v KOS" +"</td>" +
        "<td width=\"50px\" style=\"font-size: 11px\">" +
        "Prerač."+"\r\n"+ "kol." +"</td>" +
        "</tr>" +

        "<tr height=\"35%\" id=\"pCashierContainer\">" +
        "<td width=\"*\" id=\"pCashier\">" +
        "</td>" +
        "</tr>" +

        "<tr height=\"0px\" id=\"pInputContainer\">" +

        "<td width=\"2px\" bgcolor=\"#808080\">" +
        "</td>" +
        "<td width=\"50px\" bgcolor=\"white\" valign=\"middle\" style=\"font-size: 9px; padding-left: 2px\">" +
        "Barkoda:" +
        "</td>" +
        "<td width=\"162px\" id=\"pInput\" bgcolor=\"#808080\"" +
        ">" +
        "</td>" +
        "<td width=\"*\" bgcolor=\"#808080\">" +
        "</td>" +
        "</tr>" +

        "<tr height=\"*\" id=\"pTouchMenuContainer\">" +
        "<td width=\"*\" id=\"pTouchMenu\">" +
        "</td>" +
        "</tr>" +

        "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\">" +
        "</tr>" +

        "<tr height=\"" + "42" + "px\" bgcolor=\"" + "#606060" + "\">" +
        "<td width=\"20%\" style=\"max-width: 80px\" id=\"pMenu\">" +
        "</td>" +
        "<td width=\"20%\" style=\"max-width: 80px\" id=\"pWriteBarcode\">" +
        "</td>" +
        "<td width=\"20%\" style=\"max-width: 80px\" id=\"pSearchItem\">" +
        "</td>" +
        "<td width=\"20%\" style=\"max-width: 80px; display: none\" id=\"pScanBarcode\">" +
        "</td>" +
        "<td width=\"20%\" style=\"max-width: 80px\" id=\"pDelete\">" +
        "</td>" +
        "</tr>" +

        "</table>"
      );

      #region Panel

      // Initialize parses the markup; only after that do the id indexers below find their cells.
      m_pLayout = new CPanel();
      m_pLayout.Initialize(pBuilder.ToString());
      Controls.Add(m_pLayout);

      #region Menu

      {
        m_pMenu = new CButton();
        m_pMenu.Text = "Meni";
        CMobile.ButtonStyle(m_pMenu, CMobile.ButtonType.Function);
        // Every header and function button shares the OnSubmit handler, which tells them apart by
        // comparing the sender with these fields.
        m_pLayout["pMenu"].Controls.Add(m_pMenu);
        m_pMenu.Submit += OnSubmit;
      }

      #endregion

      #region Menu Items

      #region Title

      {
        // Title, clock, user and file are flat buttons with no border and no gradient, styled to
        // look like labels on the dark blue header.
        m_pInventoryTitle = new CButton();
        m_pLayout["pInventoryTitle"].Controls.Add(m_pInventoryTitle);
        m_pInventoryTitle.Submit += OnSubmit;
        m_pInventoryTitle.Font = new Font("Arial", 8, FontStyle.Regular);
        m_pInventoryTitle.BackColor = CColorTranslator.FromHtml("#000080");
        m_pInventoryTitle.ForeColor = Color.White;
        m_pInventoryTitle.m_iBorderSize = 0;
        m_pInventoryTitle.m_iStyle = CButton.Style.Default;
        m_pInventoryTitle.m_bDisableGradient = true;
        m_pInventoryTitle.Text = "";
      }

      #endregion

      #endregion

      #region Touch Menu

      {
        // The CKey type passed here picks the kind of keys the touch screen builds.
        m_pTouchMenu = new CTouchScreen(0, 0, typeof(CTouchMenu.CKey));
        m_pTouchMenu.Submit += OnSubmit;
        m_pLayout["pTouchMenu"].Controls.Add(m_pTouchMenu);
      }

      #endregion

      #region Input

      {
        // A string text box. LostFocus pulls the focus back, ValueChanged restarts the clear
        // timer, and a key listener is attached to its Android EditText.
        m_pInput = new CTextBox(typeof(String));
        m_pInput.LostFocus += OnLostFocus;
        m_pInput.ValueChanged += OnValueChanged;
        m_pInput.m_pEditText.SetOnKeyListener(new CPageInventoryOnKeyListener());
        m_pLayout["pInput"].Controls.Add(m_pInput);
      }

      #endregion

      #region Input Clear Timer

      // Starts disabled; only OnValueChanged switches it on.
      m_pInputClearTimer = new System.Windows.Forms.Timer();
      m_pInputClearTimer.Tick += OnTick;
      m_pInputClearTimer.Interval = 300;
      m_pInputClearTimer.Enabled = false;

      #endregion

      #region Clock

      {
        m_pDateTime = new CButton();
        m_pLayout["pDateTime"].Controls.Add(m_pDateTime);
        m_pDateTime.Submit += OnSubmit;
        m_pDateTime.Font = new Font("Arial", 8, FontStyle.Regular);
        m_pDateTime.BackColor = CColorTranslator.FromHtml("#000080");
        m_pDateTime.ForeColor = Color.White;
        m_pDateTime.m_iBorderSize = 0;
        m_pDateTime.m_iStyle = CButton.Style.Default;
        m_pDateTime.m_bDisableGradient = true;
      }

      #endregion

      #region User

      {
        m_pUser = new CButton();
        m_pLayout["pUser"].Controls.Add(m_pUser);
        m_pUser.Submit += OnSubmit;
        m_pUser.m_pHorizontalAlignment = StringAlignment.Far;
        m_pUser.Font = new Font("Arial", 8, FontStyle.Regular);
        m_pUser.BackColor = CColorTranslator.FromHtml("#000080");
        m_pUser.ForeColor = Color.White;
        m_pUser.m_iBorderSize = 0;
        m_pUser.m_iStyle = CButton.Style.Default;
        m_pUser.m_bDisableGradient = true;
      }

      #endregion

      #region File

      {
        m_pFile = new CButton();
        m_pLayout["pFile"].Controls.Add(m_pFile);
        m_pFile.Submit += OnSubmit;
        m_pFile.m_pHorizontalAlignment = StringAlignment.Far;
        m_pFile.Font = new Font("Arial", 8, FontStyle.Bold);
        m_pFile.BackColor = CColorTranslator.FromHtml("#000080");
        m_pFile.ForeColor = Color.White;
        m_pFile.m_iBorderSize = 0;
        m_pFile.m_iStyle = CButton.Style.Default;
        m_pFile.m_bDisableGradient = true;
        m_pFile.Text = "";

      }

      #endregion

      #region Write Barcode

      {
        m_pWriteBarcode = new CButton();
        m_pWriteBarcode.Text = "Vpiši barkodo ali šifro";
        m_pWriteBarcode.BackColor = CColorTranslator.FromHtml("#16D535");
        m_pWriteBarcode.ForeColor = Color.Black;
        m_pWriteBarcode.Submit += OnSubmit;
        m_pWriteBarcode.Font = new Font("Arial", 9, FontStyle.Regular);
        m_pLayout["pWriteBarcode"].Controls.Add(m_pWriteBarcode);
      }

      #endregion

      #region Search Item

      { 
        m_pSearchItem = new CButton();
        m_pSearchItem.Text = "Išči artikel";
        m_pSearchItem.BackColor = CColorTranslator.FromHtml("#16D535");
        m_pSearchItem.ForeColor = Color.Black;
        m_pSearchItem.Submit += OnSubmit;
        m_pSearchItem.Font = new Font("Arial", 9, FontStyle.Regular);
        m_pLayout["pSearchItem"].Controls.Add(m_pSearchItem);
      }

      #endregion

      #region Delete

      {
        m_pDelete = new CButton();
        m_pDelete.Text = "Briši artikel";
        m_pDelete.BackColor = CColorTranslator.FromHtml("#FF0000");
        m_pDelete.ForeColor = Color.White;
        m_pDelete.Submit += OnSubmit;
        m_pDelete.Font = new Font("Arial", 9, FontStyle.Regular);
        m_pLayout["pDelete"].Controls.Add(m_pDelete);
      }

      #endregion

      #region Scan Barcode

      {
        m_pScanBarcode = new CButton();
        m_pScanBarcode.Text = "Skeniraj barkodo";
        m_pScanBarcode.BackColor = CColorTranslator.FromHtml("#16D535");
        m_pScanBarcode.ForeColor = Color.Black;
        m_pScanBarcode.Submit += OnSubmit;
        m_pScanBarcode.Font = new Font("Arial", 9, FontStyle.Regular);
        m_pLayout["pScanBarcode"].Controls.Add(m_pScanBarcode);
      }

      #endregion

      #region Date Time Timer

      // Enabled at once, so the clock starts updating as soon as the page exists.
      m_pDateTimeTimer = new System.Windows.Forms.Timer();
      m_pDateTimeTimer.Tick += OnTick;
      m_pDateTimeTimer.Interval = 1000; // 1s
      m_pDateTimeTimer.Enabled = true;

      #endregion

      #endregion

      #region Content

      #region Data Grid

      {
        m_pDataTable = new DataTable();
        m_pDataGrid = new CDataGrid();
        // Row height scales with the device factor; for example, a factor of 1.5 gives 45 px rows.
        m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
        m_pDataGrid.CellClick += OnCellClick;
        m_pDataGrid.CellDoubleClick += OnCellDoubleClick;
        m_pLayout["pCashier"].Controls.Add(m_pDataGrid);

        m_pDataGrid.m_pListView.ScrollbarFadingEnabled = false;
        
        CDataGridColumn pColumn;

        // Each grid column's MappingName must match the name of a data column added below. The
        // grid shows four columns (sBarcode, sTitle, iAmount, sAmountCalculated); the other data
        // columns are Hidden and only carry values.
        pColumn = new CDataGridColumn();
        pColumn.HeaderText = "Barkoda";
        pColumn.MappingName = "sBarcode";
        pColumn.Width = (int)(CMobile.m_iSizeFactor * 75);
        m_pDataGrid.AddColumn(pColumn);
        m_pColumnBarcode = pColumn;

        DataColumn pDataColumn;

        pDataColumn = m_pDataTable.Columns.Add("sBarcode", typeof(String));
        pDataColumn.ReadOnly = true;

        pDataColumn = m_pDataTable.Columns.Add("sCipher", typeof(String));
        pDataColumn.ReadOnly = true;
        // Hidden keeps the cipher out of the grid, but it stays in the row.
        pDataColumn.ColumnMapping = MappingType.Hidden;

        pColumn = new CDataGridColumn();
        pColumn.HeaderText = "Naziv";
        pColumn.MappingName = "sTitle";
        // m_bFill lets the title column take the width left over by the fixed-width columns.
        pColumn.m_bFill = true;
        m_pDataGrid.AddColumn(pColumn);

        pDataColumn = m_pDataTable.Columns.Add("sTitle", typeof(String));
        pDataColumn.ReadOnly = true;

        pColumn = new CDataGridColumn();
        pColumn.HeaderText = "Količina v KOS";
        pColumn.MappingName = "iAmount";
        pColumn.Width = (int)(CMobile.m_iSizeFactor * 50);
        pColumn.BackgroundColor = CColorTranslator.FromHtml("#E0E0E0");
        pColumn.SelectionBackgroundColor = CColorTranslator.FromHtml("#E0E0E0");
        pColumn.ForegroundColor = Color.Black;
        pColumn.SelectionForegroundColor = Color.Black;
        // Up to four decimals, with a Slovenian decimal comma. For example, 2.5 shows as "2,5", 3
        // as "3", and 1.23454 as "1,2345".
        pColumn.Format = "0.####";
        pColumn.FormatInfo = new CultureInfo("sl-SI");
        pColumn.TextAlign = ContentAlignment.TopLeft;
        m_pDataGrid.AddColumn(pColumn);

        // The amount is decimal so that fractions from scales and typed decimal amounts fit.
        pDataColumn = m_pDataTable.Columns.Add("iAmount", typeof(decimal));
        pDataColumn.ReadOnly = true;

        pDataColumn = m_pDataTable.Columns.Add("iAmountCalculated", typeof(decimal));
        pDataColumn.ReadOnly = true;
        pDataColumn.ColumnMapping = MappingType.Hidden;

        pDataColumn = m_pDataTable.Columns.Add("sUnit", typeof(string));
        pDataColumn.ReadOnly = true;
        pDataColumn.ColumnMapping = MappingType.Hidden;

        pColumn = new CDataGridColumn();
        pColumn.HeaderText = "Prerač. kol.";
        pColumn.MappingName = "sAmountCalculated";
        pColumn.Width = (int)(CMobile.m_iSizeFactor * 50);
        m_pDataGrid.AddColumn(pColumn);

        // Unlike iAmount, the converted quantity is stored as display text.
        pDataColumn = m_pDataTable.Columns.Add("sAmountCalculated", typeof(String));
        pDataColumn.ReadOnly = true;

        pDataColumn = m_pDataTable.Columns.Add("iCapacity", typeof(decimal));
        pDataColumn.ReadOnly = true;
        pDataColumn.ColumnMapping = MappingType.Hidden;

        pDataColumn = m_pDataTable.Columns.Add("sUserTitle", typeof(string));
        pDataColumn.ReadOnly = true;
        pDataColumn.ColumnMapping = MappingType.Hidden;

        pDataColumn = m_pDataTable.Columns.Add("iAmountBalanced", typeof(decimal));
        pDataColumn.ReadOnly = true;
        pDataColumn.ColumnMapping = MappingType.Hidden;

        pDataColumn = m_pDataTable.Columns.Add("iWeightBrutto", typeof(int));
        pDataColumn.ReadOnly = true;
        pDataColumn.ColumnMapping = MappingType.Hidden;

        pDataColumn = m_pDataTable.Columns.Add("iWeightTare", typeof(int));
        pDataColumn.ReadOnly = true;
        pDataColumn.ColumnMapping = MappingType.Hidden;

        pDataColumn = m_pDataTable.Columns.Add("bCustomTitle", typeof(Boolean));
        pDataColumn.ReadOnly = true;
        pDataColumn.ColumnMapping = MappingType.Hidden;

        // The adapter reads rows from m_pDataTable. After a row changes, the code here calls
        // m_pDataGrid.Refresh.
        m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
        m_pDataGrid.SetAdapter(m_pDataGridAdapter);
      }

      #endregion

      #endregion

      #region Initialize

      // Also called again from OnAfterLoadSettings whenever settings are reloaded.
      InitializeColumns();
      #endregion

      #endregion

      #region Debug

    }
    catch (Exception pException)
    {
      // Every catch in this page builds the same report: the exception message, its stack trace,
      // then the current environment stack. It logs, writes, mails and shows that report, and the
      // method then returns normally.
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public static CPageInventory Instance
  {
    
    get
    {
      #region Debug

      try
      {

        #endregion

        // The constructor stores itself in m_pInstance, so this only runs the first time; if the
        // constructor failed, the value may still be null.
        if (m_pInstance == null) m_pInstance = new CPageInventory();

        #region Debug
      }
      catch (Exception pException)
      {
        String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }

      #endregion

      return m_pInstance;
    }
  }
  /// <summary>
  /// Selects the last row of the table; with an empty table the index is -1 and nothing is
  /// selected.
  /// </summary>
  public void LastRow()
  {
    #region Debug

    try
    {

      #endregion

      Int32 iSelectedRow = m_pDataTable.Rows.Count - 1;
      if (iSelectedRow < 0) return;
      m_pDataGrid.SelectRow(iSelectedRow);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Sets up CPageInput to ask for an amount and opens it; the answer goes to
  /// AddRow_AskAmount_InputResult. For AmountInPCS with both brutto and tare known, an empty answer
  /// is allowed and an extra submit-and-weight action goes to
  /// AddRow_AskAmount_InputResultAndWeight. For Weight, the prompt names kg, or the item's own unit
  /// when that is "g" in any case.
  /// </summary>
  public void AddRow_AskAmount_DisplayInput(CPageInventory.TItem pItem, bool bLastRow, bool bRefreshDataGrid, bool bDecrementAdditionalWeight, CPageInventory.AskAmountType iAskAmountType)
  {
    #region Debug

    try
    {

      #endregion

      string sTitle = pItem.m_sTitle;
      // A missing or empty title is shown as "NEZNAN" in the prompt only; pItem.m_sTitle itself is
      // not changed.
      if(sTitle == null || sTitle.Equals("")) sTitle = "NEZNAN";

      // Reset comes first, then every field this prompt needs is set on the shared singleton.
      CPageInput.Instance.Reset();
      CPageInput.Instance.m_pType = typeof(Decimal);
      CPageInput.Instance.m_pValue = null;

      if (iAskAmountType == AskAmountType.AmountInPCS)
      {
        if (pItem.m_iWeightBrutto != null && pItem.m_iWeightTare != null)
        {
          CPageInput.Instance.m_sDescription = "Artikel: " + sTitle + "\r\n" +
                                               "Vpišite število celih artiklov v KOS";
          CPageInput.Instance.m_bSubmitAndWeightVisible = true;
          CPageInput.Instance.m_bAllowNull = true;
          CPageInput.Instance.m_pReturnFunctionSubmitAndWeight = AddRow_AskAmount_InputResultAndWeight;
         
        }
        else CPageInput.Instance.m_sDescription = "Artikel: " + sTitle + "\r\n" +
                                            "Vpišite količino v KOS";

      }
      else
      {
        // An AskAmountType other than the two members sets no description here.
        if(iAskAmountType == AskAmountType.Weight)
        {
          string sUnit = "kg";
          // For example, m_sUnit "G" lowers to "g" and matches, so the prompt shows "G" exactly as
          // stored; "kg" or "l" leave the text at "kg".
          if (pItem.m_sUnit.ToLower() == "g") sUnit = pItem.m_sUnit;
          CPageInput.Instance.m_sDescription = "Artikel: " + sTitle + "\r\n" +
                                              "Vpišite količino v " + sUnit;
        }
      }

      CPageInput.Instance.m_pReturnFunction = AddRow_AskAmount_InputResult;
      // AddRow_AskAmount_InputResult reads these back by position, so this order (item, last row,
      // refresh, decrement weight, ask type) must stay the same on both sides.
      CPageInput.Instance.m_aArguments = new Object[]{pItem, bLastRow, bRefreshDataGrid, bDecrementAdditionalWeight, iAskAmountType};
      CWndMobile.SelectPage(CPageInput.Instance);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Turns a scale reading into a fraction of one item and finishes the row. KG readings are
  /// multiplied by 1000, then tare and (if asked) additional weight are subtracted. The result is
  /// checked against a 0.02 tolerance and divided by the net item weight. For example: 0.380 kg,
  /// tare 30, brutto 730 gives 380 - 30 = 350, and 350 / (730 - 30) = 0.5.
  /// </summary>
  public void AddRow_Balance_CalculateFromAmountBalanced(CPageInventory.TItem pItem, bool bLastRow, bool bRefreshDataGrid, bool bDecrementAdditionalWeight)
  {
    const int ZERO = 0;
    const int ONE = 1;

    #region Debug

    try
    {

      #endregion

      // Both the reading and its unit are needed; without either, a generic error is shown and no
      // row is added.
      if (pItem.m_iAmountBalanced == null || pItem.m_iAmountBalancedUnit == null)
      {
        CDebug.Show("Neznana sistemska napaka.", CDebug.Error);
        return;
      }

      decimal iBalanceAmount, iWeightTare, iAmountCalculated, iAdditionalWeight, iBalanceNotOkMinAmount;

      iBalanceAmount = (decimal)pItem.m_iAmountBalanced;

      // Only KG is scaled; any other unit value is used as read.
      if ((BalanceUnit)pItem.m_iAmountBalancedUnit == BalanceUnit.KG)
      {
        const int c_iKg = 1000;
        iBalanceAmount = iBalanceAmount * c_iKg;
      }

      if (pItem.m_iWeightTare != null)
      {
        iWeightTare = (int)pItem.m_iWeightTare;
        iBalanceAmount = iBalanceAmount - iWeightTare;
      }

      if (bDecrementAdditionalWeight && pItem.m_iAdditionalWeight != null)
      {
        iAdditionalWeight = (int)pItem.m_iAdditionalWeight;
        iBalanceAmount = iBalanceAmount - iAdditionalWeight;
      }

      // The same 0.02 margin is used below zero here, on the value before division, and above one
      // later, on the fraction.
      iBalanceNotOkMinAmount = 0.02m;

      if (iBalanceAmount < ZERO) // Primer: -0.001
      {
        if (iBalanceAmount < ZERO - iBalanceNotOkMinAmount) // Primer: -1.001
        {
          CDebug.Show("Tehnica pred postavitvijo artikla nanjo ni imela tare na 0.", CDebug.Error);
          return;
        }
        else iBalanceAmount = ZERO;
      }

      // Zero, or a small negative value clamped to zero, is refused. The message depends on
      // whether a tare is defined for the item.
      if (iBalanceAmount == ZERO)
      {
        if (pItem.m_iWeightTare != null)
        {
          CDebug.Show("Na tehtnici je prazna embalaža.", CDebug.Error);
        }
        else
        {
          CDebug.Show("Tehtnica je prazna.", CDebug.Error);
        }

        return;
      }

      // Without both brutto and tare there is no net item weight, so the value is not divided.
      if (pItem.m_iWeightBrutto != null && pItem.m_iWeightTare != null)
      {
        iAmountCalculated = (int)pItem.m_iWeightBrutto - (int)pItem.m_iWeightTare;
        iBalanceAmount = iBalanceAmount / iAmountCalculated * ONE;
      }


      // Primer: 1.001
      if (iBalanceAmount > ONE)
      {
        // Primer: 2.001
        if (iBalanceAmount > ONE + iBalanceNotOkMinAmount)
        {
          CDebug.Show("Na tehtnici je več kot en artikel.", CDebug.Error);
          return;
        }
        else iBalanceAmount = ONE;
      }

      pItem.m_iAmount = iBalanceAmount;

      // The last argument is true on this path; the typed-amount path decides its own value.
      AddRow_Complete(pItem, bLastRow, bRefreshDataGrid, true);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Return-function shape: the item is taken from aArguments[0] and its barcode is passed to the
  /// add-item page. Returns true once that page is selected, and false if anything threw, for
  /// example when aArguments[0] is not a TItem.
  /// </summary>
  public bool AddRow_AddItem(object[] aArguments)
  {
    #region Debug

    try
    {

      #endregion

      CPageInventory.TItem pItem;

      pItem = aArguments[0] as CPageInventory.TItem;

      CPageAddInventoryItem.Instance.m_sBarcode = pItem.m_sBarcode;
      CWndMobile.SelectPage(CPageAddInventoryItem.Instance);

      return true;

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion

    return false;
  }

  /// <summary>
  /// Syncs the header and bottom controls with m_pSettings. With no document, the title is empty
  /// and the input row, delete and write-barcode cells are hidden. With one open, they show, and
  /// the scan cell also shows when the scanner is ZXing.
  /// </summary>
  public void InitializeScreen()
  {
    #region Debug

    try
    {

      #endregion

      if (m_pSettings != null)
      {
        // With settings whose type is Unknown, neither branch runs and the title keeps its
        // previous text.
        if (m_pSettings.m_iType == CPageInventory.InventoryType.Inventory)
        {
          m_pInventoryTitle.Text = "INVENTURA";
        }
        else if (m_pSettings.m_iType == CPageInventory.InventoryType.Shift)
        {
          m_pInventoryTitle.Text = "PREMIK";
        }
      }
      else
      {
        m_pInventoryTitle.Text ="";
      }

      Boolean bOpenFile = false;
      Boolean bDelete = false;
      Boolean bWriteBarcode = false;
      Boolean bScanBarcode = false;
      if (m_pSettings != null)
      {
        bOpenFile = true;
        bDelete = true;
        bWriteBarcode = true;
        if(CMobile.m_pScanner != null && CMobile.m_pScanner.m_iType == CScanner.ConnectionType.ZXing) bScanBarcode = true;
      }

      m_pLayout["pInputContainer"].m_bVisible = bOpenFile;
      m_pLayout["pDelete"].m_bVisible = bDelete;
      m_pLayout["pWriteBarcode"].m_bVisible = bWriteBarcode;
      m_pLayout["pScanBarcode"].m_bVisible = bScanBarcode;

      // Lays the panel out again so the m_bVisible changes above take effect.
      m_pLayout.PositionPanel();

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Asks for a new amount for the tapped row. The typed value goes to the SetAmount overload that
  /// matches the return-function delegate, not to this int overload.
  /// </summary>
  public void SetAmount(int iRow)
  {
    #region Debug

    try
    {

      #endregion

      // A DBNull or empty title becomes null through "as", then the placeholder is used.
      string sTitle = m_pDataTable.Rows[iRow]["sTitle"] as String;

      if (sTitle == null || sTitle.Equals(""))
      {
        sTitle = "NEZNAN";
      }

      CPageInput.Instance.Reset();
      CPageInput.Instance.m_pType = typeof(Decimal);
      CPageInput.Instance.m_pValue = null;
      CPageInput.Instance.m_sDescription = "Artikel: " + sTitle + "\r\n" +
                                                       "Vpišite količino v KOS" ;
      CPageInput.Instance.m_pReturnFunction = SetAmount;
      CWndMobile.SelectPage(CPageInput.Instance);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Runs only after the user confirms the delete question from OnSubmit. Removes the selected row,
  /// moves the selection to the new last row, and saves on a background thread.
  /// </summary>
  public void DeleteItem()
  {
    #region Debug

    try
    {

      #endregion

      // SelectedRow below zero means nothing is selected, so nothing is removed.
      if (m_pDataGrid.SelectedRow < 0) return;

      m_pDataTable.Rows.RemoveAt(m_pDataGrid.SelectedRow);
      m_pDataGrid.Refresh();

      LastRow();

      SaveInventoryFileInNewThread();

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Shows the progress window and returns at once. The load continues in SetInventoryFileMainLoop
  /// on a new thread.
  /// </summary>
  public void SetInventoryFile(string sInventoryFile, CPageInventory.TSettings pSettings, CPage pCallbackPageOnError, bool bCallbackPageOnErrorInitialize)
  {
    #region Debug

    try
    {

      #endregion
      CWndProgress.Show(0);

      CWndProgress.SetDescription("Poteka nalaganje šifrantov.");
      Thread pThread = new Thread(SetInventoryFileMainLoop);
      pThread.Name = "CPageInventory::SetInventoryFileMainLoop";
      // The thread receives one object array, in this order: file, settings, error page, and
      // whether to initialize that page.
      pThread.Start(new Object[] { sInventoryFile, pSettings, pCallbackPageOnError, bCallbackPageOnErrorInitialize});

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public void SyncInventory()
  {
    #region Debug

    try
    {

      #endregion

      // Passes the inventory sync type to CFunctions.Sync with all three flags set.
      CFunctions.Sync(CFunctions.SyncType.Inventory, true, true, true);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Refuses with the translated "not open" message when no document is open, and otherwise goes on
  /// to SaveAndCloseInventory_Complete.
  /// </summary>
  public void SaveAndCloseInventory()
  {
    #region Debug

    try
    {

      #endregion

      if (m_pSettings == null)
      {
        CDebug.Show(CTranslator.Translate("PageInventory" + "_" + "570F66E7", "Datoteka ni odprta."), CDebug.Error);
        return;
      }

      SaveAndCloseInventory_Complete();

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Saves on the calling thread with the progress window shown. Then it empties the grid, drops
  /// the settings, hides the editing controls, leaves the page, and offers a server sync.
  /// </summary>
  public void SaveAndCloseInventory_Complete()
  {
    #region Debug

    try
    {

      #endregion

      if (m_pSettings == null)
      {
        CDebug.Show("Datoteka ni odprta.", CDebug.Error);
        return;
      }

      CWndProgress.Show();

      if (m_pSettings.m_iType == CPageInventory.InventoryType.Inventory)
      {
        CWndProgress.SetDescription("Poteka shranjevanje inventure.");
      }
      else if (m_pSettings.m_iType == CPageInventory.InventoryType.Shift)
      {
        CWndProgress.SetDescription("Poteka shranjevanje premika.");
      }

      // If the save fails, the rows and m_pSettings stay as they were, so the user can try again.
      if (!SaveInventoryFile(true)) return;

      
      m_pDataTable.Rows.Clear();
      m_pDataGrid.Refresh();

      // Must come before Close, because Close refuses to leave while m_pSettings is set.
      m_pSettings = null;
      InitializeScreen();

      CWndProgress.Hide();
      Close();

      string sText = "Ali želite narediti prenos na strežnik?";

      // SyncInventory only runs if the user answers yes.
      CDebug.Question(sText, CDebug.Notice, false, null, SyncInventory);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Starts a new thread for every call, so the caller never waits for the file write.
  /// </summary>
  public void SaveInventoryFileInNewThread()
  {
    #region Debug

    try
    {

      #endregion

      Thread pThread = new Thread(SaveInventoryFileMainLoop);
      pThread.Name = "CPageInventory::SaveInventoryFileMainLoop";
      pThread.Start();

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Thread entry for background saves. Errors only go to the debug log here, so no dialog is
  /// opened from this thread.
  /// </summary>
  public void SaveInventoryFileMainLoop()
  {
    #region Debug

    try
    {

      #endregion

      SaveInventoryFile(false);

      #region Debug

    }
    catch (Exception pException)
    {
      CDebug.Debug(@"CPageInventory::SaveInventoryFileMainLoop: " + pException.Message);
    }

    #endregion
  }
  /// <summary>
  /// Asks for confirmation, with text that depends on the document type; the actual delete happens
  /// in DeleteInventory_Complete.
  /// </summary>
  public void DeleteInventory()
  {
    #region Debug

    try
    {

      #endregion

      if (m_pSettings == null)
      {
        CDebug.Show(CTranslator.Translate("PageInventory" + "_" + "570F66E7", "Datoteka ni odprta."), CDebug.Error);
        return;
      }

      String sText = null;

      if (m_pSettings.m_iType == CPageInventory.InventoryType.Inventory)
      {
        sText = "Ali ste prepričani, da želite izbrisati inventuro?";
      }
      else if (m_pSettings.m_iType == CPageInventory.InventoryType.Shift)
      {
        sText = "Ali ste prepričani, da želite izbrisati premik?";
      }

      CDebug.Question(sText, CDebug.Error, false, null, DeleteInventory_Complete);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Checks again that a document is open, since the question was answered later. It passes the
  /// file to CFunctions.RecycleFile if it exists, then clears the page the same way as after a
  /// save.
  /// </summary>
  public void DeleteInventory_Complete()
  {
    #region Debug

    try
    {

      #endregion

      if (m_pSettings == null)
      {
        CDebug.Show("Datoteka ni odprta.", CDebug.Error);
        return;
      }

      FileInfo pFileInfo;

      string sFullName = m_pSettings.m_sInventoryFile;

      // A failure while recycling returns here, so the rows and settings stay in place.
      try
      {
        if(CFile.Exists(sFullName))
        {
          pFileInfo = new FileInfo(sFullName);
          CFunctions.RecycleFile(sFullName, pFileInfo.Name);
        }
      }
      catch (Exception pException)
      {
        CDebug.Show("Napaka pri brisanju datoteke." + " [" + pException.Message + "]", CDebug.Error);
        return;
      }

      m_pDataTable.Rows.Clear();
      m_pDataGrid.Refresh();

      // Cleared before Close for the same reason as in SaveAndCloseInventory_Complete.
      m_pSettings = null;
      InitializeScreen();
      Close();

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Return function of the write-barcode prompt. On OK, the typed text becomes a TItem with amount
  /// 0 and is passed to AddRow with the same flags as a scan, except the second argument is false
  /// instead of true. On cancel, the page is simply shown again.
  /// </summary>
  public void SetBarcode(bool bDialogResult, object[] aArguments)
  {
    #region Debug

    try
    {

      #endregion

      if (bDialogResult)
      {
        string sValue;
        TItem pData;

        sValue = CPageInput.Instance.m_pValue as string;

        pData = new TItem();

        pData.m_sBarcode = sValue;
        pData.m_iAmount = 0m;

        AddRow(pData, false, true, true, true, true, true);
      }
      else CWndMobile.SelectPage(Instance, false);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Return function for a title prompt; aArguments[0] must be the DataRow to rename. The page is
  /// shown again first, so the error message for an empty title appears over it.
  /// </summary>
  public void SetTitle(bool bDialogResult, object[] aArguments)
  {
    #region Debug

    try
    {

      #endregion

      CWndMobile.SelectPage(Instance, false);

      if (bDialogResult)
      {
        DataRow pDataRow;
        string sValue;

        pDataRow = aArguments[0] as DataRow;
        sValue = CPageInput.Instance.m_pValue as string;

        if (sValue == null || sValue.Equals(""))
        {
          CDebug.Show("Napačen vnos.", CDebug.Error);
          return;
        }

        // The column is ReadOnly by design, so it is unlocked only for this one assignment and
        // then locked again.
        m_pDataTable.Columns["sTitle"].ReadOnly = false;
        pDataRow["sTitle"] = sValue;
        m_pDataTable.Columns["sTitle"].ReadOnly = true;
        
        m_pDataGrid.Refresh();

        // The file is saved in the background before the selection moves to the last row.
        SaveInventoryFileInNewThread();
        LastRow();
      }

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  /// <summary>
  /// Adds an item and one barcode to CMobile's in-memory XML registry and to its lookup indexes.
  /// The item id is drawn at random until it is not already in m_pItemsIndex, so ids from here stay
  /// within the 1000000 to 1999999 range passed to CRandom. A barcode already present is pointed at
  /// the new element in m_pBarcodesIndex.
  /// </summary>
  public void OverrideRegistryItem(String sBarcode, String sCipher, string sTitle, ValueType iWeightBrutto, ValueType iWeightTare, ValueType iCapacity, ValueType iAdditionalWeight, String sUnit)
  {
    #region Debug

    try
    {

    #endregion

      int iItem;
      XmlElement pItemsItem;
      XmlElement pBarcodesItem;

      do
      {
        iItem = CRandom.GetInteger(1000000, 1999999);
      } while (CMobile.m_pItemsIndex.ContainsKey(iItem));

      pItemsItem = CMobile.m_pItems.CreateElement("Item");
      pItemsItem.SetAttribute("iItem", CXml.ObjToXml(iItem));
      pItemsItem.SetAttribute("sCipher", CXml.ObjToXml(sCipher));
      pItemsItem.SetAttribute("sTitle", CXml.ObjToXml(sTitle));
      pItemsItem.SetAttribute("sUnit", CXml.ObjToXml(sUnit));
      pItemsItem.SetAttribute("iWeightBrutto", CXml.ObjToXml(iWeightBrutto));
      pItemsItem.SetAttribute("iWeightTare", CXml.ObjToXml(iWeightTare));
      pItemsItem.SetAttribute("iCapacity", CXml.ObjToXml(iCapacity));
      pItemsItem.SetAttribute("iAdditionalWeight", CXml.ObjToXml(iAdditionalWeight));
      pItemsItem.SetAttribute("bDeleted", CXml.ObjToXml(false));

      CMobile.m_pItems["Packet"].AppendChild(pItemsItem);
      CMobile.m_pItemsIndex[iItem] = pItemsItem;

      // The cipher index is only written for a non-empty cipher; null ciphers never enter it.
      if(sCipher != null && !sCipher.Equals(""))
      {
        CMobile.m_pItemsCiphersIndex[sCipher] = iItem;
      }

      pBarcodesItem = CMobile.m_pBarcodes.CreateElement("Barcode");
      pBarcodesItem.SetAttribute("iItem", CXml.ObjToXml(iItem));
      pBarcodesItem.SetAttribute("sBarcode", CXml.ObjToXml(sBarcode));
      // Barcodes added here always carry a multiplier of 1.
      pBarcodesItem.SetAttribute("iMultiplier", CXml.ObjToXml(1));
      pBarcodesItem.SetAttribute("bDeleted", CXml.ObjToXml(false));
      CMobile.m_pBarcodes["Packet"].AppendChild(pBarcodesItem);
      CMobile.m_pBarcodesIndex[sBarcode] = pBarcodesItem;

      // The per-item barcode list is created the first time, then appended to, so one item can
      // gather several barcode elements.
      if (!CMobile.m_pBarcodesByItemsIndex.ContainsKey(iItem)) CMobile.m_pBarcodesByItemsIndex[iItem] = new ArrayList();
      (CMobile.m_pBarcodesByItemsIndex[iItem] as ArrayList).Add(pBarcodesItem);


    #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public void Close()
  {
    #region Debug

    try
    {

      #endregion

      if (m_pSettings != null)
      {
        if (m_pSettings.m_iType == CPageInventory.InventoryType.Inventory)
        {
          CDebug.Show("Inventura je odprta. Najprej zaprite inventuro.", CDebug.Error);
        }
        else if (m_pSettings.m_iType == CPageInventory.InventoryType.Shift)
        {
          CDebug.Show("Premik je odprt. Najprej zaprite premik.", CDebug.Error);
        }

        return;
      }

      CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.AddInventoryItemFile | CMobile.LoadRegistryType.InventoryItems);

      CWndMobile pWnd = CWndMobile.Instance;

      CWndMobile.SelectPage(CPageMain.Instance);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }

  /// <summary>
  /// Reads the Int32 length that comes before each encrypted block. Any value below zero or above
  /// the buffer size throws InvalidDataException, so the following Read never writes past the end
  /// of the buffer. For example, with a 1024-byte buffer, 1500 throws, while 0 is accepted as an
  /// empty block.
  /// </summary>
  private static int ReadRegistryBlockLength(BinaryReader pBinaryReader, int iBufferSize)
  {
    int iDataCount = pBinaryReader.ReadInt32();
    if (iDataCount < 0 || iDataCount > iBufferSize)
    {
      throw new InvalidDataException("Neveljavna dolžina zapisa v šifrantu.");
    }
    return iDataCount;
  }

  /// <summary>
  /// Reloads the base registry when any override source exists. It then lays the global and then
  /// the local encrypted file over it, followed by each CustomInventoryItem file. Returns false
  /// when an encrypted file fails to read, and true otherwise.
  /// </summary>
  public bool ReloadRegistry()
  {
    #region Debug

    try
    {

      #endregion

      string[] asAddFilenames = CDirectory.GetFiles(CMobile.MOBILE_INVENTORYITEMSFOLDER, "CustomInventoryItem.*.xml");

      if (CFile.Exists(CMobile.MOBILE_SIFRANTIPRESTIGEGLOBALFILE) || CFile.Exists(CMobile.MOBILE_SIFRANTIPRESTIGELOCALFILE) || asAddFilenames.Length > 0) CMobile.Instance.LoadRegistry(CMobile.LoadRegistryType.AddInventoryItemFile | CMobile.LoadRegistryType.InventoryItems);


      CWndProgress.SetDescription("Poteka nalaganje šifrantov.");

      #region Iteration list

      // Files are applied in list order. For a barcode found in both, the local file's item is the
      // last one written to m_pBarcodesIndex.
      ArrayList aIterationList = new ArrayList();

      aIterationList.Add(CMobile.MOBILE_SIFRANTIPRESTIGEGLOBALFILE);
      aIterationList.Add(CMobile.MOBILE_SIFRANTIPRESTIGELOCALFILE);

      #endregion

      #region Keys

      byte[] vrgKeyFunc = new byte[]{
        1,2,3,4,5,6,7,8,
        9,10,11,12,13,14,15,16,
        17,18,19,20,21,22,23,24
      };

      byte[] vrgIvFunc = new byte[]{
        1,2,3,4,5,6,7,8
      };

      // One 1024-byte buffer is reused for every block; ReadRegistryBlockLength keeps each block
      // within it.
      byte[] data = new byte[1024];
      TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();

      // A single decryptor is created once and reused for all blocks of both files.
      var pDecryptor = des.CreateDecryptor(vrgKeyFunc, vrgIvFunc);

      #endregion

      #region registry

      for (int iIndex = 0; iIndex < aIterationList.Count; iIndex++)
      {
        String sFile = aIterationList[iIndex] as string;
        // A missing file is skipped without error.
        if (!CFile.Exists(sFile)) continue;

        FileStream pFileStream = null;
        BinaryReader pBinaryReader = null;

        String sPrestigeError = null;

        try
        {
          #region Iteration file

          pFileStream = new FileStream(sFile, FileMode.Open);
          pBinaryReader = new BinaryReader(pFileStream);

          // Record layout: encrypted title, encrypted barcode (each with a length prefix), then
          // four optional fields, each after a Boolean flag: unit string, brutto Int32, tare
          // Int32, and capacity decimal. Cipher and additional weight are never read, so they stay
          // null for these items.
          while (true)
          {
            string sBarcode = null;
            string sTitle = null;
            string sCipher = null;
            string sUnit = null;
            var iWeightBrutto = (ValueType)null;
            var iWeightTare = (ValueType)null;
            var iCapacity = (ValueType)null;
            var iAdditionalWeight = (ValueType)null;

            int iDataCount;
            byte[] aData;

            iDataCount = ReadRegistryBlockLength(pBinaryReader, data.Length); pBinaryReader.Read(data, 0, iDataCount);
            aData = CTripleDes.Transform(data, 0, iDataCount, pDecryptor);
            sTitle = System.Text.Encoding.UTF8.GetString(aData);

            iDataCount = ReadRegistryBlockLength(pBinaryReader, data.Length); pBinaryReader.Read(data, 0, iDataCount);
            aData = CTripleDes.Transform(data, 0, iDataCount, pDecryptor);
            sBarcode = System.Text.Encoding.UTF8.GetString(aData);

            // ReadString expects the BinaryReader format, which puts the string's length before
            // its UTF-8 bytes.
            if (pBinaryReader.ReadBoolean()) sUnit = pBinaryReader.ReadString();
            if (pBinaryReader.ReadBoolean()) iWeightBrutto = pBinaryReader.ReadInt32();
            if (pBinaryReader.ReadBoolean()) iWeightTare = pBinaryReader.ReadInt32();
            if (pBinaryReader.ReadBoolean()) iCapacity = pBinaryReader.ReadDecimal();

            // The check comes after all the fields are read, so skipping a record still leaves the
            // stream at the start of the next one.
            if (sBarcode == null || sBarcode.Equals("")) continue;
            OverrideRegistryItem(sBarcode, sCipher, sTitle, iWeightBrutto, iWeightTare, iCapacity, iAdditionalWeight, sUnit);
          }
          #endregion
        }
        catch (EndOfStreamException)
        {
        }
        catch (Exception pException)
        {
          CDebug.Debug("CPageInventory::InitializeInventoryItems: " + pException.Message + " " + pException.StackTrace);
          sPrestigeError = "Napaka v šifrantu artiklov." + "\r\n\r\n" + "Opis napake" + ": " + pException.Message;
        }

        #region Close

        // Each close has its own try, so a failure closing the reader still lets the stream close.
        // If opening the file failed, the reader is null and that failure is only logged.
        try
        {
          pBinaryReader.Close();
        }
        catch (Exception pException)
        {
          CDebug.Debug(pException.ToString());
        }

        try
        {
          pFileStream.Close();
        }
        catch (Exception pException)
        {
          CDebug.Debug(pException.ToString());
        }

        #endregion

        #region Errors

        // The first file with an error stops the whole reload, so any later file in the list is
        // not read.
        if (sPrestigeError != null && !sPrestigeError.Equals(""))
        {
          CDebug.Show(sPrestigeError, CDebug.Error);
          return false;
        }
        #endregion
      }
      #endregion

      try
      {
        for (int iIndex = 0; iIndex < asAddFilenames.Length; iIndex++)
        {
          String sAddFilename = asAddFilenames[iIndex];
          // Each custom file is tried on its own; one that fails is logged and the rest are still
          // applied.
          try
          {
            OverrideRegistryItem(sAddFilename);
          }
          catch (Exception pException)
          {
            CDebug.Debug("CPageInventory::SetInventoryFile: " + pException);
          }
        }
      }
      catch (Exception pException)
      {
        CDebug.Debug("CPageInventory::SetInventoryFile: " + pException);
      }

      // CPageItems.Instance.Clear is posted to the UI thread instead of being called here.
      Application.RunOnUiThread(CPageItems.Instance.Clear);

      return true;

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion

    return false;
  }

  public void OnNegativeButtonClicked(Object a, DialogClickEventArgs b)
  {
    #region Debug

    try
    {

      #endregion
      #region Debug
    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }

  /// <summary>
  /// Shared by both timers. For the clear timer, a non-empty input is emptied; the timer stays
  /// enabled, and later ticks do nothing while the box is empty. For the clock timer, the date and
  /// time are redrawn.
  /// </summary>
  public void OnTick(object a, EventArgs b)
  {
    #region Debug

    try
    {

      #endregion

      if (a == m_pInputClearTimer && m_pInput.m_pValue != null && !m_pInput.m_pValue.Equals(""))
      {
        m_pInput.m_pValue = null;
      }


      if (a == m_pDateTimeTimer)
      {
        DateTime pDateTime;

        pDateTime = DateTime.Now;
        // Day and month are not padded, the year has four digits, and hour, minute and second have
        // two. For example, day 5, month 3 at 9:07:03 shows "5.3." followed by the year and
        // "09:07:03".
        m_pDateTime.Text = string.Format("{2}.{1}.{0:0000} {3:00}:{4:00}:{5:00}", pDateTime.Year, pDateTime.Month, pDateTime.Day, pDateTime.Hour, pDateTime.Minute, pDateTime.Second);
        
        // The clock text turns red while the device time is before the start of 2010, and white
        // otherwise.
        if (pDateTime < new DateTime(2010, 1, 1))
        {
          m_pDateTime.ForeColor = Color.Red;
        }
        else
        {
          m_pDateTime.ForeColor = Color.White;
        }
      }

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public void OnSubmit(object pSender, CTouchScreen.TouchEventArgs pEventArgs)
  {
    #region Debug

    try
    {

      #endregion

      #region Debug


      #endregion
    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }
  /// <summary>
  /// Sorts button presses by sender. The title, clock, user and file buttons match no branch, so
  /// pressing them does nothing here.
  /// </summary>
  public void OnSubmit(object pSender, EventArgs pEventArgs)
  {
    #region Debug

    try
    {

      #endregion

      if (pSender == m_pMenu)
      {
        // Reads m_pSettings.m_iType with no null check; an exception with no document open ends up
        // in the catch below.
        CPageMenuInventory.SelectPage(m_pSettings.m_iType);
      }

      if(pSender == m_pSearchItem)
      {
        // The item search covers all offices and excludes services; the chosen item goes back to
        // SearchItem_ItemSelected.
        CPageItems.Instance.m_iOffice = CPageItems.AllOffices;
        CPageItems.Instance.m_pReturnFunction = SearchItem_ItemSelected;
        CPageItems.Instance.m_bService = false;
        CWndMobile.SelectPage(CPageItems.Instance);
      }

      if (pSender == m_pWriteBarcode)
      {
        // With no open document, the error sound plays and the prompt is not opened.
        if (m_pSettings == null)
        {
          CMobile.PlayError();
          CDebug.Show("Datoteka ni odprta.", CDebug.Error);
          return;
        }

        CPageInput.Instance.Reset();
        CPageInput.Instance.m_pType = typeof(string);
        CPageInput.Instance.m_pValue = null;
        CPageInput.Instance.m_sDescription = "Vpišite barkodo ali šifro";
        CPageInput.Instance.m_pReturnFunction = SetBarcode;
        CWndMobile.SelectPage(CPageInput.Instance);

      }

      // Only starts a scan when a scanner exists; the result comes back through the scanner
      // delegate.
      if(pSender == m_pScanBarcode && CMobile.m_pScanner != null) CMobile.m_pScanner.Scan();

      if (pSender == m_pDelete)
      {
        // An empty grid is refused before any question is asked; otherwise DeleteItem runs only if
        // the user confirms.
        if (m_pDataTable.Rows.Count == 0)
        {
          CDebug.Show("Ni artiklov.", CDebug.Error);
          return;
        }

        String sText = "Ali ste prepričani, da želite izbrisati artikel?";

        CDebug.Question(sText, CDebug.Error, false, null, DeleteItem);
      }

      #region Debug


    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public void OnCellClick(object pSender, DataGridCellClickEventArgs pEventArgs)
  {
    #region Debug

    try
    {

      #endregion

      if (pSender == m_pDataGrid)
      {
        // A negative row index is not a data row, so it is ignored.
        if(pEventArgs.RowIndex < 0) return;

        // Only taps on the amount column open the amount prompt; other columns do nothing here.
        if (pEventArgs.Column.MappingName == "iAmount")
        {
          SetAmount(pEventArgs.RowIndex);
        }
      }

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public void OnAfterLoadSettings(Object a, EventArgs b)
  {
    #region Debug

    try
    {

      #endregion

      CDebug.Debug("CPageInventory::OnAfterLoadSettings: " + @"Processing after load settings.");
      // The columns are set up again each time settings are loaded, in addition to the call in the
      // constructor.
      InitializeColumns();

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public void OnLostFocus(object a, EventArgs b)
  {
    #region Debug

    try
    {

      #endregion

      // Pulls the focus back to the input box while the page is shown, so key input and the key
      // listener keep reaching it.
      if (a == m_pInput && Visible) m_pInput.Focus();

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public void OnPageAfterVisible(object a, EventArgs b)
  {
    #region Debug

    try
    {

      #endregion

      // PageAfterVisible fires for every page, so only this page's own event continues.
      if (a == this && Visible)
      {
        m_pInput.Focus();
        // Scanned barcodes reach the inventory through its delegate; ProcessBarcode skips them while it is hidden.
        if (CMobile.m_pScanner != null) CMobile.m_pScanner.AddDelegate(m_pScannerDelegate ?? (m_pScannerDelegate = ProcessScanner), "CPageInventory");
      }

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }
  public void OnValueChanged(object a, EventArgs b)
  {
    #region Debug

    try
    {

      #endregion

      if (a == m_pInput)
      {
        // Switching the timer off and on restarts its 300 ms count. For example, changes at 0, 200
        // and 400 ms clear the box at about 700 ms.
        m_pInputClearTimer.Enabled = false;
        m_pInputClearTimer.Enabled = true;
      }

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion
  }

  /// <summary>
  /// Scanner callback. It packs the arguments for the object[] overload of ProcessBarcode, posts
  /// them to the UI thread, and returns whatever m_bReturnValue holds once RunOnUiThread returns.
  /// </summary>
  public Boolean ProcessScanner(CScanner pScanner, String sBarcode, String sOriginalBuffer)
  {
    #region Debug

    try
    {

      #endregion
      // The array order (scanner, barcode, raw buffer) must match the unpacking in
      // ProcessBarcode(object[]).
      CRunnable pRunnalbe = new CRunnable(ProcessBarcode, new Object[] { pScanner, sBarcode, sOriginalBuffer });
      Application.Context.RunOnUiThread(pRunnalbe);
      return pRunnalbe.m_bReturnValue;

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion

    return false;
  }

  public delegate bool ProcessBarcodeDelegate(CScanner pScanner, String sBarcode, String sOriginalBuffer);

  /// <summary>
  /// Adds a scanned barcode as a zero-amount item, but only while this page is visible; otherwise
  /// it returns false. A null barcode plays the error sound, shows an error, and still returns
  /// true.
  /// </summary>
  public Boolean ProcessBarcode(CScanner pScanner, String sBarcode, String sOriginalBuffer)
  {
    #region Debug

    try
    {

      #endregion

      if (!Visible) return false;

      CDebug.Debug("CPageInventory::ProcessBarcode: " + @"Processing barcode [" + sBarcode + "]");
      if (sBarcode == null)
      {
        CDebug.Debug("CPageInventory::ProcessBarcode: " + @"Error processing barcode [" + sBarcode + "]");
        CMobile.PlayError();
        CDebug.Show(CTranslator.Translate("PageInventory" + "_" + "4B4C938A", "Napaka pri branju barkode iz čitalca."), CDebug.Error);
        return true;
      }

      TItem pItem = new TItem();
      pItem.m_sBarcode = sBarcode;
      pItem.m_iAmount = 0m;

      // The same flags as SetBarcode, except the second argument is true here.
      AddRow(pItem, true, true, true, true, true, true);
      CDebug.Debug("CPageInventory::ProcessBarcode: " + @"Barcode processed successfully [" + sBarcode + "]");
      return true;

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion

    return false;
  }


  /// <summary>
  /// Unpacks the array built by ProcessScanner; "as" turns a missing or wrong-typed entry into
  /// null.
  /// </summary>
  public Boolean ProcessBarcode(object[] aArguments)
  {
    #region Debug

    try
    {

      #endregion

      CScanner pScanner;
      String sBarcode, sOriginalBuffer;

      pScanner = aArguments[0] as CScanner;
      sBarcode = aArguments[1] as string;
      sOriginalBuffer = aArguments[2] as string;

      return ProcessBarcode(pScanner, sBarcode, sOriginalBuffer);

      #region Debug

    }
    catch (Exception pException)
    {
      String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    #endregion

    return false;
  }


  #region TSettings

  /// <summary>
  /// Header of an inventory document: its type, file name, dates, company, storage and notice, plus
  /// the target storage for shifts. It is read from the root element's attributes and written back
  /// by Save.
  /// </summary>
  public class TSettings
  {
    public InventoryType m_iType;
    public string m_sInventoryFilename;
    public ValueType m_pCreated;
    public ValueType m_pModified;
    public string m_sNotice;
    public string m_sCompanyTitle;
    public string m_sStorageId;
    public string m_sStorageCipher;
    public string m_sStorageTitle;
    public string m_sTargetStorageId;
    public string m_sTargetStorageTitle;

    /// <summary>
    /// A new document has no source; an opened one is read from its file's root element.
    /// </summary>
    public TSettings(string sInventoryFilename, object pSource)
    {
      try
      {
        m_sInventoryFilename = sInventoryFilename;

        XmlElement pElement = pSource as XmlElement;
        // Without an XmlElement source, only the file name is set; m_iType stays at its default,
        // Unknown, and the dates stay null.
        if (pElement == null) return;

        m_pCreated = (ValueType)CXml.XmlToObj(typeof(DateTime), pElement.GetAttribute("pCreated"));
        m_pModified = (ValueType)CXml.XmlToObj(typeof(DateTime), pElement.GetAttribute("pModified"));
        m_iType = (InventoryType)CXml.XmlToNInt32(pElement.GetAttribute("iType"));
        m_sCompanyTitle = pElement.GetAttribute("sCompanyTitle");
        m_sStorageId = pElement.GetAttribute("sStorageId");
        m_sStorageCipher = pElement.GetAttribute("sStorageCipher");
        m_sStorageTitle = pElement.GetAttribute("sStorageTitle");
        m_sNotice = pElement.GetAttribute("sNotice");
        m_sTargetStorageId = pElement.GetAttribute("sTargetStorageId");
        m_sTargetStorageTitle = pElement.GetAttribute("sTargetStorageTitle");
      }
      catch (Exception pException)
      {
        String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }
    }

    #region Methods

    public string m_sInventoryFile
    {
      #region Debug

      get
      {
        try
        {

          #endregion

          // The full path is the inventory folder, a forward slash, then the file name.
          return string.Format("{0}/{1}", CMobile.MOBILE_INVENTORYFOLDER, m_sInventoryFilename);

          #region Debug

        }
        catch (Exception pException)
        {
          String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
          CDebug.Debug(sMessage);
          CDebug.Write(sMessage);
          CDebug.SendMail("Debug report", sMessage);
          CDebug.Show(sMessage, CDebug.Error);
        }

        #endregion

        return null;
      }
    }
    /// <summary>
    /// Writes the header as attributes on the current element. A missing creation time is taken
    /// from the file name, or else from the current time; the modified time is always set to now.
    /// </summary>
    public void Save(XmlWriter pXmlWriter)
    {
      #region Debug

      try
      {

        #endregion

        try
        {
          if (m_pCreated == null)
          {
            if (m_sInventoryFilename.EndsWith(".xml"))
            {
              char cSeparator = '.';
              // The second part of the name, split on dots, is read as a 14-digit stamp: year at
              // 0-3, month at 4-5, day at 6-7, hour at 8-9, minute at 10-11, second at 12-13.
              string[] aFileTitle = m_sInventoryFilename.Split(cSeparator);
              if (aFileTitle.Length >= 2)
              {
                string sFileMarker = aFileTitle[1];
                var pCreated = new DateTime(int.Parse(sFileMarker.Substring(0, 4)), int.Parse(sFileMarker.Substring(4, 2)), int.Parse(sFileMarker.Substring(6, 2)), int.Parse(sFileMarker.Substring(8, 2)), int.Parse(sFileMarker.Substring(10, 2)), int.Parse(sFileMarker.Substring(12, 2)));
                m_pCreated = pCreated;
              }
            }
          }
        }
        catch (Exception)
        {
        }

        if (m_pCreated == null)
        {
          var pCreated = DateTime.Now;
          m_pCreated = pCreated;
        }

        var pModified = DateTime.Now;
        m_pModified = pModified;

        pXmlWriter.WriteAttributeString("pCreated", CXml.ObjToXml(m_pCreated));
        pXmlWriter.WriteAttributeString("pModified", CXml.ObjToXml(m_pModified));

        pXmlWriter.WriteAttributeString("iType", CXml.ObjToXml((int)m_iType));

        pXmlWriter.WriteAttributeString("sCompanyTitle", CXml.ObjToXml(m_sCompanyTitle));
        
        pXmlWriter.WriteAttributeString("sStorageId", CXml.ObjToXml(m_sStorageId));
        pXmlWriter.WriteAttributeString("sStorageCipher", CXml.ObjToXml(m_sStorageCipher));
        pXmlWriter.WriteAttributeString("sStorageTitle", CXml.ObjToXml(m_sStorageTitle));

        pXmlWriter.WriteAttributeString("sNotice", CXml.ObjToXml(m_sNotice));

        // The target storage attributes are only written for shifts.
        if (m_iType == CPageInventory.InventoryType.Shift)
        {
          pXmlWriter.WriteAttributeString("sTargetStorageId", CXml.ObjToXml(m_sTargetStorageId));
          pXmlWriter.WriteAttributeString("sTargetStorageTitle", CXml.ObjToXml(m_sTargetStorageTitle));
        }


        #region Debug

      }
      catch (Exception pException)
      {
        String sMessage = pException.Message + "(" + pException.StackTrace + ")" + Constants.vbLf + Constants.vbLf + "STACK TRACE: " + Constants.vbLf + System.Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }

      #endregion
    }

    #endregion
  }
  #endregion

  #region TItem
  /// <summary>
  /// One row being added. The ValueType fields hold boxed numbers or null, and null means not
  /// known. m_iAmountBalancedUnit is compared as a BalanceUnit value.
  /// </summary>
  public class TItem
  {
    #region Fields

    public string m_sBarcode;
    public string m_sCipher;
    public string m_sTitle;

    public ValueType m_iAmount;
    public ValueType m_iAmountCalculated;
    public string m_sUnit;

    public ValueType m_iAmountBalanced;
    public Enum m_iAmountBalancedUnit;

    public string m_sUserTitle;

    public ValueType m_iWeightBrutto;
    public ValueType m_iWeightTare;
    public ValueType m_iCapacity;

    public ValueType m_iAdditionalWeight;

    #endregion
  }
  #endregion

  #region InventoryType
  /// <summary>
  /// Unknown is the default value, 0, and is what TSettings keeps when it is built without a source
  /// element.
  /// </summary>
  public enum InventoryType
  {
    Unknown,
    Inventory,
    Shift
  }
  #endregion
  #region AskAmountType
  /// <summary>
  /// Starts at 1 with no member for 0, so a default value matches neither branch in
  /// AddRow_AskAmount_DisplayInput.
  /// </summary>
  public enum AskAmountType
  {
    AmountInPCS = 1,
    Weight = 2
  }
  #endregion
}
