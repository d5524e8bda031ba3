/*
 * Shows a page where the user picks a day on a month calendar and an hour, minute and second from
 * three lists, then sets the device clock to that moment. The single page object is built once
 * through the static Instance property. InitializePage reads m_pDateTime and m_sDescription and
 * copies them onto the controls. Both buttons go to OnSubmit, which tells them apart by sender,
 * clears the description and returns to the cashier page. Only the confirm button converts the
 * chosen local moment to UTC milliseconds and hands it to AlarmManager.SetTime.
 */
using System;

using Android.App;
using Android.Text;
using Android.Text.Style;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Environment = System.Environment;
using Android.Views;

using Calendar = System.Globalization.Calendar;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;
using FontFamily2 = Android.Graphics.FontFamily;
using System.Drawing;

using Android.Runtime;

/// <summary>
/// The one instance lives in m_pInstance; layout cells are reached by their id through the panel
/// indexer, for example m_pLayout["pHour"].
/// </summary>
internal class CPageDateTimePicker : CPage
{
	public static CPageDateTimePicker m_pInstance;
	
	/// <summary>
	/// Holds a boxed System.DateTime or null; InitializePage casts it back and uses the current
	/// time when it is null.
	/// </summary>
	public ValueType m_pDateTime;
	/// <summary>
	/// Shown in the top row when non-empty; OnSubmit sets it back to null on either button, so the
	/// row is hidden on the next use unless a caller sets it again.
	/// </summary>
	public string m_sDescription;

	public CPanel m_pLayout;
	public CButton m_pSubmit;
	public CButton m_pCancel;
	public CMonthCalendar m_pMonthCalendar;
	public CComboBox m_pHour;
	public CComboBox m_pMinute;
	public CComboBox m_pSecond;
	
	public CPageDateTimePicker()
	{
		try
		{
			// A second construction returns here with every control left null, so the page has to
			// be obtained through Instance.
			if(m_pInstance != null) return;
			m_pInstance = this;

			m_pLayout = new CPanel(); 
			// Rows from top to bottom: a description row hidden by display none, the 160px
			// calendar row, the time row with a colon cell between each pair of lists, a filler
			// row that takes the remaining height, a 1px separator and the 42px button bar with
			// cancel on the left and submit on the right.
			m_pLayout.Initialize("<table>" +
				"<tr height=\"" + 30 + "px\" style=\"display: none\" id=\"pDescriptionContainer\">" +
				"<td width=\"*\" style=\"font-size: 8px; font-weight: bold; color: white\" bgcolor=\"#000080\" id=\"pDescription\"></td>" +
				"</tr>" +
				"<tr height=\"" + 160 + "px\">" +
				"<td width=\"12px\"></td>" +
				"<td width=\"180px\" id=\"pMonthCalendar\" style=\"padding-top: 2px\"></td>" +
				"</tr>" +
				"<tr height=\"" + 26 + "px\">" +
				"<td width=\"12px\"></td>" +
				"<td width=\"50px\" id=\"pHour\"></td>" +
				"<td width=\"10px\">:</td>" +
				"<td width=\"50px\" id=\"pMinute\"></td>" +
				"<td width=\"10px\">:</td>" +
				"<td width=\"50px\" id=\"pSecond\"></td>" +
				"</tr>" +
				"<tr height=\"*\">" +
				"<td width=\"*\"></td>" +
				"</tr>" +
				"<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
				"<tr height=\"" + 42 + "px\" bgcolor=\"#606060\">" +
				"<td width=\"42px\" id=\"pCancel\"></td>" +
				"<td width=\"*\"></td>" +
				"<td width=\"42px\" id=\"pSubmit\"></td>" +
				"</tr>" +
				"</table>");
			Controls.Add(m_pLayout);

			m_pMonthCalendar = new CMonthCalendar();
			m_pMonthCalendar.Dock = System.Windows.Forms.DockStyle.Fill;
			m_pLayout["pMonthCalendar"].Controls.Add(m_pMonthCalendar);
			
			m_pHour = new CComboBox();
			// Each item carries the number as its value and a two-digit label, e.g. 7 is shown as
			// "07", so m_pValue can be set and read back as that int.
			for(int i = 0; i <= 23; i++) m_pHour.Items.Add(new CComboBoxItem(i, string.Format("{0:00}", i)));
			m_pLayout["pHour"].Controls.Add(m_pHour);
			
			m_pMinute = new CComboBox();
			for(int i = 0; i <= 59; i++) m_pMinute.Items.Add(new CComboBoxItem(i, string.Format("{0:00}", i)));
			m_pLayout["pMinute"].Controls.Add(m_pMinute);
			
			m_pSecond = new CComboBox();
			for(int i = 0; i <= 59; i++) m_pSecond.Items.Add(new CComboBoxItem(i, string.Format("{0:00}", i)));
			m_pLayout["pSecond"].Controls.Add(m_pSecond);
			
			m_pCancel = new CButton();
			m_pCancel.Text = "Prekliči";
			CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
			m_pLayout["pCancel"].Controls.Add(m_pCancel);
			// Cancel and submit share OnSubmit, which picks its branch by comparing the sender
			// with each button.
			m_pCancel.Submit += OnSubmit;

			m_pSubmit = new CButton();
			m_pSubmit.Text = "Potrdi";
			CMobile.ButtonStyle(m_pSubmit, CMobile.ButtonType.Submit);
			m_pSubmit.Submit += OnSubmit;
			m_pLayout["pSubmit"].Controls.Add(m_pSubmit);
		}
		catch (Exception pException)
		{
			// The report text holds the exception message, its stack and the current call stack,
			// and is logged, written, mailed and shown as an error; the same handling repeats in
			// the other members.
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}

	public static CPageDateTimePicker Instance
	{
		get
		{
			try
			{
				// The constructor catches its own exceptions, so this returns the stored page even
				// when building it stopped part way.
				if(m_pInstance == null) m_pInstance = new CPageDateTimePicker();
			}
			catch (Exception pException)
			{
				string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
				CDebug.Debug(pStackTrace);
				CDebug.Write(pStackTrace);
				CDebug.SendMail("Debug report", pStackTrace);
				CDebug.Show(pStackTrace, CDebug.Error);
			}
			return m_pInstance;
		}
	}

	public override bool InitializePage()
	{
		try
		{
			System.DateTime pDateTime = System.DateTime.Now;
			// The cast expects a boxed System.DateTime; any other value type throws, is reported
			// below and makes the method return false.
			if(m_pDateTime != null) pDateTime = (System.DateTime)m_pDateTime;
			
			// Only the three time lists are set here; e.g. 14:05:30 selects the items with values
			// 14, 5 and 30.
			m_pHour.m_pValue = pDateTime.Hour;
			m_pMinute.m_pValue = pDateTime.Minute;
			m_pSecond.m_pValue = pDateTime.Second;
				
			// Null and empty text both hide the description row, and the label text is cleared
			// too.
			if(m_sDescription != null && !m_sDescription.Equals(""))
			{
				((System.Windows.Forms.Label)m_pLayout["pDescription"].Label).Text = m_sDescription;
				m_pLayout["pDescriptionContainer"].m_bVisible = true;
			}
			else
			{
				((System.Windows.Forms.Label)m_pLayout["pDescription"].Label).Text = "";
				m_pLayout["pDescriptionContainer"].m_bVisible = false;
			}
			return true;
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
		return false;
	}
	
	/// <summary>
	/// Process submit from buttons.
	/// </summary>
	/// <param name="pSender">The sender.</param>
	/// <param name="pEventArgs">The event args.</param>
	public void OnSubmit(object pSender, EventArgs pEventArgs)
	{
		try
		{
			// Cancel leaves the clock untouched and only clears the description.
			if(pSender == m_pCancel)
			{
				m_sDescription = null;
				CWndMobile.SelectPage(CPageCashier.Instance, false);
				return;
			}
			
			if(pSender == m_pSubmit)
			{
				m_sDescription = null;
				// The day chosen in the calendar, at the hour, minute and second chosen below it.
				System.DateTime pSelectedDateTime = m_pMonthCalendar.SelectedDate.AddHours((int)m_pHour.m_pValue).AddMinutes((int)m_pMinute.m_pValue).AddSeconds((int)m_pSecond.m_pValue);

				var systemTime = new SYSTEMTIME();
				// ToUniversalTime treats a DateTime of unspecified kind as local time, so the
				// chosen wall-clock moment is moved by the device's UTC offset; e.g. 14:05:30 at
				// UTC+2 gives wHour 12, wMinute 5, wSecond 30.
				systemTime.wYear = (ushort)pSelectedDateTime.ToUniversalTime().Year;
				systemTime.wMonth = (ushort)pSelectedDateTime.ToUniversalTime().Month;
				systemTime.wDay = (ushort)pSelectedDateTime.ToUniversalTime().Day;
				systemTime.wHour = (ushort)pSelectedDateTime.ToUniversalTime().Hour;
				systemTime.wMinute = (ushort)pSelectedDateTime.ToUniversalTime().Minute;
				systemTime.wSecond = (ushort)pSelectedDateTime.ToUniversalTime().Second;
				// Android sets the system clock in milliseconds since 1970, UTC.
				long lMilliseconds = new DateTimeOffset(systemTime.wYear, systemTime.wMonth, systemTime.wDay, systemTime.wHour, systemTime.wMinute, systemTime.wSecond, TimeSpan.Zero).ToUnixTimeMilliseconds();
				((AlarmManager)Application.Context.GetSystemService(Android.Content.Context.AlarmService)).SetTime(lMilliseconds);
				
				// Reached only when SetTime did not throw; a failure there goes to the catch below
				// and the page stays open.
				CWndMobile.SelectPage(CPageCashier.Instance, false);
				return;
			}
		}
		catch (Exception pException)
		{
			string pStackTrace = pException.Message + "(" + pException.StackTrace + ")\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(pStackTrace);
			CDebug.Write(pStackTrace);
			CDebug.SendMail("Debug report", pStackTrace);
			CDebug.Show(pStackTrace, CDebug.Error);
		}
	}
}
