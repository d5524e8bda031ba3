using System;
using System.Threading;
using System.Diagnostics;
using Android.Content;

partial class CCrontab {

    static public Thread m_pThread;
    static public volatile Status m_iStatus = Status.Stopped;
    public enum Status {
        StartPending = 1,
        Running = 2,
        StopPending = 3,
        Stopped = 0
    };

    static public void Initialize() {
        try {
            m_iStatus = Status.StartPending;
            try {
                m_pThread = new Thread(MainLoop);
                m_pThread.Name = "CCrontab::MainLoop";
                m_pThread.IsBackground = true;
                m_pThread.Start();
            } catch (Exception xcp) {
                CDebug.Show("Ni mogoče zagnati Crontab instance." + " [" + xcp.Message + "]", CDebug.Error);
                // Reverting to Stopped means a later Die returns without waiting.
                m_iStatus = Status.Stopped;
            }
        } catch (Exception xcp) {
            string xcpMsg = xcp.Message + "(" + xcp.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(xcpMsg);
            CDebug.Write(xcpMsg);
            CDebug.SendMail("Debug report", xcpMsg);
            CDebug.Show(xcpMsg, CDebug.Error);
        }
    }

    static public void Die() {
        try {
            // Only a running thread is waited for. A call during StartPending, StopPending or
            // Stopped returns at once.
            if(m_iStatus != Status.Running)
                return;

            // Die never sets Stopped itself, so this loop ends only when another thread does
            // or the worker thread has ended. StopPending is written once and checked every second.
            try {
                m_iStatus = Status.StopPending;
            } catch(Exception) {}
            while(m_iStatus != Status.Stopped && m_pThread != null && m_pThread.IsAlive) {
                Thread.Sleep(1000);
            }
        } catch(Exception xcp) {
            string xcpMsg = xcp.Message + "(" + xcp.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(xcpMsg);
            CDebug.Write(xcpMsg);
            CDebug.SendMail("Debug report", xcpMsg);
            CDebug.Show(xcpMsg, CDebug.Error);
        }
    }

    /// <summary>Seconds between two registry downloads.</summary>
    const int REGISTRY_INTERVAL = 3600;

    /// <summary>
    /// Downloads the registry quietly every REGISTRY_INTERVAL seconds while the device is
    /// activated, so that prices and users follow the back office.
    /// </summary>
    static void MainLoop() {
        m_iStatus = Status.Running;
        Stopwatch pStopwatch = Stopwatch.StartNew();
        while(m_iStatus == Status.Running) {
            try {
                if(pStopwatch.Elapsed.TotalSeconds >= REGISTRY_INTERVAL && CFunctions.IsActivated()) {
                    pStopwatch.Restart();
                    CFunctions.SyncMainLoop(CFunctions.SyncType.Registry, false, false, false, null, null, null);
                }
            } catch(Exception xcp) {
                CDebug.Debug("CCrontab::MainLoop: " + xcp.Message);
            }
            Thread.Sleep(1000);
        }
        m_iStatus = Status.Stopped;
    }
}
