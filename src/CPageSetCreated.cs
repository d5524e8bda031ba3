/*
 * Lets the user pick a created date and a serviced date on two calendars and passes them to
 * CPageCashier.SetCreated. The caller sets m_bCreated, m_bServiced and the two titles before the
 * page is shown; InitializePage then shows only the flagged calendars and sizes their rows.
 * Changing the created date copies it to the serviced calendar. Cancel and submit both return to
 * the cashier page, and only submit passes dates.
 */
#define developer
using System;
using System.Windows.Forms;

class CPageSetCreated : CPage 
{
	/// <summary>
	/// Set by the constructor to the first page built; Instance creates one on first use.
	/// </summary>
	public static CPageSetCreated m_pInstance;
	
	/// <summary>
	/// These flags choose which calendars are shown and which are read on submit; both start false.
	/// </summary>
	public bool m_bCreated = false;
	public bool m_bServiced = false;
	public String m_sCreatedTitle;
	public String m_sServicedTitle;
		
	public CPanel m_pLayout;
	public CButton m_pCancel;
	public CButton m_pSubmit;
	public CMonthCalendar m_pCreated;
	public CMonthCalendar m_pServiced;
	
	public CPageSetCreated() 
	{		
		try
		{
			// A second construction returns here without building controls; the page is reached
			// through Instance.
			if (CPageSetCreated.m_pInstance != null) return;
			CPageSetCreated.m_pInstance = this;
			
			m_pLayout = new CPanel();
			String sHtml =
			"<table>" +
			  "<tr height=\"20px\">" +
			    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Izberite datum</td>" +
			  "</tr>" +
			  "<tr height=\"*\">" +
			    "<td width=\"*\">" +
				  "<table>" +
				    "<tr height=\"50%\" id=\"pCreatedContainer\">" +
					  "<td width=\"*\">" +
					    "<table>" +
						  "<tr height=\"20px\">" +
						    "<td width=\"*\" style=\"font-size: 10px\" id=\"pCreatedTitle\"></td>" +
						  "</tr>" +
						  "<tr height=\"*\">" +
						    "<td width=\"*\" id=\"pCreated\" style=\"padding-top: 2px\"></td>" +
						  "</tr>" +
					    "</table>" +
					  "</td>" +
					"</tr>" +
				    "<tr height=\"50%\" id=\"pServicedContainer\">" +
					  "<td width=\"*\">" +
					    "<table>" +
						  "<tr height=\"20px\">" +
						    "<td width=\"*\" style=\"font-size: 10px\" id=\"pServicedTitle\"></td>" +
						  "</tr>" +
						  "<tr height=\"*\">" +
						    "<td width=\"*\" id=\"pServiced\" style=\"padding-top: 2px\"></td>" +
						  "</tr>" +
					    "</table>" +
					  "</td>" +
					"</tr>" +
				  "</table>" +
				"</td>" +
			  "</tr>" +
		      "<tr height=\"1px\" bgcolor=\"" + "#606060" + "\"></tr>" +
			  "<tr height=\"" + 42 + "px\" bgcolor=\"" + "#606060" + "\">" +
			    "<td width=\"" + 70 + "px\" id=\"pCancel\"></td>" +
		        "<td width=\"*\"></td>" +
		        "<td width=\"" + 70 + "px\" id=\"pSubmit\"></td>" +
			  "</tr>" +
			"</table>";
			
			m_pLayout.Initialize(sHtml);
			Controls.Add(m_pLayout);
			
			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pCancel.Submit += new EventHandler(OnSubmit);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);
			
			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pSubmit.Submit += new EventHandler(OnSubmit);
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
			
			m_pCreated = new CMonthCalendar();
			m_pCreated.Dock = DockStyle.Fill;
			// Only the created calendar reports date changes, so editing the serviced calendar
			// affects nothing else.
			m_pCreated.DateChanged += new EventHandler(OnDateChanged);
			m_pLayout["pCreated"].Controls.Add(m_pCreated);
			
			m_pServiced = new CMonthCalendar();
			m_pServiced.Dock = DockStyle.Fill;
			m_pLayout["pServiced"].Controls.Add(m_pServiced);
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
	
	public static CPageSetCreated Instance
	{
		get
		{
			try
			{
 				if (CPageSetCreated.m_pInstance == null) CPageSetCreated.m_pInstance = new CPageSetCreated();
			}
			catch (Exception ex)
			{
				String sStackTrace = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(sStackTrace);
				CDebug.Write(sStackTrace);
				CDebug.SendMail("Debug report", sStackTrace);
				CDebug.Show(sStackTrace, CDebug.Error);
			}
			
			return CPageSetCreated.m_pInstance;
		}
	}
	
	public override bool InitializePage()
	{
		int iCreatedMinimumHeight = 50;
		int iServicedMinimumHeight = 100;
		
	    try
		{
			// With both calendars shown, each container row is given 50; with only one, that row
			// is given 100, and a row whose flag is false keeps its earlier height but is hidden
			// below.
			if (m_bCreated == true &&
				m_bServiced == true)
			{
				m_pLayout["pCreatedContainer"].m_iHeight = iCreatedMinimumHeight;
				m_pLayout["pServicedContainer"].m_iHeight = iCreatedMinimumHeight;
			}
			else
			{
				if (m_bCreated == true)
				{
					m_pLayout["pCreatedContainer"].m_iHeight = iServicedMinimumHeight;
				}
				if (m_bServiced == true)
				{
					m_pLayout["pServicedContainer"].m_iHeight = iServicedMinimumHeight;
				}
			}
			// Visibility is reset from the flags on every showing, so a calendar shown for one
			// caller is hidden for the next if its flag is cleared.
			m_pLayout["pCreatedContainer"].m_bVisible = m_bCreated;
			m_pLayout["pServicedContainer"].m_bVisible = m_bServiced;
			
			CLabel pCreatedTitle = (CLabel)m_pLayout["pCreatedTitle"].Label;
			// Titles are copied again on every showing.
			pCreatedTitle.Text = m_sCreatedTitle;
			
			CLabel pServicedTitle = (CLabel)m_pLayout["pServicedTitle"].Label;
			pServicedTitle.Text = m_sServicedTitle;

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
			// Cancel leaves the cashier's dates unchanged.
			if (pSender == m_pCancel)
			{
				CWndMobile.SelectPage(CPageCashier.Instance);
			}
			if (pSender == m_pSubmit)
			{
				// A calendar that is not shown contributes the current date and time instead of a
				// selected date.
				DateTime dtCreated = DateTime.Now;
				DateTime dtServiced = DateTime.Now;
				
				if (m_bCreated == true) dtCreated = CDate.Date(m_pCreated.SelectedDate);
				if (m_bServiced == true) dtServiced = CDate.Date(m_pServiced.SelectedDate);
								
				// The dates are handed over before the cashier page is selected again.
				CPageCashier.Instance.SetCreated(dtCreated, dtServiced);
				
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
	
	public void OnDateChanged(Object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pCreated)
			{
				// Building the value from year, month and day gives midnight of the chosen day, so
				// the serviced calendar follows the created one with no time part.
				m_pServiced.SelectedDate = new DateTime(m_pCreated.SelectedDate.Year, 
					                                    m_pCreated.SelectedDate.Month, 
						                                m_pCreated.SelectedDate.Day);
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
