/*
 * Edits one item record: its cipher, title, output tax, unit, kind and up to PAGEADDITEM_MAXVALUES
 * net and gross prices, one pair per office. A caller sets m_iItem (null for a new item),
 * m_sTitle, m_pServiceSession and m_pReturnFunction, then shows the page. InitializePage resets
 * the fields, builds the price rows and asks the server for the units and the item, which Fill
 * then shows. Each field button sends its value to CPageInput and comes back through SetValue,
 * which also keeps the net and gross price of a row in step. Submit checks the fields and saves
 * the item, and either Cancel or the save completion answers the caller once through
 * m_pReturnFunction.
 */
using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;

using QuareTra;
	internal partial class CPageAddItem : CPage
	{
		#region Definitions
		/// <summary>
		/// Upper bound on price rows. The constructor builds this many rows and InitializePage
		/// shows at most this many offices, so a value larger than the one in force at construction
		/// would look up cells that were never built.
		/// </summary>
		public static Int32 PAGEADDITEM_MAXVALUES=5;
		#endregion
		
		#region Delegates
		public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
		#endregion
		
		#region Variables
		/// <summary>
		/// Shared page, set by the first constructor call and handed out by Instance.
		/// </summary>
		public static CPageAddItem m_pInstance;
		
		/// <summary>
		/// Title typed on the items list for a new item. InitializePage shows it in upper case and
		/// then clears it, so it applies to one opening only.
		/// </summary>
		public string m_sTitle;
		/// <summary>
		/// Id of the item to edit, or null for a new one. It is sent as iItem when saving and
		/// decides whether InitializePage reads the item from the server.
		/// </summary>
		public ValueType m_iItem;
		
		public TSession m_pServiceSession;
		
		/// <summary>
		/// Caller's answer callback. Cancel and the save completion clear it before calling it, so
		/// each opening answers at most once.
		/// </summary>
		public CPageAddItem.ReturnFunction m_pReturnFunction;
		
		public CPanel m_pLayout;
		public CScrollablePanel m_pScrollablePanel; 
		public CPanel m_pSettingsLayout;
		public CButton m_pCipher;
		public CButton m_pTitle;
		public CComboBox m_pOutputTax;
		public CComboBox m_pUnit;
		public CComboBox m_pService;
		public CButton m_pSubmit;
		public CButton m_pCancel;
		
		/// <summary>
		/// Net-price buttons keyed by boxed row index, created lazily in InitializePage and paired
		/// with m_pValues by the same key.
		/// </summary>
		public Hashtable m_pValuesNett;
		/// <summary>
		/// Gross-price buttons, keyed by the same row indexes as m_pValuesNett.
		/// </summary>
		public Hashtable m_pValues;
		public CCheckBox m_pAutoCipher;
		#endregion
		
		#region Constructors and Destructors
		public CPageAddItem()
 		{
			int iIndex;
			string sMessage;
			
			try
			{
				// Only the first constructed object builds the page and becomes the shared
				// instance; any later construction returns here before building a layout.
				if(m_pInstance!=null) return;
			
				m_pInstance=this;

				m_pValuesNett=new Hashtable();
				m_pValues=new Hashtable();

				#region Layout
				m_pLayout=new CPanel();				
				// Outer frame: a title bar, the scrollable settings area in pSettingsContainer,
				// and a bottom bar holding the pCancel and pSubmit cells.
				m_pLayout.Initialize(	"<table>" +
		                                    "<tr height=\"20px\">" +
			                                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Urejanje artikla</td>" +
		                                    "</tr>" +
		                                    "<tr height=\"*\">" +
			                                    "<td width=\"*\" id=\"pSettingsContainer\"></td>" +
		                                    "</tr>" +
		                                    "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
		                                    "<tr height=\"42px\" bgcolor=\"#606060\">" +
			                                    "<td width=\"70px\" id=\"pCancel\"></td>" +
			                                    "<td width=\"*\"></td>" +
			                                    "<td width=\"70px\" id=\"pSubmit\"></td>" +
		                                    "</tr>" +
	                                    "</table>");

				Controls.Add(m_pLayout);
				
				StringBuilder sLayout=new StringBuilder();
				// The settings table is built as text so that the price rows can be added in a
				// loop. The pMainContainer row starts at zero height and is sized once the inner
				// table has measured itself.
				sLayout.Append(	"<table>" +
		                            "<tr height=\"0px\" id=\"pMainContainer\">" +
			                            "<td width=\"*\">" +
				                            "<table id=\"pContainer\" cellspacing=\"2px\">" +
					                            "<tr height=\"22px\">" +
						                            "<td width=\"*\" style=\"font-size: 10px; font-weight: bold;\">PODATKI ARTIKLA</td>" +
					                            "</tr>" +
					                            "<tr height=\"42px\">" +
						                            "<td width=\"80px\" style=\"font-size: 10px;\">Šifra</td>" +
						                            "<td width=\"100px\" id=\"pCipher\"></td>" +
					                            "</tr>" +
					                            "<tr height=\"42px\" style=\"display: none \">" +
						                            "<td width=\"80px\" style=\"font-size: 10px;\">Samodejna šifra</td>" +
						                            "<td width=\"100px\" id=\"pAutoCipher\"></td>" +
					                            "</tr>" +
					                            "<tr height=\"42px\">" +
						                            "<td width=\"80px\" style=\"font-size: 10px;\">Naziv</td>" +
						                            "<td width=\"*\" style=\"max-width: 380px\" id=\"pTitle\"></td>" +
					                            "</tr>" +
					                            "<tr height=\"42px\">" +
						                            "<td width=\"80px\" style=\"font-size: 10px;\">Izstopni DDV</td>" +
						                            "<td width=\"100px\" id=\"pOutputTax\"></td>" +
					                            "</tr>" +						            
					                            "<tr height=\"42px\">" +
						                            "<td width=\"80px\" style=\"font-size: 10px;\">Enota</td>" +
						                            "<td width=\"100px\" id=\"pUnit\"></td>" +
					                            "</tr>" +
					                            "<tr height=\"42px\" id=\"pServiceContainer\">" +
						                            "<td width=\"80px\" style=\"font-size: 10px;\">Vrsta artikla</td>" +
						                            "<td width=\"100px\" id=\"pService\"></td>" +
					                            "</tr>" +
					                            "<tr height=\"22px\">" +
						                            "<td width=\"*\" style=\"max-width: 220px; font-size: 10px; font-weight: bold;\">CENA ARTIKLA</td>" +
						                            "<td width=\"80px\" style=\"font-size: 9px;\" valign=\"bottom\">Cena brez DDV</td><td width=\"80px\" style=\"font-size: 9px;\" valign=\"bottom\">Cena z DDV</td>" +
					                            "</tr>");
					// One row per possible office, each with the cells pOfficeTitle[i],
					// pValueNett[i] and pValue[i]. InitializePage finds them by these exact ids,
					// e.g. pValue[2] for the third row.
					for(iIndex=0;iIndex<PAGEADDITEM_MAXVALUES;iIndex++)
					{
						sLayout.Append(		"<tr height=\"42px\" id=\"pValuesContainer[" + iIndex + "]\">" +
							                    "<td width=\"*\" style=\"max-width: 220px; font-size: 10px;\" id=\"pOfficeTitle[" + iIndex + "]\"></td>" +
							                    "<td width=\"80px\" id=\"pValueNett[" + iIndex + "]\"></td>" +
							                    "<td width=\"80px\" id=\"pValue[" + iIndex + "]\"></td>" +
						                    "</tr>");
					}

					sLayout.Append(					"</table>" +
			                            "</td>" +
			                            "<td width=\"8px\"></td>" +
		                            "</tr>" +
	                            "</table>");

				m_pSettingsLayout=new CPanel();
				// The inner pContainer table reports height changes through TotalHeightChanged,
				// which OnTotalHeightChanged handles.
				m_pSettingsLayout.Initialize(sLayout.ToString());
				(m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged+=new EventHandler(OnTotalHeightChanged);

				m_pScrollablePanel=new CScrollablePanel();
				m_pScrollablePanel.Dock=DockStyle.Fill;
				m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
				m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
				// The panel is positioned before its height is read, so the inner table's total
				// height is known for the next two lines.
				m_pSettingsLayout.PositionPanel();

				Int32 iHeight;
				iHeight=(m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
				m_pSettingsLayout["pMainContainer"].m_iHeight=iHeight;
				
				m_pCipher=new CButton();
				m_pSettingsLayout["pCipher"].Controls.Add(m_pCipher);
				m_pCipher.Submit+=new EventHandler(OnSubmit);
				CMobile.ButtonStyle(m_pCipher, CMobile.ButtonType.Function);

				// When checked, OnValueChanged hides the cipher cell and Submit sends an empty
				// cipher without checking it.
				m_pAutoCipher=new CCheckBox();
				m_pSettingsLayout["pAutoCipher"].Controls.Add(m_pAutoCipher);
				m_pAutoCipher.ValueChanged+=new EventHandler(OnValueChanged);
				
				m_pTitle=new CButton();
				m_pSettingsLayout["pTitle"].Controls.Add(m_pTitle);
				m_pTitle.Submit+=new EventHandler(OnSubmit);
				CMobile.ButtonStyle(m_pTitle, CMobile.ButtonType.Function);
				
				m_pOutputTax=new CComboBox();
				m_pSettingsLayout["pOutputTax"].Controls.Add(m_pOutputTax);

				m_pUnit=new CComboBox();
				m_pSettingsLayout["pUnit"].Controls.Add(m_pUnit);

				m_pService=new CComboBox();
				// The kind picker holds null, true and false; a selected null means no choice,
				// which Submit rejects.
				m_pService.Items.Add(new CComboBoxItem(null, "Izberite vrsto artikla"));
				m_pService.Items.Add(new CComboBoxItem(true, "Storitveni"));
				m_pService.Items.Add(new CComboBoxItem(false, "Materialni"));
				m_pSettingsLayout["pService"].Controls.Add(m_pService);
										
				m_pSubmit=new CButton();
				m_pSubmit.Text="Potrdi";
				CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
				m_pSubmit.Submit+=new EventHandler(OnSubmit);
				m_pLayout["pSubmit"].Controls.Add(m_pSubmit);

				m_pCancel=new CButton();
				m_pCancel.Text="Prekliči";
				CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
				m_pCancel.Submit+=new EventHandler(OnSubmit);
				m_pLayout["pCancel"].Controls.Add(m_pCancel);
				#endregion

				return;
			}
			catch (System.Exception pException)
			{
				// Each catch block in this page reports the same way: the message and both stack
				// traces go to the debug log, the written log, a debug mail and an error box, and
				// the exception is not rethrown.
				sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
		}
		#endregion
		
		#region Properties
		public static CPageAddItem Instance
		{
			get
			{
				string sMessage;
				
				try
				{
					// Creates the shared page the first time it is asked for.
					if(m_pInstance==null) m_pInstance=new CPageAddItem();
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
		public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
		{
			string sMessage;
			
			try
			{
				// Reacts only to the inner settings table and copies its total height to the outer
				// pMainContainer row, so the scrollable panel gets the full content height.
				if(pSender==(m_pSettingsLayout["pContainer"].m_pPanel as CPanel))
				{
					Int32 iHeight;
					iHeight=(m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
					m_pSettingsLayout["pMainContainer"].m_iHeight=iHeight;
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
		#endregion

		/// <summary>
		/// The offices of the price rows, by row index.
		/// </summary>
		public ArrayList m_aOffices=new ArrayList();

		/// <summary>
		/// The taxes come from the registry, the units and an existing item (m_iItem) from the server;
		/// a new item starts with the title typed in the list (m_sTitle). One price row per office.
		/// </summary>
		public override bool InitializePage()
		{
			try
			{
				// The tax picker is rebuilt on every opening from CMobile.m_pTaxesIndex, with a
				// null first entry that Submit treats as no tax chosen.
				m_pOutputTax.Items.Clear();
				m_pOutputTax.Items.Add(new CComboBoxItem(null, "Izberite DDV"));
				m_pOutputTax.SelectedIndex=0;
				// Each tax shows its sTitle, or, when that is empty, its percent with up to two
				// decimals, e.g. a percent of 22 shows as "22 %".
				foreach(System.Xml.XmlElement pXmlTax in CMobile.m_pTaxesIndex.Values) m_pOutputTax.Items.Add(new CComboBoxItem(CXml.XmlToNInt32(pXmlTax.GetAttribute("iTax")), pXmlTax.GetAttribute("sTitle")!="" ? pXmlTax.GetAttribute("sTitle") : CXml.XmlToNDecimal(pXmlTax.GetAttribute("iOutputTaxPercent")).ToString("0.##")+" %"));

				m_aOffices.Clear();
				// Offices are taken in the index's enumeration order and only the first
				// PAGEADDITEM_MAXVALUES are kept; with seven offices, rows 0 to 4 get the first
				// five.
				foreach(System.Xml.XmlElement pXmlOffice in CMobile.m_pOfficesIndex.Values) if(m_aOffices.Count<PAGEADDITEM_MAXVALUES) m_aOffices.Add(pXmlOffice);
				for(int iIndex=0;iIndex<PAGEADDITEM_MAXVALUES;iIndex++)
				{
					// Rows past the office count are hidden and skipped for the rest of the loop.
					m_pSettingsLayout["pValuesContainer["+iIndex+"]"].m_bVisible=iIndex<m_aOffices.Count;
					if(iIndex>=m_aOffices.Count) continue;
					m_pSettingsLayout["pOfficeTitle["+iIndex+"]"].Label.Text=(m_aOffices[iIndex] as System.Xml.XmlElement).GetAttribute("sTitle");
					// The two price buttons of a row are created once and kept in the tables, so
					// later openings only relabel the row.
					if(m_pValuesNett[iIndex]!=null) continue;
					foreach(Hashtable pValues in new Hashtable[]{ m_pValuesNett, m_pValues })
					{
						CButton pButton=new CButton();
						pButton.Submit+=new EventHandler(OnSubmit);
						CMobile.ButtonStyle(pButton, CMobile.ButtonType.Function);
						// One loop builds both buttons and tells them apart by which table it is
						// filling.
						m_pSettingsLayout[(pValues==m_pValues ? "pValue[" : "pValueNett[")+iIndex+"]"].Controls.Add(pButton);
						pValues[iIndex]=pButton;
					}
				}

				// The first Fill uses a row that holds only the upper-cased typed title, so every
				// field is overwritten from that row and nothing from the previous item remains
				// while the server is asked.
				Fill(null, CPageRegistry.NewRow("Item", "sTitle", m_sTitle==null ? null : m_sTitle.ToUpper()));
				m_sTitle=null;
				System.Xml.XmlElement pXmlUnits=null, pXmlItem=null;
				// The first delegate reads the units and, for an existing item, its row. The
				// second shows them, and Cancel is passed as the third argument.
				CPageRegistry.Request(delegate
				{
					pXmlUnits=CPageRegistry.Rows(m_pServiceSession, "Units.xml");
					if(m_iItem!=null) pXmlItem=CPageRegistry.Row(m_pServiceSession, "Item.xml", "Item", m_iItem);
				}, delegate
				{
					// An id that yields no row is reported and then answered as a cancel.
					if(m_iItem!=null && pXmlItem==null) { CDebug.Show("Artikel ne obstaja.", CDebug.Error); Cancel(); return; }
					Fill(pXmlUnits, pXmlItem);
				}, Cancel);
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
		/// Shows an item row in the fields; the units (when given) fill the unit picker.
		/// </summary>
		public void Fill(System.Xml.XmlElement pXmlUnits, System.Xml.XmlElement pXmlItem)
		{
			// Units are rebuilt only when given, so the early Fill from InitializePage leaves the
			// picker's items as they are.
			if(pXmlUnits!=null)
			{
				m_pUnit.Items.Clear();
				m_pUnit.Items.Add(new CComboBoxItem(null, "Izberite enoto"));
				foreach(System.Xml.XmlElement pXmlUnit in pXmlUnits.SelectNodes("Unit")) m_pUnit.Items.Add(new CComboBoxItem(CXml.XmlToNInt32(pXmlUnit.GetAttribute("iUnit")), pXmlUnit.GetAttribute("sTitle")));
				m_pUnit.SelectedIndex=0;
			}
			if(pXmlItem==null) return;
			m_pCipher.m_pData=pXmlItem.GetAttribute("sCipher");
			m_pCipher.Text=pXmlItem.GetAttribute("sCipher");
			m_pTitle.m_pData=pXmlItem.GetAttribute("sTitle");
			m_pTitle.Text=pXmlItem.GetAttribute("sTitle");
			m_pOutputTax.m_pValue=CXml.XmlToPInt32(pXmlItem.GetAttribute("iTax"));
			m_pUnit.m_pValue=CXml.XmlToPInt32(pXmlItem.GetAttribute("iUnit"));
			m_pService.m_pValue=CXml.XmlToPBoolean(pXmlItem.GetAttribute("bService"));
			for(int iIndex=0;iIndex<m_aOffices.Count;iIndex++)
			{
				// The first office's price is the item's own when it has no row for the office.
				System.Xml.XmlElement pXmlValue=pXmlItem.SelectSingleNode("Office[@iOffice='"+(m_aOffices[iIndex] as System.Xml.XmlElement).GetAttribute("iOffice")+"']") as System.Xml.XmlElement;
				if(pXmlValue==null && iIndex==0) pXmlValue=pXmlItem;
				// Offices after the first that have no matching Office row get null prices, which
				// SetPrice shows as empty buttons.
				SetPrice(m_pValuesNett[iIndex] as CButton, pXmlValue==null ? null : CXml.XmlToPDecimal(pXmlValue.GetAttribute("iValueNett")));
				SetPrice(m_pValues[iIndex] as CButton, pXmlValue==null ? null : CXml.XmlToPDecimal(pXmlValue.GetAttribute("iValue")));
			}
		}

		public void SetPrice(CButton pButton, decimal? iValue)
		{
			pButton.m_pData=iValue;
			// The exact value stays in m_pData for the input page and for Submit. The text shows
			// two to four decimals with Slovenian separators, e.g. 12.5 as "12,50" and 3.14159 as
			// "3,1416".
			pButton.Text=iValue==null ? null : ((decimal)iValue).ToString("0.00##", new System.Globalization.CultureInfo("sl-SI"));
		}

		/// <summary>
		/// Answers false to the caller (Prekliči, or an item that could not be read).
		/// </summary>
		public void Cancel()
		{
			// The callback is cleared before it is called, so a repeated cancel or a later save
			// cannot answer the same caller again.
			if(m_pReturnFunction==null) return;
			ReturnFunction pReturnFunction=m_pReturnFunction;
			m_pReturnFunction=null;
			pReturnFunction(false, null);
		}

		/// <summary>
		/// Potrdi stores, Prekliči answers false; the cipher, the title and each price open the input
		/// page with their value.
		/// </summary>
		public void OnSubmit(object pSender, EventArgs pEventArgs)
		{
			try
			{
				// These checks do not exclude each other, but any sender matches only one of them.
				if(pSender==m_pSubmit) Submit();
				if(pSender==m_pCancel) Cancel();
				if(pSender==m_pCipher || pSender==m_pTitle || m_pValuesNett.ContainsValue(pSender) || m_pValues.ContainsValue(pSender))
				{
					// The input page is reset and given the field's current value, its type
					// (string for cipher and title, decimal for prices) and a prompt; SetValue
					// gets the button back through m_aArguments.
					CPageInput.Instance.Reset();
					CPageInput.Instance.m_pValue=(pSender as CButton).m_pData;
					CPageInput.Instance.m_pType=pSender==m_pCipher || pSender==m_pTitle ? typeof(string) : typeof(decimal);
					CPageInput.Instance.m_sDescription=pSender==m_pCipher ? "Vnesite šifro artikla" : pSender==m_pTitle ? "Vnesite naziv artikla" : m_pValues.ContainsValue(pSender) ? "Vnesite ceno z DDV" : "Vnesite ceno brez DDV";
					CPageInput.Instance.m_pReturnFunction=SetValue;
					CPageInput.Instance.m_aArguments=new object[]{ pSender };
					CWndMobile.SelectPage(CPageInput.Instance);
				}
				return;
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
		/// Return point from CPageInput: aArguments[0] is the field's button. A price with tax gives
		/// the one without it by the item's output tax, and the other way round.
		/// </summary>
		public void SetValue(bool bDialogResult, object[] aArguments)
		{
			try
			{
				// The page is shown again first, so a cancelled input also comes back here with
				// the field unchanged.
				CWndMobile.SelectPage(Instance, false);
				if(!bDialogResult) return;
				CButton pButton=aArguments[0] as CButton;
				if(pButton==m_pCipher || pButton==m_pTitle)
				{
					pButton.m_pData=CPageInput.Instance.m_pValue;
					pButton.Text=pButton.m_pData as string;
					return;
				}
				// With no tax chosen, or a tax that is not in the index, the rate is 0 and net
				// equals gross. The rate is read at entry time only, so choosing another tax later
				// does not recompute prices already entered.
				System.Xml.XmlElement pXmlTax=m_pOutputTax.m_pValue==null ? null : CMobile.m_pTaxesIndex[m_pOutputTax.m_pValue] as System.Xml.XmlElement;
				decimal iTax=pXmlTax==null ? 0 : CXml.XmlToNDecimal(pXmlTax.GetAttribute("iOutputTaxPercent")), iValue=(decimal)CPageInput.Instance.m_pValue;
				// A gross price sets the net one, rounded to four decimals: with a 22 % tax, 12.20
				// gives 12.20/122*100 = 10.0000.
				foreach(DictionaryEntry pEntry in m_pValues) if(pEntry.Value==pButton)
				{
					SetPrice(pButton, iValue);
					SetPrice(m_pValuesNett[pEntry.Key] as CButton, Math.Round(iValue/(100+iTax)*100, 4));
					return;
				}
				// A net price sets the gross one, rounded to two decimals: with a 22 % tax, 10
				// gives 10/100*122 = 12.20.
				foreach(DictionaryEntry pEntry in m_pValuesNett) if(pEntry.Value==pButton)
				{
					SetPrice(pButton, iValue);
					SetPrice(m_pValues[pEntry.Key] as CButton, Math.Round(iValue/100*(100+iTax), 2));
				}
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
		/// With the automatic cipher the server gives the cipher.
		/// </summary>
		public void OnValueChanged(object pSender, EventArgs pEventArgs)
		{
			try
			{
				// The cipher cell is hidden while the box is checked and shown again when it is
				// cleared; the value already in m_pCipher is kept.
				if(pSender==m_pAutoCipher) m_pSettingsLayout["pCipher"].m_bVisible=!m_pAutoCipher.Checked;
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
		/// The cipher (unless automatic), the title, the output tax, the unit and the kind are required.
		/// The item is stored on the server with a price row per office (the first office's price is
		/// the one the cashier uses), then the caller gets its id.
		/// </summary>
		public void Submit()
		{
			try
			{
				string sCipher=m_pCipher.m_pData as string, sTitle=m_pTitle.m_pData as string;
				// The first failing check wins, in the order cipher, title, tax, unit, kind. A
				// cipher or title of only spaces counts as empty, and the cipher is not checked
				// when automatic.
				string sMessage=!m_pAutoCipher.Checked && (sCipher==null || sCipher.Trim().Equals("")) ? "Šifra artikla ni vpisana." :
					sTitle==null || sTitle.Trim().Equals("") ? "Naziv artikla ni vpisan." : m_pOutputTax.m_pValue==null ? "Izstopni DDV ni izbran." :
					m_pUnit.m_pValue==null ? "Enota ni izbrana." : m_pService.m_pValue==null ? "Vrsta artikla ni izbrana." : null;
				if(sMessage!=null)
				{
					CDebug.Show(sMessage, CDebug.Error);
					return;
				}
				// Trimmed texts are sent. The item's own iValue and iValueNett come from row 0, or
				// are null when there is no office.
				System.Xml.XmlElement pXmlItem=CPageRegistry.NewRow("Item", "iItem", m_iItem, "sCipher", m_pAutoCipher.Checked ? "" : sCipher.Trim(), "sTitle", sTitle.Trim(), "iTax", m_pOutputTax.m_pValue,
					"iUnit", m_pUnit.m_pValue, "sUnit", (m_pUnit.SelectedItem as CComboBoxItem).m_sValue, "bService", m_pService.m_pValue,
					"iValue", m_aOffices.Count>0 ? (m_pValues[0] as CButton).m_pData : null, "iValueNett", m_aOffices.Count>0 ? (m_pValuesNett[0] as CButton).m_pData : null);
				for(int iIndex=0;iIndex<m_aOffices.Count;iIndex++)
				{
					System.Xml.XmlElement pXmlValue=CPageRegistry.NewRow("Office", "iOffice", (m_aOffices[iIndex] as System.Xml.XmlElement).GetAttribute("iOffice"), "iValue", (m_pValues[iIndex] as CButton).m_pData, "iValueNett", (m_pValuesNett[iIndex] as CButton).m_pData);
					// Each office row is imported into the item's document before being appended,
					// because AppendChild accepts only nodes that belong to the same document.
					pXmlItem.AppendChild(pXmlItem.OwnerDocument.ImportNode(pXmlValue, true));
				}
				int iItem=0;
				// The id returned by Save reaches the caller as aArguments[0]; as in Cancel, the
				// callback is cleared before it is called.
				CPageRegistry.Request(delegate { iItem=CPageRegistry.Save(m_pServiceSession, "Item.xml", pXmlItem); }, delegate
				{
					if(m_pReturnFunction==null) return;
					ReturnFunction pReturnFunction=m_pReturnFunction;
					m_pReturnFunction=null;
					pReturnFunction(true, new object[]{ iItem });
				}, null);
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
}
