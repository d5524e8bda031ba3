/*
 * Runs the main page as a single lazily created instance that builds the cashier panel and screen,
 * shows the current computer's pin and checks the workstation licence. Registry and settings load
 * handlers rebuild the parts that depend on the loaded data. Resize and height events keep the
 * cashier container sized to its content. Each public method wraps its work in a try block whose
 * catch reports the exception through CDebug.
 */
using System.Xml;
using System.Windows.Forms;

partial class CPageMain : CPage
{
	public static CPageMain m_pInstance;

	public int m_iMaxCashiers;

	public CPanel	m_pLayout;
	public CPanel	m_pCashiers;
	public System.Collections.Hashtable	m_pCashiersButtons;

	public CButton	m_pSettings;
	public CButton	m_pSyncDocuments;
	public CButton	m_pSyncRegistry;
	public CButton	m_pUpgrade;
	public CButton	m_pLogout;
	public CButton	m_pInventory;
	public CButton	m_pShift;
	public CButton	m_pRegistry;
	public CButton	m_pFursOffice;
	public CButton	m_pRunTeamViewer;

	public static CPageMain Instance
	{
		get
		{
			try
			{
				// The page is created on first access. If the constructor throws, the failure is
				// reported and null is returned, and the next access tries again.
				if (m_pInstance == null)
				{
					m_pInstance = new CPageMain();
				}
			}
			catch(System.Exception e)
			{
				// The report joins the exception message, its own trace and the current call
				// stack, then goes to CDebug's debug log, Write, SendMail and an error dialog;
				// every catch block in this class does the same.
				string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
				CDebug.Debug(s);
				CDebug.Write(s);
				CDebug.SendMail("Debug report", s);
				CDebug.Show(s, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	/// <summary>
	/// Builds the cashiers, fills the pin, lays out the screen and hides the progress window, in
	/// that order. Returns true when all steps ran and false after reporting an exception.
	/// </summary>
	public override bool InitializePage()
	{
		try
		{
			//initialize cashiers
			InitializeCashiers(true);

			//current pin
			XmlElement pComputer = null;
			// The pin label is set only when a computer is selected and present in the computers
			// index; otherwise it keeps its previous text.
			if (CMobile.m_iComputer != null && CMobile.m_pComputersIndex.ContainsKey(CMobile.m_iComputer))
			{
				pComputer = (XmlElement)CMobile.m_pComputersIndex[CMobile.m_iComputer];
				string sPin = (string)CXml.XmlToObj(typeof(string), pComputer.GetAttribute("sPin"));
				((Label)m_pLayout["pCurrentPin"].Label).Text = sPin.ToUpper();
			}

			InitializeScreen();

			CWndProgress.Hide();

			// Which of the two error messages appears depends on whether the cashiers hold the
			// TS_Mobile module. The method still returns true afterwards.
			if (CMobile.m_iComputer != null && CLicense.Modules("TS_Computer", CMobile.m_iComputer).Valid == false)
			{
                if (CMobile.m_pCashiers != null && CCommon.HaveModule("TS_Mobile", CMobile.m_pCashiers))
                {
					CDebug.Show("Pozor ! Licenca za delovno postajo ni veljvana. Blagajne ne bo mogoče uporabljati.", CDebug.Error);
				}
				else
				{
					CDebug.Show("Pozor ! Licenca za delovno postajo ni veljvana. Programa ne bo mogoče uporabljati.", CDebug.Error);
				}
			}

			return true;
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
		return false;
	}

	public void SyncRegistry()
	{
		try
		{
			CFunctions.Sync(CFunctions.SyncType.Registry, true, true, true, null, null, null);
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
	
	public void SyncDocuments()
	{
		try
		{
			// Requests Registry together with All in one Sync call, with the same flags and null
			// arguments as SyncRegistry.
			CFunctions.Sync(CFunctions.SyncType.Registry | CFunctions.SyncType.All, true, true, true, null, null, null);
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void Registry()
	{
		try
		{
			CPageRegistry.Instance.SelectPage();
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;			
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void OnAfterLoadRegistry(object a, CMobile.AfterLoadRegistryEventArgs b)
	{
		try
		{
			if (CMobile.m_pXmlUser == null)
			{
				return;
			}

			// Rebuilds when the loaded types include any one of these five flags. For example, a
			// load of Users | Offices rebuilds, while a load carrying none of them leaves the page
			// as it is.
			if (
				(b.m_iLoadRegistryType & CMobile.LoadRegistryType.Users) == CMobile.LoadRegistryType.Users ||
				(b.m_iLoadRegistryType & CMobile.LoadRegistryType.Computers) == CMobile.LoadRegistryType.Computers ||
				(b.m_iLoadRegistryType & CMobile.LoadRegistryType.Cashiers) == CMobile.LoadRegistryType.Cashiers ||
				(b.m_iLoadRegistryType & CMobile.LoadRegistryType.Offices) == CMobile.LoadRegistryType.Offices ||
				(b.m_iLoadRegistryType & CMobile.LoadRegistryType.Companies) == CMobile.LoadRegistryType.Companies
				)
			{
				InitializeCashiers(true);
				InitializeScreen();
			}
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void OnAfterLoadSettings(object a, System.EventArgs b)
	{
		try
		{
			CDebug.Debug("CPageMain::OnAfterLoadSettings: Processing after load settings.");
			// A settings load redraws only the screen; the cashiers are not rebuilt.
			InitializeScreen();
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void OnResize(object pSender, System.EventArgs pEventArgs)
	{
		try
		{
			// Lays out the cashiers again with false, where page initialisation and registry
			// reloads pass true.
			InitializeCashiers(false);
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void OnTotalHeightChanged(object a, System.EventArgs b)
	{
		try
		{
			if (a == m_pCashiers)
			{
				// Keeps the container's extra space around the panel fixed. With a container
				// height of 300 and a panel label height of 250, the offset is 50, so a total
				// height of 400 sets the container to 450.
				int iOffset = (int)m_pLayout["pCashiersContainer"].m_iHeight - m_pCashiers.Label.Height;
				m_pLayout["pCashiersContainer"].m_iHeight = m_pCashiers.m_iTotalHeight + iOffset;
			}
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
}
