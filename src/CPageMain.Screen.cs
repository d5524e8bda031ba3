using System;
using System.Xml;
using System.Windows.Forms;

partial class CPageMain : CPage
{
	/// <summary>
	/// Builds the page: the current PIN, the cashiers' panel and the function buttons.
	/// </summary>
	public CPageMain()
	{
		try
		{
			if (m_pInstance != null) return;
			m_pInstance = this;

			m_pLayout = new CPanel();
			m_pLayout.Initialize(
				"<table bgcolor=\"#B5BDFF\">" +
					"<tr height=\"20px\">" +
						"<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Glavni meni</td>" +
						"<td width=\"100px\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\" id=\"pCurrentPin\"></td>" +
					"</tr>" +
					"<tr height=\"20px\"><td width=\"*\">Blagajne</td></tr>" +
					"<tr height=\"41px\" id=\"pCashiersContainer\"><td width=\"*\" id=\"pCashiers\"></td></tr>" +
					"<tr height=\"*\"></tr>" +
					"<tr height=\"41px\">" +
						"<td width=\"25%\" id=\"pSyncRegistry\"></td>" +
						"<td width=\"25%\" id=\"pSyncDocuments\"></td>" +
						"<td width=\"25%\" id=\"pRegistry\"></td>" +
						"<td width=\"25%\" id=\"pFursOffice\"></td>" +
					"</tr>" +
					"<tr height=\"41px\">" +
						"<td width=\"25%\" id=\"pInventory\"></td>" +
						"<td width=\"25%\" id=\"pShift\"></td>" +
						"<td width=\"25%\" id=\"pUpgrade\"></td>" +
						"<td width=\"25%\" id=\"pRunTeamViewer\"></td>" +
					"</tr>" +
					"<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
					"<tr height=\"42px\" bgcolor=\"#606060\">" +
						"<td width=\"70px\" id=\"pLogout\"></td>" +
						"<td width=\"*\"></td>" +
						"<td width=\"70px\" id=\"pSettings\"></td>" +
					"</tr>" +
				"</table>"
			);
			Controls.Add(m_pLayout);

			m_pSyncRegistry = AddButton("pSyncRegistry", "Prenos šifrantov", CMobile.ButtonType.Function);
			m_pSyncDocuments = AddButton("pSyncDocuments", "Prenos dokumentov", CMobile.ButtonType.Function);
			m_pRegistry = AddButton("pRegistry", "Šifranti", CMobile.ButtonType.Function);
			m_pFursOffice = AddButton("pFursOffice", "Poslovni prostor", CMobile.ButtonType.Function);
			m_pInventory = AddButton("pInventory", "Inventura", CMobile.ButtonType.Function);
			m_pShift = AddButton("pShift", "Premik", CMobile.ButtonType.Function);
			m_pUpgrade = AddButton("pUpgrade", "Nadgradnja", CMobile.ButtonType.Function);
			m_pRunTeamViewer = AddButton("pRunTeamViewer", "TeamViewer", CMobile.ButtonType.Function);
			m_pLogout = AddButton("pLogout", "Odjava", CMobile.ButtonType.Cancel);
			m_pSettings = AddButton("pSettings", "Nastavitve", CMobile.ButtonType.Function);

			m_pCashiersButtons = new System.Collections.Hashtable();

			CMobile.Instance.AfterLoadRegistry += new CMobile.AfterLoadRegistryEventHandler(OnAfterLoadRegistry);
			CMobile.Instance.AfterLoadSettings += new EventHandler(OnAfterLoadSettings);
		}
		catch (System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	private CButton AddButton(string sCell, string sText, CMobile.ButtonType iType)
	{
		CButton pButton = new CButton();
		pButton.Text = sText;
		CMobile.ButtonStyle(pButton, iType);
		m_pLayout[sCell].Controls.Add(pButton);
		pButton.Submit += new EventHandler(OnSubmit);
		return pButton;
	}

	/// <summary>
	/// One button per cashier of this computer, in a panel of its own that is built anew when
	/// bReinitialize is set or when there is none yet.
	/// </summary>
	public void InitializeCashiers(bool bReinitialize)
	{
		try
		{
			if (!bReinitialize && m_pCashiers != null)
			{
				return;
			}
			if (m_pCashiers != null)
			{
				m_pLayout["pCashiers"].Controls.Remove(m_pCashiers);
			}
			m_pCashiersButtons = new System.Collections.Hashtable();

			System.Collections.ArrayList pCashiers = new System.Collections.ArrayList();
			if (CMobile.m_pCashiers != null)
			{
				foreach (XmlNode pNode in CMobile.m_pCashiers["Packet"].ChildNodes)
				{
					XmlElement pCashier = pNode as XmlElement;
					if (pCashier != null && !CXml.XmlToNBoolean(pCashier.GetAttribute("bDeleted")) && CMobile.m_iComputer != null && CXml.XmlToNInt32(pCashier.GetAttribute("iComputer")) == (int)CMobile.m_iComputer)
					{
						pCashiers.Add(pCashier);
					}
				}
			}
			m_iMaxCashiers = pCashiers.Count;

			string sHtml = "<table cellspacing=\"1px\" bgcolor=\"#B5BDFF\">";
			for (int i = 0; i < pCashiers.Count; i++)
			{
				sHtml += "<tr height=\"41px\"><td width=\"*\" id=\"pCashier" + i + "\"></td></tr>";
			}
			sHtml += "</table>";

			m_pCashiers = new CPanel();
			m_pCashiers.Initialize(sHtml);
			m_pCashiers.TotalHeightChanged += new EventHandler(OnTotalHeightChanged);
			m_pLayout["pCashiers"].Controls.Add(m_pCashiers);

			for (int i = 0; i < pCashiers.Count; i++)
			{
				XmlElement pCashier = pCashiers[i] as XmlElement;
				CButton pButton = new CButton();
				pButton.Text = (string)CXml.XmlToObj(typeof(string), pCashier.GetAttribute("sTitle"));
				pButton.m_pData = pCashier;
				CMobile.ButtonStyle(pButton, CMobile.ButtonType.Function);
				m_pCashiers["pCashier" + i].Controls.Add(pButton);
				pButton.Submit += new EventHandler(OnSubmit);
				m_pCashiersButtons[i] = pButton;
			}
		}
		catch (System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// The upgrade button shows once a downloaded version is ready, TeamViewer once it is downloaded.
	/// </summary>
	public void InitializeScreen()
	{
		try
		{
			m_pLayout["pUpgrade"].m_bVisible = CFile.Exists(CMobile.DOWNLOADS_VERSIONREADYFILE);
			m_pLayout["pRunTeamViewer"].m_bVisible = CFile.Exists(CMobile.DOWNLOADS_TEAMVIEWERREADYFILE);
		}
		catch (System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pSettings) CWndMobile.SelectPage(CPageMenuSettings.Instance);
			else if (pSender == m_pSyncRegistry) SyncRegistry();
			else if (pSender == m_pSyncDocuments) SyncDocuments();
			else if (pSender == m_pRegistry) Registry();
			else if (pSender == m_pInventory) CPageMenuInventory.SelectPage(CPageInventory.InventoryType.Inventory);
			else if (pSender == m_pShift) CPageMenuInventory.SelectPage(CPageInventory.InventoryType.Shift);
			else if (pSender == m_pFursOffice) CWndMobile.SelectPage(CPageAddFursOffice.Instance);
			else if (pSender == m_pUpgrade) CFunctions.UpgradeVersion();
			else if (pSender == m_pRunTeamViewer)
			{
				Android.Content.Intent pIntent = global::Application.Context.PackageManager.GetLaunchIntentForPackage("com.teamviewer.quicksupport.market");
				if (pIntent == null) CDebug.Show("TeamViewer ni nameščen.", CDebug.Error);
				else global::Application.Context.StartActivity(pIntent);
			}
			else if (pSender == m_pLogout)
			{
				CMobile.m_pXmlUser = null;
				CWndMobile.SelectPage(CPageLogin.Instance);
			}
			else
			{
				foreach (CButton pButton in m_pCashiersButtons.Values)
				{
					if (pSender == pButton)
					{
						XmlElement pCashier = pButton.m_pData as XmlElement;
						CPageCashier.Instance.m_iCashier = (int)CXml.XmlToObj(typeof(int), pCashier.GetAttribute("iCashier"));
						CPageCashier.Instance.m_pXmlCashier = pCashier;
						CWndMobile.SelectPage(CPageCashier.Instance);
						break;
					}
				}
			}
		}
		catch (System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
}
