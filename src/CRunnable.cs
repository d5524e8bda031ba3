using System;

/// <summary>
/// Runnable that calls a CAction with the arguments it was made with, for RunOnUiThread and Post.
/// </summary>
class CRunnable : Java.Lang.Object, Java.Lang.IRunnable
{
	public CAction m_pAction;
	public object[] m_aArguments;
	/// <summary>
	/// What the action returned, once Run has run.
	/// </summary>
	public bool m_bReturnValue;

	public CRunnable(CAction pAction, object[] aArguments)
	{
		m_pAction = pAction;
		m_aArguments = aArguments;
	}

	public void Run()
	{
		try
		{
			m_bReturnValue = m_pAction(m_aArguments);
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
