using System;
using System.Windows.Forms;

/// <summary>
/// Base of every page. CWndMobile adds a page hidden into its content cell, calls InitializePage
/// when the page is selected with initialization, and then shows it; a page fills that cell.
/// </summary>
class CPage : Control
{
	public CPage()
	{
		try
		{
			this.Dock = DockStyle.Fill;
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
	/// Fills the page before it is shown; false keeps the current page. A page with nothing to
	/// prepare is always ready.
	/// </summary>
	public virtual bool InitializePage()
	{
		return true;
	}
}
