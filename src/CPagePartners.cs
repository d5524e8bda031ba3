/*
 * Shows the partners from CMobile.m_pPartnersIndex in a grid sorted by title, narrows them as text
 * is typed on a touch keyboard, and hands the chosen partner back through m_pReturnFunction. Key
 * presses go through OnMouseDown into m_pInput and then to InitializePartners, which builds the
 * DataTable only when it is null and otherwise just changes the row filter. Add and update open
 * CPageAddPartner, whose answer comes back in UpdatePartner_Updated. When cost centres are to be
 * chosen, CPagePartnersCostCenters answers in CostCenterSelected. A registry reload that includes
 * partners drops the table, so the next filter rebuilds it.
 */
#define developer
using QuareTra;
using System;
using System.Data;
using System.Windows.Forms;

partial class CPagePartners : CPage 
{
	/// <summary>
	/// Set by the constructor to the first page built; Instance creates one on first use, and every
	/// other page reaches this one through it.
	/// </summary>
	public static CPagePartners m_pInstance;
	
	/// <summary>
	/// Callers receive (false, null) on cancel, (true, [iPartner]) on a plain choice, or (true,
	/// [iPartner, cost centre]) after the cost centre page.
	/// </summary>
	public delegate void ReturnFunction(bool bDialogResult, Object[] aArguments);
	public ReturnFunction m_pReturnFunction = null;
	/// <summary>
	/// Decides whether a partner coming back from the editor is handed straight to
	/// m_pReturnFunction; by default this happens after an add but not after an update, and m_bAdd
	/// picks which flag applies.
	/// </summary>
	public bool m_bSubmitAfterAdd = true;
	public bool m_bSubmitAfterUpdate = false;
	
	/// <summary>
	/// When true, and the partner has an entry in CMobile.m_pPartnersToCostCentersIndex, submit
	/// goes on to the cost centre page instead of returning.
	/// </summary>
	public bool m_bSelectCostCenter = false;
	
	public CPanel m_pLayout;
	public CDataGrid m_pDataGrid;
	/// <summary>
	/// Null means the table must be rebuilt from the registry on the next InitializePartners call.
	/// </summary>
	public DataTable m_pDataTable = null;
	public DataGridAdapter m_pDataGridAdapter = null;
	public CButton m_pCancel;
	public CButton m_pSubmit;
	public CTouchKeyboard m_pTouchKeyboard;
	public CLabel m_pInput;
	public CButton m_pAdd;
	public CButton m_pUpdate;
	public DataGridColumn m_pColumnCipher;
	
	public static CPagePartners Instance
	{
		get
		{
			try
			{
 				if (CPagePartners.m_pInstance == null) CPagePartners.m_pInstance = new CPagePartners();
			}
			catch (Exception ex)
			{
				// Every handler here reports failures the same way: the message with the
				// exception's and the current stack trace is logged, written, mailed and shown,
				// and the exception is not rethrown.
				String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sStackTrace);
				CDebug.Write(sStackTrace);
				CDebug.SendMail("Debug report", sStackTrace);
				CDebug.Show(sStackTrace, CDebug.Error);
			}
			
			return CPagePartners.m_pInstance;
		}
	}

	public void UpdatePartner(ValueType iPartner)
	{
		try
		{
			// Reset runs before the fields are set so nothing from an earlier use of the editor
			// remains; the editor answers in UpdatePartner_Updated.
			CPageAddPartner.Instance.Reset();
			CPageAddPartner.Instance.m_iPartner = iPartner;
			CPageAddPartner.Instance.m_pReturnFunction = new CPageAddPartner.ReturnFunction(UpdatePartner_Updated);
			
			// The typed text is passed on only when it is non-empty; otherwise m_sInput stays as
			// Reset left it, unlike the add path, which always copies the text.
			String sCipher = m_pInput.Text;
			if (sCipher != null && 
				!sCipher.Equals(""))			
			{
				CPageAddPartner.Instance.m_sInput = sCipher;
			}
			CWndMobile.SelectPage(CPageAddPartner.Instance, true);
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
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
		}		
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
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
			// The event can carry several registry types as flags; only a reload that includes
			// partners matters here.
			if ((pEventArgs.m_iLoadRegistryType & CMobile.LoadRegistryType.Partners) == CMobile.LoadRegistryType.Partners)
			{
				// The adapter is detached together with the table so the grid stops showing the
				// old rows; InitializePartners rebuilds both on its next call.
				m_pDataTable = null;
				m_pDataGrid.SetAdapter(null);
				m_pDataGridAdapter = null;
				m_pDataGrid.Refresh();
			}
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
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
			CDebug.Debug("CPagePartners::OnAfterLoadSettings: Processing after load settings.");
			
			// InitializeColumns returns at once when columns already exist, so repeated settings
			// loads never add a column twice.
			InitializeColumns();
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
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
			String sCipher = m_pInput.Text;
			String sChar = pEventArgs.m_sKey;
			// The key string {BACKSPACE} drops the last character and does nothing on empty input;
			// any other key string is appended whole, so one key can add more than one character.
			switch (sChar)
			{
				case "{BACKSPACE}":
					if (sCipher.Length > 0) sCipher = sCipher.Substring(0, sCipher.Length - 1);
					break;
					
				default:
					sCipher += sChar;
					break;
			}
			m_pInput.Text = sCipher;
			
			pEventArgs.m_bSendKeys = false;
			
			// Each key press filters the grid again at once.
			InitializePartners();
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sStackTrace);
			CDebug.Write(sStackTrace);
			CDebug.SendMail("Debug report", sStackTrace);
			CDebug.Show(sStackTrace, CDebug.Error);
		}
	}

	/// <summary>
	/// Records whether the editor was opened for an add (true) or an update (false);
	/// UpdatePartner_Updated reads it back.
	/// </summary>
	bool m_bAdd;

	public CPagePartners()
	{
		try
		{
			// A second construction returns here and leaves that object without controls; pages
			// are reached through Instance, which constructs only while m_pInstance is null.
			if (m_pInstance != null) return;
			m_pInstance = this;

			m_pLayout = new CPanel();
			// The layout string is a table whose cell ids (pInput, pDataGrid, pTouchKeyboard and
			// the four button cells) are looked up below through m_pLayout[...].
			m_pLayout.Initialize(
				"<table bgcolor=\"#B5BDFF\">" +
					"<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Izbira partnerja</td></tr>" +
					"<tr height=\"30px\"><td width=\"*\" id=\"pInput\" style=\"font-size: 14px\" bgcolor=\"#FFFFFF\"></td></tr>" +
					"<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>" +
					"<tr height=\"*\"><td width=\"*\" id=\"pTouchKeyboard\"></td></tr>" +
					"<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
					"<tr height=\"42px\" bgcolor=\"#606060\">" +
						"<td width=\"70px\" id=\"pCancel\"></td><td width=\"70px\" id=\"pAdd\"></td><td width=\"70px\" id=\"pUpdate\"></td>" +
						"<td width=\"*\"></td><td width=\"70px\" id=\"pSubmit\"></td>" +
					"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			m_pInput = m_pLayout["pInput"].Label;

			m_pDataGrid = new CDataGrid();
			// Row height scales with the device size factor; for example, a factor of 2 gives rows
			// 60 high.
			m_pDataGrid.RowHeight = (int)(30 * CMobile.m_iSizeFactor);
			m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);

			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);
			// All four buttons share OnSubmit, which tells them apart by sender.
			m_pCancel.Submit += new EventHandler(OnSubmit);

			m_pAdd = new CButton();
			m_pAdd.Text = "Dodaj partnerja";
			CMobile.ButtonStyle(m_pAdd, CMobile.ButtonType.Function);
			m_pLayout["pAdd"].Controls.Add(m_pAdd);
			m_pAdd.Submit += new EventHandler(OnSubmit);

			m_pUpdate = new CButton();
			m_pUpdate.Text = "Uredi partnerja";
			CMobile.ButtonStyle(m_pUpdate, CMobile.ButtonType.Function);
			m_pLayout["pUpdate"].Controls.Add(m_pUpdate);
			m_pUpdate.Submit += new EventHandler(OnSubmit);

			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
			m_pSubmit.Submit += new EventHandler(OnSubmit);

			// Columns are requested here and again after settings load; the guard in
			// InitializeColumns keeps only the first set.
			InitializeColumns();

			CMobile.Instance.AfterLoadRegistry += new CMobile.AfterLoadRegistryEventHandler(OnAfterLoadRegistry);
			CMobile.Instance.AfterLoadSettings += new EventHandler(OnAfterLoadSettings);
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sStackTrace);
			CDebug.Write(sStackTrace);
			CDebug.SendMail("Debug report", sStackTrace);
			CDebug.Show(sStackTrace, CDebug.Error);
		}
	}

	public override bool InitializePage()
	{
		try
		{
			// Each showing starts with empty search text, so the InitializePartners call below
			// lists every partner.
			m_pInput.Text = "";
			// The keyboard is built once its layout is loaded with the registry.
			if (m_pTouchKeyboard == null && CMobile.Instance.m_pTouchKeyboard != null)
			{
				m_pTouchKeyboard = new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboard.DocumentElement);
				// The null guard above keeps this to one keyboard and one MouseDown subscription
				// across repeated showings.
				m_pTouchKeyboard.MouseDown += OnMouseDown;
				m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
			}
			InitializePartners();
			InitializeScreen();
			return true;
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sStackTrace);
			CDebug.Write(sStackTrace);
			CDebug.SendMail("Debug report", sStackTrace);
			CDebug.Show(sStackTrace, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Cancel and submit answer the return function (the partner, and its cost centre when one is
	/// to be chosen and it has them); add and update open the partner editor.
	/// </summary>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Cancel answers without looking at the grid selection.
			if (pSender == m_pCancel) m_pReturnFunction(false, null);
			else if (pSender == m_pAdd)
			{
				// m_bAdd is set before the editor opens so that UpdatePartner_Updated applies
				// m_bSubmitAfterAdd.
				m_bAdd = true;
				CPageAddPartner.Instance.Reset();
				CPageAddPartner.Instance.m_sInput = m_pInput.Text;
				CPageAddPartner.Instance.m_pReturnFunction = new CPageAddPartner.ReturnFunction(UpdatePartner_Updated);
				CWndMobile.SelectPage(CPageAddPartner.Instance, true);
			}
			else if (m_pDataGrid.SelectedRow < 0) CDebug.Show("Partner ni izbran.", CDebug.Error);
			else
			{
				// SelectedRow indexes DefaultView, so the row is read in the view's current sort
				// and filter order, not in the raw table order.
				int iPartner = (int)m_pDataTable.DefaultView[m_pDataGrid.SelectedRow]["iPartner"];
				if (pSender == m_pUpdate)
				{
					m_bAdd = false;
					UpdatePartner(iPartner);
				}
				else if (m_bSelectCostCenter && CMobile.m_pPartnersToCostCentersIndex[iPartner] != null)
				{
					// Only partners that have an entry in the cost centre index reach this branch;
					// the answer comes back in CostCenterSelected.
					CPagePartnersCostCenters.Instance.m_iPartner = iPartner;
					CPagePartnersCostCenters.Instance.m_sPartnerTitle = m_pDataTable.DefaultView[m_pDataGrid.SelectedRow]["sTitle"] as String;
					CPagePartnersCostCenters.Instance.m_pReturnFunction = CostCenterSelected;
					CWndMobile.SelectPage(CPagePartnersCostCenters.Instance);
				}
				else m_pReturnFunction(true, new object[] { iPartner });
			}
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sStackTrace);
			CDebug.Write(sStackTrace);
			CDebug.SendMail("Debug report", sStackTrace);
			CDebug.Show(sStackTrace, CDebug.Error);
		}
	}

	public void CostCenterSelected(bool bDialogResult, object[] aArguments)
	{
		// On confirm, the partner id kept on the cost centre page is returned together with the
		// chosen cost centre; on cancel, the partner list is shown again for another choice.
		if (bDialogResult) m_pReturnFunction(true, new object[] { CPagePartnersCostCenters.Instance.m_iPartner, aArguments[0] });
		else CWndMobile.SelectPage(Instance, false);
	}

	/// <summary>
	/// After the editor: the list again, and the partner (aArguments[0]) is chosen when the page
	/// submits after an add or an update.
	/// </summary>
	public void UpdatePartner_Updated(bool bDialogResult, object[] aArguments)
	{
		try
		{
			// The list page is selected first, whether the editor was confirmed or cancelled.
			CWndMobile.SelectPage(Instance, false);
			if (!bDialogResult) return;
			// Dropping the table forces a rebuild, so an added or changed partner appears in the
			// grid.
			m_pDataTable = null;
			InitializePartners();
			// Example: with the defaults, an add returns the editor's aArguments[0] at once, while
			// after an update the list stays open.
			if (aArguments != null && (m_bAdd ? m_bSubmitAfterAdd : m_bSubmitAfterUpdate)) m_pReturnFunction(true, new object[] { aArguments[0] });
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sStackTrace);
			CDebug.Write(sStackTrace);
			CDebug.SendMail("Debug report", sStackTrace);
			CDebug.Show(sStackTrace, CDebug.Error);
		}
	}

	public void InitializeColumns()
	{
		try
		{
			if (m_pDataGrid.m_aColumns.Count > 0) return;

			m_pColumnCipher = new CDataGridColumn();
			m_pColumnCipher.HeaderText = "Šifra";
			m_pColumnCipher.MappingName = "sCipher";
			// The cipher column gets a fixed scaled width, and the title column fills the
			// remaining width.
			m_pColumnCipher.Width = (int)(50 * CMobile.m_iSizeFactor);
			m_pDataGrid.AddColumn(m_pColumnCipher);

			DataGridColumn pColumnTitle = new CDataGridColumn();
			pColumnTitle.HeaderText = "Naziv";
			pColumnTitle.MappingName = "sTitle";
			pColumnTitle.m_bFill = true;
			m_pDataGrid.AddColumn(pColumnTitle);
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sStackTrace);
			CDebug.Write(sStackTrace);
			CDebug.SendMail("Debug report", sStackTrace);
			CDebug.Show(sStackTrace, CDebug.Error);
		}
	}

	/// <summary>
	/// The registry's partners by title, filtered by the typed text anywhere in the cipher, title,
	/// address or tax number.
	/// </summary>
	public void InitializePartners()
	{
		try
		{
			if (m_pDataTable == null)
			{
				m_pDataTable = new DataTable();
				// iPartner has no grid column; OnSubmit reads it from the selected row.
				m_pDataTable.Columns.Add("iPartner", typeof(int));
				m_pDataTable.Columns.Add("sCipher", typeof(String));
				m_pDataTable.Columns.Add("sTitle", typeof(String));
				m_pDataTable.Columns.Add("sPartnerInfo", typeof(String));
				foreach (System.Xml.XmlElement pXmlPartner in CMobile.m_pPartnersIndex.Values)
				{
					// sPartnerInfo joins cipher, title, address and tax number with spaces and is
					// used here only by the row filter, so typed text can match across the joins.
					m_pDataTable.Rows.Add(CXml.XmlToNInt32(pXmlPartner.GetAttribute("iPartner")), pXmlPartner.GetAttribute("sCipher"), pXmlPartner.GetAttribute("sTitle"),
						pXmlPartner.GetAttribute("sCipher") + " " + pXmlPartner.GetAttribute("sTitle") + " " + pXmlPartner.GetAttribute("sAddress") + " " + pXmlPartner.GetAttribute("sTaxNumber"));
				}
				// Sorting by title means the first row of any filter result is the first match by
				// title.
				m_pDataTable.DefaultView.Sort = "sTitle";
				m_pDataGridAdapter = new DataGridAdapter(m_pDataGrid, m_pDataTable);
				m_pDataGrid.SetAdapter(m_pDataGridAdapter);
			}
			// Wildcard and bracket characters are wrapped in brackets so they match literally, and
			// a quote is doubled to stay inside the string literal; for example, typing 50% gives
			// sPartnerInfo LIKE '%50[%]%'.
			String sPattern = "";
			foreach (char c in m_pInput.Text ?? "")
			{
				sPattern += (c == '*' || c == '%' || c == '[' || c == ']') ? "[" + c + "]" : (c == '\'' ? "''" : c.ToString());
			}
			// Empty text clears the filter and shows every partner.
			m_pDataTable.DefaultView.RowFilter = sPattern == "" ? "" : "sPartnerInfo LIKE '%" + sPattern + "%'";
			m_pDataGrid.Refresh();
			// The first remaining row is selected so that submit has a partner to return; when
			// nothing matches, no row is selected here.
			if (m_pDataTable.DefaultView.Count > 0) m_pDataGrid.SelectRow(0);
		}
		catch (Exception ex)
		{
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sStackTrace);
			CDebug.Write(sStackTrace);
			CDebug.SendMail("Debug report", sStackTrace);
			CDebug.Show(sStackTrace, CDebug.Error);
		}
	}
}
