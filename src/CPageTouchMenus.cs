/*
 * Lists the touch-keyboard menus from TouchKey.xml as a tree of buttons. The user can choose a
 * menu, rename and recolour it, or add a main menu or a submenu. Editing runs as a chain of pages:
 * OnSubmit prepares m_pXmlEdited and opens CPageInput, SetTitle stores the title and opens
 * CPageColorPicker, and SetColor saves through CPageRegistry and shows this page again.
 * m_pXmlEdited is the state shared across those three steps, and m_pButtons links each shown
 * button to its TouchMenu row. Each load or choice rebuilds the whole list with InitializeScreen.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using QuareTra;

// Page for editing touch keyboard menus

internal partial class CPageTouchMenus : CPage
{
	/// <summary>
	/// Single shared page, reached through Instance.
	/// </summary>
	public static CPageTouchMenus	m_pInstance = null;

	public CPanel					m_pLayout = null;
	public CButton					m_pClose = null;
	/// <summary>
	/// Rebuilt on every InitializeScreen call and placed inside the scrollable panel.
	/// </summary>
	public CPanel					m_pSettingsLayout = null;
	/// <summary>
	/// Maps each button to its TouchMenu element and is refilled on every rebuild. OnSubmit uses it
	/// to tell which menu was tapped.
	/// </summary>
	public Hashtable				m_pButtons = null;
	public CScrollablePanel				m_pScrollablePanel = null;
	/// <summary>
	/// These two buttons are created once and moved into each rebuilt layout, so their handlers are
	/// attached only once.
	/// </summary>
	public CButton					m_pAddTouchMenuRoot = null;
	public CButton					m_pAddTouchMenuChild = null;

	public CPageTouchMenus()
	{
		try
		{
			// A later object returns here unbuilt, and the first one stays the instance.
			if (m_pInstance != null) return;
			m_pInstance = this;

			m_pLayout = new CPanel();
			m_pLayout.Initialize
			(
				"<table>" +																				// Layout - Table
					"<tr height=\"" + "20" + "px\">" +
						"<td " + "width=\"" + "*" + "\" style=\"" + "font-size: " + 10 + "px; font-weight: bold; color: " + "white" + "\" bgcolor=\"" + "#000080" + "\">" + "Urejanje touch tipkovnic" + "</td>" +
					"</tr>" +
					"<tr height=\"" + "*" + "\">" +
						"<td width=\"" + "*" + "\" id=\"" + "pSettingsLayout" + "\"></td>" +
					"</tr>" +
					"<tr height=\"" + "1" + "px\" bgcolor=\"" + "#606060" + "\"></tr>" +
					"<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
						"<td width=\"" + (70) + "px\" id=\"" + "pClose" + "\"></td>" +
					"</tr>" +
				"</table>"
			);
			Controls.Add(m_pLayout);

			m_pScrollablePanel = new CScrollablePanel();
			m_pScrollablePanel.Dock = DockStyle.Fill;
			m_pLayout["pSettingsLayout"].Controls.Add(m_pScrollablePanel);

			m_pClose = new CButton();
			m_pClose.Text = "Nazaj";
			CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Function);
			m_pClose.Submit += new System.EventHandler(this.OnSubmit);
			m_pLayout["pClose"].Controls.Add(m_pClose);

			m_pButtons = new Hashtable();

			m_pAddTouchMenuRoot = new CButton();
			m_pAddTouchMenuRoot.Submit += new System.EventHandler(this.OnSubmit);
			m_pAddTouchMenuRoot.Text = "Dodaj nov glavni meni";
			CMobile.ButtonStyle(m_pAddTouchMenuRoot, CMobile.ButtonType.Function);
			
			m_pAddTouchMenuChild = new CButton();
			m_pAddTouchMenuChild.Submit += new System.EventHandler(this.OnSubmit);
			m_pAddTouchMenuChild.Text = "Dodaj nov podmeni";
			CMobile.ButtonStyle(m_pAddTouchMenuChild, CMobile.ButtonType.Function);
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	public static CPageTouchMenus Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CPageTouchMenus();
				}
			}
			catch (Exception pException)
			{
				string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(d);
				CDebug.Write(d);
				CDebug.SendMail("Debug report", d);
				CDebug.Show(d, CDebug.Error);
			}
			return CPageTouchMenus.m_pInstance;
		}
	}

	public void OnResize(System.Object pSender, System.EventArgs pEventArgs)
	{
		try
		{
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	public void OnTotalHeightChanged(object pSender, System.EventArgs pEventArgs)
	{
		try
		{
			// Only the menu table's panel matters here. Its total height is copied to the outer
			// pMainContainer row, which the layout starts at 0px, so the scrollable panel sees the
			// list's full height as it grows.
			if (pSender == m_pSettingsLayout["pContainer"].m_pPanel)
			{
				int iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
				m_pSettingsLayout["pMainContainer"].m_iHeight = (decimal)iHeight;
			}
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	/// <summary>
	/// The touch menus that the server holds (TouchKey.xml: TouchMenu rows with their Key rows), the
	/// chosen one, and the one being added or edited.
	/// </summary>
	public XmlElement				m_pXmlTouchMenus = null;
	public XmlElement				m_pXmlTouchMenu = null;
	public XmlElement				m_pXmlEdited = null;

	/// <summary>
	/// Reads the touch menus from the server with the registry page's session, then shows them.
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
			XmlElement pXmlTouchMenus = null;
			// Uses the registry page's session, so that page must already hold one. If the load
			// fails, the registry page is shown again.
			CPageRegistry.Request(delegate { pXmlTouchMenus = CPageRegistry.Rows(CPageRegistry.Instance.m_pServiceSession, "TouchKey.xml"); }, delegate
			{
				m_pXmlTouchMenus = pXmlTouchMenus;
				// No menu is chosen after a load, and that includes the reload that follows a
				// save.
				m_pXmlTouchMenu = null;
				InitializeScreen();
			}, delegate { CWndMobile.SelectPage(CPageRegistry.Instance, false); });
			return true;
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// One button a menu, each submenu under its parent and indented; the chosen menu is marked. The
	/// add buttons come last.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			// The old button mappings are dropped; the buttons are recreated below.
			m_pButtons.Clear();
			StringBuilder sLayout = new StringBuilder("<table><tr height=\"0px\" id=\"pMainContainer\"><td width=\"*\"><table id=\"pContainer\" cellspacing=\"2px\">");
			ArrayList aTouchMenus = new ArrayList();
			// Writes the menu rows depth first and collects the elements in the same order, so the
			// loop below can find each menu's cell by id.
			AddTouchMenus("", 0, sLayout, aTouchMenus);
			sLayout.Append("<tr height=\"42px\"><td width=\"*\" style=\"max-width: 300px\" id=\"pAddTouchMenuRoot\"></td></tr>");
			sLayout.Append("<tr height=\"42px\"><td width=\"*\" style=\"max-width: 300px\" id=\"pAddTouchMenuChild\"></td></tr>");
			sLayout.Append("</table></td><td width=\"8px\"></td></tr></table>");

			// The first call has no previous layout. Later calls take the two shared add buttons
			// out of the old cells and detach the old layout before adding the new one.
			if (m_pSettingsLayout != null)
			{
				m_pSettingsLayout["pAddTouchMenuRoot"].Controls.Remove(m_pAddTouchMenuRoot);
				m_pSettingsLayout["pAddTouchMenuChild"].Controls.Remove(m_pAddTouchMenuChild);
				m_pScrollablePanel.Controls.Remove(m_pSettingsLayout);
			}
			m_pSettingsLayout = new CPanel();
			m_pSettingsLayout.Initialize(sLayout.ToString());
			(m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged += new EventHandler(OnTotalHeightChanged);
			m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
			m_pSettingsLayout.PositionPanel();
			m_pSettingsLayout["pMainContainer"].m_iHeight = (m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;

			foreach (XmlElement pXmlTouchMenu in aTouchMenus)
			{
				CButton pButton = new CButton();
				pButton.Text = pXmlTouchMenu.GetAttribute("sTitle");
				// The chosen menu gets the Submit style and keeps it, because a menu's own
				// sBackColor is applied only to the other buttons.
				CMobile.ButtonStyle(pButton, pXmlTouchMenu == m_pXmlTouchMenu ? CMobile.ButtonType.Submit : CMobile.ButtonType.Function);
				if (pXmlTouchMenu.GetAttribute("sBackColor") != "" && pXmlTouchMenu != m_pXmlTouchMenu) pButton.BackColor = CColorTranslator.FromHtml(pXmlTouchMenu.GetAttribute("sBackColor"));
				pButton.Submit += new System.EventHandler(this.OnSubmit);
				// Cell ids have the form pTouchMenu[id], which matches the rows that AddTouchMenus
				// writes.
				m_pSettingsLayout["pTouchMenu[" + pXmlTouchMenu.GetAttribute("iTouchMenu") + "]"].Controls.Add(pButton);
				m_pButtons[pButton] = pXmlTouchMenu;
			}
			m_pSettingsLayout["pAddTouchMenuRoot"].Controls.Add(m_pAddTouchMenuRoot);
			m_pSettingsLayout["pAddTouchMenuChild"].Controls.Add(m_pAddTouchMenuChild);
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	/// <summary>
	/// The rows of the menus under sParent (the main menus under ""), each followed by its own.
	/// </summary>
	public void AddTouchMenus(string sParent, int iDepth, StringBuilder sLayout, ArrayList aTouchMenus)
	{
		// Needs m_pXmlTouchMenus to be loaded. It has no handler of its own, so any exception
		// reaches InitializeScreen's handler.
		foreach (XmlElement pXmlTouchMenu in m_pXmlTouchMenus.SelectNodes("TouchMenu"))
		{
			// GetAttribute returns "" for a missing attribute, so rows without iParentTouchMenu
			// are main menus. Menus whose parent chain never reaches a listed menu are left out. A
			// row that is already placed, as when two rows share an iTouchMenu, is not placed
			// again.
			if (pXmlTouchMenu.GetAttribute("iParentTouchMenu") != sParent || aTouchMenus.Contains(pXmlTouchMenu)) continue;
			aTouchMenus.Add(pXmlTouchMenu);
			// The spacer cell indents by depth: 1px for a main menu, 31px for its submenus and
			// 61px one level further down.
			sLayout.Append("<tr height=\"42px\"><td width=\"" + (iDepth * 30 + 1) + "px\"></td><td width=\"*\" style=\"max-width: 300px\" id=\"pTouchMenu[" + pXmlTouchMenu.GetAttribute("iTouchMenu") + "]\"></td></tr>");
			AddTouchMenus(pXmlTouchMenu.GetAttribute("iTouchMenu"), iDepth + 1, sLayout, aTouchMenus);
		}
	}

	/// <summary>
	/// Nazaj goes back to the registry menu. A menu's button chooses it, and a second tap edits it;
	/// a new main menu or a submenu of the chosen menu is added the same way: its title, then its
	/// colour.
	/// </summary>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pClose)
			{
				CWndMobile.SelectPage(CPageRegistry.Instance, false);
				return;
			}
			if (pSender == m_pAddTouchMenuRoot)
			{
				// A new main menu starts as a 4 by 4 grid, and no iTouchMenu is passed, so the id
				// comes from Save.
				m_pXmlEdited = CPageRegistry.NewRow("TouchMenu", "iRows", 4, "iColumns", 4);
			}
			else if (pSender == m_pAddTouchMenuChild)
			{
				if (m_pXmlTouchMenu == null)
				{
					CDebug.Show("Meni ni izbran.", CDebug.Error);
					return;
				}
				// A submenu takes the chosen menu's id as its parent and copies that menu's
				// iOffice.
				m_pXmlEdited = CPageRegistry.NewRow("TouchMenu", "iParentTouchMenu", m_pXmlTouchMenu.GetAttribute("iTouchMenu"), "iOffice", m_pXmlTouchMenu.GetAttribute("iOffice"), "iRows", 4, "iColumns", 4);
			}
			else if (m_pButtons[pSender] != m_pXmlTouchMenu)
			{
				m_pXmlTouchMenu = m_pButtons[pSender] as XmlElement;
				InitializeScreen();
				return;
			}
			else
			{
				// A deep copy is edited, so m_pXmlTouchMenus stays unchanged if the title step is
				// dropped.
				m_pXmlEdited = m_pXmlTouchMenu.Clone() as XmlElement;
			}
			CPageInput.Instance.Reset();
			CPageInput.Instance.m_pType = typeof(string);
			CPageInput.Instance.m_sDescription = "Vnesite naziv menija";
			CPageInput.Instance.m_pValue = m_pXmlEdited.GetAttribute("sTitle");
			// No m_aArguments is set, because SetTitle works on m_pXmlEdited.
			CPageInput.Instance.m_pReturnFunction = SetTitle;
			CWndMobile.SelectPage(CPageInput.Instance);
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	/// <summary>
	/// The title is required; then the colour picker asks the menu's colour (Prekliči keeps it).
	/// </summary>
	public void SetTitle(bool bDialogResult, object[] aArguments)
	{
		try
		{
			string sTitle = CPageInput.Instance.m_pValue as string;
			// A cancelled input returns quietly, and a confirmed blank title shows an error. In
			// both cases nothing is saved.
			if (!bDialogResult || sTitle == null || sTitle.Trim().Equals(""))
			{
				if (bDialogResult) CDebug.Show("Naziv menija ni vpisan.", CDebug.Error);
				CWndMobile.SelectPage(Instance, false);
				return;
			}
			m_pXmlEdited.SetAttribute("sTitle", sTitle.Trim());
			CPageColorPicker.Instance.m_pReturnFunction = SetColor;
			CWndMobile.SelectPage(CPageColorPicker.Instance);
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}

	/// <summary>
	/// Stores the menu on the server and, for a submenu, the key that opens it in its parent menu
	/// (the first free place), with the same title and colour; then the menus are read again.
	/// </summary>
	public void SetColor(bool bDialogResult, object[] aArguments)
	{
		try
		{
			if (bDialogResult)
			{
				// Each channel becomes two hex digits and alpha is dropped; for example R 255, G
				// 128, B 0 gives "#FF8000". On Prekliči the element keeps whatever sBackColor it
				// already had.
				System.Drawing.Color pColor = (System.Drawing.Color)aArguments[0];
				m_pXmlEdited.SetAttribute("sBackColor", "#" + pColor.R.ToString("X2") + pColor.G.ToString("X2") + pColor.B.ToString("X2"));
			}
			// These locals are captured for the work delegate, so it does not read m_pXmlEdited or
			// the session field later.
			XmlElement pXmlTouchMenu = m_pXmlEdited;
			// For a main menu the query looks for iTouchMenu='' and normally finds no row, so only
			// the menu is saved. For a submenu this is the parent's element inside
			// m_pXmlTouchMenus, and it is changed in place below.
			XmlElement pXmlParent = m_pXmlTouchMenus.SelectSingleNode("TouchMenu[@iTouchMenu='" + pXmlTouchMenu.GetAttribute("iParentTouchMenu") + "']") as XmlElement;
			TSession pSession = CPageRegistry.Instance.m_pServiceSession;
			CPageRegistry.Request(delegate
			{
				int iTouchMenu = CPageRegistry.Save(pSession, "TouchKey.xml", pXmlTouchMenu);
				if (pXmlParent == null) return;
				// An existing key that already opens this menu is reused, so editing a submenu
				// updates its key instead of adding another.
				XmlElement pXmlKey = pXmlParent.SelectSingleNode("Key[@iKeyType='2' and @iTouchMenu='" + iTouchMenu + "']") as XmlElement;
				// Cells are scanned row by row, and the first cell with no Key gets the new key;
				// in a 4 by 4 grid, i = 6 gives row 1, column 2. The loop ends once a key is found
				// or made.
				for (int i = 0; pXmlKey == null && i < CXml.XmlToNInt32(pXmlParent.GetAttribute("iRows")) * CXml.XmlToNInt32(pXmlParent.GetAttribute("iColumns")); i++)
				{
					int iRow = i / CXml.XmlToNInt32(pXmlParent.GetAttribute("iColumns")), iColumn = i % CXml.XmlToNInt32(pXmlParent.GetAttribute("iColumns"));
					if (pXmlParent.SelectSingleNode("Key[@iRow='" + iRow + "' and @iColumn='" + iColumn + "']") != null) continue;
					pXmlKey = pXmlParent.AppendChild(pXmlParent.OwnerDocument.CreateElement("Key")) as XmlElement;
					pXmlKey.SetAttribute("iRow", iRow.ToString());
					pXmlKey.SetAttribute("iColumn", iColumn.ToString());
					pXmlKey.SetAttribute("iKeyType", CTouchMenu.KeyType.SubMenu.ToString());
					pXmlKey.SetAttribute("iTouchMenu", iTouchMenu.ToString());
				}
				// If every cell is taken and there is no key to reuse, the parent is left unsaved.
				if (pXmlKey == null) return;
				// The key copies the menu's title and colour, so the parent menu shows it the same
				// way.
				pXmlKey.SetAttribute("sTitle", pXmlTouchMenu.GetAttribute("sTitle"));
				pXmlKey.SetAttribute("sBackColor", pXmlTouchMenu.GetAttribute("sBackColor"));
				// The whole parent row, with all its keys, is saved back.
				CPageRegistry.Save(pSession, "TouchKey.xml", pXmlParent);
			}, delegate
			{
				CPageRegistry.Instance.m_iSyncType |= CFunctions.SyncType.TouchKeyboards;
				// Both the success and failure paths show this page again; on success, the
				// touch-keyboard change is flagged first.
				CWndMobile.SelectPage(Instance);
			}, delegate { CWndMobile.SelectPage(Instance); });
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
	}
}
