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
					"<tr height=\"*\" id=\"pCashiersContainer\"><td width=\"*\" id=\"pCashiers\"></td></tr>" +
					"<tr height=\"5px\"></tr>" +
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

	public void InitializeCashiers(bool bReinitialize)
	{
		throw new NotImplementedException("area: login");
	}

	public void InitializeScreen()
	{
		throw new NotImplementedException("area: login");
	}

	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		throw new NotImplementedException("area: login");
	}
}
