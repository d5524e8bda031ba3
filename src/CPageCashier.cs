/*
 * Builds and drives a point-of-sale cashier page: a single shared page whose constructor lays out
 * an HTML-like table of named cells, fills them with buttons, a barcode input box and a data grid
 * bound to the visible columns of TTable, and starts three timers. Document lines live in
 * m_pCurrentTable's DataTable, and editing methods write a row, then recalculate the row and the
 * total and redisplay it. Many methods are return callbacks: they open another page (input,
 * places, dates) with a return function and an Object[] of arguments, and when that page calls
 * back here the cashier page is selected again. Saving and printing run on worker threads guarded
 * by m_bAddingDocument, and scanned barcodes are passed to the UI thread before AddRow sees them.
 * One-second timer ticks refresh the clock and, about once a minute or on request through a
 * mutex-guarded flag, look for fiscal sync error files.
 */
using QuareTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections;
using System.IO;
using System.Data;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

using System.Windows.Forms;

using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Database.Sqlite;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Android.Util;
using Android.Provider;

partial class CPageCashier : CPage
{
    #region Fields

    /// <summary>
    /// Single shared page; set by the first constructor run and read by the Instance property, so
    /// every caller works on the same page and the same open document.
    /// </summary>
    public static CPageCashier m_pInstance;
    
    /// <summary>
    /// Boxed cashier number; OpenDocument unboxes it with an (int) cast, which throws if the box is
    /// null or holds a different value type.
    /// </summary>
    public ValueType m_iCashier;
    public bool m_bDisplayImportCashier;
    
    public CPanel m_pLayout;
    public CDataGrid m_pDataGrid;
    public CTouchScreen m_pTouchMenu;
    /// <summary>
    /// True while a document is being saved or printed; OnCellClick refuses edits while it is set,
    /// and the save and print callbacks clear it on completion or failure.
    /// </summary>
    public bool m_bAddingDocument;
    /// <summary>
    /// Once true, the warning about a still valid licence nearing expiry is not shown again by
    /// OpenDocument for the lifetime of this page object.
    /// </summary>
    public bool m_bExpirityWarned;
    public DateTime m_pPriceActionsLicenseLastWarning;

    public DataGridAdapter m_pDataGridAdapter;
    
    public CButton m_pDelete;
    public CButton m_pFinish;
    public CButton m_pClose;
    public CButton m_pPartner;
    public CButton m_pPartnerRemove;
    
    public XmlElement m_pXmlCashier;
    public XmlElement m_pXmlOffice;
    public XmlElement m_pXmlCompany;
    public XmlElement m_pXmlRegion;
    
    public CButton m_pMenu;
    public CButton m_pTable;
    public CButton m_pPrintLastDocument;
    public CButton m_pItems;
    
    /// <summary>
    /// The clock timer, the fiscal sync timer and the input clear timer all share the OnTick
    /// handler, which tells them apart by comparing the sender.
    /// </summary>
    public System.Windows.Forms.Timer m_pDateTimeTimer;
    public System.Windows.Forms.Timer m_pFiscalSyncErrorCheckTimer;
    /// <summary>
    /// Counts fiscal sync timer ticks; OnTick runs the error file check whenever the count is a
    /// multiple of 60 and resets it to 0 when the check runs.
    /// </summary>
    public int m_iFiscalSyncErrorCheckCounter;
    /// <summary>
    /// Number of days before expiry from which a still valid licence makes OpenDocument show a
    /// warning.
    /// </summary>
    public static int LICENSE_CASHIER_WARNINGDAYS = 5;
    /// <summary>
    /// Grace days after expiry; OpenDocument adds DaysToExpire to this value to get the days left,
    /// so a licence that expired 3 days ago (DaysToExpire -3) leaves 12 days.
    /// </summary>
    public static int LICENSE_CASHIER_ALLOWEDDAYS = 15;
    /// <summary>
    /// Minimum number of hours between two fiscal sync error reports mailed by OnTick.
    /// </summary>
    public static int FISCALSYNC_WARNINGHOURS = 24;
    /// <summary>
    /// Only error files whose creation time is more than this many days in the past are included in
    /// the mailed report.
    /// </summary>
    public static int FISCALSYNC_WARNINGDAYS = 5;
    /// <summary>
    /// Guards p_bFiscalSyncErrorCheckImmediately between FiscalSyncErrorCheckImmediately, which
    /// sets it, and OnTick, which reads and clears it in one locked step.
    /// </summary>
    public static Mutex m_pFiscalSyncErrorCheckImmediatelyMutex = new Mutex();
    public static bool p_bFiscalSyncErrorCheckImmediately;
    /// <summary>
    /// Boxed DateTime of the last fiscal error report; null until the first report, so the first
    /// check that finds error files reports at once.
    /// </summary>
    public ValueType m_pLastFiscalSyncErrorCheck;
    
    /// <summary>
    /// Cached once in OnPageAfterVisible so the scanner is always given the same delegate instance
    /// each time the page becomes visible.
    /// </summary>
    public CScanner.ScannerDelegate m_pScannerDelegate;
    
    public CButton m_pUser;
    public CButton m_pNextDocument;
    public CButton m_pCashierTitle;
    public CButton m_pDateTime;
    
    public CPanel m_pCashierShortcuts;
    public CButton m_pSetAmountQuarter;
    public CButton m_pSetAmountHalf;
    public CButton m_pDecrementAmountOne;
    public CButton m_pIncrementAmountOne;
    
    public CPictureBox m_pSyncWarning;
    public CTextBox m_pInput;
    /// <summary>
    /// Clears the barcode input 300 ms after its last change; it starts disabled and OnValueChanged
    /// restarts it.
    /// </summary>
    public System.Windows.Forms.Timer m_pInputClearTimer;
    
    public bool m_bDisplayItemDisabled;
    
    /// <summary>
    /// Keeps a reference to the cipher column after the constructor's local variable goes out of
    /// scope.
    /// </summary>
    public DataGridColumn m_pColumnCipher;
    
    /// <summary>
    /// Same shape as ProcessScanner and ProcessBarcode(CScanner, String, String): scanner, decoded
    /// barcode and the raw buffer, returning whether the barcode was handled.
    /// </summary>
    public delegate bool ProcessBarcodeDelegate(CScanner pScanner, String sBarcode, String sOriginalBuffer);

    /// <summary>
    /// Codes compared against TTable.m_iDocumentType through int casts; the values are not
    /// consecutive, so code must use these names and not positions or ranges.
    /// </summary>
    public enum DocumentType { Receipt = 1, PackingList = 3, ComissionPackingList = 19, GiveBack = 21, Order = 27, PayIn = 30 }
    
    public partial class TTable
    {
        /// <summary>
        /// Header data of one open document; its lines are kept in m_pDataTable and the rest
        /// describes the document as a whole.
        /// </summary>
        public int m_iCashier;
        public int m_iDocumentType;
        public String m_sTable;
        public String m_sId;
        /// <summary>
        /// Boxed values; SelectPartner stores whatever it receives, including null.
        /// </summary>
        public ValueType m_iPartner;
        public ValueType m_iPartnersCostCenter;
        /// <summary>
        /// Boxed DateTime values; SetCreated uses the current time whenever either of them is null.
        /// </summary>
        public ValueType m_pCreated;
        public ValueType m_pServiced;
        /// <summary>
        /// One DataRow per document line, with the fixed set of columns added in the constructor
        /// below.
        /// </summary>
        public DataTable m_pDataTable;
        public String m_sNotice;
        
        public ValueType m_iSourceComputer;
        public ValueType m_iSourceSequence;
        public String m_sSourceDocument;
        public decimal m_iDiscount;

        public ValueType m_iTotal;
        
        public TTable()
        {
            try
            {
                // Every column except sCipher, sVisibleTitle, iAmount and iTotal gets
                // ColumnMapping Hidden; those four keep the default mapping and are exactly the
                // MappingNames of the four grid columns built in the page constructor, so adding a
                // visible field means adding a grid column too.
                m_pDataTable = new DataTable();
                
                DataColumn pColumn;
                
                pColumn = m_pDataTable.Columns.Add("iItem", typeof(Int32));
                pColumn.ColumnMapping = MappingType.Hidden;
                
                // Object column holding the item's XML element, so each line keeps a direct
                // reference to the item it was created from.
                pColumn = m_pDataTable.Columns.Add("pXmlItem", typeof(Object));
                pColumn.ColumnMapping = MappingType.Hidden;
                
                pColumn = m_pDataTable.Columns.Add("iOutputTaxPercent", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iOutputTaxTotal", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;
                
                pColumn = m_pDataTable.Columns.Add("bNett", typeof(Boolean));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("bService", typeof(Boolean));
                pColumn.ColumnMapping = MappingType.Hidden;
                
                pColumn = m_pDataTable.Columns.Add("sDescription", typeof(String));
                pColumn.ColumnMapping = MappingType.Hidden;

                // Untyped object columns; readers must cast what they find. pBuyerStats receives
                // the Hashtable from the buyer statistics page in BuyerStatsReturn.
                pColumn = m_pDataTable.Columns.Add("aDiscounts", typeof(Object));
                pColumn.ColumnMapping = MappingType.Hidden;
                
                pColumn = m_pDataTable.Columns.Add("pBuyerStats", typeof(Object));
                pColumn.ColumnMapping = MappingType.Hidden;
                
            	// Item code shown in the Šifra grid column.
            	m_pDataTable.Columns.Add("sCipher", typeof(String));
            	
            	// Plain item title; SetAmount(DataRow, Queue) puts it in the quantity prompt,
            	// while the grid shows sVisibleTitle.
            	pColumn = m_pDataTable.Columns.Add("sTitle", typeof(String));
                pColumn.ColumnMapping = MappingType.Hidden;
            	
            	// Text the grid shows in the Naziv column; InitializeVisibleTitle rebuilds it
            	// after the description or buyer statistics change.
            	m_pDataTable.Columns.Add("sVisibleTitle", typeof(String));
            	
            	pColumn = m_pDataTable.Columns.Add("iOriginalValueNett", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iOriginalValue", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;
                
                // Quantity of the line; written by SetAmount and shown in the grid with at most
                // four decimals.
                m_pDataTable.Columns.Add("iAmount", typeof(Decimal));
                
                pColumn = m_pDataTable.Columns.Add("sUnit", typeof(String));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iOriginalTotalNett", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iOriginalTotal", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iDiscount", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iDiscountTotal", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iValueNett", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iValue", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iExtraDiscount", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;

                pColumn = m_pDataTable.Columns.Add("iTotalNett", typeof(Decimal));
                pColumn.ColumnMapping = MappingType.Hidden;
                
                // Line total shown in the Znesek column with two decimals.
                m_pDataTable.Columns.Add("iTotal", typeof(Decimal));
            }
            catch(Exception pException)
            {
                // Every catch in this class builds the same report: the message, the exception's
                // stack trace and the current call stack, then logs it, writes it, mails it and
                // shows it, and the exception goes no further.
                string sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            
                CDebug.Debug(sError);
                CDebug.Write(sError);
                
                CDebug.SendMail("Debug report", sError);
                CDebug.Show(sError, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// Document currently shown and edited; all editing, calculation and display methods here read
    /// and write through it.
    /// </summary>
    public TTable m_pCurrentTable;

    public class TBuyerStatValue
    {
        /// <summary>
        /// A buyer statistic held both as its raw value and as its text form.
        /// </summary>
        public object m_pValue;
        public String m_sValue;
    }

    #endregion
    /*===========================================================================
    |   Function    : Constructor.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public CPageCashier()
    {
        try
        {
            // A second construction returns here and leaves the new object without controls,
            // handlers or timers; callers should go through Instance.
            if (m_pInstance != null)
                return;
                
            m_pInstance = this;
            
            // Global events are hooked here; because only the first constructed object gets past
            // the guard, each handler is registered once.
            CMobile.Instance.AfterLoadSettings += OnAfterLoadSettings;
            CWndMobile.PageAfterVisible += OnPageAfterVisible;
            
            // Two lookups of open documents: by the "cashier/table" key that GetTable builds, and
            // by id.
            m_pTablesByTable = new Hashtable();
            m_pTablesById = new Hashtable();
            
            StringBuilder pHtml = new StringBuilder();
            {
            	// Border colours depend on CMobile.Style2: the outer separators 1 and 9 use
            	// #404040 or #808080, all other borders use #707070 or #B0B0B0.
            	String sBorder1, sBorder2, sBorder3, sBorder4, sBorder5, sBorder6, sBorder7, sBorder9;
            	
            	if(CMobile.Style2)
            	{
            	    sBorder1 = "#404040";
            	}
            	else
            	    sBorder1 = "#808080";
            	if(CMobile.Style2)
            	{
            	    sBorder2 = "#707070";
            	}
            	else
            	    sBorder2 = "#B0B0B0";
            	if(CMobile.Style2)
            	{
            	    sBorder3 = "#707070";
            	}
            	else
            	    sBorder3 = "#B0B0B0";
            	if(CMobile.Style2)
            	{
            	    sBorder4 = "#707070";
            	}
            	else
            	    sBorder4 = "#B0B0B0";
            	if(CMobile.Style2)
            	{
            	    sBorder5 = "#707070";
            	}
            	else
            	    sBorder5 = "#B0B0B0";
            	if(CMobile.Style2)
            	{
            	    sBorder6 = "#707070";
            	}
            	else
            	    sBorder6 = "#B0B0B0";
            	if(CMobile.Style2)
            	{
            	    sBorder7 = "#707070";
            	}
            	else
            	    sBorder7 = "#B0B0B0";
            	if(CMobile.Style2)
            	{
            	    sBorder9 = "#404040";
            	}
            	else
            	    sBorder9 = "#808080";
            	
                // Layout template: each td id names a cell that is later fetched with
                // m_pLayout["id"], so renaming an id here breaks those lookups. Rows marked
                // display none (sync warning, notice, created, serviced, partner info and the
                // table button) start hidden and are switched on through m_bVisible.
                pHtml.Append("<table><tr height=\"22px\"><td width=\"50%\"><table><tr height=\"11px\"><td width=\"*\" id=\"pCashierTitle\"></td></tr><tr height=\"*\"><td width=\"*\" id=\"pDateTime\"></td></tr></table></td><td width=\"*\"><table><tr height=\"11px\"><td width=\"*\" id=\"pUser\"></td></tr><tr height=\"*\"><td width=\"*\" id=\"pNextDocument\"></td></tr></table></td><td width=\"22px\" id=\"pSyncWarning\" style=\"display: none\"></td></tr><tr height=\"20px\" id=\"pNoticeContainer\" style=\"display: none\"><td width=\"*\" id=\"pNotice\" style=\"font-size: 8px; color: black;\" bgcolor=\"#FFC700\"></td></tr><tr height=\"20px\" id=\"pCreatedContainer\" style=\"display: none\"><td width=\"*\" id=\"pCreated\" style=\"font-size: 8px; color: white;\" bgcolor=\"#AF3400\"></td></tr><tr height=\"10px\" id=\"pServicedContainer\" style=\"display: none\"><td width=\"*\" id=\"pServiced\" style=\"font-size: 8px; color: white;\" bgcolor=\"#AF3400\"></td></tr><tr height=\"20px\" id=\"pPartnerInfoContainer\" style=\"display: none\"><td width=\"*\" id=\"pPartnerInfo\" style=\"font-size: 8px; color: white;\" bgcolor=\"#037700\"></td></tr><tr height=\"35%\" id=\"pCashierContainerTr\"><td width=\"*\" id=\"pCashierContainerTd\"><table><tr height=\"13px\" bgcolor=\""+sBorder7+"\"><td width=\"50px\" style=\"color: white; font-size: 10px\" id=\"pCipherTitleContainer\">Šifra</td><td width=\"*\" style=\"color: white; font-size: 10px\">Naziv</td><td width=\"50px\" style=\"color: white; font-size: 10px\">Količina</td><td width=\"55px\" align=\"right\" style=\"color: white; font-size: 10px; padding-right: 10px\">Znesek</td></tr><tr height=\"*\"><td width=\"*\" id=\"pCashier\"></td></tr><tr height=\"0px\" id=\"pInputContainer\" bgcolor=\"" + sBorder6 + "\"><td width=\"2px\"></td><td width=\"50px\" bgcolor=\"white\" valign=\"middle\" style=\"font-size: 9px; padding-left: 2px\">Barkoda:</td><td width=\"162px\" id=\"pInput\"></td><td width=\"*\"></td></tr></table></td><td width=\"*\" id=\"pTouchMenuContainerRight\" style=\"border-left: 2px solid " + sBorder5 + "\"></td></tr><tr height=\"2px\" bgcolor=\"" + sBorder4 + "\"></tr><tr height=\"45px\" id=\"pShortcutsContainer\" bgcolor=\"" + sBorder3 + "\"><td width=\"60px\" id=\"pDelete\"></td><td width=\"60px\" id=\"pClose\" style=\"padding-left: 1px\"></td><td width=\"*\" id=\"pCashierShortcutsContainer\" style=\"padding-left: 1px\"></td><td width=\"80px\" id=\"pFinish\" style=\"padding-left: 1px\"></td></tr><tr height=\"2px\" bgcolor=\"" + sBorder2 + "\"></tr><tr height=\"*\" id=\"pTouchMenuContainerBottom\"><td width=\"*\" id=\"pTouchMenuBottom\"></td></tr><tr height=\"1px\" bgcolor=\"" + sBorder1 + "\"></tr><tr height=\"40px\" bgcolor=\"" + sBorder9 + "\"><td width=\"20%\" style=\"max-width: 60px\" id=\"pMenu\"></td><td width=\"20%\" id=\"pTable\" style=\"max-width: 60px; padding-left: 1px; display: none\"></td><td width=\"*\"></td><td width=\"20%\" id=\"pLastDocument\" style=\"max-width: 60px;\"></td><td width=\"20%\" id=\"pPartner\" style=\"max-width: 60px; padding-left: 1px\"></td><td width=\"20%\" id=\"pItems\" style=\"max-width: 60px; padding-left: 1px\"></td></tr></table>");
            }
            
            // The layout must be initialized from the template before any m_pLayout["id"] lookup
            // below, since every control is placed into a cell it defines.
            m_pLayout = new CPanel();
            m_pLayout.Initialize(pHtml.ToString());
            
            Controls.Add(m_pLayout);
            
            // The touch menu raises Submit into the same OnSubmit handler that all buttons on this
            // page use.
            m_pTouchMenu = new CTouchScreen(0, 0, typeof(CTouchMenu.CKey));
            m_pTouchMenu.Submit += new CTouchScreen.TouchEventHandler(OnSubmit);
            
            if(CMobile.Style2)
            {
                m_pTouchMenu.BackColor = CColorTranslator.FromHtml("#707070");
            }
            
            // Barcode input box: losing focus refocuses it while the page is visible, each value
            // change restarts the clear timer, and a key listener is attached to its underlying
            // EditText.
            m_pInput = new CTextBox(typeof(String));
            m_pInput.LostFocus += new System.EventHandler(OnLostFocus);
            m_pInput.ValueChanged += new System.EventHandler(OnValueChanged);
            m_pInput.m_pEditText.SetOnKeyListener(new CPageCashierOnKeyListener());
            
            m_pLayout["pInput"].Controls.Add(m_pInput);
            {
                // The four header buttons (title, clock, user, next document) share a flat dark
                // blue style with no border or gradient and the OnSubmit handler; OnTick writes
                // the clock text.
                m_pCashierTitle = new CButton();
                
                m_pLayout["pCashierTitle"].Controls.Add(m_pCashierTitle);
                
                m_pCashierTitle.Submit += new System.EventHandler(OnSubmit);
                
                m_pCashierTitle.Font = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Regular);
                m_pCashierTitle.BackColor = CColorTranslator.FromHtml("#000080");
                m_pCashierTitle.ForeColor = System.Drawing.Color.White;
                m_pCashierTitle.m_iBorderSize = 0;
                m_pCashierTitle.m_iStyle = CButton.Style.Default;
                m_pCashierTitle.m_bDisableGradient = true;
                
                m_pDateTime = new CButton();
                
                m_pLayout["pDateTime"].Controls.Add(m_pDateTime);
                
                m_pDateTime.Submit += new System.EventHandler(OnSubmit);
                
                m_pDateTime.Font = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Regular);
                m_pDateTime.BackColor = CColorTranslator.FromHtml("#000080");
                m_pDateTime.ForeColor = System.Drawing.Color.White;
                m_pDateTime.m_iBorderSize = 0;
                m_pDateTime.m_iStyle = CButton.Style.Default;
                m_pDateTime.m_bDisableGradient = true;
                
                m_pUser = new CButton();
                
                m_pLayout["pUser"].Controls.Add(m_pUser);
                
                m_pUser.Submit += new System.EventHandler(OnSubmit);
                
                // User and next document labels are aligned to the far (right) edge of their
                // cells, while title and clock use the default alignment.
                m_pUser.m_pHorizontalAlignment = System.Drawing.StringAlignment.Far;
                m_pUser.Font = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Regular);
                m_pUser.BackColor = CColorTranslator.FromHtml("#000080");
                m_pUser.ForeColor = System.Drawing.Color.White;
                m_pUser.m_iBorderSize = 0;
                m_pUser.m_iStyle = CButton.Style.Default;
                m_pUser.m_bDisableGradient = true;
                
                m_pNextDocument = new CButton();
                
                m_pLayout["pNextDocument"].Controls.Add(m_pNextDocument);
                
                m_pNextDocument.Submit += new System.EventHandler(OnSubmit);
                
                m_pNextDocument.m_pHorizontalAlignment = System.Drawing.StringAlignment.Far;
                m_pNextDocument.Font = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Bold);
                m_pNextDocument.BackColor = CColorTranslator.FromHtml("#000080");
                m_pNextDocument.ForeColor = System.Drawing.Color.White;
                m_pNextDocument.m_iBorderSize = 0;
                m_pNextDocument.m_iStyle = CButton.Style.Default;
                m_pNextDocument.m_bDisableGradient = true;
            }
            
            // BackColor is set after ButtonStyle, so the red colour replaces whatever the cancel
            // style assigns.
            m_pDelete = new CButton();
            m_pDelete.Text = "BRIŠI";
            
            CMobile.ButtonStyle(m_pDelete, CMobile.ButtonType.Cancel);
            
            m_pDelete.BackColor = CColorTranslator.FromHtml("#FF0000");
            
            m_pDelete.Submit += new System.EventHandler(OnSubmit);
            
            m_pLayout["pDelete"].Controls.Add(m_pDelete);
            
            m_pClose = new CButton();
            m_pClose.Text = "";
            
            CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Function);
            
            // The close button gets a light yellow background and black text after the function
            // style is applied.
            m_pClose.BackColor = CColorTranslator.FromHtml("#FFE589");
            m_pClose.ForeColor = System.Drawing.Color.Black;
            
            m_pClose.Submit += new System.EventHandler(OnSubmit);
            
            m_pLayout["pClose"].Controls.Add(m_pClose);
            
            {
                // Fixed buttons
                {
                    m_pItems = new CButton();
                    m_pItems.Text = "Išči artikel";
                    
                    CMobile.ButtonStyle(m_pItems, CMobile.ButtonType.Function);
            
                    m_pLayout["pItems"].Controls.Add(m_pItems);
                    
                    m_pItems.Submit += new System.EventHandler(OnSubmit);
                    
                    m_pPartner = new CButton();
                    m_pPartner.Text = "Določi partnerja";
                    
                    CMobile.ButtonStyle(m_pPartner, CMobile.ButtonType.Function);
            
                    m_pLayout["pPartner"].Controls.Add(m_pPartner);
                    
                    m_pPartner.Submit += new System.EventHandler(OnSubmit);
                    
                    // Both partner buttons are added to the same pPartner cell.
                    m_pPartnerRemove = new CButton();
                    m_pPartnerRemove.Text = "Odstrani partnerja";
                    
                    CMobile.ButtonStyle(m_pPartnerRemove, CMobile.ButtonType.Function);
            
                    m_pLayout["pPartner"].Controls.Add(m_pPartnerRemove);
                    
                    m_pPartnerRemove.Submit += new System.EventHandler(OnSubmit);
                    
                    m_pMenu = new CButton();
                    m_pMenu.Text = "Meni";
                    
                    CMobile.ButtonStyle(m_pMenu, CMobile.ButtonType.Function);
                    
                    m_pLayout["pMenu"].Controls.Add(m_pMenu);
                    
                    m_pMenu.Submit += new System.EventHandler(OnSubmit);
                    
                    // The table button draws its shortcut text in the bottom right corner in
                    // white, shifted 4 px left and 2 px up.
                    m_pTable = new CButton();
                    m_pTable.Text = "";
                    
                    CMobile.ButtonStyle(m_pTable, CMobile.ButtonType.Function);
                    
                    m_pTable.m_iShortcutPosition = CButton.ShortcutPosition.BottomRight;
                    m_pTable.m_pShortcutForeColor = System.Drawing.Color.White;
                    m_pTable.m_pShortcutFont = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Regular);
                    m_pTable.m_iShortcutPositionOffsetX = -4;
                    m_pTable.m_iShortcutPositionOffsetY = -2;
                    
                    m_pLayout["pTable"].Controls.Add(m_pTable);
                    
                    m_pTable.Submit += new System.EventHandler(OnSubmit);
                    
                    m_pPrintLastDocument = new CButton();
                    m_pPrintLastDocument.Text = "";
                    
                    CMobile.ButtonStyle(m_pPrintLastDocument, CMobile.ButtonType.Function);
                    
                    m_pLayout["pLastDocument"].Controls.Add(m_pPrintLastDocument);
                    
                    m_pPrintLastDocument.Submit += new System.EventHandler(OnSubmit);
                }
                
                // Fires every second; OnTick rewrites the date and time button from the current
                // clock.
                m_pDateTimeTimer = new System.Windows.Forms.Timer();
                
                m_pDateTimeTimer.Tick += new System.EventHandler(OnTick);
                m_pDateTimeTimer.Interval = 1000;
                m_pDateTimeTimer.Enabled = true;
                
                // Also ticks every second, but OnTick only does real work on every 60th tick, so
                // the error check runs about once a minute.
                m_pFiscalSyncErrorCheckTimer = new System.Windows.Forms.Timer();
                
                m_pFiscalSyncErrorCheckTimer.Tick += new System.EventHandler(OnTick);
                m_pFiscalSyncErrorCheckTimer.Interval = 1000;
                m_pFiscalSyncErrorCheckTimer.Enabled = true;
                
                // Starting at 0 makes the very first tick a multiple of 60, so the first check
                // runs right after the page is built.
                m_iFiscalSyncErrorCheckCounter = 0;
                
                // Left disabled until the first input change; OnValueChanged switches it on.
                m_pInputClearTimer = new System.Windows.Forms.Timer();
                
                m_pInputClearTimer.Tick += new System.EventHandler(OnTick);
                m_pInputClearTimer.Interval = 300;
                m_pInputClearTimer.Enabled = false;
            }
            
            {
                m_pFinish = new CButton();
                m_pFinish.Text = "";
                
                // Finish button starts with empty text on a green background.
                m_pFinish.BackColor = CColorTranslator.FromHtml("#16D535");
                
                m_pFinish.Submit += new System.EventHandler(OnSubmit);
                
                m_pFinish.Font = new System.Drawing.Font("Arial", 9, System.Drawing.FontStyle.Regular);
                m_pLayout["pFinish"].Controls.Add(m_pFinish);
                
                // Warning icon in the header; its cell starts hidden and DisplaySyncWarning
                // switches it on and off.
                m_pSyncWarning = new CPictureBox();
                
		        m_pSyncWarning.BackColor = CColorTranslator.FromHtml("#000080");
        
		        m_pSyncWarning.Submit += new System.EventHandler(OnSubmit);

                // The asset stream is handed to the picture box as its image and is not closed
                // here.
                System.IO.Stream sImage = Application.Context.Assets.Open("Resources/warning.png");
            		    
    		    m_pSyncWarning.Image = sImage;
                
                m_pLayout["pSyncWarning"].Controls.Add(m_pSyncWarning);
            }
            
            m_pDataGrid = new CDataGrid();
            
            // Row height scales with CMobile.m_iSizeFactor; a factor of 1.5 gives 45 px rows.
            m_pDataGrid.RowHeight = (int) (30 * CMobile.m_iSizeFactor);
            
            m_pDataGrid.CellClick += new System.Windows.Forms.DataGridCellClickEventHandler(this.OnCellClick);
            m_pDataGrid.CellDoubleClick += new System.Windows.Forms.DataGridCellClickEventHandler(this.OnCellDoubleClick);

            // Keeps the scrollbar visible instead of fading it out.
            m_pDataGrid.m_pListView.ScrollbarFadingEnabled = false;
            
            m_pLayout["pCashier"].Controls.Add(m_pDataGrid);
            
            {
                DataGridColumn pColumnCipher = new CDataGridColumn();
                pColumnCipher.HeaderText = "Šifra";
                pColumnCipher.MappingName = "sCipher";
                
                // Column widths scale with the size factor; at factor 2 the 50 px cipher column
                // becomes 100 px.
                pColumnCipher.Width = (int) (50 * CMobile.m_iSizeFactor);
                
                m_pDataGrid.AddColumn(pColumnCipher);
                
                m_pColumnCipher = pColumnCipher;
            }
            
            {
                DataGridColumn pColumnTitle = new CDataGridColumn();
                pColumnTitle.HeaderText = "Naziv";
                pColumnTitle.MappingName = "sVisibleTitle";
                
                // The title column takes whatever width the fixed columns leave.
                pColumnTitle.m_bFill = true;
                
                m_pDataGrid.AddColumn(pColumnTitle);
            }
            
            {
                DataGridColumn pColumnAmount = new CDataGridColumn();
                pColumnAmount.HeaderText = "Količina";
                pColumnAmount.MappingName = "iAmount";
                
                pColumnAmount.Width = (int) (50 * CMobile.m_iSizeFactor);
                
                // Editable column
                {
                    // Normal and selected colours are the same grey, so the amount column looks
                    // the same when selected; clicking it opens the quantity input through
                    // OnCellClick.
                    pColumnAmount.BackgroundColor = CColorTranslator.FromHtml("#E0E0E0");
                    pColumnAmount.SelectionBackgroundColor = CColorTranslator.FromHtml("#E0E0E0");
                    
                    pColumnAmount.ForegroundColor = System.Drawing.Color.Black;
                    pColumnAmount.SelectionForegroundColor = System.Drawing.Color.Black;
                }
                
                // "0.####" under the Slovenian culture shows up to four decimals with a decimal
                // comma, so 1.5 is shown as "1,5" and 2 as "2".
                pColumnAmount.Format = "0.####";
                pColumnAmount.FormatInfo = new System.Globalization.CultureInfo("sl-SI");
                pColumnAmount.TextAlign = System.Drawing.ContentAlignment.TopLeft;
                
                m_pDataGrid.AddColumn(pColumnAmount);
            }
            
            {
                DataGridColumn pColumnTotal = new CDataGridColumn();
                pColumnTotal.HeaderText = "Znesek";
                pColumnTotal.MappingName = "iTotal";
                
                pColumnTotal.Width = (int) (55 * CMobile.m_iSizeFactor);
                
                // N2 under the Slovenian culture groups thousands with dots and uses a decimal
                // comma, so 1234.5 is shown as "1.234,50".
                pColumnTotal.Format = "N2";
                pColumnTotal.FormatInfo = new System.Globalization.CultureInfo("sl-SI");
                pColumnTotal.TextAlign = System.Drawing.ContentAlignment.TopRight;
                
                // Right padding of 10 px times the size factor keeps the right-aligned totals off
                // the grid edge.
                pColumnTotal.Padding = new Padding(0, 0, (int) (10 * CMobile.m_iSizeFactor), 0);
                
                // Cells of the total column are created as CDataGridValueCell.
                pColumnTotal.m_pCellType = typeof(CDataGridValueCell);
                
                m_pDataGrid.AddColumn(pColumnTotal);
            }
            
            StringBuilder pShortcutsHtml = new StringBuilder();
            {
                String sBorder1;
                
                if(CMobile.Style2)
                {
                    sBorder1 = "#707070";
                }
                else
                    sBorder1 = "#B0B0B0";
                
                // The shortcuts panel is nested inside pCashierShortcutsContainer; its four ids
                // are looked up on m_pCashierShortcuts, not on m_pLayout.
                pShortcutsHtml.Append("<table><tr height=\"*\" bgcolor=\"" + sBorder1 + "\"><td width=\"25%\" id=\"pSetAmountQuarter\" style=\"max-width: 60px; padding-right: 1px\"></td><td width=\"25%\" id=\"pSetAmountHalf\" style=\"max-width: 60px; padding-right: 1px\"></td><td width=\"25%\" id=\"pDecrementAmountOne\" style=\"max-width: 60px; padding-right: 1px\"></td><td width=\"25%\" id=\"pIncrementAmountOne\" style=\"max-width: 60px; padding-right: 1px\"></td></tr></table>");
            }
            
            m_pCashierShortcuts = new CPanel();
            m_pCashierShortcuts.Initialize(pShortcutsHtml.ToString());
            
            m_pLayout["pCashierShortcutsContainer"].Controls.Add(m_pCashierShortcuts);
            
            {
                // The four quantity shortcut buttons register MouseDown rather than Submit, so
                // they react through OnMouseDown when pressed.
                m_pSetAmountQuarter = new CButton();
                m_pSetAmountQuarter.Text = "1/4";
                
                m_pSetAmountQuarter.BackColor = System.Drawing.Color.Blue;
                m_pSetAmountQuarter.ForeColor = System.Drawing.Color.White;
                
                m_pSetAmountQuarter.m_pHorizontalAlignment = System.Drawing.StringAlignment.Center;
                m_pSetAmountQuarter.m_pVerticalAlignment = System.Drawing.StringAlignment.Center;
                
                m_pCashierShortcuts["pSetAmountQuarter"].Controls.Add(m_pSetAmountQuarter);
                
                m_pSetAmountQuarter.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
                
                m_pSetAmountHalf = new CButton();
                m_pSetAmountHalf.Text = "1/2";
                
                m_pSetAmountHalf.BackColor = System.Drawing.Color.Blue;
                m_pSetAmountHalf.ForeColor = System.Drawing.Color.White;
                
                m_pSetAmountHalf.m_pHorizontalAlignment = System.Drawing.StringAlignment.Center;
                m_pSetAmountHalf.m_pVerticalAlignment = System.Drawing.StringAlignment.Center;
                
                m_pCashierShortcuts["pSetAmountHalf"].Controls.Add(m_pSetAmountHalf);
                
                m_pSetAmountHalf.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
                
                m_pDecrementAmountOne = new CButton();
                m_pDecrementAmountOne.Text = "-1";
                
                m_pDecrementAmountOne.BackColor = System.Drawing.Color.Blue;
                m_pDecrementAmountOne.ForeColor = System.Drawing.Color.White;
                
                m_pDecrementAmountOne.m_pHorizontalAlignment = System.Drawing.StringAlignment.Center;
                m_pDecrementAmountOne.m_pVerticalAlignment = System.Drawing.StringAlignment.Center;
                
                m_pCashierShortcuts["pDecrementAmountOne"].Controls.Add(m_pDecrementAmountOne);
                
                m_pDecrementAmountOne.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
                
                m_pIncrementAmountOne = new CButton();
                m_pIncrementAmountOne.Text = "+1";
                
                m_pIncrementAmountOne.BackColor = System.Drawing.Color.Blue;
                m_pIncrementAmountOne.ForeColor = System.Drawing.Color.White;
                
                m_pIncrementAmountOne.m_pHorizontalAlignment = System.Drawing.StringAlignment.Center;
                m_pIncrementAmountOne.m_pVerticalAlignment = System.Drawing.StringAlignment.Center;
                
                m_pCashierShortcuts["pIncrementAmountOne"].Controls.Add(m_pIncrementAmountOne);
                
                m_pIncrementAmountOne.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
            }
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : Get.
    |
    |   Returns     : CPageCashier.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public static CPageCashier Instance
    {
        get
        {
            try
            {
                // Creates the page on first use; the constructor already sets m_pInstance itself,
                // so the assignment here stores the same object.
                if (m_pInstance == null)
                    m_pInstance = new CPageCashier();
            }
            catch (Exception pException)
            {
                String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            
                CDebug.Debug(sError);
                CDebug.Write(sError);
                
                CDebug.SendMail("Debug report", sError);
                CDebug.Show(sError, CDebug.Error);
            }

            return m_pInstance;
        }
    }
    
    /// <summary>
    /// Filled and read by GetTable using keys of the form "cashier/table".
    /// </summary>
    public Hashtable m_pTablesByTable;
    public Hashtable m_pTablesById;
    
    /*===========================================================================
    |   Function    : SetTable.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void SetTable(bool bSuccessful, Object[] aArguments)
    {
        try
        {
            // The cashier page is selected first, so it comes back whether the entry was accepted,
            // rejected or the dialog was cancelled.
            CWndMobile.SelectPage(Instance, false);
            
            if(bSuccessful)
            {
                // The first argument carries the typed entry; null or an empty string is rejected
                // with an error and nothing else changes.
                String sEntry = aArguments[0] as String;
                
                if(sEntry == null || sEntry.Equals(""))
                {
                    CDebug.Show("Napačen vnos.", CDebug.Error);
                    return;
                }
                
                // Hands the checked entry to the SetTable(String) overload.
                SetTable(sEntry);
            }
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : GetTable.
    |
    |   Returns     : TTable.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public TTable GetTable(int iCashier, String sTable)
    {
        try
        {
            // The key joins cashier and table with a slash, so cashier 3 and table "A1" give
            // "3/A1"; a missing key gives null from the Hashtable, and a value of any other type
            // gives null from the as cast.
            return m_pTablesByTable[iCashier + "/" + sTable] as TTable;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return null;
    }

    /*===========================================================================
    |   Function    : SetDescription.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void SetDescription(DataRow pRow, String sDescription)
    {
        try
        {
            // The description is stored first and the visible title rebuilt afterwards, so the
            // grid text always includes the new description.
            pRow["sDescription"] = sDescription;
            
            InitializeVisibleTitle(pRow);
        }
        catch (Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : CalculateRow.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void CalculateRow(DataRow pRow)
    {
        try
        {
            // Delegates to the two-argument overload with the company XML as context.
            this.CalculateRow(pRow, m_pXmlCompany);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : AddDocument_SaveDocument.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void AddDocument_SaveDocument()
    {
        try
        {
                // Saving runs on a named worker thread and this method returns at once;
                // m_bAddingDocument is cleared here only when starting the thread fails, otherwise
                // the save loop and its callbacks must clear it.
                Thread pSaveDocumentThread = new Thread(AddDocument_SaveDocumentMainLoop);
                pSaveDocumentThread.Name = "CPageCashier::AddDocument_SaveDocumentMainLoop";
                pSaveDocumentThread.Start();
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            
            m_bAddingDocument = false;
        }
    }
    
    /*===========================================================================
    |   Function    : AddDocument_SaveDocument_Error.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public bool AddDocument_SaveDocument_Error(Object[] aArguments)
    {
        try
        {
            // Error callback of the save: hides the progress window and clears m_bAddingDocument
            // so the grid accepts edits again, returning true.
            CWndProgress.Hide();
            
            m_bAddingDocument = false;
            
            return true;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            
            m_bAddingDocument = false;
        }
        
        return false;
    }

    /*===========================================================================
    |   Function    : AddDocument_PrintDocument.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public bool AddDocument_PrintDocument(Object[] aArguments)
    {
        try
        {
            // Arguments: [0] is the document info and [1] an optional barcode; with a one-element
            // array the barcode is null.
            CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;
            String sBarcode = aArguments.Length < 2 ? null : aArguments[1] as String;
            
            // Printing runs on a named worker thread that receives the document info and barcode
            // packed in one object array.
            Thread pPrintDocumentThread = new Thread(AddDocument_PrintDocumentMainLoop);
            pPrintDocumentThread.Name = "CPageCashier::AddDocument_PrintDocumentMainLoop";
            pPrintDocumentThread.Start(new Object[] { pDocumentInfo, sBarcode });
            
            return true;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            
            m_bAddingDocument = false;
        }
        
        return false;
    }
    
    /*===========================================================================
    |   Function    : AddDocument_PrintPreview.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public bool AddDocument_PrintPreview(Object[] aArguments)
    {
        try
        {
        	CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;
        	
            // Hands the document to CFunctions.PrintDocument with AddDocument_Printed for both
            // completion callbacks, plus ImportCashier and CopyDocument, each with the document
            // info as argument.
            CFunctions.PrintDocument(pDocumentInfo, true, false, Instance, AddDocument_Printed, AddDocument_Printed, ImportCashier, CopyDocument, new object[] { pDocumentInfo });
            
            // m_bAddingDocument is cleared as soon as PrintDocument returns.
            m_bAddingDocument = false;
            
            return true;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
            
            m_bAddingDocument = false;
        }
        
        return false;
    }
    
    /*===========================================================================
    |   Function    : AddDocument_Printed.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public bool AddDocument_Printed(bool bPrinted, Object[] aArguments)
    {
        try
        {
            CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;

            if(bPrinted)
            {
                    // Only a confirmed print of a sales invoice, credit note to customer or POS
                    // trade document increments the copy counter; other types and unprinted runs
                    // skip it.
                    CIndex.TIndexRow pIndexRow = CIndex.GetIndexRow(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence);
                    
                    if (pIndexRow.m_iType == (int)CCollection.DocumentType.SalesInvoice || pIndexRow.m_iType == (int)CCollection.DocumentType.CreditNoteToCustomer || pIndexRow.m_iType == (int)CCollection.DocumentType.POSTrade) //Račun
                    CFunctions.IncrementCopy(pDocumentInfo);
            }
            
            // Completion runs whether or not anything was printed, and its result becomes this
            // method's result.
            return AddDocument_Completed(aArguments);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }
    
    /*===========================================================================
    |   Function    : SyncDocument.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public bool SyncDocument(Object[] aArguments)
    {
        try
        {
            CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;
            
            // A set holding only this document; it is passed inside the callback arguments and
            // also as the last argument of CFunctions.Sync.
            Hashtable pDocumentSynchronization = new Hashtable();
            
            // The document info object itself is the key, so the entry is matched by reference
            // unless TDocumentInfo overrides equality.
            pDocumentSynchronization[(object) pDocumentInfo] = true;
            
            CFunctions.Sync(CFunctions.SyncType.Documents, false, false, true, SyncDocument_Complete, new Object[] { pDocumentSynchronization }, pDocumentSynchronization);
            
            return true;
	    }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }
    
    /*===========================================================================
    |   Function    : TransportPersons_SourcePlace.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void TransportPersons_SourcePlace(bool bDialogResult, Object[] aArguments)
    {
        try
        {
            if(bDialogResult)
            {
                // Arguments from the caller: [0] the line being filled and [1] the queue of
                // remaining row questions.
                DataRow pRow = aArguments[0] as DataRow;
                
                Queue<String> pRowQuestions = aArguments[1] as System.Collections.Generic.Queue<string>;
                
                // The prediction currently held by the places page is the chosen source; it is
                // captured here and passed on as the third argument, because the same page is
                // reused to pick the target.
                XmlElement pXmlPrediction = CPagePlaces.Instance.m_pXmlPrediction;
                
                CPagePlaces.Instance.m_sTitle = "Izberite cilj";

                // When a target is picked, TransportPersons_TargetPlace receives the row, the
                // question queue and the source prediction.
                CPagePlaces.Instance.m_pReturnFunction = new CPagePlaces.ReturnFunction(TransportPersons_TargetPlace);
                
                CPagePlaces.Instance.m_aArguments = new Object[] { pRow, pRowQuestions, pXmlPrediction };
                
                // On cancel the else branch just returns to the cashier page without touching the
                // row.
                CWndMobile.SelectPage(CPagePlaces.Instance);
            }
            else
                CWndMobile.SelectPage(Instance, false);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : TransportPersons_TargetPlace.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void TransportPersons_TargetPlace(bool bDialogResult, Object[] aArguments)
    {
        try
        {
            // Row and question queue are read before the result check, but only the confirmed
            // branch uses them.
            DataRow pRow = aArguments[0] as DataRow;
            
            Queue<String> pRowQuestions = aArguments[1] as System.Collections.Generic.Queue<string>;
            
            if(bDialogResult)
            {
                XmlElement pXmlSourcePlace = aArguments[2] as XmlElement;
                
                XmlElement pXmlTargetPlace = CPagePlaces.Instance.m_pXmlPrediction;
                
                // Both predictions must contain a place_id element; the ids are inserted into the
                // place details requests below.
                String sPlace3 = pXmlSourcePlace["place_id"].InnerText;
                String sPlace4 = pXmlTargetPlace["place_id"].InnerText;
                
                String sSource = null;
                String sTarget = null;
                
                // Distance in metres, filled from the distance matrix response.
                int iMeters = 0;
                
                //Source - Target
                {
                    // All three requests share one try: any network, parse or missing element
                    // failure (a missing element makes the indexer return null and InnerText
                    // throw) returns to the cashier with an error and leaves the row unchanged.
                    try
                    {
                        XmlDocument pXmlSourceDocument = null;
                        
                        {
                            String sApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
                            
                            // GET /maps/api/place/details/xml?placeid=7cf242029054191f44261aca6119ac772e09edd1&key=REGISTERED_API_KEY
                            String sUrl = CPagePlaces.MapsAddress() + "/maps/api/place/details/xml" + "?" +
                                "placeid=" + sPlace3 + "&" +
                                "key=" + sApiKey;
                                
                            // Place details request for the source, with fixed timeouts in
                            // milliseconds: 30 s for DNS and 10 s each for connecting, sending and
                            // receiving each buffer.
                            CHttpWebRequest pHttpWebRequest = CHttpWebRequest.Create(sUrl);
                        
                            pHttpWebRequest.Method = "GET";
                    
                            pHttpWebRequest.m_iTimeoutDnsResolve = 30000;
                            pHttpWebRequest.m_iTimeoutConnection = 10000;
                            pHttpWebRequest.m_iTimeoutSendHeaderAndContent = 10000;
                            pHttpWebRequest.m_iTimeoutReceiveOneBuffer = 10000;
                        
                            pHttpWebRequest.ContentType = "text/xml";
                            pHttpWebRequest.Proxy = new WebProxy();
                            pHttpWebRequest.AcceptLanguage = CTranslator.m_aLanguages;
                            pHttpWebRequest.SendChunked = true;
                            pHttpWebRequest.TransmissionWarranty = false;
                            pHttpWebRequest.m_sUserAgent = "TS Mobile " + CMobile.Version();
                        
                            CHttpWebResponse pHttpWebResponse = pHttpWebRequest.GetResponse();
                            System.IO.Stream pResponseStream = pHttpWebResponse.GetResponseStream();
                            System.IO.StreamReader pStreamReader = new StreamReader(pResponseStream, Encoding.UTF8, true, 16384);
                            System.Xml.XmlTextReader pXmlTextReader = new XmlTextReader(pStreamReader);
                            // With no XML resolver the reader does not fetch external resources
                            // referenced by the response.
                            pXmlTextReader.XmlResolver = null;
                            pXmlSourceDocument = new System.Xml.XmlDocument();
                        
                            pXmlSourceDocument.Load(pXmlTextReader);
                        }
                        
                        XmlDocument pXmlTargetDocument = null;
                        
                        {
                            String sApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
                            
                            // GET /maps/api/place/details/xml?placeid=7cf242029054191f44261aca6119ac772e09edd1&key=REGISTERED_API_KEY
                            String sUrl = CPagePlaces.MapsAddress() + "/maps/api/place/details/xml" + "?" +
                                "placeid=" + sPlace4 + "&" +
                                "key=" + sApiKey;
                                
                            // Same place details request for the target place.
                            CHttpWebRequest pHttpWebRequest = CHttpWebRequest.Create(sUrl);
                        
                            pHttpWebRequest.Method = "GET";
                    
                            pHttpWebRequest.m_iTimeoutDnsResolve = 30000;
                            pHttpWebRequest.m_iTimeoutConnection = 10000;
                            pHttpWebRequest.m_iTimeoutSendHeaderAndContent = 10000;
                            pHttpWebRequest.m_iTimeoutReceiveOneBuffer = 10000;
                        
                            pHttpWebRequest.ContentType = "text/xml";
                            pHttpWebRequest.Proxy = new WebProxy();
                            pHttpWebRequest.AcceptLanguage = CTranslator.m_aLanguages;
                            pHttpWebRequest.SendChunked = true;
                            pHttpWebRequest.TransmissionWarranty = false;
                            pHttpWebRequest.m_sUserAgent = "TS Mobile " + CMobile.Version();
                        
                            CHttpWebResponse pHttpWebResponse = pHttpWebRequest.GetResponse();
                            System.IO.Stream pResponseStream = pHttpWebResponse.GetResponseStream();
                            System.IO.StreamReader pStreamReader = new StreamReader(pResponseStream, Encoding.UTF8, true, 16384);
                            System.Xml.XmlTextReader pXmlTextReader = new XmlTextReader(pStreamReader);
                            pXmlTextReader.XmlResolver = null;
                            pXmlTargetDocument = new System.Xml.XmlDocument();
                        
                            pXmlTargetDocument.Load(pXmlTextReader);
                        }
                        
                        // Coordinates are read as text from result/geometry/location and used
                        // unchanged in the next request.
                        String sSourceLatitude = pXmlSourceDocument["PlaceDetailsResponse"]["result"]["geometry"]["location"]["lat"].InnerText;
                        String sSourceLongitude = pXmlSourceDocument["PlaceDetailsResponse"]["result"]["geometry"]["location"]["lng"].InnerText;
                        
                        String sTargetLatitude = pXmlTargetDocument["PlaceDetailsResponse"]["result"]["geometry"]["location"]["lat"].InnerText;
                        String sTargetLongitude = pXmlTargetDocument["PlaceDetailsResponse"]["result"]["geometry"]["location"]["lng"].InnerText;
                        
                        XmlDocument pXmlDocument = null;
                        
                        {
                            String sApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
                            
                            // GET /maps/api/distancematrix/xml?origins=Boston,MA|Charlestown,MA&destinations=Lexington,MA|Concord,MA&key=REGISTERED_API_KEY
                            String sUrl = CPagePlaces.MapsAddress() + "/maps/api/distancematrix/xml" + 
                                "?origins=" + sSourceLatitude + "," + sSourceLongitude +
                                "&destinations=" + sTargetLatitude + "," + sTargetLongitude +
                                "&key=" + sApiKey;
                            
                            // Distance matrix request with one origin and one destination, each
                            // given as "lat,lng".
                            CHttpWebRequest pHttpWebRequest = CHttpWebRequest.Create(sUrl);
                        
                            pHttpWebRequest.Method = "GET";
                        
                            pHttpWebRequest.m_iTimeoutDnsResolve = 30000;
                            pHttpWebRequest.m_iTimeoutConnection = 10000;
                            pHttpWebRequest.m_iTimeoutSendHeaderAndContent = 10000;
                            pHttpWebRequest.m_iTimeoutReceiveOneBuffer = 10000;
                        
                            pHttpWebRequest.ContentType = "text/xml";
                            pHttpWebRequest.Proxy = new WebProxy();
                            pHttpWebRequest.AcceptLanguage = CTranslator.m_aLanguages;
                            pHttpWebRequest.SendChunked = true;
                            pHttpWebRequest.TransmissionWarranty = false;
                            pHttpWebRequest.m_sUserAgent = "TS Mobile " + CMobile.Version();
                        
                            CHttpWebResponse pHttpWebResponse = pHttpWebRequest.GetResponse();
                            System.IO.Stream pResponseStream = pHttpWebResponse.GetResponseStream();
                            System.IO.StreamReader pStreamReader = new StreamReader(pResponseStream, Encoding.UTF8, true, 16384);
                            System.Xml.XmlTextReader pXmlTextReader = new XmlTextReader(pStreamReader);
                            pXmlTextReader.XmlResolver = null;
                            pXmlDocument = new System.Xml.XmlDocument();
                        
                            pXmlDocument.Load(pXmlTextReader);
                        }
                        
                        {
                            // The first row's first element holds duration in seconds and distance
                            // in metres; the top-level origin and destination addresses become the
                            // description.
                            int iDuration = int.Parse(pXmlDocument["DistanceMatrixResponse"]["row"]["element"]["duration"]["value"].InnerText); //in seconds
                            iMeters = int.Parse(pXmlDocument["DistanceMatrixResponse"]["row"]["element"]["distance"]["value"].InnerText);
                            
                            sSource = pXmlDocument["DistanceMatrixResponse"]["origin_address"].InnerText;
                            sTarget = pXmlDocument["DistanceMatrixResponse"]["destination_address"].InnerText;
                        }
                    }
                    catch(Exception)
                    {
                        CWndMobile.SelectPage(Instance, false);

                        CDebug.Show(CTranslator.Translate("PageCashier_565F65E9", "Napaka pri pridobivanju podatkov iz Google strežnika."), CDebug.Error);
                        return;
                    }
                }
                
                // The description has two lines, "Od" for the source address and "Do" for the
                // target address.
                SetDescription(pRow, "Od" + ": " + sSource + "\r\n" + "Do" + ": " + sTarget);
                
                const int iMetersInKm = 1000;
                
                // Metres become kilometres rounded to two decimals with decimal Math.Round's
                // default to-even rule: 8250 m gives 8.25, and 12345 m gives 12.34 because 12.345
                // goes to the even digit.
                decimal iKm = Math.Round(iMeters / (decimal) iMetersInKm, 2);
                
                // The kilometres become the line's amount, which recalculates the row and the
                // total.
                SetAmount(pRow, iKm);
                
                // The cashier page is shown again before the remaining row questions continue.
                CWndMobile.SelectPage(Instance, false);
                RowQuestions(pRow, pRowQuestions);
            }
            else
                CWndMobile.SelectPage(Instance, false);
       }
       catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : BuyerStatsReturn.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void BuyerStatsReturn(bool bDialogResult, Object[] aArguments)
    {
        try
        {
            DataRow pRow = aArguments[0] as DataRow;
            // [0] is the line and [1] the queue of remaining questions.
            Queue<String> pRowQuestions = aArguments[1] as Queue<String>;

            // The cashier page is selected before the result check, so a cancelled dialog also
            // returns here without changing the row.
            CWndMobile.SelectPage(Instance, false);
            
            if(bDialogResult)
            {
                System.Collections.Hashtable pBuyerStats = CPageBuyerStats.Instance.m_pBuyerStats;
                
                // The Hashtable from the buyer statistics page is stored on the line as is.
                pRow["pBuyerStats"] = pBuyerStats;
                
                // The visible title is rebuilt and the grid refreshed so the new statistics show
                // at once, before the remaining questions run.
                InitializeVisibleTitle(pRow);
                
                m_pDataGrid.Refresh();
                
                RowQuestions(pRow, pRowQuestions);

            }
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : OpenDocument.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void OpenDocument(int iDocumentType)
    {
        try
        {
            // Empties the current document, then refreshes partner, created and notice areas so
            // nothing from the previous document stays on screen.
            m_pCurrentTable.Clear();
            
            InitializePartner();
            InitializeCreated();
            InitializeNotice();
            
            // The type is switched after clearing and before the grid, totals, document info and
            // screen are rebuilt.
            SwitchDocumentType(iDocumentType);
            
            m_pDataGrid.Refresh();
            CalculateTotal();
            
            InitializeDocumentInfo();
            
            InitializeScreen();
            
            {
                int iCashier = (int) m_iCashier;
                
                // The licence is checked on every open; an invalid licence warns every time, a
                // valid one only once per page lifetime.
                if (!CLicense.Modules("TS_Mobile", iCashier).Valid)
                {
                        int iDaysFromExpire = CLicense.Modules("TS_Mobile", iCashier).DaysToExpire;
                        // Days left = allowed days + DaysToExpire, since subtracting the negation
                        // adds it: DaysToExpire -14 gives 1, -15 gives 0 and -16 gives -1.
                        int iDaysLeft = LICENSE_CASHIER_ALLOWEDDAYS - -iDaysFromExpire;
                        
                        if(iDaysLeft == 1)
                        {
                            CDebug.Show(CTranslator.Translate("PageCashier_4FFEECE2", "Pozor ! Licenca za uporabo blagajne ni veljavna. Blagajno bo mogoče uporabljati le še 1 dan."), CDebug.Error);
                        }
                        else if(iDaysLeft == 0)
                        {
                            CDebug.Show(CTranslator.Translate("PageCashier_4FFEECE1", "Pozor ! Licenca za uporabo blagajne ni veljavna. Blagajno bo mogoče uporabljati le še danes."), CDebug.Error);
                        }
                        else if(iDaysLeft < 0)
                        {
                            CDebug.Show(CTranslator.Translate("PageCashier_4FFEECE3", "Pozor ! Licenca za uporabo blagajne ni veljavna. Blagajne ni mogoče uporabljati."), CDebug.Error);
                        }
                        else
                        {
                            CDebug.Show(String.Format(CTranslator.Translate("PageCashier_4FFEECEF", "Pozor ! Licenca za uporabo blagajne ni veljavna. Blagajno bo mogoče uporabljati le še {0} dni."), iDaysLeft), CDebug.Error);
                        }
                }
                else
                {
    				// For a valid licence DaysToExpire counts the days still remaining.
    				int iDaysFromExpire = CLicense.Modules("TS_Mobile", iCashier).DaysToExpire;
    				int iLicenseExpireDays = LICENSE_CASHIER_WARNINGDAYS;
    				
    				// Warns when 5 or fewer days remain and no warning was shown yet; DaysToExpire
    				// 3 shows the "{0} dni" message with 3, and every branch sets the flag so the
    				// warning appears once.
    				if (iDaysFromExpire <= iLicenseExpireDays && !m_bExpirityWarned)
    				{
                            if (iDaysFromExpire == 0)
                            {
                                CDebug.Show(CTranslator.Translate("PageCashier_4FFEEDFF", "Pozor ! Licenca za uporabo blagajne je veljavna le še danes."), CDebug.Error);

                                m_bExpirityWarned = true;
                            }
                            else if (iDaysFromExpire == 1)
                            {
                                CDebug.Show(CTranslator.Translate("PageCashier_4FFEEEFF", "Pozor ! Licenca za uporabo blagajne je veljavna le še 1 dan."), CDebug.Error);
                                
                                m_bExpirityWarned = true;
                            }
                            else
                            {
                                CDebug.Show(String.Format(CTranslator.Translate("PageCashier_4FFEECFF", "Pozor ! Licenca za uporabo blagajne je veljavna le še {0} dni."), iDaysFromExpire), CDebug.Error);
                                
                                m_bExpirityWarned = true;
                            }
    				}
				}
			}
            
            // Puts a greeting on the customer display, leaving the other three lines empty.
            CMobile.Display(CTranslator.Translate("PageCashier_4B4C9243", "Pozdravljeni ..."), "", "", "");
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : InitializeDocumentType.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void InitializeDocumentType()
    {
        try
        {
            // Only these six types set the label of the print last document button; any other type
            // leaves its previous text.
            if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.Receipt) //Račun
                m_pPrintLastDocument.Text = "Zadnji\r\nračun";
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.Order) //Naročilo
                m_pPrintLastDocument.Text = "Zadnje\r\nnaročilo";
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.GiveBack) //Vračilo
                m_pPrintLastDocument.Text = "Zadnje\r\nvračilo";
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.PayIn) //Potrdilo o vplačilu
                m_pPrintLastDocument.Text = "Zadnje\r\npotrdilo\r\no vplačilu";
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.PackingList) //Dobavnica
                m_pPrintLastDocument.Text = "Zadnja\r\ndobavnica";
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.ComissionPackingList) //Komisijska dobavnica
                m_pPrintLastDocument.Text = "Zadnja\r\nkom. dob.";
                
            InitializeDocumentInfo();
            
			// Taxes are derived again for each line under the current type before the total is
			// recalculated.
			for(int i = 0; i < m_pCurrentTable.m_pDataTable.Rows.Count; ++i)
			{
				DataRow pRow = m_pCurrentTable.m_pDataTable.Rows[i];
				
				InitializeTaxes(m_pCurrentTable, pRow);
			}

            CalculateTotal();
            
            // Runs only when lines exist; the cast selects the DataRow overload of DisplayItem.
            if(m_pCurrentTable.m_pDataTable.Rows.Count > 0)
                DisplayItem((DataRow) null);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : LastRow.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void LastRow()
    {
        try
        {
        	// An empty table gives -1 and returns without selecting anything.
        	int iLastRow = m_pCurrentTable.m_pDataTable.Rows.Count - 1;
			
			if (iLastRow < 0)
				return;
				
			m_pDataGrid.SelectRow(iLastRow);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : DisplayItem.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void DisplayItem(int iRow)
    {
        try
        {
            // An index outside the table throws, and the error is reported through the catch.
            DataRow pRow = m_pCurrentTable.m_pDataTable.Rows[iRow];
            
            DisplayItem(pRow);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : SelectPartner.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void SelectPartner(System.ValueType iPartner, System.ValueType iCostCenter)
    {
        try
        {
            // Stores partner and cost centre unchanged, then refreshes the partner display.
            m_pCurrentTable.m_iPartner = iPartner;
            m_pCurrentTable.m_iPartnersCostCenter = iCostCenter;
            
            InitializePartner();
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : SetCreated.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void SetCreated(bool bCreated, bool bServiced)
    {
        try
        {
            // Both dates fall back to the current time when the document has none yet.
            DateTime pCreated = DateTime.Now;
            
            // The unboxing cast needs the boxed value to be a DateTime and throws for any other
            // value type.
            if (m_pCurrentTable.m_pCreated != null)
                pCreated = (DateTime) m_pCurrentTable.m_pCreated;
                
            DateTime pServiced = DateTime.Now;
            
            if (m_pCurrentTable.m_pServiced != null)
                pServiced = (DateTime) m_pCurrentTable.m_pServiced;
            
            // Picks the calendar titles for the document type; the serviced title is the same for
            // every type.
            if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.Receipt) //Račun
            {
                CPageSetCreated.Instance.m_sCreatedTitle = "Izberite datum računa";

                CPageSetCreated.Instance.m_sServicedTitle = "Izberite datum opravljene storitve oz. dobave";
            }
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.Order) //Naročilo
            {
                CPageSetCreated.Instance.m_sCreatedTitle = "Izberite datum naročila";

                CPageSetCreated.Instance.m_sServicedTitle = "Izberite datum opravljene storitve oz. dobave";
            }
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.GiveBack) //Vračilo
            {
                CPageSetCreated.Instance.m_sCreatedTitle = "Izberite datum vračila";

                CPageSetCreated.Instance.m_sServicedTitle = "Izberite datum opravljene storitve oz. dobave";
            }
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.PayIn) //Potrdilo o vplačilu
            {
                CPageSetCreated.Instance.m_sCreatedTitle = "Izberite datum potrdila o vplačilu";

                CPageSetCreated.Instance.m_sServicedTitle = "Izberite datum opravljene storitve oz. dobave";
            }
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.PackingList) //Dobavnica
            {
                CPageSetCreated.Instance.m_sCreatedTitle = "Izberite datum dobavnice";

                CPageSetCreated.Instance.m_sServicedTitle = "Izberite datum opravljene storitve oz. dobave";
            }
            else if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.ComissionPackingList) //Komisijsko dobavnico
            {
                CPageSetCreated.Instance.m_sCreatedTitle = "Izberite datum komisijske dobavnice";

                CPageSetCreated.Instance.m_sServicedTitle = "Izberite datum opravljene storitve oz. dobave";
            }
            else
            {
                // An unknown type is only logged, and the date page is not opened.
                CDebug.Debug("CPageCashier::SetCreated: Unhandled document type.");
                
                return;
            }
                
    		// The two flags are passed to the date page unchanged.
    		CPageSetCreated.Instance.m_bCreated = bCreated;
    		CPageSetCreated.Instance.m_bServiced = bServiced;
    		
    		// Each calendar gets its date and is opened on that date's month and year.
    		CPageSetCreated.Instance.m_pCreated.SelectedDate = pCreated;
    		CPageSetCreated.Instance.m_pCreated.InitializeMonth(pCreated.Year, pCreated.Month);

    		CPageSetCreated.Instance.m_pServiced.SelectedDate = pServiced;
    		CPageSetCreated.Instance.m_pServiced.InitializeMonth(pServiced.Year, pServiced.Month);
    		
    		CWndMobile.SelectPage(CPageSetCreated.Instance);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : SetNotice.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void SetNotice(String sNotice)
    {
        try
        {
            m_pCurrentTable.m_sNotice = sNotice;
            
            InitializeNotice();
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : InitializeNotice.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void InitializeNotice()
    {
        try
        {
            // Null and an empty notice both hide the notice row and clear its text; any other text
            // shows the row.
            if (m_pCurrentTable.m_sNotice == null || m_pCurrentTable.m_sNotice.Equals(""))
            {
                m_pLayout["pNoticeContainer"].m_bVisible = false;
                
                m_pLayout["pNotice"].Label.Text = null;
            }
            else
            {
                m_pLayout["pNoticeContainer"].m_bVisible = true;
                
                m_pLayout["pNotice"].Label.Text = m_pCurrentTable.m_sNotice;
            }
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : SetSystemDate.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public static void SetSystemDate(String sDescription)
    {
        try
        {
            DateTime pNow = DateTime.Now;
            
            // The picker starts at the current time with the given prompt.
            CPageDateTimePicker.Instance.m_pDateTime = pNow;
            CPageDateTimePicker.Instance.m_sDescription = sDescription;
            
            CWndMobile.SelectPage(CPageDateTimePicker.Instance);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : SetSystemDate.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public static void SetSystemDate()
    {
        try
        {
            // Uses a default prompt asking for today's date.
            SetSystemDate("Vnesite današnji datum.");
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : InitializeColumns.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void InitializeColumns()
    {
        try
        {
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : Close_MainLoop.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void Close_MainLoop()
    {
        try
        {
            // The progress window appears only while a Bluetooth connection to the printer is
            // still being made.
            if (CMobile.m_pPrinter.m_bBluetoothConnecting)
            {
                CWndProgress.SetDescription("Poteka zapiranje blagajne. Prosim počakajte.");
                CWndProgress.Show();
            }
            
            CMobile.m_pPrinter.DisconnectBluetooth();
        
            // Close_Completed is posted to the UI thread through RunOnUiThread instead of being
            // called directly.
            Action pAction = new Action(Close_Completed);
            Application.Context.RunOnUiThread(pAction);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : FiscalSyncErrorCheckImmediately.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public static void FiscalSyncErrorCheckImmediately()
    {
        try
        {
            // Sets the flag under the mutex; ReleaseMutex sits in finally because a Mutex must be
            // released by the thread that acquired it.
            m_pFiscalSyncErrorCheckImmediatelyMutex.WaitOne();
            
            try
            {
                p_bFiscalSyncErrorCheckImmediately = true;
            }
            catch(Exception pException)
            {
                throw pException;
            }
            finally
            {
                m_pFiscalSyncErrorCheckImmediatelyMutex.ReleaseMutex();
            }
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : DisplaySyncWarning.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public void DisplaySyncWarning(bool bDisplay)
    {
        try
        {
            // Switches the visibility of the header cell that holds the warning icon.
            m_pLayout["pSyncWarning"].m_bVisible = bDisplay;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : PrintLastDocument_Complete.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public bool PrintLastDocument_Complete(bool bPrinted, Object[] aArguments)
    {
        try
        {
            CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;

            if(bPrinted)
            {
                // Same copy counting as AddDocument_Printed, but without running
                // AddDocument_Completed; it returns true afterwards.
                CIndex.TIndexRow pIndexRow = CIndex.GetIndexRow(pDocumentInfo.m_iComputer, pDocumentInfo.m_iSequence);
                
                if (pIndexRow.m_iType == (int)CCollection.DocumentType.SalesInvoice || pIndexRow.m_iType == (int)CCollection.DocumentType.CreditNoteToCustomer || pIndexRow.m_iType == (int)CCollection.DocumentType.POSTrade) //Račun
                    CFunctions.IncrementCopy(pDocumentInfo);
            }
            
            return true;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }

    /*===========================================================================
    |   Function    : CopyDocument.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public static bool CopyDocument(bool bPrinted, Object[] aArguments)
    {
        try
        {
            CFunctions.TDocumentInfo pDocumentInfo = aArguments[0] as CFunctions.TDocumentInfo;
            
            // A zero is passed to the question callbacks along with the document info.
            int iWhat = 0;
                
            Object[] aParameters = new Object[] { pDocumentInfo, iWhat };
    		
    		String sMessage =
                "POZOR ! "+
                "S kopijo dokumenta bo narejen nov dokument z novo številko in ne ponovni tisk obstoječega dokumenta. "+
                "Ali ste prepričani, da želite narediti kopijo dokumenta?";
    		
    		// Asks with a warning icon, passing CopyDocument_Completed and CopyDocument_Start as
    		// the answer callbacks, each receiving aParameters.
    		CDebug.Question(
    		    sMessage, 
                CDebug.Warning,
    		    true, 
                CopyDocument_Completed, 
                CopyDocument_Start, 
                aParameters
            );
            
            return true;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }
    
    /*===========================================================================
    |   Function    : CopyDocument_Printed.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public static bool CopyDocument_Printed(bool bPrinted, Object[] aArguments)
    {
        try
        {
            // Ignores whether printing happened and finishes the copy flow the same way.
            return CopyDocument_Completed(aArguments);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }

    /*===========================================================================
    |   Function    : CopyDocument_Completed.
    |
    |   Returns     : 
    |
    |   Parameters  : 
    ===========================================================================*/
    public static bool CopyDocument_Completed(Object[] aArguments)
    {
        try
        {
            // Returns to the cashier page and requests an immediate fiscal sync error check on the
            // next timer tick.
            CWndMobile.SelectPage(Instance, true);
            
            FiscalSyncErrorCheckImmediately();
            
            return true;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }

    /*===========================================================================
    |   Function    : SetAmount.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void SetAmount(DataRow pRow, decimal iAmount)
    {
        try
        {
			// Writes the amount, then refreshes the grid, recalculates the row and the total, and
			// redisplays the line.
			pRow["iAmount"] = iAmount;
        	
        	m_pDataGrid.Refresh();
			CalculateRow(pRow);
			CalculateTotal();
			
			DisplayItem(pRow);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : SetAmount.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void SetAmount(bool bDialogResult, Object[] aArguments)
    {
        try
        {
            // [0] is the line and [1] the queue of remaining questions, which may be null.
            DataRow pRow = aArguments[0] as DataRow;
            
            Queue<String> pRowQuestions = aArguments[1] as Queue<String>;
        	
        	// The cashier page is selected before the result check, so a cancel also returns here.
        	CWndMobile.SelectPage(Instance, false);
            
            if(bDialogResult)
            {
                // Rounds to four decimals, matching the grid format: 2.00004 becomes 2, while
                // 0.00004 becomes 0 and is rejected below. The cast throws if the input page left
                // no value.
                decimal iAmount = System.Math.Round((decimal) CPageInput.Instance.m_pValue, 4);
                
                int ZERO = 0;
                
                // A zero amount shows an error and returns before the last row selection and the
                // row questions.
                if(iAmount == ZERO)
                {
                    CDebug.Show("Količina ne sme biti 0.", CDebug.Error);
                    return;
                }
                
                SetAmount(pRow, iAmount);
            }
        	
            // For receipts, packing lists and commission packing lists the last line is selected,
            // also after a cancel.
            if(m_pCurrentTable.m_iDocumentType == (int)DocumentType.Receipt || //Račun
                m_pCurrentTable.m_iDocumentType == (int)DocumentType.PackingList || //Dobavnica
                m_pCurrentTable.m_iDocumentType == (int)DocumentType.ComissionPackingList) //Komisijska dobavnica
            {
            	LastRow();
        	}
            
            // Remaining row questions continue only when the dialog was confirmed.
            if(bDialogResult)
                RowQuestions(pRow, pRowQuestions);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : SetAmount.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void SetAmount(DataRow pRow, Queue<String> pRowQuestions)
    {
        try
        {
            String sName = pRow["sTitle"] as String;

            // Resets the input page, asks for a decimal without a preset value and shows the item
            // title in the prompt.
            CPageInput.Instance.Reset();
            CPageInput.Instance.m_pType = typeof(decimal);
            CPageInput.Instance.m_pValue = null;
            CPageInput.Instance.m_sDescription = "Vpišite količino\r\nArtikel: " + sName;
            // The delegate binds to the SetAmount(bool, Object[]) overload through its signature,
            // and that overload receives the row and queue from m_aArguments.
            CPageInput.Instance.m_pReturnFunction = new CPageInput.ReturnFunction(SetAmount);
            CPageInput.Instance.m_aArguments = new Object[] { pRow, pRowQuestions };
            
            CWndMobile.SelectPage(CPageInput.Instance);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : OnTick.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void OnTick(Object a, EventArgs b)
    {
        try
        {
            // When the clear timer fires, any non-empty input is cleared; the timer stays enabled,
            // so later ticks clear new input too.
            if(a == m_pInputClearTimer && m_pInput.m_pValue != null && !m_pInput.m_pValue.Equals((""))) //Input            	
                m_pInput.m_pValue = null;
                
            if(a == m_pDateTimeTimer)
            {
                Object[] parameter;
                
                DateTime pDateTime = DateTime.Now;
                
                {
                    // Year, month, day, hour, minute and second are packed as format arguments 0
                    // to 5.
                    parameter = new Object[] { pDateTime.Year, pDateTime.Month, pDateTime.Day, pDateTime.Hour, pDateTime.Minute, pDateTime.Second };
                }

                // Shows day.month.year with a four-digit year and two-digit hour, minute and
                // second; day and month are not padded.
                m_pDateTime.Text = String.Format("{2}.{1}.{0:0000} {3:00}:{4:00}:{5:00}", parameter);
                
                // A clock reading earlier than this fixed date turns the text red, otherwise it is
                // white.
                DateTime pTime = new DateTime(2010, 1, 1);
            	
            	if (pDateTime < pTime)
            		m_pDateTime.ForeColor = System.Drawing.Color.Red;
            	else
                    m_pDateTime.ForeColor = System.Drawing.Color.White;
            }
        	
            if(a == m_pFiscalSyncErrorCheckTimer)
            {
            	bool bFiscalSyncErrorCheckImmediately = false;
            	
            	{
            		// Reads and clears the request flag in one locked step, so a request set by
            		// another thread is either seen now or kept for the next tick.
            		m_pFiscalSyncErrorCheckImmediatelyMutex.WaitOne();
            		
            		try
            		{
            			bFiscalSyncErrorCheckImmediately = p_bFiscalSyncErrorCheckImmediately;
            			p_bFiscalSyncErrorCheckImmediately = false;
            		}
            		catch(Exception pException)
            		{
                        throw pException;
            		}
            		finally
            		{
                        m_pFiscalSyncErrorCheckImmediatelyMutex.ReleaseMutex();
            		}
            	}
            	
            	// Runs when the counter is a multiple of 60 or a request was made; the counter is
            	// reset to 0 here and incremented to 1 below, so the next scheduled check comes 59
            	// ticks later.
            	if(m_iFiscalSyncErrorCheckCounter % 60 == 0 || bFiscalSyncErrorCheckImmediately)
            	{
            		m_iFiscalSyncErrorCheckCounter = 0;
            		
            		bool bErrors = false;
            		
            		String[] aErrorFiles = null;
            		
            		try
            		{
        			    // Files matching *.*.xml.Error in the fiscal sync folder count as sync
        			    // errors.
        			    aErrorFiles = CDirectory.GetFiles(CMobile.MOBILE_FISCALSYNCFOLDER, "*.*.xml.Error");
        			    
        			    if(aErrorFiles.Length > 0)
        			    {
        			        bErrors = true;
        			        
        			        // Reports at most once per 24 hours: only when no report was made yet
        			        // or the last one is older than FISCALSYNC_WARNINGHOURS.
        			        if(m_pLastFiscalSyncErrorCheck == null || (DateTime.Now - (DateTime) (m_pLastFiscalSyncErrorCheck)).TotalHours > FISCALSYNC_WARNINGHOURS)
                            {
        			            StringBuilder pErrors = null;
                            
        			            for(int i = 0; i < aErrorFiles.Length; ++i)
        			            {
        			                string sErrorFile = aErrorFiles[i];
        			                
        			                DateTime pCreationTime = new FileInfo(sErrorFile).CreationTime;
        			                
        			                TimeSpan pErrorSpan = DateTime.Now - pCreationTime;
        			                
        			                // Only error files created more than 5 days ago are read and
        			                // added to the report.
        			                if(pErrorSpan.TotalDays > FISCALSYNC_WARNINGDAYS) //No fiscal sync for FISCALSYNC_WARNINGDAYS days
                                    {
        			                    string sNote = CFile.ReadAllText(sErrorFile);
        			                    
        			                    if(pErrors == null)
        			                        pErrors = new StringBuilder();
        			                    
        			                    pErrors.Append(sNote + "\r\n\r\n");
                                    }
        			            }
        			            
        			            // Mail is sent only when at least one old enough file was found,
        			            // but the timestamp is updated anyway, so the next report waits
        			            // another 24 hours in both cases.
        			            if(pErrors?.Length > 0)
        			                CDebug.SendMail("Furs fiscal warning", "Too long time fiscal sync errors:\r\n" + pErrors.ToString());
        			            
        			            DateTime pTimestamp = DateTime.Now;
        			            m_pLastFiscalSyncErrorCheck = pTimestamp;
                            }
        			    }
            		}
            		catch(Exception pException)
            		{
            			// A failure while listing or reading files is only logged, so the icon
            			// update below still runs.
            			CDebug.Debug(pException.Message);
            		}
            		
            		try
            		{
                		// The warning icon shows when the sync module flags a warning or error
                		// files were found; if listing the files failed, bErrors stays false.
                		if(CSync.m_bSyncWarning || bErrors)
                		    DisplaySyncWarning(true);
                		else
                            DisplaySyncWarning(false);
            		}
            		catch(Exception pException)
            		{
            			CDebug.Debug("CPageCashier::OnTick: " + pException.Message);
            		}
            	}
                
                // Counted on every fiscal timer tick, whether or not a check ran.
                m_iFiscalSyncErrorCheckCounter++;
            }        
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : OnValueChanged.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void OnValueChanged(Object a, EventArgs b)
    {
        try
        {
            if(a == m_pInput)
            {
                // Disabling and then enabling the timer restarts its 300 ms countdown, so the
                // clear happens 300 ms after the last change.
                m_pInputClearTimer.Enabled = false;
                m_pInputClearTimer.Enabled = true;
            }
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : OnCellClick.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void OnCellClick(System.Object pSender, System.Windows.Forms.DataGridCellClickEventArgs pEventArgs)
    {
        try
        {
            if(pSender == m_pDataGrid)
            {
                // Clicks are ignored while a document is being saved or printed.
                if(m_bAddingDocument)
                {
                    CDebug.Debug("CPageCashier: Warning, adding document. Denied further execution. [m_pDataGrid]");
                    return;
                }
                
                int iRow = pEventArgs.RowIndex;
                String sColumn = pEventArgs.Column.MappingName;

                // A negative row index is ignored.
                if(iRow < 0)
                    return;
                
                // Only the amount column reacts, opening the quantity input for that line with no
                // question queue.
                if(sColumn == "iAmount")
                	SetAmount(m_pCurrentTable.m_pDataTable.Rows[iRow], (Queue<String>) null);
            }
        } //try
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : OnAfterLoadSettings.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void OnAfterLoadSettings(Object a, EventArgs b)
    {
        try
        {
            CDebug.Debug("CPageCashier::OnAfterLoadSettings: Processing after load settings.");
            
            // Runs after settings are loaded.
            InitializeColumns();
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /*===========================================================================
    |   Function    : OnPageAfterVisible.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void OnPageAfterVisible(Object a, EventArgs b)
    {
        try
        {
            if(a == this && this.Visible)
            {
            	// Puts the cursor in the barcode input whenever this page becomes visible.
            	m_pInput.Focus();
            	// Scanned barcodes reach the cashier through its delegate; ProcessBarcode skips them while it is hidden.
            	if(CMobile.m_pScanner != null) CMobile.m_pScanner.AddDelegate(m_pScannerDelegate ?? (m_pScannerDelegate = ProcessScanner), "CPageCashier");
            }
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
			CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : OnLostFocus.
    |
    |   Returns     : Nothing.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public void OnLostFocus(Object a, EventArgs b)
    {
        try
        {
            // Takes focus back into the barcode input whenever it loses focus while the page is
            // visible.
            if(a == this.m_pInput && this.Visible)
            	this.m_pInput.Focus();
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
    
    /*===========================================================================
    |   Function    : ProcessScanner.
    |
    |   Returns     : bool.
    |
    |   Parameters  : CScanner pScanner, String sBarcode, String sOriginalBuffer
    ===========================================================================*/
    public bool ProcessScanner(CScanner pScanner, String sBarcode, String sOriginalBuffer)
    {
        try
        {
            // Wraps ProcessBarcode(Object[]) and the scanner arguments in a runnable, posts it to
            // the UI thread and returns the runnable's m_bReturnValue as read right after posting.
            CAction pAction = new CAction(ProcessBarcode);
            
            CRunnable pViewRunnable = new CRunnable(pAction, new Object[] { pScanner, sBarcode, sOriginalBuffer });
            
            Application.Context.RunOnUiThread(pViewRunnable);
            
            return pViewRunnable.m_bReturnValue;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }
    
    /*===========================================================================
    |   Function    : ProcessBarcode.
    |
    |   Returns     : bool.
    |
    |   Parameters  : Nothing.
    ===========================================================================*/
    public bool ProcessBarcode(Object[] aArguments)
    {
        try
        {
            // Unpacks scanner, barcode and raw buffer in the order ProcessScanner packed them.
            CScanner pScanner = aArguments[0] as CScanner;
            String sBarcode = aArguments[1] as String;
            String sOriginalBuffer = aArguments[2] as String;
            
            return ProcessBarcode(pScanner, sBarcode, sOriginalBuffer);
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }
    
    /*===========================================================================
    |   Function    : ProcessBarcode.
    |
    |   Returns     : bool.
    |
    |   Parameters  : CScanner pScanner, String sBarcode, String sOriginalBuffer
    ===========================================================================*/
    public bool ProcessBarcode(CScanner pScanner, String sBarcode, String sOriginalBuffer)
    {
        try
        {
            // While the page is hidden the barcode is not handled and false is returned.
            if (!Visible)
                return false;
                
            CDebug.Debug("CPageCashier::ProcessBarcode: Processing barcode [" + sBarcode + "]");
           
            // A null barcode plays the error sound and shows a read error, but returns true
            // because the scan was dealt with here.
            if (sBarcode == null)
            {
            	CDebug.Debug("CPageCashier::ProcessBarcode: Error processing barcode [" + sBarcode + "]");
            	
                CMobile.PlayError();
                CDebug.Show(CTranslator.Translate("PageCashier_4B4C938A", "Napaka pri branju barkode iz čitalca."), CDebug.Error);
                
                return true;
            }

            // AddRow turns the barcode into a document line.
            AddRow(sBarcode);
            
            CDebug.Debug("CPageCashier::ProcessBarcode: Barcode processed successfully [" + sBarcode + "]");
            
            return true;
        }
        catch(Exception pException)
        {
            String sError = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        
            CDebug.Debug(sError);
            CDebug.Write(sError);
            
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
        
        return false;
    }
}
