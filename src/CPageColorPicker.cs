/*
 * Shows a colour picker with a Prekliči button and reports the result to whatever callback the
 * caller set in m_pReturnFunction. Picking a colour answers true with the picker's m_pColor as the
 * only argument, and Prekliči answers false with null. The page is one shared instance, reached
 * through Instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SystemP = System;

// Page for choosing a color

internal class CPageColorPicker : CPage
{
	/// <summary>
	/// Same callback shape as the other pages. The touch-menu page unboxes the argument as
	/// System.Drawing.Color.
	/// </summary>
	public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);
	public static CPageColorPicker	m_pInstance = null;

	/// <summary>
	/// Set by the caller before the page is selected. It is not cleared here, so it stays until it
	/// is replaced.
	/// </summary>
	public ReturnFunction				m_pReturnFunction = null;

	public CPanel					m_pLayout = null;
	public CColorPicker				m_pColorPicker = null;
	public CButton					m_pCancel = null;

	public CPageColorPicker()
	{
		try
		{
			// A later object returns here unbuilt, and the first one stays the instance.
			if (m_pInstance != null) return;
			m_pInstance = this;

			m_pLayout = new CPanel();
			m_pLayout.Initialize
			(
				"<table cellspacing=\"" + 0 + "px\">" +															// Layout - Table
					"<tr height=\"" + "20" + "px\">" +
						"<td " + "width=\"" + "*" + "\" style=\"" + "font-size: " + 10 + "px; font-weight: bold; color: " + "white" + "\" bgcolor=\"" + "#000080" + "\">" + "Izberite barvo" + "</td>" +
					"</tr>" +
					"<tr height=\"" + "*" + "\">" +
						"<td width=\"" + "*" + "\" id=\"pColorPicker\"></td></tr>" +
					"<tr height=\"" + "1" + "px\" bgcolor=\"" + "#606060" + "\"></tr>" +
					"<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
						"<td width=\"" + (70) + "px\" id=\"pCancel\"></td>" +
						"<td width=\"" + "*" + "\"></td>" +
					"</tr>" +
				"</table>"
			);
			Controls.Add(m_pLayout);

			m_pColorPicker = new CColorPicker();
			// The picker's own Submit event is the choose action; the page has no separate confirm
			// button.
			m_pColorPicker.Submit += new System.EventHandler(this.OnSubmit);
			m_pLayout["pColorPicker"].Controls.Add(m_pColorPicker);

			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pCancel.Submit += new System.EventHandler(this.OnSubmit);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);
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

	public static CPageColorPicker Instance
	{
		get
		{
			try
			{
				if (m_pInstance == null)
				{
					m_pInstance = new CPageColorPicker();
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
			return CPageColorPicker.m_pInstance;
		}
	}

	public override bool InitializePage()
	{
		try
		{
			// There is nothing to load, and the picker is not reset here.
			return true;
		}
		catch (Exception pException)
		{
			string d = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(d);
			CDebug.Write(d);
			CDebug.SendMail("Debug report", d);
			CDebug.Show(d, CDebug.Error);
		}
		return false;
	}

	public void OnSubmit(System.Object pSender, System.EventArgs pEventArgs)
	{
		try
		{
			// Both branches hand control to the callback, which decides which page comes next.
			if (pSender == m_pCancel)
			{
				m_pReturnFunction(false, null);
			}
			
			if (pSender == m_pColorPicker)
			{
				m_pReturnFunction(true, new object[]{ m_pColorPicker.m_pColor });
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
}
