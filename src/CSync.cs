/*
 * Uploads unsynched documents on a background thread. Initialize starts MainLoop, and Die asks it
 * to stop and waits. The two sides coordinate only through the static m_iStatus: StartPending
 * before start, Running inside the loop, StopPending from Die, and Stopped on exit.
 */
using System.Threading;

/// <summary>Sync</summary>
partial class CSync
{
	public static System.Threading.Thread m_pThread;

	public static Status m_iStatus = Status.Stopped;
	public static bool m_bSyncWarning = false;

	private static bool m_bImmediately = false;
	private static System.Collections.ArrayList m_aTempSyncDocuments;

	public static void Initialize()
	{
		try
		{
			// StartPending is set before the thread starts and reset to Stopped if starting fails.
			m_iStatus = Status.StartPending;

			try
			{
				m_pThread = new Thread(new ThreadStart(MainLoop));
				m_pThread.Name = "CSync::MainLoop";
				m_pThread.IsBackground = true;
				m_pThread.Start();
			}
			catch(System.Exception e)
			{
				CDebug.Show("Ni mogoče zagnati Sync instance." + " [" + e.Message + "]", CDebug.Error);
				m_iStatus = Status.Stopped;
			}
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	public static void Die()
	{
		try
		{
			// Returns at once unless the loop is Running, so a call made before MainLoop sets
			// Running does nothing.
			if (m_iStatus != Status.Running)
			{
				return;
			}

			while (true)
			{
				if (m_iStatus == Status.Stopped)
				{
					break;
				}
				try
				{
					m_iStatus = Status.StopPending;
				}
				catch(System.Exception)
				{
				}
				// MainLoop sees StopPending only at the top of its loop, after its current pass
				// and one-second sleep, so this poll waits at least that long.
				Thread.Sleep(1000);
			}
		}
		catch(System.Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
	}

	/// <summary>Sync status</summary>
	public enum Status : int 
	{
		/// <summary>Stop pending</summary>
		StopPending		= 3,
		/// <summary>Running</summary>
		Running			= 2,
		/// <summary>Start pending</summary>
		StartPending	= 1,
		/// <summary>Stopped</summary>
		Stopped			= 0,
	}

	private static CFunctions.TDocumentInfo m_pDocumentInfo;

	/// <summary>Seconds between two looks for documents to upload.</summary>
	private const int SYNC_INTERVAL = 5;

	/// <summary>
	/// Uploads the documents that are not synched yet, at once and then every SYNC_INTERVAL
	/// seconds, while the device is activated; the warning stands while documents stay unsent.
	/// </summary>
	private static void MainLoop()
	{
		m_iStatus = Status.Running;
		m_bImmediately = true;
		int iSeconds = 0;
		while (m_iStatus == Status.Running)
		{
			try
			{
				// iSeconds counts one-second sleeps. After the immediate first pass it reaches 5
				// on the fifth sleep, so checks run about every five seconds plus upload time.
				if (m_bImmediately || iSeconds >= SYNC_INTERVAL)
				{
					m_bImmediately = false;
					iSeconds = 0;
					m_aTempSyncDocuments = CFunctions.GetUnsynchedDocuments();
					if (m_aTempSyncDocuments.Count > 0 && CFunctions.IsActivated())
					{
						CFunctions.SyncMainLoop(CFunctions.SyncType.Documents, false, false, false, null, null, null);
						// The list is queried again after uploading, so the warning reflects only
						// documents still unsent.
						m_aTempSyncDocuments = CFunctions.GetUnsynchedDocuments();
					}
					m_bSyncWarning = m_aTempSyncDocuments.Count > 0;
				}
			}
			catch(System.Exception e)
			{
				// Errors are only logged. The loop keeps running and m_bSyncWarning keeps its
				// previous value.
				CDebug.Debug("CSync::MainLoop: " + e.Message);
			}
			Thread.Sleep(1000);
			iSeconds++;
		}
		m_iStatus = Status.Stopped;
	}
}
