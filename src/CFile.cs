/*
 * Wraps common System.IO file operations so that they run one at a time under a shared Mutex,
 * which Initialize can replace for all later calls. Most operations write a CTraceLog entry, take
 * the mutex, make the System.IO call and release the mutex. Move, Copy, Delete and Create then
 * poll every 50 ms, for up to 10 seconds, until the file system shows the expected result.
 * WriteAllBytes also waits for the expected length and then reads the file back to compare it byte
 * by byte. On failure a method releases the mutex, sends a combined report to CDebug's Debug,
 * Write and SendMail, and rethrows. ValidFilename is a separate check that takes no mutex.
 */
using System;
using System.IO;
using System.Threading;

internal class CFile
{
  /// <summary>
  /// Every file operation here waits on and releases this mutex, WriteAllText through
  /// WriteAllBytes. It starts as an unnamed mutex until Initialize replaces it.
  /// </summary>
  private static Mutex m_pMutex = new Mutex();
  /// <summary>
  /// Set by ValidFilename only when it rejects a character. A name that passes, or a null or empty
  /// name, leaves the old value in place.
  /// </summary>
  public static char m_cLastInvalidChar;

  public static void Initialize(Mutex pMutex)
  {
    CFile.m_pMutex = pMutex;
  }

  public static void Move(string sSourceFile, string sTargetfile)
  {
    string str;
    try
    {
      CTraceLog.Log("5739A806", "CFile::Move: [" + sSourceFile + "] to [" + sTargetfile + "]");
      CFile.m_pMutex.WaitOne();
      System.IO.File.Move(sSourceFile, sTargetfile);
      CStopwatch pStopwatch = new CStopwatch();
      pStopwatch.Start();
      // Waits until the target exists and the source is gone. A timeout after more than 10000 ms
      // throws into the catch below, which reports it like any I/O error.
      while (!System.IO.File.Exists(sTargetfile) || System.IO.File.Exists(sSourceFile))
      {
        if (pStopwatch.ElapsedMilliseconds > 10000L)
          throw new Exception("Timeout moving file.");
        Thread.Sleep(50);
      }
      CFile.m_pMutex.ReleaseMutex();
    }
    catch (Exception ex)
    {
      // The mutex is released before the report is built and mailed, so other callers are not held
      // up while the report goes out.
      CFile.m_pMutex.ReleaseMutex();
      // ex.StackTrace shows where the operation failed. Environment.StackTrace shows the call
      // chain that reached this catch, and the trace log sits between them.
      str = "CFile::Move: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  public static void Copy(string sSourceFile, string sTargetfile, bool bOverwrite)
  {
    string str;
    try
    {
      CTraceLog.Log("5757F552", "CFile::Copy: [" + sSourceFile + "] to [" + sTargetfile + "]");
      CFile.m_pMutex.WaitOne();
      System.IO.File.Copy(sSourceFile, sTargetfile, bOverwrite);
      CStopwatch pStopwatch = new CStopwatch();
      pStopwatch.Start();
      // Only the target's appearance is awaited, because a copy leaves the source in place.
      while (!System.IO.File.Exists(sTargetfile))
      {
        if (pStopwatch.ElapsedMilliseconds > 10000L)
          throw new Exception("Timeout copying file.");
        Thread.Sleep(50);
      }
      CFile.m_pMutex.ReleaseMutex();
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      str = "CFile::Copy: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  public static void Delete(string sFile)
  {
    string str;
    try
    {
      CTraceLog.Log("5739A80B", "CFile::Delete: [" + sFile + "]");
      CFile.m_pMutex.WaitOne();
      System.IO.File.Delete(sFile);
      CStopwatch pStopwatch = new CStopwatch();
      pStopwatch.Start();
      // Polls until the file is no longer reported, since the delete call can return before the
      // entry disappears.
      while (System.IO.File.Exists(sFile))
      {
        if (pStopwatch.ElapsedMilliseconds > 10000L)
          throw new Exception("Timeout deleting file.");
        Thread.Sleep(50);
      }
      CFile.m_pMutex.ReleaseMutex();
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      str = "CFile::Delete: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  /// <summary>
  /// Unlike the other operations, this writes no trace log entry.
  /// </summary>
  public static bool Exists(string sFile)
  {
    try
    {
      bool bExists = false;
      CFile.m_pMutex.WaitOne();
      bExists = System.IO.File.Exists(sFile);
      CFile.m_pMutex.ReleaseMutex();
      return bExists;
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      string str = "CFile::Exists: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  public static byte[] ReadAllBytes(string sFile)
  {
    string str;
    try
    {
      CTraceLog.Log("5739A80F", "CFile::ReadAllBytes: [" + sFile + "]");
      byte[] aBytes = null;
      CFile.m_pMutex.WaitOne();
      aBytes = System.IO.File.ReadAllBytes(sFile);
      CFile.m_pMutex.ReleaseMutex();
      return aBytes;
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      str = "CFile::ReadAllBytes: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  public static string ReadAllText(string sFile)
  {
    string str;
    try
    {
      CTraceLog.Log("5739A813", "CFile::ReadAllText: [" + sFile + "]");
      string sText = null;
      CFile.m_pMutex.WaitOne();
      sText = System.IO.File.ReadAllText(sFile);
      CFile.m_pMutex.ReleaseMutex();
      return sText;
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      str = "CFile::ReadAllText: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  public static void WriteAllText(string sFile, string sText, System.Text.Encoding pEncoding)
  {
    string str;
    try
    {
      CTraceLog.Log("5739A81B", "CFile::WriteAllText: [" + sFile + "]");
      // The whole string is encoded at once, and WriteAllBytes takes the mutex itself. A failure
      // there is reported once inside WriteAllBytes and once more by this catch.
      CFile.WriteAllBytes(sFile, pEncoding.GetBytes(sText));
    }
    catch (Exception ex)
    {
      str = "CFile::WriteAllText: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  public static void WriteAllBytes(string sFile, byte[] aBytes)
  {
    FileStream pFileStream = null;
    try
    {
      CTraceLog.Log("5739A817", "CFile::WriteAllBytes: [" + sFile + "]");
      CFile.m_pMutex.WaitOne();
      // FileMode.Create truncates an existing file. FileShare.None keeps other opens out while the
      // bytes are written.
      pFileStream = new FileStream(sFile, FileMode.Create, FileAccess.Write, FileShare.None);
      pFileStream.Write(aBytes, 0, aBytes.Length);
      pFileStream.Flush();
      pFileStream.Close();
      // The file is reopened for append and closed without writing, so its length stays the same.
      pFileStream = new FileStream(sFile, FileMode.Append, FileAccess.Write, FileShare.None);
      pFileStream.Close();
      CStopwatch pStopwatch = new CStopwatch();
      pStopwatch.Start();
      // Leaves the loop once FileInfo reports exactly aBytes.Length. For example, after writing
      // 3000 bytes it waits for Length == 3000, and throws after 10000 ms if that never happens.
      while (true)
      {
        FileInfo pFileInfo = new FileInfo(sFile);
        if (pFileInfo.Exists && pFileInfo.Length == aBytes.Length)
        {
          pStopwatch.Stop();
          break;
        }
        if (pStopwatch.ElapsedMilliseconds > 10000L)
        {
          pStopwatch.Stop();
          throw new Exception("Timeout writing bytes to file.");
        }
        Thread.Sleep(50);
      }
      // Reads the file back in 1024-byte chunks and checks each byte against aBytes. iPosition
      // counts the bytes matched so far. For 3000 bytes the reads return 1024, 1024 and 952 bytes,
      // and then 0, which ends the loop.
      pFileStream = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.None);
      byte[] aBuffer = new byte[1024];
      int iPosition = 0;
      while (true)
      {
        int iRead = pFileStream.Read(aBuffer, 0, aBuffer.Length);
        if (iRead == 0)
          break;
        for (int i = 0; i < iRead; ++i)
        {
          // The file holds more bytes than were written.
          if (iPosition > aBytes.Length - 1)
            throw new Exception("Got error when checking, if file has been written successfully: Too many bytes.");
          if (aBuffer[i] != aBytes[iPosition])
            throw new Exception("Got error when checking, if file has been written successfully: Incorrect bytes.");
          ++iPosition;
        }
      }
      // The read-back ended early, so the file is shorter than aBytes.
      if (iPosition != aBytes.Length)
        throw new Exception("Got error when checking, if file has been written successfully: Missing bytes.");
      pFileStream.Close();
      CFile.m_pMutex.ReleaseMutex();
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      // pFileStream may refer to the read-back stream or to one already closed. Errors from Close
      // are ignored so that the original exception is the one reported.
      if (pFileStream != null)
      {
        try
        {
          pFileStream.Close();
        }
        catch (Exception)
        {
        }
      }
      string str = "CFile::WriteAllBytes: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  /// <summary>
  /// Returns an open stream that the caller must close. The mutex is released before returning, so
  /// writes through the stream happen outside it.
  /// </summary>
  public static FileStream Create(string sFile)
  {
    string str;
    try
    {
      CTraceLog.Log("5739A81E", "CFile::Create: [" + sFile + "]");
      CFile.m_pMutex.WaitOne();
      FileStream pFileStream = System.IO.File.Create(sFile);
      CStopwatch pStopwatch = new CStopwatch();
      pStopwatch.Start();
      // Polls until the new file is reported, with the same 50 ms interval and 10000 ms limit as
      // the other operations.
      while (!System.IO.File.Exists(sFile))
      {
        if (pStopwatch.ElapsedMilliseconds > 10000L)
          throw new Exception("Timeout creating file.");
        Thread.Sleep(50);
      }
      CFile.m_pMutex.ReleaseMutex();
      return pFileStream;
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      str = "CFile::Create: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  /// <summary>
  /// The mutex covers only the opening of the file. Reads and writes on the returned stream happen
  /// outside it, and the caller must close the stream.
  /// </summary>
  public static FileStream Open(string sFile, FileMode iFileMode, FileAccess iFileAccess, FileShare iFileShare)
  {
    string str;
    try
    {
      CTraceLog.Log("57580136", "CFile::Open: [" + sFile + "]");
      CFile.m_pMutex.WaitOne();
      FileStream stream = System.IO.File.Open(sFile, iFileMode, iFileAccess, iFileShare);
      CFile.m_pMutex.ReleaseMutex();
      return stream;
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      str = "CFile::Open: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  /// <summary>
  /// File.Open with only a mode opens the file for read and write access with no sharing.
  /// </summary>
  public static FileStream Open(string sFile, FileMode iFileMode)
  {
    string str;
    try
    {
      CTraceLog.Log("5739A822", "CFile::Open: [" + sFile + "]");
      CFile.m_pMutex.WaitOne();
      FileStream stream = System.IO.File.Open(sFile, iFileMode);
      CFile.m_pMutex.ReleaseMutex();
      return stream;
    }
    catch (Exception ex)
    {
      CFile.m_pMutex.ReleaseMutex();
      str = "CFile::Open: " + ex.Message + " " + ex.StackTrace + "\r\n\r\nTRACE LOG:\r\n" + CTraceLog.GetLogString() + "\r\n\r\nSTACK TRACE:\r\n" + Environment.StackTrace;
      CDebug.Debug(str);
      CDebug.Write(str);
      CDebug.SendMail("Debug report", str);
      throw ex;
    }
  }

  /// <summary>
  /// Returns false for a null or empty name without touching m_cLastInvalidChar. Otherwise the scan
  /// stops at the first listed character and records it. For example, "a+b:c" records '+'. Only the
  /// listed characters are checked, not length or control characters.
  /// </summary>
  public static bool ValidFilename(string sFilename)
  {
    if (sFilename == null || sFilename.Equals(""))
      return false;
    for (int index = 0; index < sFilename.Length; ++index)
    {
      char ch = sFilename[index];
      if (ch == '/' || ch == '?' || ch == '<' || ch == '>' || ch == '\\' || ch == ':' || ch == '*' || ch == '|' || ch == '"' || ch == '^' || ch == '%' || ch == '+')
      {
        CFile.m_cLastInvalidChar = ch;
        return false;
      }
    }
    return true;
  }
}
