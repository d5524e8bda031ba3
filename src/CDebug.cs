/*
 * Routes user messages, debug output, a debug log file and error mail through one static class.
 * Show and Question forward to whatever MessageProcessor is stored in m_pMessageProcessor and
 * catch every exception, so a failing processor never reaches the caller. Debug sends text to that
 * processor, or otherwise to System.Diagnostics and the console with a time stamp and a number
 * from GetSequence, and then calls Write when m_bDebugToFile is set. Write appends entries to the
 * file chosen by Initialize under m_pWriteMutex. SendMail passes a subject and body to
 * m_pSendMailProcessor, creating the SMTP-based CSendMailProcessor on first use from the static
 * mail fields.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Threading;
using System.Net.Mail;
using System.Security.Permissions;

using Android;
using Android.Content;

/// <summary>
/// Message display and debug log management.
/// </summary>
/// <remarks>
/// Messages are handed to the assigned display processor:
/// 
/// CDebug.m_pMessageProcessor = new <display class>
/// 
/// Without a processor, Show and Question do nothing and
/// Debug writes to System.Diagnostics and to the console.
/// </remarks>
internal class CDebug
{
    #region Message code

    /// <summary>
    /// This delegate allows to send call backs to processors.
    /// May not be used.
    /// </summary>
    public delegate void CallBack();

    /// <summary>
    /// This delegate allows processors to send event parameters.
    /// </summary>
    /// <param name="aArguments">Array of event parameters.</param>
    /// <returns></returns>
    public delegate bool ParameterizedCallBack(object[] aArguments);

    /// <summary>
    /// Local MessageProcessor interface, must be implemented in by display processors.
    /// </summary>
    public interface MessageProcessor
    {
        void Show(string sMessage, int iType, CallBack pCallBackFunction);
        void Show(string sMessage, int iType);
        void Question(string sMessage,
                      int iType,
                      bool bDefault,
                      ParameterizedCallBack pNegativeCallBackFunction,
                      ParameterizedCallBack pPositiveCallBackFunction,
                      object[] aArguments);

        void Question(string sMessage,
                      int iType,
                      bool bDefault,
                      CallBack pNegativeCallBackFunction,
                      CallBack pPositiveCallBackFunction);

        /// <summary>
        /// The blocking form returns the processor's answer directly, unlike the callback forms,
        /// which return nothing.
        /// </summary>
        bool Question(string sMessage, int iType, bool bDefault);

        void Debug(string sMessage);
    }

    /// <summary>
    /// Message type enumeration.
    /// </summary>
    public static int Error = 1;
    /// <summary>
    /// Error, Warning and Notice are mutable static ints, not constants; CDebug only passes iType
    /// through and never compares it with them.
    /// </summary>
    public static int Warning = 2;
    public static int Notice = 3;

    /// <summary>
    /// Array of message types, construction not thread safe.
    /// </summary>
    public readonly static Hashtable m_pMessages = new Hashtable();
    /// <summary>
    /// Null by default; every Show, Question and Debug call checks it, so assign it before messages
    /// are expected to appear.
    /// </summary>
    public static MessageProcessor m_pMessageProcessor;

    /// <summary>
    /// Does nothing without a processor; exceptions thrown by the processor or by the callbacks it
    /// runs synchronously are discarded.
    /// </summary>
    public static void Question(string sMessage,
                                int iType,
                                bool bDefault,
                                ParameterizedCallBack pNegativeCallBackFunction,
                                ParameterizedCallBack pPositiveCallBackFunction,
                                object[] aArguments)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Question(sMessage, iType, bDefault, pNegativeCallBackFunction, pPositiveCallBackFunction, aArguments);
            }
        }
        catch (Exception)
        {
        }
    }

    public static void Question(string sMessage,
                                int iType,
                                bool bDefault,
                                CallBack pNegativeCallBackFunction,
                                CallBack pPositiveCallBackFunction)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Question(sMessage, iType, bDefault, pNegativeCallBackFunction, pPositiveCallBackFunction);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns false when no processor is set or the processor throws, whatever bDefault says, so
    /// callers cannot tell a refusal from a failure.
    /// </summary>
    public static bool Question(string sMessage, int iType, bool bDefault)
    {
        bool bReturn = false;
        try
        {
            if (m_pMessageProcessor != null)
            {
                bReturn = m_pMessageProcessor.Question(sMessage, iType, bDefault);
            }
        }
        catch (Exception)
        {
            bReturn = false;
        }
        return bReturn;
    }

    /// <summary>
    /// Same null check and exception handling as Question; the callback is handed to the processor
    /// unchanged.
    /// </summary>
    public static void Show(string sMessage, int iType, CallBack pCallBackFunction)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Show(sMessage, iType, pCallBackFunction);
            }
        }
        catch (Exception)
        {
        }
    }

    public static void Show(string sMessage, int iType)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Show(sMessage, iType);
            }
        }
        catch (Exception)
        {
        }
    }

    #endregion

    #region Debug log to file

    /// <summary>
    /// Created by Initialize, not at type load, and held while one entry is appended so entries
    /// from different threads don't interleave.
    /// </summary>
    public static Mutex m_pWriteMutex;
    /// <summary>
    /// Created when the type loads, so GetSequence works even if Initialize was never called.
    /// </summary>
    public static Mutex m_pSequenceMutex = new Mutex();
    public static bool m_bInitialized = false;
    public static string m_sFile = null;
    /// <summary>
    /// When not null, appended in square brackets to each file entry header and to each mail body
    /// header.
    /// </summary>
    public static string m_sAdditionals;
    public static int m_iSequence = 0;

    /// <summary>
    /// A null or empty path falls back to debug.txt in the Personal special folder. Calling it
    /// again switches files but keeps the existing write mutex.
    /// </summary>
    public static void Initialize(string sDebugFile)
    {
        if (sDebugFile == null || sDebugFile.Equals(""))
        {
            m_sFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) +
                        "/debug.txt";
        }
        else
        {
            m_sFile = sDebugFile;
        }

        if (m_pWriteMutex == null)
        {
            m_pWriteMutex = new Mutex();
        }

        m_bInitialized = true;
    }

    /// <summary>
    /// Each call opens the file in append mode with FileShare.None, writes one entry and closes it,
    /// so no handle stays open between entries. An entry is a dash line, a header line and the
    /// message, each ending in CRLF.
    /// </summary>
    public static void Write(string sMessage)
    {
        try
        {
            // Lazily runs Initialize(null), so writing works without explicit setup.
            if (!m_bInitialized || m_sFile == null || m_sFile.Equals("") || m_pWriteMutex == null)
            {
                Initialize(null);
            }

            if (m_pWriteMutex != null)
            {
                m_pWriteMutex.WaitOne();
            }
            else
            {
                Break();
            }

            DateTime pNow;
            if (m_sFile == null || m_sFile.Equals(""))
            {
                pNow = DateTime.Now;
                System.Diagnostics.Debug.WriteLine(string.Format("[{0:00}:{1:00}:{2:00}.{3:0000}/{4}] {5}",
                                                                 pNow.Hour, pNow.Minute, pNow.Second, pNow.Millisecond,
                                                                 GetSequence(), "CDebug::Write: File is not set."));
                return;
            }

            pNow = DateTime.Now;
            FileStream pStream = new FileStream(m_sFile, FileMode.Append, FileAccess.Write, FileShare.None);
            TextWriter pWriter = new StreamWriter(pStream, Encoding.UTF8);
            pWriter.Write("---------------------------------------------------------------------------------------------------\r\n");
            // Milliseconds are padded to four digits: 9:05:03 plus 42 ms prints as 09:05:03.0042
            // after the date.
            pWriter.Write(string.Format("[System: {0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:0000}]",
                                        pNow.Year, pNow.Month, pNow.Day,
                                        pNow.Hour, pNow.Minute, pNow.Second, pNow.Millisecond));

            if (m_sAdditionals != null)
                pWriter.Write(" [" + m_sAdditionals + "]");

            pWriter.Write("\r\n");
            pWriter.Write(sMessage + "\r\n");
            pWriter.Close();
            pStream.Close();

            if (m_pWriteMutex != null)
            {
                m_pWriteMutex.ReleaseMutex();
            }
        }
        catch (Exception e)
        {
            // Failures such as a locked or unreachable file land here: the mutex taken above is
            // released and the error goes to System.Diagnostics only, so Write never throws to its
            // caller.
            if (m_pWriteMutex != null)
            {
                m_pWriteMutex.ReleaseMutex();
            }

            DateTime pNow = DateTime.Now;
            System.Diagnostics.Debug.WriteLine(string.Format("[{0:00}:{1:00}:{2:00}.{3:0000}/{4}] {5}",
                                                             pNow.Hour, pNow.Minute, pNow.Second, pNow.Millisecond,
                                                             GetSequence(),
                                                             "CDebug::Write: Unable to write debug file. " + " [" + e.Message + "]"));
        }
    }

    /// <summary>
    /// The processor and the console path are exclusive, but the file copy is written in both cases
    /// when m_bDebugToFile is true.
    /// </summary>
    public static void Debug(string sMessage)
    {
        try
        {
            if (m_pMessageProcessor != null)
            {
                m_pMessageProcessor.Debug(sMessage);
            }
            else
            {
                DateTime pNow = DateTime.Now;
                // Each of these two lines calls GetSequence separately, so the Diagnostics and
                // console copies of one message carry consecutive numbers, e.g. 4 and 5.
                System.Diagnostics.Debug.WriteLine(string.Format("[{0:00}:{1:00}:{2:00}.{3:0000}/{4}] {5}",
                                                                 pNow.Hour, pNow.Minute, pNow.Second, pNow.Millisecond,
                                                                 GetSequence(), sMessage));

                pNow = DateTime.Now;
                Console.WriteLine(string.Format("[{0:00}:{1:00}:{2:00}.{3:0000}/{4}] {5}",
                                                pNow.Hour, pNow.Minute, pNow.Second, pNow.Millisecond,
                                                GetSequence(), sMessage));
            }

            if (m_bDebugToFile)
            {
                Write(sMessage);
            }
        }
        catch (Exception)
        {
        }
    }

    public static void Break()
    {
    }

    /// <summary>
    /// Returns the value before incrementing, so the first call returns 0; the mutex keeps two
    /// threads from getting the same number.
    /// </summary>
    public static int GetSequence()
    {
        int iSequence;
        m_pSequenceMutex.WaitOne();
        iSequence = m_iSequence;
        m_iSequence++;
        m_pSequenceMutex.ReleaseMutex();
        return iSequence;
    }
    #endregion

    #region Email fatal errors to a support address.

    /// <summary>
    /// Implementations return true when the mail was handed off; SendMail below reports that result
    /// unchanged.
    /// </summary>
    public interface SendMailProcessor
    {
        bool SendMail(string sSubject, string sMessage);
    }

    public static string m_sMailServer;
    /// <summary>
    /// Boxed so that null means unset; CSendMailProcessor stores 25 here on first send and unboxes
    /// it with (int), so any other boxed type makes that send fail.
    /// </summary>
    public static ValueType m_iMailPort;
    public static string m_sMailUsername;
    public static string m_sMailPassword;
    public static string m_sMailDomain;
    public static string m_sMailFrom;
    public static string m_sMailTo;
    /// <summary>
    /// Read only by Debug, which copies every debug message to the file through Write while this is
    /// true.
    /// </summary>
    public static bool m_bDebugToFile;
    public static SendMailProcessor m_pSendMailProcessor;

    /// <summary>
    /// Creates the default processor on first call. Any exception is logged through Debug and
    /// reported as false, so it never propagates.
    /// </summary>
    public static bool SendMail(string sSubject, string sMessage)
    {
        bool bReturn;
        try
        {
            if (m_pSendMailProcessor == null)
            {
                m_pSendMailProcessor = new CSendMailProcessor();
            }

            bReturn = m_pSendMailProcessor.SendMail(sSubject, sMessage);
        }
        catch (Exception e)
        {
            Debug("CDebug::SendMail: " + e.ToString());
            bReturn = false;
        }
        return bReturn;
    }

    // Derived class to an environment that has the proper
    // store the application configuration.
    public class CSendMailProcessor : CDebug.SendMailProcessor
    {
        /// <summary>
        /// Returns false without contacting anyone unless server, sender and recipient are all
        /// non-empty. Credentials are attached only with a non-empty user name, using the
        /// three-argument form when a domain is also set. Send errors are logged via Debug and
        /// return false.
        /// </summary>
        public virtual bool SendMail(string sSubject, string sMessage)
        {
            bool bReturn;
            try
            {
                if (m_sMailServer == null || m_sMailServer.Equals("") ||
                    m_sMailFrom == null || m_sMailFrom.Equals("") ||
                    m_sMailTo == null || m_sMailTo.Equals(""))
                {
                    return false;
                }

                if (m_iMailPort == null)
                    m_iMailPort = 25;

                SmtpClient pClient = new SmtpClient(m_sMailServer, (int)m_iMailPort);

                if (!(m_sMailUsername == null) && !(m_sMailUsername.Equals("")))
                {
                    if (!(m_sMailDomain == null) && !(m_sMailDomain.Equals("")))
                    {
                        pClient.Credentials = new System.Net.NetworkCredential(m_sMailUsername, m_sMailPassword, m_sMailDomain);
                    }
                    else
                    {
                        pClient.Credentials = new System.Net.NetworkCredential(m_sMailUsername, m_sMailPassword);
                    }
                }

                StringBuilder pBuilder = new StringBuilder();
                // DateTime.Now.ToString() follows the current culture, unlike the fixed layout
                // used by Write.
                pBuilder.Append("[System: " + DateTime.Now.ToString() + "]");

                if (m_sAdditionals != null)
                    pBuilder.Append(" [" + m_sAdditionals + "]");

                pBuilder.Append("\r\n");
                pBuilder.Append(sMessage);

                pClient.Send(m_sMailFrom, m_sMailTo, sSubject, pBuilder.ToString());

                bReturn = true;
            }
            catch (Exception e)
            {
                Debug("CSendMailProcessor.SendMail: " + e.ToString());
                bReturn = false;
                
            }
            return bReturn;
        }
    }

	#endregion
} // END Class CDebug
