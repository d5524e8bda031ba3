/*
 * Runs a single touch-screen page where the user picks one item from a grid. The item rows come
 * from CMobile.m_pItemsIndex and are held in a DataTable, and each key pressed on the on-screen
 * keyboard narrows the rows through the table's DefaultView. Cancel or Submit passes the result to
 * m_pReturnFunction; a Submit with a selected row passes that row's iItem. Two CMobile events keep
 * the page current: a registry load of items clears the table, and a settings load builds the grid
 * columns once. Each opening goes through InitializePage, which clears the typed text, rebuilds or
 * re-filters the items and adds the keyboard once its layout exists.
 */
using QuareTra;
using System;
using System.Collections;
using System.Windows.Forms;  
using System.Data;
using System.Data.Common;

internal partial class CPageItems : CPage
{
  //
  // Members
  //

  public static CPageItems m_pInstance = null;
  /// <summary>
  /// Only compared with m_iPreviousOffice; when they differ, the next InitializeItems builds the
  /// item table again.
  /// </summary>
  public int m_iOffice; //office id
  public static int AllOffices = 0; // special office code for "all offices"
  
  /// <summary>
  /// OnSubmit calls this without a null check, so the caller sets it before either button can be
  /// pressed; the first argument is true only for a Submit with a selected row.
  /// </summary>
  public ReturnFunction m_pReturnFunction;

  // services for items
  public bool m_bService;

  // layout
  public CPanel m_pLayout;
  public CDataGrid m_pDataGrid;

  // datatable
  public DataTable m_pFullDataTable; // datatable filled with all items
  public Hashtable m_pIndex; // create index by text column
  /// <summary>
  /// Set to the same table as m_pFullDataTable; the filter and sort live in its DefaultView, and
  /// OnSubmit reads the selected row through that view.
  /// </summary>
  public DataTable m_pDataTable; // datatable filled with filtered items

  public DataGridAdapter m_pDataGridAdapter;

  public CButton m_pCancel;
  public CButton m_pSubmit;

  /// <summary>
  /// -1 means no table has been built yet; Clear sets it back so the next InitializeItems rebuilds
  /// whatever m_iOffice holds.
  /// </summary>
  public int m_iPreviousOffice;

  public CTouchKeyboard m_pTouchKeyboard;
  public CLabel m_pInput;

  public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);

  /// <summary>
  /// Creates the page on first use; the constructor itself stores the object in m_pInstance. If
  /// construction throws, the error is reported and whatever m_pInstance holds is returned,
  /// possibly null.
  /// </summary>
  public static CPageItems Instance
  {
    get
    {
      try
      {
        if (m_pInstance == null)
        {
          m_pInstance = new CPageItems();
        }
      }
      catch (Exception e)
      {
        string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

        CDebug.Debug(sStackTrace);
        CDebug.Write(sStackTrace);
        CDebug.SendMail("Debug report", sStackTrace);
        CDebug.Show(sStackTrace, CDebug.Error);
      }
      return m_pInstance;
    }
  }

  public CPageItems()
  {
    try
    {
      // A second construction returns here, leaving that object without layout or controls; only
      // the first object is kept and used.
      if (m_pInstance != null) return;
      m_pInstance = this;

      m_iPreviousOffice = -1;

      m_pLayout = new CPanel();
      // The cell ids (pInput, pDataGrid, pTouchKeyboard, pCancel, pSubmit) are looked up through
      // the panel's indexer below to place each control.
      m_pLayout.Initialize(
        "<table bgcolor=\"#B5BDFF\">" +
          "<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Izbira artikla</td></tr>" +
          "<tr height=\"30px\"><td width=\"*\" id=\"pInput\" style=\"font-size: 14px\" bgcolor=\"#FFFFFF\"></td></tr>" +
          "<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>" +
          "<tr height=\"*\"><td width=\"*\" id=\"pTouchKeyboard\"></td></tr>" +
          "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
          "<tr height=\"42px\" bgcolor=\"#606060\">" +
            "<td width=\"70px\" id=\"pCancel\"></td>" +
            "<td width=\"*\"></td>" +
            "<td width=\"70px\" id=\"pSubmit\"></td>" +
          "</tr>" +
        "</table>");
      Controls.Add(m_pLayout);

      m_pInput = m_pLayout["pInput"].Label;

      m_pDataGrid = new CDataGrid();
      // Scales the row height with the device's size factor, e.g. a factor of 2 gives rows of 60
      // pixels.
      m_pDataGrid.RowHeight = (int)((decimal)30 * CMobile.m_iSizeFactor);
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      m_pCancel = new CButton();
      m_pCancel.Text = "Prekliči";
      CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
      m_pLayout["pCancel"].Controls.Add(m_pCancel);
      // Both buttons share OnSubmit, which tells them apart by comparing the sender.
      m_pCancel.Submit += new EventHandler(OnSubmit);

      m_pSubmit = new CButton();
      m_pSubmit.Text = "Potrdi";
      CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
      m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
      m_pSubmit.Submit += new EventHandler(OnSubmit);

      // A registry load of items empties the cached tables; a settings load adds the grid columns.
      CMobile.Instance.AfterLoadRegistry += new CMobile.AfterLoadRegistryEventHandler(OnAfterLoadRegistry);
      CMobile.Instance.AfterLoadSettings += new EventHandler(OnAfterLoadSettings);
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }

  //
  // Methods
  //

  /// <summary>
  /// The list of the registry's items (sorted by the setting sOrderBy, cipher by default), filtered
  /// by the typed text in the cipher or the title.
  /// </summary>
  public void InitializeItems()
  {
    try
    {
      // The table is built when there is none (first opening or after Clear) or when the office
      // changed; otherwise only the sort and filter below are applied again.
      if (m_pFullDataTable == null || m_iPreviousOffice != m_iOffice)
      {
        m_pFullDataTable = new DataTable();
        m_pFullDataTable.Columns.Add("iItem", typeof(int));
        m_pFullDataTable.Columns.Add("sCipher", typeof(string));
        m_pFullDataTable.Columns.Add("sTitle", typeof(string));
        foreach (System.Xml.XmlElement pXmlItem in CMobile.m_pItemsIndex.Values)
        {
          // Each XML element in the index becomes one row of its iItem, sCipher and sTitle
          // attributes; the row order shown comes from the sort set below, not from the index.
          m_pFullDataTable.Rows.Add(CXml.XmlToNInt32(pXmlItem.GetAttribute("iItem")), pXmlItem.GetAttribute("sCipher"), pXmlItem.GetAttribute("sTitle"));
        }
        m_pDataTable = m_pFullDataTable;
        // A new adapter binds the grid to the new table, since any earlier adapter refers to the
        // discarded one.
        m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
        m_pDataGrid.SetAdapter(m_pDataGridAdapter);
        m_iPreviousOffice = m_iOffice;
      }
      // The sort follows the setting as it is now, so a changed setting holds from the next opening.
      string sOrderBy = COptions.m_pOptions["Options"]["Mobile"].GetAttribute("sOrderBy");
      // The setting is used as a DataView sort expression as it stands, so it can only name this
      // table's columns, e.g. "sTitle DESC"; an empty setting sorts by cipher.
      m_pDataTable.DefaultView.Sort = sOrderBy == "" ? "sCipher" : sOrderBy;

      // The typed text is matched literally: LIKE's wildcards and quotes are escaped.
      string sPattern = "";
      // Example: typing 50% gives the pattern 50[%], and O'B gives O''B, so the filter matches any
      // cipher or title that contains the typed text anywhere.
      foreach (char c in m_pInput.Text ?? "")
      {
        sPattern += (c == '*' || c == '%' || c == '[' || c == ']') ? "[" + c + "]" : (c == '\'' ? "''" : c.ToString());
      }
      m_pDataTable.DefaultView.RowFilter = sPattern == "" ? "" : "sCipher LIKE '%" + sPattern + "%' OR sTitle LIKE '%" + sPattern + "%'";
      m_pDataGrid.Refresh();
      // Selecting the first visible row lets Submit work without the user touching the grid.
      if (m_pDataTable.DefaultView.Count > 0) m_pDataGrid.SelectRow(0);
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }

  /// <summary>
  /// Adds a cipher column 50 pixels wide times the size factor (100 at a factor of 2) and a title
  /// column that fills the remaining width.
  /// </summary>
  public void InitializeColumns()
  {
    try
    {
      // The grid's columns are made once; later loads of the settings keep them.
      if (m_pDataGrid.m_aColumns.Count > 0) return;

      DataGridColumn pColumnCipher = new CDataGridColumn();
      pColumnCipher.HeaderText = "Šifra";
      pColumnCipher.MappingName = "sCipher";
      pColumnCipher.Width = (int)(50 * CMobile.m_iSizeFactor);
      m_pDataGrid.AddColumn(pColumnCipher);

      DataGridColumn pColumnTitle = new CDataGridColumn();
      pColumnTitle.HeaderText = "Naziv";
      pColumnTitle.MappingName = "sTitle";
      pColumnTitle.m_bFill = true;
      m_pDataGrid.AddColumn(pColumnTitle);
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }
  
  /// <summary>
  /// The typed text is cleared before InitializeItems so each opening starts with the whole list;
  /// returns true on success and false if an exception was caught and reported.
  /// </summary>
  public override bool InitializePage()
  {
    try
    {
      m_pInput.Text = "";
      InitializeItems();
      InitializeScreen();

      return true;
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
    return false;
  }

  /// <summary>
  /// Clears the services flag; OnSubmit calls this before answering on either button.
  /// </summary>
  public void Reset()
  {
    try
    {
      this.m_bService = false;
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }

  public void InitializeScreen()
  {
    try
    {
      // The keyboard is built once its layout is loaded with the registry.
      if (m_pTouchKeyboard == null && CMobile.Instance.m_pTouchKeyboard != null)
      {
        // Built from the keyboard layout loaded with the registry, then reused on later openings;
        // its MouseDown handler feeds the keys into the search text.
        m_pTouchKeyboard = new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboard.DocumentElement);
        m_pTouchKeyboard.MouseDown += OnMouseDown;
        m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
      }
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }

  /// <summary>
  /// Drops the tables and the adapter and sets the previous office to -1, so the next
  /// InitializeItems builds the table from the newly loaded items.
  /// </summary>
  public void Clear()
  {
    try
    {
      this.m_pFullDataTable = null;
      this.m_pDataTable = null;

      // The adapter is detached before the refresh so the grid stops drawing rows of the dropped
      // table.
      this.m_pDataGrid.SetAdapter(null);
      this.m_pDataGridAdapter = null;
      this.m_pDataGrid.Refresh();

      this.m_iPreviousOffice = -1;
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }

  //
  // Events
  //

  public void OnSubmit(object pSender, EventArgs pEventArgs)
  {
    try
    {
      // Cancel answers false with no arguments.
      if (pSender == m_pCancel)
      {
        this.Reset();
        this.m_pReturnFunction(false, null);
      }
      if (pSender == m_pSubmit)
      {

        this.Reset();

        // SelectedRow indexes the filtered and sorted DefaultView, so row 0 is the first row on
        // screen, not the first row of the table.
        if (m_pDataGrid.SelectedRow >= 0)
        {
          int iSelectedRow = (int)m_pDataGrid.SelectedRow;
          int iItem = (int)(this.m_pDataTable.DefaultView[iSelectedRow].Row)["iItem"];

          // The caller receives the chosen item id as aArguments[0].
          object[] aArguments = { iItem };
          m_pReturnFunction(true, aArguments);
          return;
        }
        // With no row selected the callback is not called and the page stays open with this error
        // message.
        CDebug.Show("Artikel ni izbran.", CDebug.Error);
      }
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }

  public void OnAfterLoadRegistry(object pSender, CMobile.AfterLoadRegistryEventArgs pEventArgs)
  {
    try
    {
      // Each flag is tested on its own, so a load that includes either the Items or the ItemsData
      // flag, or both, clears the cached table.
      if ((pEventArgs.m_iLoadRegistryType & CMobile.LoadRegistryType.Items) == CMobile.LoadRegistryType.Items ||
      (pEventArgs.m_iLoadRegistryType & CMobile.LoadRegistryType.ItemsData) == CMobile.LoadRegistryType.ItemsData)
      {
        Clear();
      }
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }

  public void OnAfterLoadSettings(object pSender, EventArgs pEventArgs)
  {
    try
    {
      CDebug.Debug("CPageItems::OnAfterLoadSettings: Processing after load settings.");

      InitializeColumns();
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }

  public void OnMouseDown(object pSender, CTouchKeyboard.TouchKeyboardEventArgs pEventArgs)
  {
    try
    {
      string sText = m_pInput.Text;

      string sKey = pEventArgs.m_sKey;

      // The backspace key removes the last character and does nothing on empty text; any other key
      // string is appended whole.
      if (sKey == "{BACKSPACE}")
      {
        if (sText.Length > 0)
        {
          sText = sText.Substring(0, sText.Length - 1);
        }
      }
      else
      {
        sText += sKey;
      }
      
      m_pInput.Text = sText;

      pEventArgs.m_bSendKeys = false;
      
      // Each key press applies the filter again; while the office is unchanged the existing table
      // is kept and only the view changes.
      InitializeItems();
    }
    catch (Exception e)
    {
      string sStackTrace = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;

      CDebug.Debug(sStackTrace);
      CDebug.Write(sStackTrace);
      CDebug.SendMail("Debug report", sStackTrace);
      CDebug.Show(sStackTrace, CDebug.Error);
    }
  }
}
