using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;


/// <summary>
/// Handles CProgram.IO synchronization problems.
/// </summary>
class CDirectory
{
	// Variables.
	static Mutex m_pMutex = new Mutex();

	public static void Initialize(Mutex pMutex)
	{
		// Replaces the lock used by every operation here. Call this before any of them so all
		// callers share one mutex.
		CDirectory.m_pMutex = pMutex;
	}

	/// <summary>
	/// Collapses double slashes and optionally removes the ending slashes.
	/// </summary>
	public static string ReplaceSlashes(string sDirectory, bool bRemoveEndingSlash)
	{
		if (sDirectory == null)
		{
			return null;
		}
		// Replace
		sDirectory = sDirectory.Replace("//", "/");

		// Remove the ending slash.
		if (bRemoveEndingSlash && sDirectory.Length > 1)
		{
			while (sDirectory.EndsWith("/") == true)
			{
				sDirectory = sDirectory.Remove(sDirectory.Length - 1, 1);
			}
		}

		return sDirectory;
	}

	public static bool Exists(string sDirectory)
	{
		// Handle exceptions.
		try
		{
			// Remove the ending slash.
			sDirectory = ReplaceSlashes(sDirectory, true);

			// Handle synchronization.
			m_pMutex.WaitOne();

			// bool Exists(string path)
			bool bExists = System.IO.Directory.Exists(sDirectory);

			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			return bExists;
		}
		catch (Exception ex)
		{
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			// Building the report reads the trace log, which empties it, so later reports hold
			// only newer entries.
			string sMessage = "CDirectory::Exists: " + ex.Message + " " + ex.StackTrace
				+ "\r\n\r\n" + "TRACE LOG:\r\n" + CTraceLog.GetLogString()
				+ "\r\n\r\n" + "STACK TRACE:\r\n" + Environment.StackTrace;

			// Record errors.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sMessage);
			// Forward the exception.
			throw ex;
		}
	}

	// DirectoryInfo CreateDirectory(string path)
	public static System.IO.DirectoryInfo CreateDirectory(string sDirectory)
	{
		// Handle exceptions.
		try
		{
			// Logged before the operation, so an error report built from the trace log includes
			// this call.
			CTraceLog.Log("5739A7E4", "CDirectory::CreateDirectory: [" + sDirectory + "]");

			// Remove the ending slash.
			sDirectory = ReplaceSlashes(sDirectory, true);

			// Handle synchronization.
			m_pMutex.WaitOne();

			// DirectoryInfo CreateDirectory(string path)
			System.IO.DirectoryInfo pDirectoryInfo = System.IO.Directory.CreateDirectory(sDirectory);

			// Waiting for creation
			Stopwatch pSW = new Stopwatch();
			pSW.Start();
			// The call can return before the folder is visible. This polls every 50 ms for up to
			// 10 s while still holding the mutex, so other folder operations wait too.
			while (System.IO.Directory.Exists(sDirectory) == false)
			{
				// Detect timeout.
				if (pSW.ElapsedMilliseconds > 10000)
				{
					throw new Exception("Timeout creating directory.");
				}

				// Slow down the process.
				Thread.Sleep(50);
			}
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			return pDirectoryInfo;
		}
		catch (Exception ex)
		{
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			string sMessage = "CDirectory::CreateDirectory: " + ex.Message + " " + ex.StackTrace
				+ "\r\n\r\n" + "TRACE LOG:\r\n" + CTraceLog.GetLogString()
				+ "\r\n\r\n" + "STACK TRACE:\r\n" + Environment.StackTrace;

			// Record errors.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sMessage);
			// Forward the exception.
			throw ex;
		}
	}

	// string[] GetDirectories(string path)
	public static string[] GetDirectories(string sDirectory)
	{
		// Handle exceptions.
		try
		{
			// Remove the ending slash.
			sDirectory = ReplaceSlashes(sDirectory, true);

			// Handle synchronization.
			m_pMutex.WaitOne();

			// string[] GetDirectories(string path)
			string[] aDirectories = System.IO.Directory.GetDirectories(sDirectory);

			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			return aDirectories;
		}
		catch (Exception ex)
		{
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			string sMessage = "CDirectory::GetDirectories: " + ex.Message + " " + ex.StackTrace
				+ "\r\n\r\n" + "TRACE LOG:\r\n" + CTraceLog.GetLogString()
				+ "\r\n\r\n" + "STACK TRACE:\r\n" + Environment.StackTrace;

			// Record errors.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sMessage);
			// Forward the exception.
			throw ex;
		}
	}

	// string[] GetFiles(string path, string searchPattern)
	public static string[] GetFiles(string sDirectory, string sSearchPattern)
	{
		// Handle exceptions.
		try
		{
			// Handle synchronization.
			m_pMutex.WaitOne();

			// string[] GetFiles(string path, string searchPattern)
			string[] aFiles = System.IO.Directory.GetFiles(sDirectory, sSearchPattern);

			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			return aFiles;
		}
		catch (Exception ex)
		{
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			string sMessage = "CDirectory::GetFiles: " + ex.Message + " " + ex.StackTrace
				+ "\r\n\r\n" + "TRACE LOG:\r\n" + CTraceLog.GetLogString()
				+ "\r\n\r\n" + "STACK TRACE:\r\n" + Environment.StackTrace;

			// Record errors.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sMessage);
			// Forward the exception.
			throw ex;
		}
	}

	// string[] GetFiles(string path)
	public static string[] GetFiles(string sDirectory)
	{
		// Handle exceptions.
		try
		{
			// Handle synchronization.
			m_pMutex.WaitOne();

			// string[] GetFiles(string path)
			string[] aFiles = System.IO.Directory.GetFiles(sDirectory);

			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			return aFiles;
		}
		catch (Exception ex)
		{
			// Handle synchronization.
			m_pMutex.ReleaseMutex();

			string sMessage = "CDirectory::GetFiles: " + ex.Message + " " + ex.StackTrace
				+ "\r\n\r\n" + "TRACE LOG:\r\n" + CTraceLog.GetLogString()
				+ "\r\n\r\n" + "STACK TRACE:\r\n" + Environment.StackTrace;

			// Record errors.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sMessage);
			// Forward the exception.
			throw ex;
		}
	}

	public static void Delete(string sDirectory, bool bRecursive, bool bSendErrorMail)
	{
		// Handle exceptions.
		try
		{
			CTraceLog.Log("5739A7EE", "CDirectory::Delete: [" + sDirectory + "]");

			// Remove the ending slash.
			sDirectory = ReplaceSlashes(sDirectory, true);

			// Handle synchronization.
			//  - wait
			m_pMutex.WaitOne();

			// void Delete(string path, bool recursive)
			System.IO.Directory.Delete(sDirectory, bRecursive);

			// Delete.
			//  - wait
			Stopwatch pSW = new Stopwatch();
			pSW.Start();
			// Waits until the folder is gone, with the same 50 ms poll, 10 s limit and mutex held.
			while (System.IO.Directory.Exists(sDirectory) == true)
			{
				// Detect timeout.
				if (pSW.ElapsedMilliseconds > 10000)
				{
					throw new Exception("Timeout deleting directory.");
				}

				// Slow down the process.
				Thread.Sleep(50);
			}

			//  - release
			m_pMutex.ReleaseMutex();
		}
		catch (Exception ex)
		{
			// Whatever happens, release the mutex.
			m_pMutex.ReleaseMutex();

			// The mail report is optional, but the exception is always rethrown.
			if (bSendErrorMail)
			{
				// String.
				string sMessage = "CDirectory::Delete: " + ex.Message + " " + ex.StackTrace
					+ "\r\n\r\n" + "TRACE LOG:\r\n" + CTraceLog.GetLogString()
					+ "\r\n\r\n" + "STACK TRACE:\r\n" + Environment.StackTrace;

				// Record errors.
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				// Send debug debug e-mail report.
				CDebug.SendMail("Debug report", sMessage);
			}

			// Forward the exception.
			throw ex;
		}
	}

	public static void Delete(string sDirectory)
	{
	    // The delete is non-recursive and sends mail on error, so a folder that still has contents
	    // causes an error report.
	    Delete(sDirectory, false, true);
	}

	public static void Move(string sSource, string sDestination)
	{
		// Handle exceptions.
		try
		{
			// The paths are used as given, without slash normalization.
			CTraceLog.Log("5739A7F1", "CDirectory::Move: [" + sSource + "] -> [" + sDestination + "]");

			// Handle synchronization.
			//  - wait
			m_pMutex.WaitOne();

			// void Move(string sourceDirName, string destDirName)
			System.IO.Directory.Move(sSource, sDestination);

			// Move.
			//  - wait
			Stopwatch pSW = new Stopwatch();
			pSW.Start();
			// The move is done only once the destination exists and the source is gone. Both are
			// checked because either one alone could be seen mid-operation.
			while ((System.IO.Directory.Exists(sDestination) == false) || (System.IO.Directory.Exists(sSource) == true))
			{
				// Detect timeout.
				if (pSW.ElapsedMilliseconds > 10000)
				{
					throw new Exception("Timeout moving directory.");
				}

				// Slow down the process.
				Thread.Sleep(50);
			}

			//  - release
			m_pMutex.ReleaseMutex();
		}
		catch (Exception ex)
		{
			// Whatever happens, release the mutex.
			m_pMutex.ReleaseMutex();

			// String.
			string sMessage = "CDirectory::Move: " + ex.Message + " " + ex.StackTrace
				+ "\r\n\r\n" + "TRACE LOG:\r\n" + CTraceLog.GetLogString()
				+ "\r\n\r\n" + "STACK TRACE:\r\n" + Environment.StackTrace;

			// Record errors.
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			// Send debug debug e-mail report.
			CDebug.SendMail("Debug report", sMessage);
			// Forward the exception.
			throw ex;
		}
	}
}
