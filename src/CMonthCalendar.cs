using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Month calendar made of buttons: the month's title between the previous and next month
/// buttons, the weekdays from Monday, and six weeks of days. SelectedDate is the chosen day; a day
/// pressed by the user raises DateChanged, setting SelectedDate does not.
/// </summary>
class CMonthCalendar : Control
{
	public event EventHandler DateChanged;

	public CPanel m_pLayout;
	public CButton m_pPrevious;
	public CButton m_pTitle;
	public CButton m_pNext;
	public CButton[] m_aDays;
	public int m_iYear;
	public int m_iMonth;

	private DateTime p_pSelectedDate;

	public CMonthCalendar()
	{
		try
		{
			this.Dock = DockStyle.Fill;

			StringBuilder pLayout = new StringBuilder();
			pLayout.Append("<table cellspacing=\"2px\">");
			pLayout.Append("<tr height=\"15%\"><td width=\"15%\" id=\"pPrevious\"></td><td width=\"*\" id=\"pTitle\"></td><td width=\"15%\" id=\"pNext\"></td></tr>");
			pLayout.Append("<tr height=\"10%\">");
			for (int d = 0; d < 7; d++)
			{
				pLayout.Append("<td width=\"14.28%\" id=\"pWeekDay[" + d + "]\"></td>");
			}
			pLayout.Append("</tr>");
			for (int w = 0; w < 6; w++)
			{
				pLayout.Append("<tr height=\"12.5%\">");
				for (int d = 0; d < 7; d++)
				{
					pLayout.Append("<td width=\"14.28%\" id=\"pDay[" + (w * 7 + d) + "]\"></td>");
				}
				pLayout.Append("</tr>");
			}
			pLayout.Append("</table>");

			m_pLayout = new CPanel();
			m_pLayout.Initialize(pLayout.ToString());
			this.Controls.Add(m_pLayout);

			m_pPrevious = new CButton();
			m_pPrevious.Text = "<";
			m_pPrevious.Submit += OnSubmit;
			m_pLayout["pPrevious"].Controls.Add(m_pPrevious);

			m_pTitle = new CButton();
			m_pLayout["pTitle"].Controls.Add(m_pTitle);

			m_pNext = new CButton();
			m_pNext.Text = ">";
			m_pNext.Submit += OnSubmit;
			m_pLayout["pNext"].Controls.Add(m_pNext);

			string[] aWeekDays = { "Po", "To", "Sr", "Če", "Pe", "So", "Ne" };
			for (int d = 0; d < 7; d++)
			{
				m_pLayout["pWeekDay[" + d + "]"].Label.Text = aWeekDays[d];
				m_pLayout["pWeekDay[" + d + "]"].Label.TextAlign = ContentAlignment.MiddleCenter;
			}

			m_aDays = new CButton[42];
			for (int i = 0; i < 42; i++)
			{
				m_aDays[i] = new CButton();
				m_aDays[i].m_pHorizontalAlignment = StringAlignment.Center;
				m_aDays[i].m_pVerticalAlignment = StringAlignment.Center;
				m_aDays[i].Submit += OnSubmit;
				m_pLayout["pDay[" + i + "]"].Controls.Add(m_aDays[i]);
			}

			this.SelectedDate = DateTime.Today;
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>
	/// The chosen day; setting it shows its month.
	/// </summary>
	public DateTime SelectedDate
	{
		get { return p_pSelectedDate; }
		set
		{
			p_pSelectedDate = value.Date;
			InitializeMonth(p_pSelectedDate.Year, p_pSelectedDate.Month);
		}
	}

	/// <summary>
	/// Shows the given month: the days of other months stay blank, the chosen day is marked.
	/// </summary>
	public void InitializeMonth(int iYear, int iMonth)
	{
		try
		{
			m_iYear = iYear;
			m_iMonth = iMonth;
			DateTime pFirst = new DateTime(iYear, iMonth, 1);
			m_pTitle.Text = new CultureInfo("sl-SI").DateTimeFormat.GetMonthName(iMonth) + " " + iYear;

			// The grid starts on the Monday of the week that holds the first day.
			DateTime pDay = pFirst.AddDays(-(((int)pFirst.DayOfWeek + 6) % 7));
			for (int i = 0; i < 42; i++, pDay = pDay.AddDays(1))
			{
				CButton pButton = m_aDays[i];
				bool bInMonth = pDay.Month == iMonth;
				pButton.m_pData = bInMonth ? (object)pDay : null;
				pButton.Text = bInMonth ? pDay.Day.ToString() : "";
				pButton.BackColor = (bInMonth && pDay == p_pSelectedDate) ? CColorTranslator.FromHtml("#000080") : CColorTranslator.FromHtml("#EDEDED");
				pButton.ForeColor = (bInMonth && pDay == p_pSelectedDate) ? Color.White : Color.Black;
			}
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	private void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			if (pSender == m_pPrevious || pSender == m_pNext)
			{
				DateTime pMonth = new DateTime(m_iYear, m_iMonth, 1).AddMonths(pSender == m_pPrevious ? -1 : 1);
				InitializeMonth(pMonth.Year, pMonth.Month);
				return;
			}

			CButton pButton = pSender as CButton;
			if (pButton.m_pData == null)
			{
				return;
			}
			this.SelectedDate = (DateTime)pButton.m_pData;

			EventHandler pHandler = DateChanged;
			if (pHandler != null)
			{
				pHandler(this, new EventArgs());
			}
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}
}
