/*
 * Runs the touch-menu page of the mobile cashier, where an item can be chosen either from a grid
 * of keys or from a plain list, both loaded from the XML indexes in CMobile. A chosen item becomes
 * a row on the cashier page through CPageCashier.Instance.AddRow. There is one page object, held
 * in m_pInstance and created on demand through Instance. InitializePage loads the root menu,
 * InitializeTouchMenu builds the grid or the list and clears pending counts, and InitializeScreen
 * then sets the bottom buttons. In multi-item mode, taps build per-key counts in
 * m_pMultiItemsCollection, and Submit sends every non-zero count at once; each method reports its
 * own errors through CDebug.
 */
using QuareTra;
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;

partial class CPageTouchMenu : CPage
{
	/// <summary>
	/// Holds the single page object, stored by the constructor before it builds anything. A later
	/// construction finds this set and returns at once without building controls, so only the
	/// stored object is usable.
	/// </summary>
	public static CPageTouchMenu	m_pInstance;

	public static int	m_iTouchMaxDepth = 4;

	/// <summary>
	/// Office passed to InitializeTouchMenu; the caller sets it before the page is initialized.
	/// </summary>
	public int	m_iOffice;
	/// <summary>
	/// Root menu id that InitializePage opens; the caller sets it before the page is initialized.
	/// </summary>
	public int	m_iTouchMenu;

	/// <summary>
	/// Key behind the last tap, mouse-down or long click on an item, or a fresh key built from the
	/// selected list row on Submit.
	/// </summary>
	public CTouchMenu.CKey	m_pKey;
	/// <summary>
	/// Pending multi-item counts, keyed by the CKey object with TMultiItem values. Only the current
	/// menu's keys appear here, because each load of this page's menu clears it.
	/// </summary>
	public Hashtable	m_pMultiItemsCollection;

	/// <summary>
	/// Panel built from the HTML table in the constructor; its cells are looked up by their id, and
	/// their m_bVisible decides which container and buttons are shown.
	/// </summary>
	public CPanel				m_pLayout;

	public CButton				m_pCancel;
	public CButton				m_pSubmit;
	public CButton				m_pMultiItems;

	public CTextBox				m_pInput;


	public CTouchScreen			m_pTouchMenu;
	/// <summary>
	/// Id of the menu now on screen; it starts at m_iTouchMenu and follows submenu keys.
	/// </summary>
	public int 					m_iCurrentTouchMenu;


	public CDataGrid			m_pListDataGrid;
	/// <summary>
	/// Rebuilt on every load of a list-style menu; its column names match the grid columns'
	/// MappingName values.
	/// </summary>
	public DataTable			m_pListDataTable;


	public CButton				m_pMainMenu;

	/// <summary>
	/// Recreated with each list load to bind the new table to the grid.
	/// </summary>
	public DataGridAdapter		m_pDataGridAdapter;


	/// <summary>
	/// Builds the layout and all controls, but only on the first construction; the event handlers
	/// wired here all lead into OnSubmit, OnMouseDown or OnLongClick.
	/// </summary>
	public CPageTouchMenu()
		: base()
	{
		try
		{
			if ( m_pInstance != null ) { return; }
			else { m_pInstance = this; }

				
			CDataGridColumn		pDataGridColumn;


			// The list header, list and key-grid rows start hidden, and InitializeTouchMenu shows
			// either the list rows or the grid row. The bottom bar holds three 70px cells whose
			// ids pMainMenu, pMultiItems and pSubmit are used to place and hide the buttons.
			StringBuilder		pHTMLTouchMenu = new StringBuilder();	pHTMLTouchMenu.Append
			(
				"<table>" +
					"<tr height=\"13px\" bgcolor=\"#ADADAD\" id=\"pListContainerHeader\" style=\"display: none\">" +
						"<td width=\"50px\" style=\"font-size: 11px\">Šifra</td>" +
						"<td width=\"*\" style=\"font-size: 11px\">Naziv</td>" +
						"<td width=\"50px\" style=\"font-size: 11px\" align=\"right\">Cena</td>" +
					"</tr>" +
					"<tr height=\"*\" id=\"pListContainer\" style=\"display: none\">" +
						"<td width=\"*\" id=\"pListDataGrid\"></td>" +
					"</tr>" +
					"<tr height=\"*\" id=\"pTouchMenuContainer\" style=\"display: none\">" +
						"<td width=\"*\" id=\"pTouchMenu\"></td>" +
					"</tr>" +
					"<tr height=\"2px\" bgcolor=\"#808080\"></tr>" +
					"<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
					"<tr height=\"" + 42 + "px\" bgcolor=\"#606060\">" +
						"<td width=\"" + 70 + "px\" id=\"pMainMenu\"></td>" +
						"<td width=\"1px\"></td>" +
						"<td width=\"" + 70 + "px\" id=\"pMultiItems\"></td>" +
						"<td width=\"*\"></td>" +
						"<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" +
					"</tr>" +
				"</table>"
			);


			//
			// Layout.
			//

			m_pLayout = new CPanel();	m_pLayout.Initialize( pHTMLTouchMenu.ToString() );	Controls.Add( m_pLayout );


			//
			// TouchMenu.
			//

			m_pTouchMenu = new CTouchScreen( 0, 0, typeof( CTouchMenu.CKey ) );	m_pTouchMenu.Submit += new CTouchScreen.TouchEventHandler( OnSubmit );	m_pTouchMenu.MouseDown += new CTouchScreen.TouchEventHandler( OnMouseDown );	m_pTouchMenu.LongClick += new CTouchScreen.TouchEventHandler( OnLongClick );	m_pLayout["pTouchMenu"].Controls.Add( m_pTouchMenu );


			//
			// ListDataGrid.
			//

			m_pListDataGrid = new CDataGrid();	m_pListDataGrid.RowHeight = (int)Decimal.Multiply( CMobile.m_iSizeFactor, 30 );			m_pLayout["pListDataGrid"].Controls.Add( m_pListDataGrid );


			// Column widths scale with CMobile.m_iSizeFactor and are truncated to int, so a factor
			// of 1.5 gives 75px; each MappingName must match a column added to m_pListDataTable in
			// InitializeTouchMenu.
			pDataGridColumn = new CDataGridColumn();				pDataGridColumn.MappingName = "sCipher";		pDataGridColumn.Width = (int)Decimal.Multiply( CMobile.m_iSizeFactor, 50 );		pDataGridColumn.HeaderText = "Šifra";				m_pListDataGrid.AddColumn( pDataGridColumn );
			pDataGridColumn = new CDataGridColumn();				pDataGridColumn.MappingName = "sTitle";			pDataGridColumn.m_bFill = true;														pDataGridColumn.HeaderText = "Naziv";				m_pListDataGrid.AddColumn( pDataGridColumn );
			// The price column shows two decimals in the sl-SI culture set on the next line, so
			// 12.5 appears as 12,50.
			pDataGridColumn = new CDataGridColumn();				pDataGridColumn.MappingName = "iValue";			pDataGridColumn.Width = (int)Decimal.Multiply( CMobile.m_iSizeFactor, 50 );		pDataGridColumn.HeaderText = "Cena";	pDataGridColumn.Format = "N2";
				pDataGridColumn.FormatInfo = new CultureInfo( "sl-SI" );	pDataGridColumn.TextAlign = ContentAlignment.TopRight;																																	m_pListDataGrid.AddColumn( pDataGridColumn );


			//
			// Submit.
			//

			m_pSubmit = new CButton();		m_pSubmit.Text = "Potrdi";	CMobile.ButtonStyle( m_pSubmit , CMobile.ButtonType.Submit );	m_pSubmit.Submit += new EventHandler( OnSubmit );		m_pLayout["pSubmit"].Controls.Add( m_pSubmit );


			//
			// MainMenu.
			//

			m_pMainMenu = new CButton();	m_pMainMenu.Submit += new EventHandler( OnSubmit );	m_pMainMenu.Text = "Glavni meni";	CMobile.ButtonStyle( m_pMainMenu, CMobile.ButtonType.Function );	m_pLayout["pMainMenu"].Controls.Add( m_pMainMenu );


			//
			// Add multiple items.
			//

			m_pMultiItems = new CButton();	m_pMultiItems.Submit += new EventHandler( OnSubmit );	m_pMultiItems.Text = "Več artiklov";	CMobile.ButtonStyle( m_pMultiItems , CMobile.ButtonType.Function );	m_pLayout["pMultiItems"].Controls.Add( m_pMultiItems );	m_pMultiItemsCollection = new Hashtable();
		}
		catch ( System.Exception pMessage )
		{
			// Combines the message, the exception's stack and the current stack, then logs it,
			// writes it, mails it and shows it as an error; the page stays in whatever state it
			// had reached.
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}


	//
	// Instance.
	//

	public static CPageTouchMenu Instance
	{
		// Creates the page on first use; later calls return the same object.
		get
		{
			CPageTouchMenu		pInstance = null;

			try
			{
				if ( m_pInstance == null ) { m_pInstance = new CPageTouchMenu(); }
			}
			catch ( System.Exception pMessage )
			{
				string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

				CDebug.Debug( pMessageString );
				CDebug.Write( pMessageString );
				CDebug.SendMail( "Debug report", pMessageString );
				CDebug.Show( pMessageString, CDebug.Error );
			}

			// Returns the static field, which the constructor set before building controls, so a
			// page whose build stopped on an error is still returned.
			pInstance = CPageTouchMenu.m_pInstance;	return pInstance;
		}
	}


	//
	// m_bMultiItems.
	//

	bool					p_bMultiItems;

	/// <summary>
	/// Reading the flag has no side effects; writing it does.
	/// </summary>
	public bool				m_bMultiItems		{ get { bool		p_bValue = false;	try { p_bValue = p_bMultiItems; } catch ( System.Exception pMessage ) { string pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;	CDebug.Debug( pMessageString );	CDebug.Write( pMessageString );	CDebug.SendMail( "Debug report", pMessageString );	CDebug.Show( pMessageString, CDebug.Error ); } return p_bValue; }

												// Any assignment, even of the same value, sets every
												// pending count to zero and clears its key counter.
												// InitializeScreen then recolors the toggle and
												// shows or hides Submit, so a key counted 3 times
												// shows no counter after the mode is switched either
												// way.
												set		{ try	{	p_bMultiItems = value;

																						foreach ( TMultiItem pMultiItem in m_pMultiItemsCollection.Values )
																						{
																							pMultiItem.m_iAmount = (decimal)0;	InitializeMultiItem( pMultiItem.m_pKey );
																						}

																						InitializeScreen();
																				}
														catch ( System.Exception pMessage ) { string pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;	CDebug.Debug( pMessageString );	CDebug.Write( pMessageString );	CDebug.SendMail( "Debug report", pMessageString );	CDebug.Show( pMessageString, CDebug.Error ); } } }


	//
	// Page.
	//

	public override bool InitializePage()
	{

		// Returns true once the menu is loaded, or false after the error is reported.
		try
		{
			// Going back to the root menu on every initialization drops any submenu opened
			// earlier.
			m_iCurrentTouchMenu = m_iTouchMenu;	InitializeTouchMenu( m_iOffice, m_pTouchMenu, m_iTouchMenu );

			return true;
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}

		return false;
	}


	//
	// InputDialog.
	//

	public void SetAmount( bool bDialogResult, object[] aArguments )
	{
		// Dialog callback: it first returns to this page, and only on a confirmed result does it
		// write the input page's value, rounded to 4 decimals, into the m_sShortcut text of the
		// key passed as the first argument.
		try
		{
			CWndMobile.SelectPage( Instance, false );

			if ( bDialogResult == true )
			{
				CTouchMenu.CKey	pKey = aArguments[0] as CTouchMenu.CKey;

								// For example, 2.34567 becomes "2.3457"; the string uses the
								// current culture.
								pKey.m_sShortcut = Decimal.Round( (decimal)CPageInput.Instance.m_pValue, 4 ).ToString();
			}
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}


	#region TouchMenu

	/// <summary>
	/// Acts only when the grid or the list is visible; with neither visible, the buttons keep their
	/// state.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			if ( m_pLayout["pTouchMenuContainer"].m_bVisible == true )
			{
				// In grid mode the multi-item toggle is shown; dark blue with Submit visible means
				// multi mode is on, blue with Submit hidden means it is off.
				m_pLayout["pMultiItems"].m_bVisible = true;


				if ( m_bMultiItems == true )
				{
					m_pMultiItems.BackColor = Color.DarkBlue;	m_pMultiItems.ForeColor = Color.White;	m_pLayout["pSubmit"].m_bVisible = true;
				}
				else
				{
					m_pMultiItems.BackColor = Color.Blue;	m_pMultiItems.ForeColor = Color.White;

					// Redraws each counter from its stored amount; after the setter has zeroed
					// them, this clears every counter.
					foreach ( TMultiItem pMultiItem in m_pMultiItemsCollection.Values )
					{
						InitializeMultiItem( pMultiItem.m_pKey );
					}

					m_pLayout["pSubmit"].m_bVisible = false;
				}
			}
			else if ( m_pLayout["pListContainer"].m_bVisible == true )
			{
				// A list has no multi mode, so only Submit is offered for the selected row.
				m_pLayout["pMultiItems"].m_bVisible = false;
				m_pLayout["pSubmit"].m_bVisible = true;
			}
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}

	/// <summary>
	/// Shows the key's pending count in its corner, or nothing when the count is zero. The key must
	/// already be in m_pMultiItemsCollection; otherwise the lookup gives null and the error is
	/// reported.
	/// </summary>
	public void InitializeMultiItem( CTouchMenu.CKey pKey )
	{
		try
		{
			TMultiItem		pMultiItem = m_pMultiItemsCollection[pKey] as TMultiItem;
			

			if ( pMultiItem.m_iAmount == 0 )
			{
				pKey.m_sCounter = null;
			}
			else
			{
				// Formatting drops trailing zeros and uses the sl-SI comma, so 3 shows as "3" and
				// 1.5 as "1,5".
				pKey.m_sCounter = pMultiItem.m_iAmount.ToString( "0.####", new CultureInfo( "sl-SI" ) );
			}
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}

	public void OnKeyDown( object pSender, KeyEventArgs pEventArgs )
	{
		try
		{
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}

	public void OnShown( object pSender, EventArgs pEventArgs )
	{
		try
		{
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}

	/// <summary>
	/// Dispatches on the sender, which is one of the three buttons or the touch screen; OnMouseDown
	/// and OnLongClick also call it with the touch screen as sender.
	/// </summary>
	public void OnSubmit( object pSender, EventArgs pEventArgs )
	{
		try
		{
			// Returns to the cashier without adding anything.
			if ( pSender == m_pMainMenu )
			{
				CWndMobile.SelectPage( CPageCashier.Instance, false );
			}
			else if ( pSender == m_pTouchMenu )
			{
				// A key tap: a submenu opens in place, an item is counted in multi-select or
				// else added once (with the key's amount and discount) on the cashier.
				CTouchMenu.CKey		pKey = m_pKey = ( pEventArgs as CTouchScreen.TouchEventArgs ).m_pKey as CTouchMenu.CKey;

				// Empty grid cells have no key type and are ignored.
				if ( pKey.m_iKeyType == null ) { return; }

				if ( (int)pKey.m_iKeyType == CTouchMenu.KeyType.SubMenu )
				{
					// Loading the submenu clears m_pMultiItemsCollection, so counts made on the
					// parent menu are discarded.
					m_iCurrentTouchMenu = (int)pKey.m_iTouchMenu;	InitializeTouchMenu( m_iOffice, m_pTouchMenu, m_iCurrentTouchMenu );
				}
				else if ( pKey.m_iItem == null ) { return; }
				else if ( m_bMultiItems == true )
				{
					// Each tap on an item adds one to its pending count, creating the entry on the
					// first tap; three taps leave 3 on the key.
					TMultiItem		pMultiItem = m_pMultiItemsCollection[pKey] as TMultiItem;

					if ( pMultiItem == null ) { pMultiItem = new TMultiItem();	pMultiItem.m_pKey = pKey;	m_pMultiItemsCollection[pKey] = pMultiItem; }

					pMultiItem.m_iAmount = pMultiItem.m_iAmount + 1;	InitializeMultiItem( pKey );
				}
				else
				{
					CWndMobile.SelectPage( CPageCashier.Instance, false );

					// A key without an amount adds 1, and a key without a discount adds 0.
					CPageCashier.Instance.AddRow( (int)pKey.m_iItem, pKey.m_iAmount == null ? 1M : (decimal)pKey.m_iAmount, pKey.m_iDiscount == null ? 0M : (decimal)pKey.m_iDiscount, false, true, true );
				}
			}
			else if ( pSender == m_pMultiItems )
			{
				// Flipping the flag goes through its setter, which also zeroes all pending counts.
				m_bMultiItems = ( m_bMultiItems == false ? true : false );
			}
			else if ( pSender == m_pSubmit )
			{
				// In the grid, Submit only acts in multi mode. It walks the grid column by column
				// and adds one cashier row per key with an item and a non-zero count, using that
				// count and the key's discount. Counts and the mode are left as they are.
				if ( m_pLayout["pTouchMenuContainer"].m_bVisible == true )
				{
					if ( m_bMultiItems == true )
					{
						CWndMobile.SelectPage( CPageCashier.Instance, false );


						for ( int iColumn = 0; iColumn < m_pTouchMenu.m_iColumns; iColumn++ )
						{
							for ( int iRow = 0; iRow < m_pTouchMenu.m_iRows; iRow++ )
							{
								CTouchMenu.CKey		pKey = m_pTouchMenu.Keys( iRow, iColumn ) as CTouchMenu.CKey;

								if ( pKey == null ) { continue; }


								TMultiItem		pMultiItem = m_pMultiItemsCollection[pKey] as TMultiItem;

								if ( pMultiItem == null ) { continue; }
								if ( pMultiItem.m_iAmount == 0M ) { continue; }


								if ( pKey.m_iItem == null ) { continue; }

								decimal		iDiscount;

								if ( pKey.m_iDiscount == null ) { iDiscount = 0M; }
								else { iDiscount = (decimal)pKey.m_iDiscount; }


								CPageCashier.Instance.AddRow( (int)pKey.m_iItem, pMultiItem.m_iAmount, iDiscount, false, true, true );
							}
						}
					}
				}
				else if ( m_pLayout["pListContainer"].m_bVisible == true )
				{
					// With nothing selected, an error is shown and the page stays.
					if ( m_pListDataGrid.SelectedRow < 0 )
					{
						CDebug.Show( "Artikel ni izbran.", CDebug.Error );

						return;
					}


					// The selected grid row index is used directly as the index into
					// m_pListDataTable.Rows.
					int		iRow = m_pListDataGrid.SelectedRow;

							// A list row carries only an item id, so a fresh key with amount 1 and
							// discount 0 is built for it.
							m_pKey = new CTouchMenu.CKey();

							m_pKey.m_iItem = (int)m_pListDataTable.Rows[iRow]["iItem"];
							m_pKey.m_iAmount = 1M;
							m_pKey.m_iDiscount = 0M;


					int				iItem = (int)m_pKey.m_iItem;


							CWndMobile.SelectPage( CPageCashier.Instance, false );

							CPageCashier.Instance.AddRow( iItem, (decimal)m_pKey.m_iAmount, (decimal)m_pKey.m_iDiscount, false, true, true );
				}
			}
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}

	/// <summary>
	/// Handles long clicks on item keys only. With multi mode off, it turns the mode on, which
	/// clears all counts, and passes the same event to OnSubmit, so the pressed key starts at a
	/// count of 1. With multi mode on, it toggles that key between 0 and 1 and above, so a key at 4
	/// drops to 0 and a key at 0 goes to 1.
	/// </summary>
	public void OnLongClick( object pSender, CTouchScreen.TouchEventArgs pEventArgs )
	{
		try
		{
			if ( pSender == m_pTouchMenu )
			{
				CTouchMenu.CKey		pKey = pEventArgs.m_pKey as CTouchMenu.CKey;

				if ( pKey.m_iKeyType == null ) { return; }
				if ( (int)pKey.m_iKeyType != CTouchMenu.KeyType.Item ) { return; }

				m_pKey = pKey;

				if ( m_bMultiItems == false )
				{
					pEventArgs.Handled = true;

					m_bMultiItems = true;	OnSubmit( pSender, pEventArgs );
				}
				else
				{
					pEventArgs.Handled = true;

					TMultiItem		pMultiItem = m_pMultiItemsCollection[m_pKey] as TMultiItem;

					if ( pMultiItem == null )
					{
						pMultiItem = new TMultiItem();	pMultiItem.m_pKey = m_pKey;	m_pMultiItemsCollection[m_pKey] = pMultiItem;
					}

					if ( pMultiItem.m_iAmount == 0M )
					{
						pMultiItem.m_iAmount = pMultiItem.m_iAmount + 1;
					}
					else if ( pMultiItem.m_iAmount >= 1M )
					{
						pMultiItem.m_iAmount = 0;
					}


					InitializeMultiItem( m_pKey );
				}
			}
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}

	/// <summary>
	/// In multi mode, pressing an item key counts it through OnSubmit at the moment of the press;
	/// in single mode it only records the key and leaves the action to Submit.
	/// </summary>
	public void OnMouseDown( object pSender, CTouchScreen.TouchEventArgs pEventArgs )
	{
		try
		{
			if ( pSender == m_pTouchMenu )
			{
				CTouchMenu.CKey		pKey = pEventArgs.m_pKey as CTouchMenu.CKey;

				if ( pKey.m_iKeyType == null ) { return; }
				if ( (int)pKey.m_iKeyType != CTouchMenu.KeyType.Item ) { return; }

				m_pKey = pKey;

				if ( m_bMultiItems == true )
				{
					pEventArgs.Handled = true;

					OnSubmit( pSender, pEventArgs );
				}
			}
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}

	/// <summary>
	/// Pending count for one key in multi mode; m_iAmount starts at zero.
	/// </summary>
	public class TMultiItem
	{
		public CTouchMenu.CKey		m_pKey;
		public decimal				m_iAmount;
	}

	#endregion

	/// <summary>
	/// Fills a touch screen with the menu's keys (TouchKey.xml: TouchMenu iTouchMenu, iOffice,
	/// iParentTouchMenu, iRows, iColumns, bList, with Key children iRow, iColumn, iKeyType, iItem,
	/// iTouchMenu, iAmount, iDiscount, sTitle, sBackColor, sForeColor, bBold, iFontSize, bHideTitle).
	/// On this page a menu with bList shows its items as a list instead.
	/// </summary>
	public void InitializeTouchMenu( int iOffice, CTouchScreen pTouchMenu, int iTouchMenu )
	{
		try
		{
			// An unknown menu id gives null here, and the grid is then sized 0 by 0 with no keys.
			XmlElement		pXmlTouchMenu = CMobile.m_pTouchMenusIndex[iTouchMenu] as XmlElement;
			// Only this page's own touch screen can switch to list form; any other touch screen
			// always gets a grid.
			bool			bList = pTouchMenu == m_pTouchMenu && pXmlTouchMenu != null && CXml.XmlToNBoolean( pXmlTouchMenu.GetAttribute( "bList" ) );
			bool			bHideValues = CXml.XmlToNBoolean( COptions.m_pOptions["Options"]["Mobile"].GetAttribute( "bTouchMenuHideValues" ) );

			if ( bList )
			{
				// A new table is built on each list load, so rows from an earlier list do not
				// carry over.
				m_pListDataTable = new DataTable();	m_pListDataTable.Columns.Add( "iItem", typeof( int ) );	m_pListDataTable.Columns.Add( "sCipher", typeof( string ) );	m_pListDataTable.Columns.Add( "sTitle", typeof( string ) );	m_pListDataTable.Columns.Add( "iValue", typeof( decimal ) );
			}
			else
			{
				// Sizes the grid before keys are placed into it; the row and column counts also
				// limit which keys are accepted below.
				pTouchMenu.Initialize( pXmlTouchMenu == null ? 0 : CXml.XmlToNInt32( pXmlTouchMenu.GetAttribute( "iRows" ) ), pXmlTouchMenu == null ? 0 : CXml.XmlToNInt32( pXmlTouchMenu.GetAttribute( "iColumns" ) ) );
			}

			if ( pXmlTouchMenu != null )
			{
				foreach ( XmlElement pXmlKey in pXmlTouchMenu.SelectNodes( "Key" ) )
				{
					XmlElement		pXmlItem = CMobile.m_pItemsIndex[CXml.XmlToNInt32( pXmlKey.GetAttribute( "iItem" ) )] as XmlElement;

					if ( bList )
					{
						// In list form, only keys whose item is found in the item index become
						// rows, so submenu keys without an item are left out.
						if ( pXmlItem != null ) { m_pListDataTable.Rows.Add( CXml.XmlToNInt32( pXmlItem.GetAttribute( "iItem" ) ), pXmlItem.GetAttribute( "sCipher" ), pXmlItem.GetAttribute( "sTitle" ), CXml.XmlToNDecimal( pXmlItem.GetAttribute( "iValue" ) ) ); }
						continue;
					}

					int		iRow = CXml.XmlToNInt32( pXmlKey.GetAttribute( "iRow" ) ), iColumn = CXml.XmlToNInt32( pXmlKey.GetAttribute( "iColumn" ) );

					// Keys whose row or column lies beyond the grid size are skipped.
					if ( iRow >= pTouchMenu.m_iRows || iColumn >= pTouchMenu.m_iColumns ) { continue; }

					CTouchMenu.CKey		pKey = pTouchMenu.Keys( iRow, iColumn ) as CTouchMenu.CKey;

					pKey.m_iKeyType = CXml.XmlToPInt32( pXmlKey.GetAttribute( "iKeyType" ) );	pKey.m_iItem = CXml.XmlToPInt32( pXmlKey.GetAttribute( "iItem" ) );	pKey.m_iTouchMenu = CXml.XmlToPInt32( pXmlKey.GetAttribute( "iTouchMenu" ) );
					pKey.p_iAmount = CXml.XmlToPDecimal( pXmlKey.GetAttribute( "iAmount" ) );	pKey.p_iDiscount = CXml.XmlToPDecimal( pXmlKey.GetAttribute( "iDiscount" ) );
					// A key without a font size keeps the size it already had.
					pKey.m_bHideTitle = CXml.XmlToNBoolean( pXmlKey.GetAttribute( "bHideTitle" ) );	pKey.m_bBold = CXml.XmlToNBoolean( pXmlKey.GetAttribute( "bBold" ) );	pKey.m_iFontSize = CXml.XmlToPInt32( pXmlKey.GetAttribute( "iFontSize" ) ) ?? pKey.m_iFontSize;

					// A colour is replaced only when the attribute is non-empty; otherwise the key
					// keeps the colour it already had.
					if ( pXmlKey.GetAttribute( "sBackColor" ) != "" ) { pKey.m_pBackColor = CColorTranslator.FromHtml( pXmlKey.GetAttribute( "sBackColor" ) ); }
					if ( pXmlKey.GetAttribute( "sForeColor" ) != "" ) { pKey.m_pForeColor = CColorTranslator.FromHtml( pXmlKey.GetAttribute( "sForeColor" ) ); }

					pKey.BackColor = pKey.m_pBackColor;	pKey.ForeColor = pKey.m_pForeColor;	pKey.Font = new Font( "Arial", pKey.m_iFontSize, pKey.m_bBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel );

					// The key's own title wins, and the item's title is used only when the key's
					// title is empty and the item exists; a key titled "Coffee" for an item titled
					// "Espresso" shows "Coffee".
					string		sTitle = pXmlKey.GetAttribute( "sTitle" ) != "" || pXmlItem == null ? pXmlKey.GetAttribute( "sTitle" ) : pXmlItem.GetAttribute( "sTitle" );

					pKey.Text = pKey.m_bHideTitle ? null : sTitle;

					// The item's price is shown in the key's corner unless the values are hidden.
					if ( pXmlItem != null && !bHideValues ) { pKey.m_sShortcut = CXml.XmlToNDecimal( pXmlItem.GetAttribute( "iValue" ) ).ToString( "N2", new CultureInfo( "sl-SI" ) ); }
				}
			}

			// Other touch screens stop here, leaving this page's layout and counts untouched.
			if ( pTouchMenu != m_pTouchMenu ) { return; }

			if ( bList )
			{
				m_pDataGridAdapter = new DataGridAdapter( m_pListDataGrid, m_pListDataTable );	m_pListDataGrid.SetAdapter( m_pDataGridAdapter );
			}

			// Exactly one of the list and the grid is shown, and InitializeScreen reads these
			// flags.
			m_pLayout["pListContainerHeader"].m_bVisible = bList;	m_pLayout["pListContainer"].m_bVisible = bList;	m_pLayout["pTouchMenuContainer"].m_bVisible = !bList;

			// Clearing before InitializeScreen keeps it from redrawing counters for keys of the
			// menu that was replaced.
			m_pMultiItemsCollection.Clear();	InitializeScreen();
		}
		catch ( System.Exception pMessage )
		{
			string		pMessageString = pMessage.Message + "(" + pMessage.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

						CDebug.Debug( pMessageString );
						CDebug.Write( pMessageString );
						CDebug.SendMail( "Debug report", pMessageString );
						CDebug.Show( pMessageString, CDebug.Error );
		}
	}
}
