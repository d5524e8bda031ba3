#define developer
using QuareTra;
using System;
using System.Data;
using System.Windows.Forms;

partial class CPagePartners : CPage 
{
	public static CPagePartners m_pInstance;
	
	/// <summary>
	/// Callback that receives the dialog result and any arguments once the partner page closes.
	/// </summary>
	public delegate void ReturnFunction(bool bDialogResult, Object[] aArguments);
	public ReturnFunction m_pReturnFunction = null;
	/// <summary>
	/// Default flags: after adding a partner the page submits, and after updating it does not.
	/// </summary>
	public bool m_bSubmitAfterAdd = true;
	public bool m_bSubmitAfterUpdate = false;
	
	public bool m_bSelectCostCenter = false;
	
	public CPanel m_pLayout;
	public CDataGrid m_pDataGrid;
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
				String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sStackTrace);
				CDebug.Write(sStackTrace);
				CDebug.SendMail("Debug report", sStackTrace);
				CDebug.Show(sStackTrace, CDebug.Error);
			}
			
			return CPagePartners.m_pInstance;
		}
	}

	/// <summary>
	/// Opens the add-partner page in edit mode for iPartner and routes its result to
	/// UpdatePartner_Updated.
	/// </summary>
	public void UpdatePartner(ValueType iPartner)
	{
		try
		{
			// Reset has to come first, otherwise the partner, callback and input set below would
			// be cleared by it.
			CPageAddPartner.Instance.Reset();
			CPageAddPartner.Instance.m_iPartner = iPartner;
			CPageAddPartner.Instance.m_pReturnFunction = new CPageAddPartner.ReturnFunction(UpdatePartner_Updated);
			
			String sCipher = ((CLabel)m_pInput).Text;
			// Typed text is passed on only when it is non-empty, so an empty search box leaves the
			// reset value on the add page.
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
			// Checked as a bit flag: any registry load that includes partners drops the cached
			// table and adapter, so the grid is rebuilt from fresh data.
			if ((pEventArgs.m_iLoadRegistryType & CMobile.LoadRegistryType.Partners) == CMobile.LoadRegistryType.Partners)
			{
				m_pDataTable = null;
				// The adapter is detached from the grid before the reference is cleared, so the
				// grid does not keep using the old table.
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

	/// <summary>
	/// Handles the on-screen keys: BACKSPACE removes one character, which does nothing on empty
	/// input, and every other key string is appended as it is.
	/// </summary>
	public void OnMouseDown(object pSender, CTouchKeyboard.TouchKeyboardEventArgs pEventArgs)
	{
		try
		{
			String sCipher = ((CLabel)m_pInput).Text;
			String sChar = pEventArgs.m_sKey;
			switch (sChar)
			{
				case "{BACKSPACE}":
					if (sCipher.Length > 0) sCipher = sCipher.Substring(0, sCipher.Length - 1);
					break;
					
				default:
					sCipher += sChar;
					break;
			}
			((CLabel)m_pInput).Text = sCipher;
			
			// Stops the keyboard from also sending the key on to a focused control, because the
			// label text is the only input.
			pEventArgs.m_bSendKeys = false;
			
			// The partner list is filtered again on every keystroke, using the updated text.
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

	public CPagePartners()
	{
		throw new NotImplementedException("area: sale");
	}

	public void UpdatePartner_Updated(bool bDialogResult, object[] aArguments)
	{
		throw new NotImplementedException("area: sale");
	}

	public void InitializeColumns()
	{
		throw new NotImplementedException("area: sale");
	}

	public void InitializePartners()
	{
		throw new NotImplementedException("area: sale");
	}
}
