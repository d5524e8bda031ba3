/*
 * Lists the items held on the server and filters them as the user types on a touch keyboard. From
 * the list it opens CPageAddItem to add or edit an item, or passes a delete through
 * CDebug.Question. InitializePage sets up the office picker and the keyboard, then InitializeItems
 * reads the list on a worker thread in InitializeItemsMainLoop, which posts
 * InitializeItems_Completed or InitializeItems_Failed back to the UI thread. With
 * m_pReturnFunction set, the page works as a picker: Submit answers with the selected item's id
 * and Close answers false; without it, both return to CPageRegistry. m_pDataTable is the shared
 * list: null while reading, then the source of the grid, the filter and the selected id.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Threading;

using QuareTra;

	internal partial class CPageItemsRegistry : CPage
	{		
		#region Delegates
		public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
		#endregion
		
		#region Variables
		/// <summary>
		/// Shared page, set by the first constructor call.
		/// </summary>
		public static CPageItemsRegistry m_pInstance;

		/// <summary>
		/// When set, the page is in pick mode; it is cleared after each answer.
		/// </summary>
		public CPageItemsRegistry.ReturnFunction m_pReturnFunction;

		public CPanel m_pLayout;
		public CDataGrid m_pDataGrid;
		/// <summary>
		/// Current list. It is null while a read runs or after the page closes, and the filter and
		/// row handlers rely on it being set.
		/// </summary>
		public DataTable m_pDataTable;
		public CComboBox m_pOffice;
		public DataGridAdapter m_pDataGridAdapter;
		public CButton m_pClose;
		public CButton m_pDelete;
		public CButton m_pSubmit;
		public CButton m_pUpdate;
		public CButton m_pAdd;
		public CTouchKeyboard m_pTouchKeyboard;
		public CLabel m_pInput;
		
		/// <summary>
		/// Session taken from the registry page on each read and passed on to the item editor and
		/// to delete.
		/// </summary>
		public TSession m_pServiceSession;
		public bool m_bAutoSubmit;
		#endregion
		
		#region Properties
		public static CPageItemsRegistry Instance
		{
			get
			{
				string sMessage;
				
				try
				{
					if(m_pInstance==null) m_pInstance=new CPageItemsRegistry();
				}
				catch(Exception pException)
				{
					sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
	
					CDebug.Debug(sMessage);
					CDebug.Write(sMessage);
					CDebug.SendMail("Debug report", sMessage);
					CDebug.Show(sMessage, CDebug.Error);				
				}
				finally
				{					
				}   
				return m_pInstance;
			}
		}
		#endregion
		
		#region Methods
		public void InitializeItems()
		{
			string sMessage;
			
			try
			{
				Thread pThread;
				
				// The grid is detached and the old table dropped before the thread starts, so the
				// grid never shows a table that is still being filled.
				CWndProgress.Show();
				m_pDataGrid.SetAdapter(null);
				m_pDataGridAdapter=null;
				m_pDataTable=null;

				pThread=new Thread(new ThreadStart(this.InitializeItemsMainLoop));
				pThread.Name="CPageItemsRegistry::InitializeItemsMainLoop";
				// The read runs off the UI thread; its result comes back through
				// InitializeItems_Completed.
				pThread.Start();		
			}
			catch (System.Exception pException)
			{
				sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
		}
		
		public void InitializeItems_Failed()
		{
			string sMessage;
			
			try
			{
				CWndProgress.Hide();
				// After a failed read, the page gives way to the registry page.
				CWndMobile.SelectPage(CPageRegistry.Instance, false);
			}
			catch (System.Exception pException)
			{
				sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
		}
		
		public void InitializeItems_Completed()
		{
			string sMessage;
			
			try
			{
				CWndProgress.Hide();
				// A new adapter wraps the table just read, and the first row of the sorted view is
				// selected when there is one.
				m_pDataGridAdapter=new DataGridAdapter(m_pDataGrid, m_pDataTable);
				m_pDataGrid.SetAdapter(m_pDataGridAdapter);
				m_pDataGrid.Refresh();

				if(m_pDataTable.DefaultView.Count>0) m_pDataGrid.SelectRow(0);
				// GetTotalMemory(true) forces a collection before measuring; the bytes are divided
				// by 1024 twice, so 52428800 bytes log as 50.0000 MB.
				long lMemoryNow = System.GC.GetTotalMemory(true),
				     lDividend = 1024,
				     lDivisor = 1024;
				decimal fConvertToMB = (decimal)lMemoryNow / lDivisor / lDividend;				
				CDebug.Debug("GC: Collected garbage. Current total memory usage is "+fConvertToMB.ToString("F4", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))+" MB.");				
				
				InitializeScreen();
			}
			catch (System.Exception pException)
			{
				sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
		}
		
		public void InitializeScreen()
		{
			string sMessage;
			
			try
			{
				// The picker holds "Vse poslovalnice" plus one entry per office, so it shows only
				// with at least two offices; with one office the count is 2 and the row is hidden.
				if(m_pOffice.Items.Count>2) m_pLayout["pOffice"].m_bVisible=true;
				else m_pLayout["pOffice"].m_bVisible=false;
			}
			catch(Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{				
			}
			return;
 		}

		public void OnSubmit(object pSender, EventArgs pEventArgs)
		{
			string sMessage;
			
			try
			{
				if(pSender==m_pSubmit)
				{		
					int iSelectedRow, iItem; 

					if(m_pDataGrid.SelectedRow<0) {	CDebug.Show("Artikel ni izbran.", CDebug.Error);	return;	}				
					
					iSelectedRow=m_pDataGrid.SelectedRow;					
					// SelectedRow is a position in the filtered, cipher-sorted view, so the id is
					// read through DefaultView and not from the table's rows.
					iItem=(int)m_pDataTable.DefaultView[iSelectedRow].Row["iItem"];										
					// The list is released before leaving the page; the next opening reads it
					// again.
					m_pDataGrid.SetAdapter(null);
					m_pDataGridAdapter=null;					
					m_pDataTable=null;
					m_pDataGrid.Refresh();
					
					long lMemoryNow = System.GC.GetTotalMemory(true),
					     lDividend = 1024,
					     lDivisor = 1024;
					decimal fConvertToMB = (decimal)lMemoryNow / lDivisor / lDividend;				
					CDebug.Debug("GC: Collected garbage. Current total memory usage is "+fConvertToMB.ToString("F4", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))+" MB.");
							
					this.m_bAutoSubmit=false;
					// Without a caller, the page returns to the registry page; otherwise the
					// caller gets the id as aArguments[0], and the callback is cleared after it
					// returns.
					if(this.m_pReturnFunction==null) CWndMobile.SelectPage(CPageRegistry.Instance, false);
					else 
					{
						object[] aArguments={ iItem };
						this.m_pReturnFunction(true, aArguments);
						this.m_pReturnFunction=null;
					}
				}
			
				if(pSender==m_pClose)
				{
					m_pDataGrid.SetAdapter(null);
					m_pDataGridAdapter=null;					
					m_pDataTable=null;
					m_pDataGrid.Refresh();

					long lMemoryNow = System.GC.GetTotalMemory(true),
					     lDividend = 1024,
					     lDivisor = 1024;
					decimal fConvertToMB = (decimal)lMemoryNow / lDivisor / lDividend;				
					CDebug.Debug("GC: Collected garbage. Current total memory usage is "+fConvertToMB.ToString("F4", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"))+" MB.");
					
					this.m_bAutoSubmit=false;
					if(this.m_pReturnFunction==null) CWndMobile.SelectPage(CPageRegistry.Instance, false);
					else 
					{
						this.m_pReturnFunction(false, null);
						this.m_pReturnFunction=null;
					}
				}
				
				if(pSender==m_pUpdate)
				{
					int iSelectedRow, iItem;
					
					if(m_pDataGrid.SelectedRow<0) { CDebug.Show("Artikel ni izbran.", CDebug.Error); return; }
					
					iSelectedRow=m_pDataGrid.SelectedRow;
					iItem=(int)m_pDataTable.DefaultView[iSelectedRow].Row["iItem"];

					// The editor opens for the selected item with this page's session, and AddItem
					// receives its answer.
					CPageAddItem.Instance.m_iItem=iItem;
					CPageAddItem.Instance.m_pServiceSession=m_pServiceSession;
					CPageAddItem.Instance.m_pReturnFunction=AddItem;
					CWndMobile.SelectPage(CPageAddItem.Instance, true);
				}
				
				if(pSender==m_pAdd)
				{
					string sItemTitle;
					
					sItemTitle=m_pInput.Text;
					// A non-empty search text becomes the new item's title. CPageAddItem clears
					// m_sTitle after use, so an empty search leaves it null.
					if(sItemTitle!=null && !sItemTitle.Equals("")) CPageAddItem.Instance.m_sTitle=sItemTitle;
					CPageAddItem.Instance.m_iItem=null;
					CPageAddItem.Instance.m_pServiceSession=m_pServiceSession;					
					CPageAddItem.Instance.m_pReturnFunction=AddItem;
					CWndMobile.SelectPage(CPageAddItem.Instance, true);
				}

				if(pSender==m_pDelete)
				{
					String sQuestion;
					Object[] aArguments;
					int iSelectedRow, iItem;
					
					if(m_pDataGrid.SelectedRow<0) { CDebug.Show("Artikel ni izbran.", CDebug.Error);	return; }

					iSelectedRow=m_pDataGrid.SelectedRow;
					iItem=(int)m_pDataTable.DefaultView[iSelectedRow].Row["iItem"];
					sQuestion="Ali ste prepričani, da želite izbrisati artikel?";
					aArguments=new object[]{ iItem };
					// Delete receives the item id through aArguments.
					CDebug.Question(sQuestion, CDebug.Warning, true, null, Delete, aArguments);
				}
				return;
			}
			catch(Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{				
			}
			return;
		}
		
		public void OnMouseDown(object pSender, CTouchKeyboard.TouchKeyboardEventArgs pEventArgs)
 		{
			string sText, sMessage;
			
			try
			{
				sText=m_pInput.Text;
				// "{BACKSPACE}" removes the last character, and any other key string is appended
				// as it is.
				switch(pEventArgs.m_sKey)
				{
					case "{BACKSPACE}":
					{
						if(sText.Length>0) sText=sText.Substring(0, sText.Length-1);
						break;
					}
					
					default:
					{
						sText+=pEventArgs.m_sKey;
						break;
					}
				}
				m_pInput.Text=sText;
				// m_bSendKeys is cleared because the text is built here from the key.
				pEventArgs.m_bSendKeys=false;
				
				if(sText!=null && !sText.Equals(""))
				{
					StringBuilder sFilter=new StringBuilder();
					foreach(char cChar in sText)
					{
						// LIKE wildcards and brackets are wrapped in brackets and quotes are
						// doubled, so they match literally: typed 50% becomes 50[%] and O'K
						// becomes O''K.
						if(cChar=='*' || cChar=='%' || cChar=='[' || cChar==']') sFilter.Append('[').Append(cChar).Append(']');
						else if(cChar=='\'') sFilter.Append("''");
						else sFilter.Append(cChar);
					}
					// Matches the text anywhere in the title or the cipher; an empty text clears
					// the filter.
					m_pDataTable.DefaultView.RowFilter="sTitle LIKE '%"+sFilter+"%' OR sCipher LIKE '%"+sFilter+"%'";
				}
				else m_pDataTable.DefaultView.RowFilter="";
				m_pDataGrid.Refresh();
				// After each change, the first matching row is selected when there is one.
				if(m_pDataTable.DefaultView.Count>0) m_pDataGrid.SelectRow(0);
				
				return;
			}
			catch(Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{				
			}
			return;
 		}
 		
		public void OnValueChanged(object pSender, EventArgs pEventArgs)
		{
			string sMessage;
			
			try
			{
				// Choosing another office reads the list again with that office's prices.
				if(pSender==m_pOffice) InitializeItems();
				return;
			}
			catch (System.Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{				
			}
			return;
		}
 		#endregion

		public CPageItemsRegistry()
		{
			try
			{
				// Only the first constructed object builds the page and becomes the shared
				// instance.
				if(m_pInstance!=null) return;
				m_pInstance=this;

				m_pLayout=new CPanel();
				m_pLayout.Initialize(	"<table bgcolor=\"#B5BDFF\">" +
											"<tr height=\"20px\"><td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Urejanje artiklov</td></tr>" +
											"<tr height=\"42px\" id=\"pOffice\"><td width=\"80px\" style=\"font-size: 10px;\">Poslovalnica</td><td width=\"*\" style=\"max-width: 300px\" id=\"iOffice\"></td></tr>" +
											"<tr height=\"30px\"><td width=\"*\" id=\"pInput\" style=\"font-size: 14px\" bgcolor=\"#FFFFFF\"></td></tr>" +
											"<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>" +
											"<tr height=\"*\"><td width=\"*\" id=\"pTouchKeyboard\"></td></tr>" +
											"<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
											"<tr height=\"42px\" bgcolor=\"#606060\">" +
												"<td width=\"20%\" style=\"max-width: 70px\" id=\"pClose\"></td>" +
												"<td width=\"20%\" style=\"max-width: 70px; padding-left: 1px\" id=\"pAdd\"></td>" +
												"<td width=\"20%\" style=\"max-width: 70px; padding-left: 1px\" id=\"pUpdate\"></td>" +
												"<td width=\"20%\" style=\"max-width: 70px; padding-left: 1px\" id=\"pDelete\"></td>" +
												"<td width=\"*\"></td>" +
												"<td width=\"20%\" style=\"max-width: 70px\" id=\"pSubmit\"></td>" +
											"</tr>" +
										"</table>");
				Controls.Add(m_pLayout);

				// The search text is kept in the pInput cell's own label and not in a separate
				// control.
				m_pInput=m_pLayout["pInput"].Label;

				m_pOffice=new CComboBox();
				m_pOffice.ValueChanged+=new EventHandler(OnValueChanged);
				m_pLayout["iOffice"].Controls.Add(m_pOffice);

				// Close has no text here; InitializePage labels it for pick mode or normal mode.
				m_pClose=AddButton("pClose", "", CMobile.ButtonType.Function);
				m_pAdd=AddButton("pAdd", "Dodaj nov artikel", CMobile.ButtonType.Function);
				m_pUpdate=AddButton("pUpdate", "Uredi artikel", CMobile.ButtonType.Function);
				m_pDelete=AddButton("pDelete", "Izbriši artikel", CMobile.ButtonType.Delete);
				m_pSubmit=AddButton("pSubmit", "Potrdi", CMobile.ButtonType.Submit);

				m_pDataGrid=new CDataGrid();
				// Sizes scale with CMobile.m_iSizeFactor, e.g. a factor of 2 gives a row height of
				// 60.
				m_pDataGrid.RowHeight=(int)(CMobile.m_iSizeFactor*30);
				m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
				DataGridColumn pColumn=new CDataGridColumn();
				pColumn.HeaderText="Šifra";
				pColumn.MappingName="sCipher";
				pColumn.Width=(int)(CMobile.m_iSizeFactor*50);
				m_pDataGrid.AddColumn(pColumn);
				pColumn=new CDataGridColumn();
				pColumn.HeaderText="Naziv";
				pColumn.MappingName="sTitle";
				pColumn.m_bFill=true;
				m_pDataGrid.AddColumn(pColumn);
				pColumn=new CDataGridColumn();
				pColumn.HeaderText="Cena";
				pColumn.MappingName="iValue";
				pColumn.Width=(int)(CMobile.m_iSizeFactor*60);
				// Prices show with two decimals and Slovenian separators, e.g. 12.5 as 12,50.
				pColumn.Format="N2";
				pColumn.FormatInfo=new System.Globalization.CultureInfo("sl-SI");
				pColumn.TextAlign=System.Drawing.ContentAlignment.TopRight;
				m_pDataGrid.AddColumn(pColumn);
			}
			catch (System.Exception pException)
			{
				string sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
		}

		private CButton AddButton(string sCell, string sText, CMobile.ButtonType iType)
		{
			CButton pButton=new CButton();
			pButton.Text=sText;
			CMobile.ButtonStyle(pButton, iType);
			pButton.Submit+=new EventHandler(OnSubmit);
			m_pLayout[sCell].Controls.Add(pButton);
			return pButton;
		}

		/// <summary>
		/// The office picker lists "all offices" (the price the cashier uses) and each office; in pick
		/// mode Close becomes a cancel and Submit shows. The list is read from the server.
		/// </summary>
		public override bool InitializePage()
		{
			try
			{
				m_pInput.Text="";
				if(m_pReturnFunction!=null) { m_pClose.Text="Prekliči"; CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Cancel); }
				else { m_pClose.Text="Zapri"; CMobile.ButtonStyle(m_pClose, CMobile.ButtonType.Function); }
				m_pLayout["pSubmit"].m_bVisible=m_pReturnFunction!=null;

				if(m_pOffice.Items.Count==0)
				{
					// Events are off while the picker is filled, so OnValueChanged does not start
					// a read; InitializePage starts one itself below. The picker is filled once,
					// so later openings keep the same offices.
					m_pOffice.m_bEventsDisabled=true;
					m_pOffice.Items.Add(new CComboBoxItem(null, "Vse poslovalnice"));
					foreach(System.Xml.XmlElement pXmlOffice in CMobile.m_pOfficesIndex.Values) m_pOffice.Items.Add(new CComboBoxItem(CXml.XmlToNInt32(pXmlOffice.GetAttribute("iOffice")), pXmlOffice.GetAttribute("sTitle")));
					m_pOffice.SelectedIndex=0;
					m_pOffice.m_bEventsDisabled=false;
				}
				if(m_pTouchKeyboard==null && CMobile.Instance.m_pTouchKeyboard!=null)
				{
					// The keyboard is built once from the shared CMobile definition, and only when
					// such a definition exists.
					m_pTouchKeyboard=new CTouchKeyboard(CMobile.Instance.m_pTouchKeyboard.DocumentElement);
					m_pTouchKeyboard.MouseDown+=OnMouseDown;
					m_pLayout["pTouchKeyboard"].Controls.Add(m_pTouchKeyboard);
				}
				InitializeItems();
				return true;
			}
			catch (System.Exception pException)
			{
				string sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
			return false;
		}

		/// <summary>
		/// Takes the registry page's session and reads the items that the server holds, with the
		/// chosen office's price (an item's Office row) or else the price the cashier uses.
		/// </summary>
		public void InitializeItemsMainLoop()
		{
			try
			{
				// The session is refreshed from the registry page on every read.
				m_pServiceSession=CPageRegistry.Instance.m_pServiceSession;
				// The office is read once at the start; null means all offices.
				object iOffice=m_pOffice.m_pValue;
				DataTable pDataTable=new DataTable();
				pDataTable.Columns.Add("iItem", typeof(int));
				pDataTable.Columns.Add("sCipher", typeof(string));
				pDataTable.Columns.Add("sTitle", typeof(string));
				pDataTable.Columns.Add("iValue", typeof(decimal));
				foreach(System.Xml.XmlElement pXmlItem in CPageRegistry.Rows(m_pServiceSession, "Item.xml").SelectNodes("Item"))
				{
					// For one office, the price comes from the item's Office row with that
					// iOffice, and an item without such a row gets a null price; for all offices,
					// the item's own iValue is used.
					System.Xml.XmlElement pXmlValue=iOffice==null ? pXmlItem : pXmlItem.SelectSingleNode("Office[@iOffice='"+iOffice+"']") as System.Xml.XmlElement;
					pDataTable.Rows.Add(CXml.XmlToNInt32(pXmlItem.GetAttribute("iItem")), pXmlItem.GetAttribute("sCipher"), pXmlItem.GetAttribute("sTitle"), pXmlValue==null ? null : CXml.XmlToPDecimal(pXmlValue.GetAttribute("iValue")));
				}
				// The list is sorted by cipher, and the handlers use positions in this sorted
				// view.
				pDataTable.DefaultView.Sort="sCipher";
				// The table is published before the completion is posted, because
				// InitializeItems_Completed reads it.
				m_pDataTable=pDataTable;
				Application.Context.RunOnUiThread(InitializeItems_Completed);
			}
			catch(Exception pException)
			{
				// Failures here are logged and shown but not mailed, and the UI thread is sent
				// back to the registry page.
				CDebug.Debug("CPageItemsRegistry::InitializeItemsMainLoop: "+pException.Message);
				CDebug.Show(pException.Message, CDebug.Error);
				Application.Context.RunOnUiThread(InitializeItems_Failed);
			}
		}

		/// <summary>
		/// After the item editor: a stored item is synced back with the registry page and the list is
		/// read again; otherwise the list shows as it was.
		/// </summary>
		public void AddItem(bool bDialogResult, object[] aArguments)
		{
			try
			{
				CWndMobile.SelectPage(Instance, bDialogResult);
				// A stored item ORs the Items flag into the registry page's sync type, which keeps
				// any flags already set.
				if(bDialogResult) CPageRegistry.Instance.m_iSyncType|=CFunctions.SyncType.Items;
			}
			catch (System.Exception pException)
			{
				string sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
		}

		/// <summary>
		/// The confirmed delete: aArguments[0] is the item's id.
		/// </summary>
		public bool Delete(object[] aArguments)
		{
			try
			{
				int iItem=(int)aArguments[0];
				// After the delete, the list is handled as after a save, through AddItem(true,
				// null).
				CPageRegistry.Request(delegate { CPageRegistry.Delete(m_pServiceSession, "Item.xml", "Item", iItem); }, delegate { AddItem(true, null); }, null);
				return true;
			}
			catch (System.Exception pException)
			{
				string sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
			return false;
		}
}
