using System;

class CRadioButton : System.Windows.Forms.RadioButton, IDisposable
{
    // Public Variables
    public bool m_bEventsDisabled;      // Flag to be used to prevent events from they being sent.
	public object m_pData;              // Used by clients of this class for whatever they want.

	// Constructor
	public CRadioButton()
	{
		try
		{
            this.CheckedChanged += new EventHandler(OnCheckedChanged);
		}
		catch (Exception pException)
		{
			// Exceptions are reported and swallowed, so construction finishes even if the handler
			// could not be attached.
			string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
		}
	}

	// Cleanup
	private void Destroy()
	{
		try
		{
		}
		catch (Exception pException)
		{
			string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(sReport);
			CDebug.Write(sReport);
			CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
		}
	}
    
    // New ValueChanged event
    public event EventHandler ValueChanged;

    // OnCheckedChanged event
    public void OnCheckedChanged(object sender, EventArgs e)
    {
        // While m_bEventsDisabled is set, Checked can be changed from code without raising
        // ValueChanged; CheckedChanged itself still fires.
        try
        {   if (m_bEventsDisabled)
                return;
            // Reading the delegate into a local first means a handler removed on another thread
            // after the null check cannot cause a null call.
            EventHandler pHandler = ValueChanged;
            if (pHandler != null)
                pHandler(this, new EventArgs());
        }
        catch (Exception pException)
        {
            string sReport = pException.Message + "(" + pException.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(sReport);
            CDebug.Write(sReport);
            CDebug.SendMail("Debug report", sReport);
            CDebug.Show(sReport, CDebug.Error);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.Destroy();
        }
        base.Dispose(disposing);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
};
