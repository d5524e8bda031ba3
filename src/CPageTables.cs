/*
 * Lets the user choose a table for the cashier by typing its name on a touch keypad, a touch
 * keyboard or the system keyboard, or by picking from the cashier's open tables. The picked
 * table's items are shown beside the list. m_iCurrentContainer records which area is visible and
 * decides whether Submit returns the typed value or the picked table, which OnCellClick and
 * ShowTableItems set. Table data comes from CPageCashier.Instance.m_pTablesByTable. Results go out
 * through m_pReturnFunction; SetTable is a callback of that shape that moves to the cashier page
 * on success.
 */
using QuareTra;
using System.Data;
using System.Runtime.InteropServices;

partial class CPageTables : CPage {
	#region Constants
	#endregion Constants
	#region Enumerations

	/// <summary>
	/// Selects the visible input area; Submit reads the typed value for Keypad and Keyboard, and
	/// the picked table for OpenTables.
	/// </summary>
	public enum TContainer : int {
		Keypad = 0,
		Keyboard = 1,
		OpenTables = 2,
	}
	#endregion Enumerations
	#region Delegates
	/// <summary>
	/// Called with true and a one-item array holding the table name, or with false and null when
	/// the page is closed.
	/// </summary>
	public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
	#endregion Delegates
	#region Static properties

	/// <summary>
	/// Creates the page on first access; the constructor registers itself in m_pInstance, and that
	/// object is returned.
	/// </summary>
	public new static CPageTables Instance { // property
		get {
			CPageTables pInstance;
			string sMsg;
			try {
				if(CPageTables.m_pInstance==null)
					CPageTables.m_pInstance = new CPageTables();
			}
			catch(System.Exception pException) {
				sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
				CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
			}
			pInstance = CPageTables.m_pInstance;
			return pInstance;
		}
	}
	#endregion Static properties
	#region Static fields

	/// <summary>
	/// Set by the first constructor; any later construction returns before building anything.
	/// </summary>
	public static CPageTables m_pInstance;
	#endregion Static fields
	#region Fields

	/// <summary>
	/// Kept after each call, so repeated submits reach the same callback.
	/// </summary>
	public CPageTables.ReturnFunction m_pReturnFunction;
	public CPanel m_pLayout;
	public CButton m_pClose;
	public CTouchKeyboard m_pTouchKeypad;
	public CTouchKeyboard m_pTouchKeyboard;
	public CTextBox m_pInput;
	/// <summary>
	/// Chooses upper or lower case for every touch key appended to the input.
	/// </summary>
	public bool m_bCapsLock;
	public CButton m_pSubmit;
	public CButton m_pKeypad;
	public CButton m_pKeyboard;
	public CButton m_pSelectOpenTables;
	public CDataGrid m_pOpenTables;
	/// <summary>
	/// Rebuilt from scratch each time the open-tables area is chosen.
	/// </summary>
	public System.Data.DataTable m_pOpenTablesDataTable;
	public System.Windows.Forms.DataGridAdapter m_pOpenTablesAdapter;
	public CDataGrid m_pTableItems;
	public System.Windows.Forms.DataGridAdapter m_pTableItemsAdapter;
	/// <summary>
	/// The table picked in the open-tables grid, or null; Submit reads it and clears it.
	/// </summary>
	public string m_sCurrentTable;
	/// <summary>
	/// Changed only by SelectContainer; the SwitchKeyboard key changes visibility without updating
	/// it.
	/// </summary>
	public CPageTables.TContainer m_iCurrentContainer;
	#endregion Fields
	#region Methods

	/// <summary>
	/// Shows one table's items beside the open-tables list, or hides that panel and clears it when
	/// sTable is null. The lookup key joins cashier and name with a slash, e.g. cashier 3 and table
	/// "12" give "3/12".
	/// </summary>
	public void ShowTableItems(int iCashier, string sTable)
	{
		string sMsg;
		CPageCashier.TTable pTable;
		try {
			if(sTable==null) {
				m_pTableItems.SetAdapter(null);
				m_pLayout["pTableItemsContainer"].m_bVisible = false;
			}
			else {
				pTable = (CPageCashier.Instance.m_pTablesByTable[(object)iCashier+"/"+sTable] as CPageCashier.TTable);
				// An unknown table shows an error and leaves m_sCurrentTable and the panel as they
				// were.
				if(pTable==null) {
					CDebug.Show("Miza ne obstaja.", CDebug.Error);
					return;
				}
				// The grid is bound to the DataTable the cashier holds for that table, with no
				// copy made here.
				m_pTableItemsAdapter = new System.Windows.Forms.DataGridAdapter(m_pTableItems, pTable.m_pDataTable);
				m_pTableItems.SetAdapter(m_pTableItemsAdapter);
				this.InitializeTableItemsColumns();
				m_pLayout["pTableItemsContainer"].m_bVisible = true;
			}
			// Reached for null too, so hiding the panel also clears the pick.
			m_sCurrentTable = sTable;
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
	#endregion Methods

	/// <summary>
	/// Each showing starts with an empty typed value and the keypad area.
	/// </summary>
	public override bool InitializePage()
	{
		string sMsg;
		try {
			this.m_pInput.m_pValue = null;
			this.SelectContainer(CPageTables.TContainer.Keypad);
			return true;
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
		return false;
	}
	/// <summary>
	/// Sends the current choice to m_pReturnFunction as a one-item array and does nothing when no
	/// callback is set. Typed areas pass m_pInput.m_pValue, which may be null when nothing was
	/// entered. The open-tables area requires a pick, which is cleared after reading, so the next
	/// submit needs a fresh one.
	/// </summary>
	public void Submit()
	{
		string sMsg;
		string sValue;
		try {
			if(m_pReturnFunction!=null) {
				sValue = null;
				if(m_iCurrentContainer==CPageTables.TContainer.Keypad || m_iCurrentContainer==CPageTables.TContainer.Keyboard) {
					sValue = (m_pInput.m_pValue as string);
				}
				else if(m_iCurrentContainer==CPageTables.TContainer.OpenTables) {
					if(m_sCurrentTable==null || m_sCurrentTable.Equals("")) {
						CDebug.Show("Miza ni izbrana.", CDebug.Error);
						return;
					}
					sValue = m_sCurrentTable;
					m_sCurrentTable = null;
				}
				m_pReturnFunction.Invoke(true, new object[] {
					sValue,
				});
			}
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Return callback for this page: on true it switches to the cashier page first and then sets
	/// the chosen table there; on false it selects this page again.
	/// </summary>
	public void SetTable(bool bDialogResult, object[] aArguments)
	{
		string sMsg;
		string sTable;
		try {
			if(bDialogResult) {
				sTable = (aArguments[0] as string);
				CWndMobile.SelectPage(CPageCashier.Instance as CPage);
				CPageCashier.Instance.SetTable(sTable);
			}
			else {
				CWndMobile.SelectPage(CPageTables.Instance as CPage);
			}
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
	/// <summary>
	/// Shows one of the three areas and highlights its button in blue, with the others dark blue.
	/// The input row appears for both typing areas. The items panel keeps whatever state
	/// ShowTableItems gave it.
	/// </summary>
	public void SelectContainer(CPageTables.TContainer iContainer)
	{
		string sMsg;
		try {
			m_pLayout["pTouchKeypadContainer"].m_bVisible = (iContainer==CPageTables.TContainer.Keypad);
			m_pLayout["pTouchKeyboardContainer"].m_bVisible = (iContainer==CPageTables.TContainer.Keyboard);
			m_pLayout["pOpenTablesContainer"].m_bVisible = (iContainer==CPageTables.TContainer.OpenTables);
			m_pKeypad.BackColor = ((iContainer==CPageTables.TContainer.Keypad) ? System.Drawing.Color.Blue : System.Drawing.Color.DarkBlue);
			m_pKeyboard.BackColor = ((iContainer==CPageTables.TContainer.Keyboard) ? System.Drawing.Color.Blue : System.Drawing.Color.DarkBlue);
			m_pSelectOpenTables.BackColor = ((iContainer==CPageTables.TContainer.OpenTables) ? System.Drawing.Color.Blue : System.Drawing.Color.DarkBlue);
			m_pLayout["pInputContainer"].m_bVisible = (iContainer==CPageTables.TContainer.Keypad || iContainer==CPageTables.TContainer.Keyboard);
			if(m_iCurrentContainer!=iContainer)
				m_iCurrentContainer = iContainer;
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
	/// <summary>
	/// Lists only the current cashier's tables that have at least one item row. Names sort as
	/// strings, so "10" comes before "2", and the first row is preselected when any exist.
	/// </summary>
	public void InitializeTables()
	{
		string sMsg;
		CPageCashier.TTable pTable;
		System.Data.DataColumn pColumn;
		try {
			// The old adapter is detached before its table is replaced.
			m_pOpenTables.SetAdapter(null);
			m_pOpenTablesAdapter = null;
			m_pOpenTablesDataTable = null;
			m_pOpenTablesDataTable = new System.Data.DataTable();
			m_pOpenTablesDataTable.Locale = new System.Globalization.CultureInfo("sl-SI");
			pColumn = m_pOpenTablesDataTable.Columns.Add("sTable", typeof(string));
			pColumn.ReadOnly = true;
			pColumn.ColumnMapping = System.Data.MappingType.Hidden;
			foreach(System.Collections.DictionaryEntry pEntry in CPageCashier.Instance.m_pTablesByTable) {
				pTable = (pEntry.Value as CPageCashier.TTable);
				if(pTable.m_iCashier!=(int)CPageCashier.Instance.m_iCashier)
					continue;
				if(pTable.m_pDataTable.Rows.Count==0)
					continue;
				m_pOpenTablesDataTable.Rows.Add(new object[] {
					pTable.m_sTable,
				});
			}
			m_pOpenTablesDataTable.DefaultView.Sort = "sTable";
			m_pOpenTablesAdapter = new System.Windows.Forms.DataGridAdapter(m_pOpenTables, m_pOpenTablesDataTable);
			m_pOpenTables.SetAdapter(m_pOpenTablesAdapter);
			// An empty filter shows every row.
			m_pOpenTablesDataTable.DefaultView.RowFilter = "";
			m_pOpenTables.Refresh();
			if(m_pOpenTablesDataTable.DefaultView.Count>0)
				m_pOpenTables.SelectRow(0);
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Shared click handler for the five buttons, told apart by sender.
	/// </summary>
	public void OnSubmit(object pSender, System.EventArgs pEventArgs)
	{
		string sMsg;
		try {
			// Close reports false and keeps the callback.
			if(pSender==m_pClose)
				if(m_pReturnFunction!=null)
					m_pReturnFunction(false, null);
			if(pSender==m_pKeypad) {
				this.SelectContainer(CPageTables.TContainer.Keypad);
			}
			if(pSender==m_pKeyboard) {
				this.SelectContainer(CPageTables.TContainer.Keyboard);
			}
			if(pSender==m_pSelectOpenTables) {
				// The list is rebuilt before the area is shown, so it reflects the cashier's
				// current tables.
				this.InitializeTables();
				this.SelectContainer(CPageTables.TContainer.OpenTables);
			}
			if(pSender==m_pSubmit) {
				this.Submit();
			}
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
	public void OnResize(object pSender, System.EventArgs pEventArgs)
	{
		string sMsg;
		try {
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}

	public void OnPageAfterVisible(object pSender, System.EventArgs pEventArgs)
	{
		string sMsg;
		try {
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// Handles keys from both touch layouts. A null or empty key appends nothing. Braced keys are
	/// commands: {BACKSPACE} removes the last character, {ENTER} submits, and any other braced name
	/// is appended without its braces, e.g. "{X}" adds "x" with caps lock off. Plain keys are
	/// appended in the case that caps lock selects.
	/// </summary>
	public void OnMouseDown(object pSender, CTouchKeyboard.TouchKeyboardEventArgs pEventArgs)
	{
		string sMsg;
		string sKey;
		try {
			// Swaps the keypad for the full keyboard directly; the button colours and
			// m_iCurrentContainer stay on Keypad, so Submit still reads the typed value.
			if(pEventArgs.m_pKey.m_sId=="SwitchKeyboard") {
				this.m_pLayout["pTouchKeypadContainer"].m_bVisible = false;
				this.m_pLayout["pTouchKeyboardContainer"].m_bVisible = true;
			}
			if(pEventArgs.m_sKey!=null && !pEventArgs.m_sKey.Equals("")) {
				if(pEventArgs.m_sKey.StartsWith("{") && pEventArgs.m_sKey.EndsWith("}")) {
					// Strips the first and last characters, e.g. "{ENTER}" gives "ENTER"; "{}"
					// gives an empty name, which appends nothing.
					sKey = pEventArgs.m_sKey.Substring(1, pEventArgs.m_sKey.Length-2);
					if(sKey.Equals("BACKSPACE")) {
						if(m_pInput.Text!=null && !m_pInput.Text.Equals(""))
							m_pInput.Text = m_pInput.Text.Substring(0, m_pInput.Text.Length-1);
					}
					else if(sKey.Equals("ENTER")) {
						this.Submit();
					}
					else {
						if(m_bCapsLock)
							m_pInput.m_pEditText.Append(sKey.ToUpper());
						else
							m_pInput.m_pEditText.Append(sKey.ToLower());
					}
				}
				else {
					if(m_bCapsLock)
						m_pInput.m_pEditText.Append(pEventArgs.m_sKey.ToUpper());
					else
						m_pInput.m_pEditText.Append(pEventArgs.m_sKey.ToLower());
				}
			}
			pEventArgs.m_bSendKeys = false;
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
	/// <summary>
	/// Maps a tapped row back to its name through the adapter table's DefaultView, the sorted order
	/// the grid shows. It then shows that table's items and records the table as the pick.
	/// </summary>
	public void OnCellClick(object pSender, System.Windows.Forms.DataGridCellClickEventArgs pEventArgs)
	{
		string sMsg;
		string sTable;
		System.Data.DataTable pDataTable;
		int iIndex;
		DataRowView pRowView;
		try {
			if(pSender==m_pOpenTables) {
				iIndex = pEventArgs.RowIndex;
				pDataTable = this.m_pOpenTablesAdapter.m_pDataTable as System.Data.DataTable;
				pRowView = pDataTable.DefaultView[iIndex];
				sTable = (pRowView.Row["sTable"] as string);
				this.ShowTableItems((int)CPageCashier.Instance.m_iCashier, sTable);
			}
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}


	/// <summary>
	/// The table's name typed (touch keypad or keyboard when their layouts are loaded, else the
	/// system keyboard) or picked from the open tables with their items beside them.
	/// </summary>
	public CPageTables()
	{
		string sMsg;
		System.Windows.Forms.DataGridColumn pColumn;
		try {
			// A second construction stops here and leaves this object empty; use Instance.
			if(CPageTables.m_pInstance!=null)
				return;
			CPageTables.m_pInstance = this;
			m_pLayout = new CPanel();
			// Row and cell ids are the keys m_pLayout[...] uses for placement and visibility; the
			// items cell starts hidden.
			m_pLayout.Initialize(
				"<table bgcolor=\"#B5BDFF\">" +
					"<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Izbira mize</td></tr>" +
					"<tr height=\"41px\" id=\"pInputContainer\"><td width=\"*\" id=\"pInput\"></td></tr>" +
					"<tr height=\"*\" id=\"pTouchKeypadContainer\"><td width=\"*\" id=\"pTouchKeypad\"></td></tr>" +
					"<tr height=\"*\" id=\"pTouchKeyboardContainer\"><td width=\"*\" id=\"pTouchKeyboard\"></td></tr>" +
					"<tr height=\"*\" id=\"pOpenTablesContainer\">" +
						"<td width=\"35%\" id=\"pOpenTables\"></td>" +
						"<td width=\"*\" id=\"pTableItemsContainer\" style=\"display: none; padding-left: 2px\"></td>" +
					"</tr>" +
					"<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
					"<tr height=\"42px\" bgcolor=\"#606060\">" +
						"<td width=\"70px\" id=\"pClose\"></td><td width=\"70px\" id=\"pKeypad\"></td><td width=\"70px\" id=\"pKeyboard\"></td>" +
						"<td width=\"70px\" id=\"pSelectOpenTables\"></td><td width=\"*\"></td><td width=\"70px\" id=\"pSubmit\"></td>" +
					"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			m_pInput = new CTextBox(typeof(string));
			m_pInput.Name = "sTable";
			m_pLayout["pInput"].Controls.Add(m_pInput);
			if(CMobile.Instance.m_pTouchKeypad!=null) {
				m_pTouchKeypad = new CTouchKeyboard(CMobile.Instance.m_pTouchKeypad.DocumentElement);
				m_pTouchKeypad.MouseDown += OnMouseDown;
				m_pLayout["pTouchKeypad"].Controls.Add(m_pTouchKeypad);
			}
			if(CMobile.Instance.m_pTouchKeyboard!=null) {
				m_pTouchKeyboard = new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboard.DocumentElement);
				m_pTouchKeyboard.MouseDown += OnMouseDown;
				m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
			}
			// The system keyboard is enabled only when no touch keypad layout is loaded.
			m_pInput.SystemKeyboardEnabled = (m_pTouchKeypad==null);

			m_pOpenTables = new CDataGrid();
			// Row height scales with the settings size factor, e.g. 1.5 gives 45.
			m_pOpenTables.RowHeight = (int)(30 * CMobile.m_iSizeFactor);
			m_pOpenTables.CellClick += new System.Windows.Forms.DataGridCellClickEventHandler(OnCellClick);
			m_pLayout["pOpenTables"].Controls.Add(m_pOpenTables);
			pColumn = new CDataGridColumn();
			pColumn.HeaderText = "Miza";
			pColumn.MappingName = "sTable";
			pColumn.m_bFill = true;
			m_pOpenTables.AddColumn(pColumn);

			m_pTableItems = new CDataGrid();
			m_pTableItems.RowHeight = (int)(30 * CMobile.m_iSizeFactor);
			m_pLayout["pTableItemsContainer"].Controls.Add(m_pTableItems);

			// Pairs of cell id and caption: button i goes into cell aButtons[2*i] with caption
			// aButtons[2*i+1], e.g. i=2 puts "Tipkovnica" into pKeyboard.
			string[] aButtons = { "pClose", "Prekliči", "pKeypad", "Številke", "pKeyboard", "Tipkovnica", "pSelectOpenTables", "Odprte mize", "pSubmit", "Potrdi" };
			CButton[] aControls = new CButton[aButtons.Length/2];
			for(int i=0;i<aControls.Length;i++) {
				aControls[i] = new CButton();
				aControls[i].Text = aButtons[2*i+1];
				// The first button gets the cancel style, the last the submit style and the rest
				// the function style.
				CMobile.ButtonStyle(aControls[i], i==0 ? CMobile.ButtonType.Cancel : (i==aControls.Length-1 ? CMobile.ButtonType.Submit : CMobile.ButtonType.Function));
				m_pLayout[aButtons[2*i]].Controls.Add(aControls[i]);
				aControls[i].Submit += new System.EventHandler(OnSubmit);
			}
			// These indexes follow the pair order in aButtons; reordering the pairs means updating
			// these lines.
			m_pClose = aControls[0];
			m_pKeypad = aControls[1];
			m_pKeyboard = aControls[2];
			m_pSelectOpenTables = aControls[3];
			m_pSubmit = aControls[4];
			// Sets the visible area and m_iCurrentContainer before the page is first shown.
			this.SelectContainer(CPageTables.TContainer.Keypad);
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}

	/// <summary>
	/// The chosen table's rows as the cashier shows them: title, amount and total (added once).
	/// </summary>
	public void InitializeTableItemsColumns()
	{
		string sMsg;
		System.Windows.Forms.DataGridColumn pColumn;
		try {
			// Columns are added once, when the first table's items are shown.
			if(m_pTableItems.m_aColumns.Count>0)
				return;
			pColumn = new CDataGridColumn();
			pColumn.HeaderText = "Naziv";
			pColumn.MappingName = "sVisibleTitle";
			pColumn.m_bFill = true;
			m_pTableItems.AddColumn(pColumn);
			pColumn = new CDataGridColumn();
			pColumn.HeaderText = "Količina";
			pColumn.MappingName = "iAmount";
			pColumn.Width = (int)(50 * CMobile.m_iSizeFactor);
			// Amounts show up to four decimals with a Slovenian decimal comma, e.g. 1.5 as "1,5"
			// and 2 as "2".
			pColumn.Format = "0.####";
			pColumn.FormatInfo = new System.Globalization.CultureInfo("sl-SI");
			m_pTableItems.AddColumn(pColumn);
			pColumn = new CDataGridColumn();
			pColumn.HeaderText = "Znesek";
			pColumn.MappingName = "iTotal";
			pColumn.Width = (int)(55 * CMobile.m_iSizeFactor);
			// Totals show two decimals with Slovenian grouping, e.g. 1234.5 as "1.234,50".
			pColumn.Format = "N2";
			pColumn.FormatInfo = new System.Globalization.CultureInfo("sl-SI");
			pColumn.TextAlign = System.Drawing.ContentAlignment.TopRight;
			m_pTableItems.AddColumn(pColumn);
		}
		catch(System.Exception pException) {
			sMsg = pException.Message+"("+pException.StackTrace+")"+"\n\n"+"STACK TRACE: "+"\n"+System.Environment.StackTrace;
			CDebug.Debug(sMsg); CDebug.Write(sMsg); CDebug.SendMail("Debug report", sMsg); CDebug.Show(sMsg, CDebug.Error);
		}
	}
}
