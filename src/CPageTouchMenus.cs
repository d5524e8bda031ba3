using System;
using System.Collections;
using System.Windows.Forms;

// Page for editing touch keyboard menus

internal partial class CPageTouchMenus : CPage
{
	/// <summary>
	/// Single shared page. Only the first object builds its controls; any later new returns an
	/// object whose fields stay null, so callers go through Instance.
	/// </summary>
	public static CPageTouchMenus	m_pInstance = null;

	public CPanel					m_pLayout = null;
	public CButton					m_pClose = null;
	public CPanel					m_pSettingsLayout = null;
	public Hashtable				m_pButtons = null;
	public CScrollablePanel				m_pScrollablePanel = null;
	public CButton					m_pAddTouchMenuRoot = null;
	public CButton					m_pAddTouchMenuChild = null;

	public CPageTouchMenus()
	{
		try
		{
			if (m_pInstance != null) return;
			m_pInstance = this;

			m_pLayout = new CPanel();
			// The cell ids in this markup are the keys used with m_pLayout[...] below, so renaming
			// one here breaks that lookup.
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
			// The two add buttons and Nazaj share one OnSubmit handler, which tells them apart by
			// sender.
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
			// Any failure is logged with the exception's own trace plus the current stack, then
			// mailed and shown. It is then swallowed, so the constructor still returns.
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
			// Reacts only to the inner container panel. Its owner's total height is copied to
			// pMainContainer so the outer cell grows with its content; for example, 640 becomes
			// 640m.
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

	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		throw new NotImplementedException("area: registry");
	}
}
