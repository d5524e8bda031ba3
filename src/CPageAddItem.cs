using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;

using QuareTra;
	internal partial class CPageAddItem : CPage
	{
		#region Definitions
		/// <summary>
		/// Number of price rows built into the layout; each row index i gets ids such as
		/// pValueNett[i] and pValue[i], so offices beyond this count have no row.
		/// </summary>
		public static Int32 PAGEADDITEM_MAXVALUES=5;
		#endregion
		
		#region Delegates
		public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
		#endregion
		
		#region Variables
		public static CPageAddItem m_pInstance;
		
		public string m_sTitle;
		/// <summary>
		/// Null means a new item; otherwise the id of the item being edited, as set by the registry
		/// page.
		/// </summary>
		public ValueType m_iItem;
		
		public TSession m_pServiceSession;
		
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
		/// Price controls for the office rows are kept in these tables rather than fields, so the
		/// number of rows can follow PAGEADDITEM_MAXVALUES.
		/// </summary>
		public Hashtable m_pValuesNett;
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
				// A second construction returns early and leaves that object without controls;
				// only the first object becomes the shared instance.
				if(m_pInstance!=null) return;
			
				// Assigned before building controls, so Instance's own assignment afterwards sets
				// the same object.
				m_pInstance=this;

				m_pValuesNett=new Hashtable();
				m_pValues=new Hashtable();

				#region Layout
				m_pLayout=new CPanel();				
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
					// Example: with the value 5 this adds rows with indexes 0 to 4.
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
				m_pSettingsLayout.Initialize(sLayout.ToString());
				(m_pSettingsLayout["pContainer"].m_pPanel as CPanel).TotalHeightChanged+=new EventHandler(OnTotalHeightChanged);

				m_pScrollablePanel=new CScrollablePanel();
				m_pScrollablePanel.Dock=DockStyle.Fill;
				m_pLayout["pSettingsContainer"].Controls.Add(m_pScrollablePanel);
				m_pScrollablePanel.Controls.Add(m_pSettingsLayout);
				// Positioning must happen after the panel is inside the scrollable panel, and
				// before the height is read below.
				m_pSettingsLayout.PositionPanel();

				Int32 iHeight;
				iHeight=(m_pSettingsLayout["pContainer"].m_pOwner as CPanel).m_iTotalHeight;
				m_pSettingsLayout["pMainContainer"].m_iHeight=iHeight;
				
				m_pCipher=new CButton();
				m_pSettingsLayout["pCipher"].Controls.Add(m_pCipher);
				m_pCipher.Submit+=new EventHandler(OnSubmit);
				CMobile.ButtonStyle(m_pCipher, CMobile.ButtonType.Function);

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
				// The first entry carries null so that no item type is chosen until the user picks
				// one; true marks a service item, false a material one.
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
		/// <summary>
		/// Keeps the outer row as tall as the inner table so the scrollable panel can scroll to
		/// every row, for example after price rows are shown or hidden.
		/// </summary>
		public void OnTotalHeightChanged(object pSender, EventArgs pEventArgs)
		{
			string sMessage;
			
			try
			{
				// The handler compares against the inner panel, while the height is read from its
				// owner; both refer to the same pContainer cell.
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

	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		throw new NotImplementedException("area: registry");
	}

	public void OnValueChanged(object pSender, EventArgs pEventArgs)
	{
		throw new NotImplementedException("area: registry");
	}
	}
