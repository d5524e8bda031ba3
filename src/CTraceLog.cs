using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Diagnostics;

/// <summary>
/// Circular trace log.
/// </summary>
class CTraceLog
{
	// Variables.
	public static int m_iMaxLogSize = 200;
	/// <summary>
	/// Disabled by default. Until this is set, Log does nothing and reports carry an empty trace.
	/// </summary>
	public static bool m_bEnabled = false;
	private static Queue m_pQueue = new Queue();
	private static Mutex m_pMutex = new Mutex();

	/// <summary>
	/// Logs a simple message.
	/// </summary>
	/// <param name="sMessageId">Id of a message. Recommended hex string of 8 character length (i.e. "F0F0B001").</param>
	/// <param name="sMessage">Text of a message.</param>
	public static void Log(string sMessageId, string sMessage)
	{
		// Handle exceptions.
		try
		{
			// Parameters.
			if (m_bEnabled == false)
			{
				// This returns before taking the mutex, so disabled logging never locks.
				return;
			}

			// Handle synchronization.
			m_pMutex.WaitOne();

			// Create a log message.
			DateTime pNow = DateTime.Now;
			// Milliseconds are not padded, so 7 ms prints as ".7" and 70 ms as ".70".
			string sDateTime = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6}", pNow.Year, pNow.Month, pNow.Day, pNow.Hour, pNow.Minute, pNow.Second, pNow.Millisecond);
			string sThreadName = null;
			try
			{
				// A thread with no name yields an entry like "/5".
				sThreadName = Thread.CurrentThread.Name + "/" + Thread.CurrentThread.ManagedThreadId;
			}
			catch (Exception)
			{ /* Strange multithreading issue... */ }

			// Enqueue log message.
			m_pQueue.Enqueue("[" + sDateTime + "] [Thr:" + sThreadName + "] [MsgId:" + sMessageId + "] " + sMessage);

			// A circular queue.
			while (m_pQueue.Count > m_iMaxLogSize)
			{
				m_pQueue.Dequeue();
			}

			// Handle synchronization.
			m_pMutex.ReleaseMutex();
		}
		catch (Exception ex)
		{
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			// String.
			string sErrorMessage = "CTraceLog::Log: " + ex.Message + " " + ex.StackTrace;

			// Record errors.
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sErrorMessage);
		}
	}

	public static string[] GetLog()
	{
		// Handle exceptions.
		try
		{
			string[] aLog = null;

			// Handle synchronization.
			m_pMutex.WaitOne();

			// Copy queue to array.
			aLog = new string[m_pQueue.Count];
			for (int i = 0; i < aLog.Length; i++)
			{
				// Reading dequeues every entry, so each call empties the log. A second call right
				// after returns an empty array.
				aLog[i] = m_pQueue.Dequeue() as string;
			}
			
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			return aLog;
		}
		catch (Exception ex)
		{
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			// String.
			string sMessage = "CTraceLog::GetLog: " + ex.Message + " " + ex.StackTrace;

			// Record errors.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sMessage);

			return null;
		}
	}

	public static string GetLogString()
	{
		// Handle exceptions.
		try
		{
			StringBuilder pStringBuilder = new StringBuilder();

			// Copy queue to array.
			string[] aLog = GetLog();
			// If GetLog returns null, this throws and the catch returns null, so callers can get
			// null rather than text.
			for (int i = 0; i < aLog.Length; i++)
			{
				if (pStringBuilder.Length > 0)
				{
					pStringBuilder.Append("\r\n");
				}
				pStringBuilder.Append(aLog[i]);
			}

			return pStringBuilder.ToString();
		}
		catch (Exception ex)
		{
			// String.
			string sMessage = "CTraceLog::GetLogString: " + ex.Message + " " + ex.StackTrace;

			// Record errors.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sMessage);

			return null;
		}
	}
}
