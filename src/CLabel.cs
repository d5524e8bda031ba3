using System;
using System.Windows.Forms;

/// <summary>
/// Text label of the pages and of CPanel cells; like the other controls it fills its cell.
/// </summary>
class CLabel : Label
{
	public CLabel()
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
}
