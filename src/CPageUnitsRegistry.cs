/*
 * Shows a list of units read from the server and lets the user pick, add, edit or delete one.
 * SelectPage clears the bound data and starts a worker thread that fetches the units through the
 * registry page's session, builds a DataTable sorted by title and posts SelectPage_Successful or
 * SelectPage_Failed back to the UI thread. Every button is wired to OnSubmit: Submit and Close
 * leave through m_pReturnFunction when a caller set one, Add and Update open CPageAddUnit with
 * AddUnit as its callback, and Delete asks a question whose callback is Delete. After a unit is
 * stored or deleted, AddUnit flags units for sync and reloads the list.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Web;
using System.Threading;

partial class CPageUnitsRegistry : CPage
{
  /// <summary>
  /// The single page object, shared by the Instance getter and the constructor; it is assigned
  /// before the layout is built.
  /// </summary>
  public static CPageUnitsRegistry m_pInstance;
  /// <summary>
  /// Set by a caller that wants a unit picked; it is invoked once on Submit or Close and then
  /// cleared, which also decides how InitializePage labels Close and whether Submit is shown.
  /// </summary>
  public CPageUnitsRegistry.ReturnFunction m_pReturnFunction;
  /// <summary>
  /// Reset to false whenever the page is left through Submit or Close.
  /// </summary>
  public bool m_bAutoSubmit;
  public CPanel m_pLayout;
  public CDataGrid m_pDataGrid;
  /// <summary>
  /// Filled on the worker thread in SelectPageMainLoop and bound on the UI thread in
  /// SelectPage_Successful; it is null while a load is running or after the page is left.
  /// </summary>
  public DataTable m_pDataTable;
  public System.Windows.Forms.DataGridAdapter m_pDataGridAdapter;
  public CButton m_pClose;
  public CButton m_pSubmit;
  public CButton m_pUpdate;
  public CButton m_pAdd;
  /// <summary>
  /// Taken from the registry page on each load and handed on to CPageAddUnit and to the delete
  /// request.
  /// </summary>
  public TSession m_pServiceSession;
  public CButton m_pDelete;

  public CPageUnitsRegistry()
  {
    try
    {
      // A second construction leaves the existing page in place and builds nothing.
      if(m_pInstance != null)
      {
        return;
      }
      m_pInstance = this;
      m_pLayout = new CPanel();
      // The ids in this markup (pDataGrid, pClose, pAdd, pUpdate, pDelete, pSubmit) are the keys
      // the m_pLayout[...] lookups below use, so renaming a cell here requires the same change
      // there. Four button cells take 20% each with a 70px cap, and a "*" spacer pushes the Submit
      // cell to the far right.
      m_pLayout.Initialize(
        "<table>" +
        "<tr height=\"20px\">" +
        "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Urejanje enot</td>" +
        "</tr>" +
        "<tr height=\"*\"><td width=\"*\"><table><tr height=\"*\"><td width=\"*\"><table><tr height=\"21px\" bgcolor=\"#ADADAD\"><td width=\"*\" style=\"font-size: 11px\">Naziv</td></tr><tr height=\"*\">" +
        "<td id=\"pDataGrid\" width=\"*\"></td>" +
        "</tr>" +
        "<tr height=\"1px\">" +
        "<td width=\"*\"></td>" +
        "</tr>" +
        "</table></td></tr></table></td></tr><tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr><tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
        "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pClose\"></td>" +
        "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pAdd\"></td>" +
        "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pUpdate\"></td>" +
        "<td width=\"20%\" style=\"max-width: " + 70 + "px; padding-left: 1px\" id=\"pDelete\"></td>" +
        "<td width=\"*\"></td>" +
        "<td width=\"20%\" style=\"max-width: " + 70 + "px\" id=\"pSubmit\"></td>" +
        "</tr>" +
        "</table>"
      );

      Controls.Add(m_pLayout);

      m_pClose = new CButton();
      // Left empty because InitializePage sets the label and style each time the page is shown,
      // depending on whether a return callback is set.
      m_pClose.Text = "";
      m_pClose.Submit += new EventHandler(OnSubmit);
      m_pLayout["pClose"].Controls.Add(m_pClose);

      m_pSubmit = new CButton();
      m_pSubmit.Text = "Potrdi";
      CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
      m_pSubmit.Submit += new EventHandler(OnSubmit);
      m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

      m_pUpdate = new CButton();
      m_pUpdate.Text = "Uredi enoto";
      CMobile.ButtonStyle(m_pUpdate, CMobile.ButtonType.Function);
      m_pUpdate.Submit += new EventHandler(OnSubmit);
      m_pLayout["pUpdate"].Controls.Add(m_pUpdate);

      m_pDelete = new CButton();
      m_pDelete.Text = "Izbriši enoto";
      CMobile.ButtonStyle(m_pDelete, CMobile.ButtonType.Delete);
      m_pDelete.Submit += new EventHandler(OnSubmit);
      m_pLayout["pDelete"].Controls.Add(m_pDelete);

      m_pAdd = new CButton();
      m_pAdd.Text = "Dodaj novo enoto";
      CMobile.ButtonStyle(m_pAdd, CMobile.ButtonType.Function);
      m_pAdd.Submit += new EventHandler(OnSubmit);
      m_pLayout["pAdd"].Controls.Add(m_pAdd);

      m_pDataGrid = new CDataGrid();
      // Row height and column width scale with the screen's size factor; InitializeColumns applies
      // the same formulas again.
      m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
      m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

      DataGridColumn tDataGridColumn;

      tDataGridColumn = new CDataGridColumn();
      tDataGridColumn.HeaderText = "Enota";
      tDataGridColumn.MappingName = "sTitle";
      tDataGridColumn.Width = (int)(CMobile.m_iSizeFactor * 50);
      tDataGridColumn.BackgroundColor = Color.White;
      tDataGridColumn.ForegroundColor = Color.Black;
      tDataGridColumn.SelectionBackgroundColor = Color.Blue;
      tDataGridColumn.SelectionForegroundColor = Color.White;
      // Lets this only column fill the grid's remaining width instead of staying at its fixed
      // width.
      tDataGridColumn.m_bFill = true;
      m_pDataGrid.AddColumn(tDataGridColumn);

      InitializeColumns();
    }
    catch(Exception e)
    {
      // Each catch in this class builds one message from the exception, its own stack trace and
      // the current stack, then logs it, writes it, mails it and shows it as an error.
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public static CPageUnitsRegistry Instance
  {
    get
    {
      try
      {
        // Created lazily on first access; later calls return the same page.
        if(m_pInstance == null)
        {
          m_pInstance = new CPageUnitsRegistry();
        }
      }
      catch(Exception e)
      {
        string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sMessage);
        CDebug.Write(sMessage);
        CDebug.SendMail("Debug report", sMessage);
        CDebug.Show(sMessage, CDebug.Error);
      }

      return m_pInstance;
    }
  }

  public void SelectPage()
  {
    try
    {
      CWndProgress.Show();

      // Clearing the session, adapter and table before the worker starts means nothing can read
      // half-loaded data while the progress window is up.
      m_pServiceSession = null;

      m_pDataGrid.SetAdapter(null);
      m_pDataGridAdapter = null;
      m_pDataTable = null;

      // The fetch runs off the UI thread; it reports back only through RunOnUiThread, so UI
      // objects are touched only in the two SelectPage_ callbacks.
      Thread tThread = new Thread(new ThreadStart(SelectPageMainLoop));
      tThread.Name = "CPageUnitsRegistry::SelectPageMainLoop";
      tThread.Start();
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public void SelectPage_Failed()
  {
    try
    {
      CWndProgress.Hide();
      // A failed load goes back to the registry page instead of showing an empty list.
      CWndMobile.SelectPage(CPageRegistry.Instance, false);
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public void SelectPage_Successful()
  {
    try
    {
      CWndProgress.Hide();
      CWndMobile.AddPage(Instance);

      // The adapter binds the grid to the table the worker just built; binding happens here, on
      // the UI thread, rather than in the worker.
      m_pDataGridAdapter = new System.Windows.Forms.DataGridAdapter(m_pDataGrid, m_pDataTable);
      m_pDataGrid.SetAdapter(m_pDataGridAdapter);
      m_pDataGrid.Refresh();

      // Selects the first row of the sorted view so Submit, Update and Delete have a target at
      // once; an empty list leaves nothing selected.
      if(m_pDataTable.DefaultView.Count > 0)
      {
        m_pDataGrid.SelectRow(0);
      }

      // Forces a full collection and logs memory in MB to four decimals; for example 5,242,880
      // bytes gives 5242880 / 1024 / 1024 = 5.0000.
      Decimal nTotalMemory = new Decimal(System.GC.GetTotalMemory(true)), nDivider = new Decimal(1024);

      CDebug.Debug("GC: Collected garbage. Current total memory usage is " + (((nTotalMemory / nDivider) / nDivider).ToString("F4", new CultureInfo("en-US"))) + " MB.");

      CWndMobile.SelectPage(Instance);
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public override bool InitializePage()
  {
    try
    {
      // With a caller waiting for a pick, Close becomes a cancel button and Submit is shown;
      // otherwise Close just leaves the page and Submit is hidden.
      if(m_pReturnFunction != null)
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
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }

    return false;
  }

  public void InitializeScreen()
  {
    try
    {
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public void OnSubmit(object pSender, EventArgs pEventArgs)
  {
    try
    {
      // OnSubmit handles every button, so each block checks which button sent the event.
      if(pSender == m_pSubmit)
      {
        if(m_pDataGrid.SelectedRow < 0)
        {
          CDebug.Show("Enota ni izbrana.", CDebug.Error);
          return;
        }

        // SelectedRow indexes the sorted DefaultView, not the table's insertion order, so the id
        // must be read through DefaultView[iRow].Row to match the row the user sees.
        int iRow = m_pDataGrid.SelectedRow;
        int iUnit = (int)(m_pDataTable.DefaultView[iRow].Row["iUnit"]);

        // The id is read before the table is dropped; swapping these steps would make the lookup
        // above fail on a null table.
        m_pDataGrid.SetAdapter(null);
        m_pDataGridAdapter = null;
        m_pDataTable = null;
        m_pDataGrid.Refresh();

        Decimal nTotalMemory = new Decimal(System.GC.GetTotalMemory(true)), nDivider = new Decimal(1024);

        CDebug.Debug("GC: Collected garbage. Current total memory usage is " + (((nTotalMemory / nDivider) / nDivider).ToString("F4", new CultureInfo("en-US"))) + " MB.");

        m_bAutoSubmit = false;

        if(m_pReturnFunction == null)
        {
          CWndMobile.SelectPage(CPageRegistry.Instance, false);
        }
        else
        {
          // Passes true with the chosen id as the only argument, then clears the callback so a
          // later Close or Submit cannot call it a second time.
          m_pReturnFunction(true, new object[] { iUnit });
          m_pReturnFunction = null;
        }
      }

      if(pSender == m_pClose)
      {
        m_pDataGrid.SetAdapter(null);
        m_pDataGridAdapter = null;
        m_pDataTable = null;
        m_pDataGrid.Refresh();

        Decimal nTotalMemory = new Decimal(System.GC.GetTotalMemory(true)), nDivider = new Decimal(1024);

        CDebug.Debug("GC: Collected garbage. Current total memory usage is " + (((nTotalMemory / nDivider) / nDivider).ToString("F4", new CultureInfo("en-US"))) + " MB.");

        m_bAutoSubmit = false;

        if(m_pReturnFunction == null)
        {
          CWndMobile.SelectPage(CPageRegistry.Instance, false);
        }
        else
        {
          // Cancel passes false and no arguments, which callers can tell apart from a pick.
          m_pReturnFunction(false, null);
          m_pReturnFunction = null;
        }
      }

      if(pSender == m_pUpdate)
      {
        if(m_pDataGrid.SelectedRow < 0)
        {
          CDebug.Show("Enota ni izbrana.", CDebug.Error);
          return;
        }

        int iRow = m_pDataGrid.SelectedRow;
        int iUnit = (int)(m_pDataTable.DefaultView[iRow].Row["iUnit"]);

        CPageAddUnit.Instance.m_iUnit = iUnit;
        CPageAddUnit.Instance.m_pServiceSession = m_pServiceSession;
        CPageAddUnit.Instance.m_pReturnFunction = new CPageAddUnit.ReturnFunction(AddUnit);
        CWndMobile.SelectPage(CPageAddUnit.Instance, true);
      }

      if(pSender == m_pAdd)
      {
        // A null id tells the editor to create a new unit instead of loading one; the edit branch
        // above passes the selected id.
        CPageAddUnit.Instance.m_iUnit = null;
        CPageAddUnit.Instance.m_pServiceSession = m_pServiceSession;
        CPageAddUnit.Instance.m_pReturnFunction = new CPageAddUnit.ReturnFunction(AddUnit);
        CWndMobile.SelectPage(CPageAddUnit.Instance, true);
      }

      if(pSender == m_pDelete)
      {
        if(m_pDataGrid.SelectedRow < 0)
        {
          CDebug.Show("Enota ni izbrana.", CDebug.Error);
          return;
        }

        int iRow = m_pDataGrid.SelectedRow;
        int iUnit = (int)(m_pDataTable.DefaultView[iRow].Row["iUnit"]);

        string sMessage = "Ali ste prepričani, da želite izbrisati enoto?";
        // Deletion happens only after the user confirms; the id is carried to Delete as the first
        // element of the argument array.
        CDebug.Question(sMessage, CDebug.Warning, true, null, new CDebug.ParameterizedCallBack(Delete), new object[] { iUnit });
      }
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  public void OnValueChanged(object pSender, EventArgs pEventArgs)
  {
    try
    {
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Callers receive whether a unit was picked and, on a pick, an array whose first element is the
  /// unit id.
  /// </summary>
  public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);

  /// <summary>
  /// Sizes the grid with the screen's size factor.
  /// </summary>
  public void InitializeColumns()
  {
    try
    {
      m_pDataGrid.RowHeight = (int)(CMobile.m_iSizeFactor * 30);
      // Column 0 is the title column added in the constructor; for example a size factor of 2
      // gives rows of 60 and a column width of 100.
      m_pDataGrid.m_aColumns[0].Width = (int)(CMobile.m_iSizeFactor * 50);
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// Takes the registry page's session and reads the units that the server holds.
  /// </summary>
  public void SelectPageMainLoop()
  {
    try
    {
      // The session is read on each load, so a new registry session is picked up the next time the
      // page is selected.
      m_pServiceSession = CPageRegistry.Instance.m_pServiceSession;
      DataTable pDataTable = new DataTable();
      pDataTable.Columns.Add("iUnit", typeof(int));
      pDataTable.Columns.Add("sTitle", typeof(string));
      foreach(System.Xml.XmlElement pXmlUnit in CPageRegistry.Rows(m_pServiceSession, "Units.xml").SelectNodes("Unit"))
      {
        // Each Unit element adds one row of id and title; the id goes through CXml.XmlToNInt32
        // before it is stored in the int column.
        pDataTable.Rows.Add(CXml.XmlToNInt32(pXmlUnit.GetAttribute("iUnit")), pXmlUnit.GetAttribute("sTitle"));
      }
      // Sorting the view by title fixes the display order that the grid's row indexes refer to.
      pDataTable.DefaultView.Sort = "sTitle";
      // The table becomes visible to the UI thread only once it is fully built and sorted.
      m_pDataTable = pDataTable;
      Application.Context.RunOnUiThread(SelectPage_Successful);
    }
    catch(Exception e)
    {
      CDebug.Debug("CPageUnitsRegistry::SelectPageMainLoop: " + e.Message);
      CDebug.Show(e.Message, CDebug.Error);
      // On any fetch error the message is shown and the UI thread returns to the registry page.
      Application.Context.RunOnUiThread(SelectPage_Failed);
    }
  }

  /// <summary>
  /// After the unit editor: a stored unit is synced back with the registry page and the list is
  /// read again; otherwise the list shows as it was.
  /// </summary>
  public void AddUnit(bool bDialogResult, object[] aArguments)
  {
    try
    {
      // A cancelled edit returns to this page with the list as it was, without reloading.
      if(!bDialogResult)
      {
        CWndMobile.SelectPage(Instance, false);
        return;
      }
      // The OR adds the units flag without clearing any sync flags already set on the registry
      // page.
      CPageRegistry.Instance.m_iSyncType |= CFunctions.SyncType.Units;
      SelectPage();
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
  }

  /// <summary>
  /// The confirmed delete: aArguments[0] is the unit's id.
  /// </summary>
  public bool Delete(object[] aArguments)
  {
    try
    {
      int iUnit = (int)aArguments[0];
      // Request gets the delete call for this unit in Units.xml and a follow-up that runs
      // AddUnit(true, null), which flags units for sync and reloads the list.
      CPageRegistry.Request(delegate { CPageRegistry.Delete(m_pServiceSession, "Units.xml", "Unit", iUnit); }, delegate { AddUnit(true, null); }, null);
      // True means the request was handed off; a cast or request error falls through to the catch
      // and returns false.
      return true;
    }
    catch(Exception e)
    {
      string sMessage = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sMessage);
      CDebug.Write(sMessage);
      CDebug.SendMail("Debug report", sMessage);
      CDebug.Show(sMessage, CDebug.Error);
    }
    return false;
  }
}
