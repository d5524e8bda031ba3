/*
 * Wraps a System.Diagnostics.Stopwatch so that every call catches its own exceptions and reports
 * them through CDebug instead of throwing. A new instance is stopped, and time accumulates over
 * Start and Stop periods until Reset. Restart chains the wrapper's own Stop, Reset and Start.
 */
using System;
using System.Diagnostics;

class CStopwatch
{
    //Member Variables
    readonly Stopwatch m_pStopwatch = new Stopwatch();

    /// <summary>
    /// Nothing is set up here; the Stopwatch field is created at its declaration.
    /// </summary>
    public CStopwatch()
    {
        try
        {
            
        }
        catch (Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Returns the milliseconds accumulated so far, a value that keeps growing while running. The 0
    /// in the catch is returned only after a failure has been reported.
    /// </summary>
    public long ElapsedMilliseconds
    {
        get
        {
            try
            {
                return m_pStopwatch.ElapsedMilliseconds;
            }
            catch (Exception exc)
            {
                String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sError);
                CDebug.Write(sError);
                CDebug.SendMail("Debug report", sError);
                CDebug.Show(sError, CDebug.Error);
                return 0;
            }
        }
    }

    public void Start()
    {
        try
        {
            m_pStopwatch.Start();
        }
        catch (Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    public void Stop()
    {
        try
        {
            m_pStopwatch.Stop();
        }
        catch (Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    /// <summary>
    /// Reset clears the accumulated time, so after Restart ElapsedMilliseconds counts from zero.
    /// Each step catches and reports its own failure, so the later steps still run.
    /// </summary>
    public void Restart()
    {
        try
        {
            this.Stop();
            this.Reset();
            this.Start();
        }
        catch (Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }

    public void Reset()
    {
        try
        {
            m_pStopwatch.Reset();
        }
        catch (Exception exc)
        {
            String sError = exc.Message + "(" + exc.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sError);
            CDebug.Write(sError);
            CDebug.SendMail("Debug report", sError);
            CDebug.Show(sError, CDebug.Error);
        }
    }
};
