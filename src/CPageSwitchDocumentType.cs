/*
 * Offers one button per document type and switches CPageCashier to the type chosen. The receipt
 * row is always shown. The packing list, order, give-back, pay-in and commission packing list rows
 * start hidden in the layout, and InitializePage shows each one only when the cashier's XML has
 * the matching module. Pressing one of those five also checks the license for that module and
 * cashier, and on failure shows an error and stays on this page. m_iDocumentType records the
 * choice and is cleared each time the page is shown.
 */
#define developer
using System;
using System.Xml;
using System.Windows.Forms;

class CPageSwitchDocumentType : CPage
{
	/// <summary>
	/// Set by the constructor to the first page built; Instance creates one on first use.
	/// </summary>
	public static CPageSwitchDocumentType m_pInstance;

	/// <summary>
	/// Boxed so that it can be null: it is null after InitializePage until a button sets the chosen
	/// CPageCashier.DocumentType value.
	/// </summary>
	public ValueType m_iDocumentType;

	public CPanel m_pLayout;
	public CButton m_pReceipt;
	public CButton m_pOrder;
	public CButton m_pGiveBack;
	public CButton m_pPayIn;
	public CButton m_pPackingList;
	public CButton m_pComissionPackingList;
	public CButton m_pCancel;
	
	public CPageSwitchDocumentType()
	{
		try
		{
			// A second construction returns here without building controls; the page is reached
			// through Instance.
			if (CPageSwitchDocumentType.m_pInstance != null) return;
			CPageSwitchDocumentType.m_pInstance = this;
			
			m_pLayout = new CPanel();
			
			// Each optional type sits in a row whose id ends in Container, which InitializePage
			// toggles; the cells inside those rows hold the buttons added below.
			String sHtml =
				"<table>" +
				
				"<tr height=\"20px\">" +
				"<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">" +
				"Izberite tip dokumenta" +
				"</td>" +
				"</tr>" +
				
				"<tr height=\"*\">" +
				"<td width=\"*\">" +
				"<table cellspacing=\"1px\" bgcolor=\"#B5BDFF\">" +
				
				"<tr height=\"" + 42 + "px\"><td width=\"" + 70 + "px\" id=\"pReceipt\"></td></tr>" +
				"<tr height=\"" + 42 + "px\" style=\"display: none\" id=\"pPackingListContainer\"><td width=\"" + 70 + "px\" id=\"pPackingList\"></td></tr>" +
				"<tr height=\"" + 42 + "px\" style=\"display: none\" id=\"pOrderContainer\"><td width=\"" + 70 + "px\" id=\"pOrder\"></td></tr>" +
				"<tr height=\"" + 42 + "px\" style=\"display: none\" id=\"pGiveBackContainer\"><td width=\"" + 70 + "px\" id=\"pGiveBack\"></td></tr>" +
				"<tr height=\"" + 42 + "px\" style=\"display: none\" id=\"pPayInContainer\"><td width=\"" + 70 + "px\" id=\"pPayIn\"></td></tr>" +
				"<tr height=\"" + 42 + "px\" style=\"display: none\" id=\"pComissionPackingListContainer\"><td width=\"" + 70 + "px\" id=\"pComissionPackingList\"></td></tr>" +
				
				"</table>" +
				"</td>" +
				"<td width=\"*\"></td>" +
				"</tr>" +
				
				"<tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr>" +
				
				"<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
				"<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" +
				"</tr>" +
				
				"</table>";
			
			
			m_pLayout.Initialize(sHtml);
			Controls.Add(m_pLayout);
			
			
			// Every button shares OnSubmit, which compares the sender with each field.
			m_pReceipt = new CButton();
			m_pReceipt.Text = "Račun";
			CMobile.ButtonStyle(m_pReceipt, CMobile.ButtonType.Function);
			m_pLayout["pReceipt"].Controls.Add(m_pReceipt);
			m_pReceipt.Submit += new EventHandler(OnSubmit);
			
			   
			m_pPackingList = new CButton();
			m_pPackingList.Text = "Dobavnica";
			CMobile.ButtonStyle(m_pPackingList, CMobile.ButtonType.Function);
			m_pLayout["pPackingList"].Controls.Add(m_pPackingList);
			m_pPackingList.Submit += new EventHandler(OnSubmit);
			
			
			m_pComissionPackingList = new CButton();
			m_pComissionPackingList.Text = "Komisijska dobavnica";
			CMobile.ButtonStyle(m_pComissionPackingList, CMobile.ButtonType.Function);
			m_pLayout["pComissionPackingList"].Controls.Add(m_pComissionPackingList);
			m_pComissionPackingList.Submit += new EventHandler(OnSubmit);
			
			
			m_pOrder = new CButton();
			m_pOrder.Text = "Naročilo";
			CMobile.ButtonStyle(m_pOrder, CMobile.ButtonType.Function);
			m_pLayout["pOrder"].Controls.Add(m_pOrder);
			m_pOrder.Submit += new EventHandler(OnSubmit);
			
			
			m_pGiveBack = new CButton();
			m_pGiveBack.Text = "Vračilo";
			CMobile.ButtonStyle(m_pGiveBack, CMobile.ButtonType.Function);
			m_pLayout["pGiveBack"].Controls.Add(m_pGiveBack);
			m_pGiveBack.Submit += new EventHandler(OnSubmit);
			
		    
			m_pPayIn = new CButton();
			m_pPayIn.Text = "Potrdilo o vplačilu";
			CMobile.ButtonStyle(m_pPayIn, CMobile.ButtonType.Function);
			m_pLayout["pPayIn"].Controls.Add(m_pPayIn);
			m_pPayIn.Submit += new EventHandler(OnSubmit);
			
			
			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);
			m_pCancel.Submit += new EventHandler(OnSubmit);
		}
		catch (Exception ex)
		{
			// Errors are logged, written, mailed and shown, and are not rethrown.
			String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sStackTrace);
			CDebug.Write(sStackTrace);
			CDebug.SendMail("Debug report", sStackTrace);
			CDebug.Show(sStackTrace, CDebug.Error);
		}
	}
	
	public static CPageSwitchDocumentType Instance
	{
		get
		{
			try
			{
				if (CPageSwitchDocumentType.m_pInstance == null) CPageSwitchDocumentType.m_pInstance = new CPageSwitchDocumentType();
			}
			catch (Exception ex)
			{
				String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sStackTrace);
				CDebug.Write(sStackTrace);
				CDebug.SendMail("Debug report", sStackTrace);
				CDebug.Show(sStackTrace, CDebug.Error);
			}
			
			return CPageSwitchDocumentType.m_pInstance;
		}
	}
	
	public override bool InitializePage()
	{
		try
		{
			// The cashier XML is read from the shared cashier page on each showing, so a change of
			// cashier or modules takes effect the next time this page opens.
			XmlElement pXmlCashier = CPageCashier.Instance.m_pXmlCashier;

			// Each row is set both ways, so a row shown for one cashier is hidden again for a
			// cashier without the module.
			if (CCommon.HasModule("TS_MobileOrder", pXmlCashier)) m_pLayout["pOrderContainer"].m_bVisible = true;
			else m_pLayout["pOrderContainer"].m_bVisible = false;
			
			if (CCommon.HasModule("TS_MobileGiveBack", pXmlCashier)) m_pLayout["pGiveBackContainer"].m_bVisible = true;
			else m_pLayout["pGiveBackContainer"].m_bVisible = false;
			
			if (CCommon.HasModule("TS_MobilePayIn", pXmlCashier)) m_pLayout["pPayInContainer"].m_bVisible = true;
			else m_pLayout["pPayInContainer"].m_bVisible = false;
			
			if (CCommon.HasModule("TS_MobilePackingList", pXmlCashier)) m_pLayout["pPackingListContainer"].m_bVisible = true;
			else m_pLayout["pPackingListContainer"].m_bVisible = false;
			
			if (CCommon.HasModule("TS_MobileComissionPackingList", pXmlCashier)) m_pLayout["pComissionPackingListContainer"].m_bVisible = true;
			else m_pLayout["pComissionPackingListContainer"].m_bVisible = false;

			// After this, m_iDocumentType stays null until a button on this showing sets it.
			m_iDocumentType = null;
			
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
	
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// The checks are separate ifs, but a sender equals at most one button, so only one
			// branch runs.
			if (pSender == m_pCancel)
			{
				CWndMobile.SelectPage(CPageCashier.Instance);
			}
			
			if (pSender == m_pReceipt)
			{
				// Receipt needs no license check, and its row is never hidden.
				m_iDocumentType = CPageCashier.DocumentType.Receipt;
				int iDocumentType = (int)m_iDocumentType;
				CPageCashier.Instance.SwitchDocumentType(iDocumentType);
				CWndMobile.SelectPage(CPageCashier.Instance);
			}
			
			if (pSender == m_pOrder)
			{
				// Module presence only decides visibility; the license is checked again when the
				// button is pressed. On failure m_iDocumentType keeps its value and the page stays
				// open.
				int iCashier = (int)CPageCashier.Instance.m_iCashier;
				if (CLicense.Modules("TS_MobileOrder", iCashier).Valid == false) 
				{
					CDebug.Show("Licenca za izdajo naročil ni veljavna.", CDebug.Error);
					return;
				}

				m_iDocumentType = CPageCashier.DocumentType.Order;
				int iDocumentType = (int)m_iDocumentType;
				CWndMobile.SelectPage(CPageCashier.Instance);
				CPageCashier.Instance.SwitchDocumentType(iDocumentType);
			}
			
			if (pSender == m_pGiveBack)
			{
				// The same license check as for orders, using the give-back module name and
				// message.
				int iCashier = (int)CPageCashier.Instance.m_iCashier;
				if (CLicense.Modules("TS_MobileGiveBack", iCashier).Valid == false) 
				{
					CDebug.Show("Licenca za izdajo vračila ni veljavna.", CDebug.Error);
					return;
				}

				m_iDocumentType = CPageCashier.DocumentType.GiveBack;
				int iDocumentType = (int)m_iDocumentType;
				CPageCashier.Instance.SwitchDocumentType(iDocumentType);
				CWndMobile.SelectPage(CPageCashier.Instance);
			}
			
			if (pSender == m_pPayIn)
			{
				// Pay-in follows the same pattern: license check first, then the switch and a
				// return to the cashier page.
				int iCashier = (int)CPageCashier.Instance.m_iCashier;
				if (CLicense.Modules("TS_MobilePayIn", iCashier).Valid == false) 
				{
					CDebug.Show("Licenca za izdajo potrdila o vplačilu ni veljavna.", CDebug.Error);
					return;
				}

				m_iDocumentType = CPageCashier.DocumentType.PayIn;
				int iDocumentType = (int)m_iDocumentType;
				CPageCashier.Instance.SwitchDocumentType(iDocumentType);
				CWndMobile.SelectPage(CPageCashier.Instance);
			}
			
			if (pSender == m_pPackingList)
			{
				// Packing list follows the same pattern with its own module name.
				int iCashier = (int)CPageCashier.Instance.m_iCashier;
				if (CLicense.Modules("TS_MobilePackingList", iCashier).Valid == false) 
				{
					CDebug.Show("Licenca za izdajo dobavnice ni veljavna.", CDebug.Error);
					return;
				}

				m_iDocumentType = CPageCashier.DocumentType.PackingList;
				int iDocumentType = (int)m_iDocumentType;
				CPageCashier.Instance.SwitchDocumentType(iDocumentType);
				CWndMobile.SelectPage(CPageCashier.Instance);
			}
			
			if (pSender == m_pComissionPackingList)
			{
				// Commission packing list follows the same pattern with its own module name.
				int iCashier = (int)CPageCashier.Instance.m_iCashier;
				if (CLicense.Modules("TS_MobileComissionPackingList", iCashier).Valid == false) 
				{
					CDebug.Show("Licenca za izdajo komisijske dobavnice ni veljavna.", CDebug.Error);
					return;
				}

				m_iDocumentType = CPageCashier.DocumentType.ComissionPackingList;
				int iDocumentType = (int)m_iDocumentType;
				CPageCashier.Instance.SwitchDocumentType(iDocumentType);
				CWndMobile.SelectPage(CPageCashier.Instance);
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
}
