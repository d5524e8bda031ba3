/*
 * Sends print jobs to receipt and label printers over Bluetooth, TCP or USB on Android, after
 * turning a marked-up text template into raw printer bytes. The text overload of Print runs a
 * fixed pipeline: it expands embedded label blocks, applies the translation table, strips leftover
 * tags, encodes the text as UTF-8 and turns brace-wrapped decimal numbers into single bytes. Each
 * copy then goes to the byte overload, which picks the transport from the prefix of m_sTitle. The
 * translation table is shared state, and its "<status>" entry doubles as the status request sent
 * around each job. The Bluetooth socket is shared across calls and guarded by a mutex, so it can
 * be opened ahead of time on another thread and closed by Die. Most public methods catch every
 * exception, report it through CDebug and return false or null, leaving a message in m_sLastError
 * for the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Android.Bluetooth;
using System.Runtime.InteropServices;
using Android.Hardware.Usb;
using Android.App;
using System.Diagnostics;
using Java.Interop;

class CHtmlPrinter : IDisposable
{
	#region Types
    /// <summary>
    /// Record stored per key and name by AddVariable and read back by GetVariable; the constructor
    /// only creates the empty m_pValues table.
    /// </summary>
    public class TVariable
    {
        public string m_sInputType;
        public string m_sOutputType;
		public bool m_bFactor;

		public Hashtable m_pValues;

		public TVariable()
		{
			m_pValues = new Hashtable();
		}

        public class TValue
        {
            public string m_sValue;
            public string m_sTranslatedValue;
            public string m_sPreviewValue;
            public string m_sDescription;
        }
    }

    public enum HtmlPrintMethod
    {
        Print = 1,
        ExecWB = 2,
        ExecWBTemplate = 3
    }
	#endregion

	#region Properties

	public static int			PRINTERS_WAITTIME			= 2000;
    public static int			PRINTERS_PDFWAITTIME		= 30000;

	/// <summary>
	/// Two-level table: the outer key is the lowercased variable key and its value is a Hashtable
	/// from name to TVariable. Names in the inner table keep their case.
	/// </summary>
	public readonly Hashtable				m_pVariables				= new Hashtable();
	public HtmlPrinterType	m_iType						= 0;
	public string				m_sFilename					= null;
	public string				m_sType						= null;
	public string				m_sTitle					= null;
	public string				m_sDescription				= null;
	public string				m_sAddress					= null;
    /// <summary>
    /// Static, so every instance shares one temporary file path; only the Browser branch of the
    /// text Print reads it.
    /// </summary>
    public static string        m_sTemporaryPrintFile       = null;
	public bool					m_bUseReflection			= false;
	public bool					m_bSecureConnection			= false;
	public int					m_iConnectionTimeout		= 0;
	public int					m_iWriteTimeout				= 0;
	public string				m_sLastError				= null;
	public bool					m_bPDFCreator				= false;
	public int					m_iPDFCreatorVersion		= 0;
	public string				m_sTringCommandsFolder		= null;
	public string				m_sTringJIB					= null;
	public string				m_sTringPIB					= null;
	public bool					m_bSimulator				= false;
	public System.Random        m_pRandom                   = null;
	public int					m_iDpi						= 0;
	public bool					m_bLog						= false;
	public string               m_sLogsFolder               = null;
	public int					m_iRawWidth					= 0;
	public XmlElement			m_pXmlPrinter				= null;
	public HtmlPrintMethod		m_iHtmlPrintMethod			= 0;
	public string				m_sExecWBPrintTemplate		= null;
	/// <summary>
	/// Maps literal substrings to their replacement text. ReplaceTranslations and TranslateToString
	/// apply it to whole documents, and Print also reads its "&lt;status&gt;" value as the request
	/// bytes that ask the printer for a status reply.
	/// </summary>
	public Hashtable			m_pTranslations				= null;
	/// <summary>
	/// Serialises ConnectBluetooth and DisconnectBluetooth. m_bBluetoothConnecting tells callers a
	/// connect is running, and m_bBluetoothDisconnectPending asks that connect to stop at its next
	/// retry.
	/// </summary>
	public Mutex				m_pBluetoothMutex			= null;
	public bool					m_bBluetoothConnecting		= false;
	public bool					m_bBluetoothDisconnectPending = false;
	/// <summary>
	/// Open Bluetooth connection reused by the next Print; null means not connected. Print sets it
	/// back to null after every job, so it is only non-null between a ConnectBluetooth call and the
	/// next print or disconnect.
	/// </summary>
	public BluetoothSocket		m_pBluetoothSocket			= null;

	#endregion

	#region Public functions

	/// <summary>
	/// Sets the defaults the rest of the class depends on. The mutex and translation table must
	/// exist before any connect, disconnect or print call, and the 30000 ms connection timeout is
	/// the total retry budget that ConnectBluetooth spends before it gives up.
	/// </summary>
	public CHtmlPrinter(HtmlPrinterType iType, string sTitle)
	{
		try
		{
			m_iType						= iType;
			m_sTitle					= sTitle;
			m_iConnectionTimeout		= 30000;
			m_bUseReflection			= false;
			m_bSecureConnection			= false;
			m_iWriteTimeout				= 5000;
			m_iHtmlPrintMethod			= HtmlPrintMethod.Print;
            m_pBluetoothMutex			= new Mutex();
            m_pRandom                   = new System.Random();
			m_iPDFCreatorVersion        = 1;
			m_pTranslations				= new Hashtable();
			m_iDpi						= 203;
		}
        catch (Exception pException)
		{
			string sMessage = pException.Message + "(";
			sMessage += pException.StackTrace;
			sMessage += ")";
			sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// Empties the translation table, including any "&lt;status&gt;" entry, so later prints skip
	/// the status handshake until one is added again.
	/// </summary>
	public void
	ClearTranslations()
	{
		try
		{
			m_pTranslations.Clear();
		}
        catch (Exception pException)
		{
			string sMessage = pException.Message + "(";
			sMessage += pException.StackTrace;
			sMessage += ")";
			sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	/// <summary>
	/// A null key is ignored. Adding a key that already exists appends to its text instead of
	/// replacing it: adding "X" and then "Y" under the same key stores "XY", so callers that want
	/// to replace must clear the table first.
	/// </summary>
	public void
	AddTranslation(string sKey, string sTranslation)
	{
		try
		{
			if (sKey == null) return;
			if (m_pTranslations.ContainsKey(sKey))
			{
				m_pTranslations[sKey] =  (m_pTranslations[sKey] as string) + sTranslation;
			}
			else
			{
				m_pTranslations[sKey] = sTranslation;
			}
		}
        catch (Exception pException)
		{
			string sMessage = pException.Message + "(";
			sMessage += pException.StackTrace;
			sMessage += ")";
			sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

    /// <summary>
    /// The key is lowercased unless it is null or empty. A null key reaches Hashtable.ContainsKey,
    /// which throws, so the call ends in the reporting handler and stores nothing. A second add
    /// with the same key and name overwrites the earlier variable.
    /// </summary>
    public void
    AddVariable(string sKey, string sName, TVariable pVariable)
    {
        try
        {
            if ((sKey != null) && (!sKey.Equals(""))) sKey = sKey.ToLower();

            if (!m_pVariables.ContainsKey(sKey)) m_pVariables[sKey] = new Hashtable();

            (m_pVariables[sKey] as Hashtable)[sName] = pVariable;
        }
        catch (Exception pException)
        {
            string sMessage = pException.Message + "(";
            sMessage += pException.StackTrace;
            sMessage += ")";
            sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Applies the same lowercasing as AddVariable so lookups ignore the key's case. Returns null
    /// when the key or the name is absent, and also after a reported exception, such as one caused
    /// by a null key.
    /// </summary>
    public TVariable
    GetVariable(string sKey, string sName)
    {
        string sMessage;

        try
        {
            if ((sKey != null) && (!sKey.Equals(""))) sKey = sKey.ToLower();

            if (m_pVariables.ContainsKey(sKey) && (m_pVariables[sKey] as Hashtable).ContainsKey(sName))
            {
                    return (m_pVariables[sKey] as Hashtable)[sName] as TVariable;
            }
        }
        catch (Exception pException)
        {
            sMessage = pException.Message + "(";
            sMessage += pException.StackTrace;
            sMessage += ")";
            sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        return null;
    }

	/// <summary>
	/// Replaces every key of the translation table with its value in sData. Hashtable order is
	/// unspecified, so when one key contains another, which replacement wins can vary. Returns null
	/// if sData is null or a replacement throws.
	/// </summary>
	public string
	TranslateToString(string sData)
	{
		string sMessage;

		try
		{
			StringBuilder s = new StringBuilder(sData);

			foreach (DictionaryEntry o in m_pTranslations)
			{
				string sValue;
				string sKey;

				sKey = o.Key as String;
				sValue = o.Value as String;
				s.Replace(sKey, sValue);
			}

			return s.ToString();
			}
        catch (Exception pException)
		{
			sMessage = pException.Message + "(";
			sMessage += pException.StackTrace;
			sMessage += ")";
			sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}

		return null;
	}

	/// <summary>
	/// Sends already-encoded bytes to the printer named by m_sTitle, which must start with BT, NET
	/// or USB (any case) for a Raw printer. Returns true only after the whole buffer was handed
	/// over. Any other type or prefix falls through to the generic error at the end, and so does
	/// any exception caught here.
	/// </summary>
	public bool
	Print(byte[] aData, string sFile, string sDocumentName)
	{
		try
		{
			// Cleared first so that, after a false result, m_sLastError describes this call and
			// not an earlier one.
			m_sLastError = "";

			// A null or empty buffer counts as a successful print, and no connection is opened.
			if (aData == null) return true;
			if (aData.Length == 0) return true;

			// When logging is on and the caller gave no file, a name is built from the current
			// time to the second. The loop keeps rebuilding it until no file of that name exists,
			// which can mean waiting for the clock to reach the next second.
			if ((m_bLog) && (sFile == null))
			{
				if (m_sLogsFolder != null)
				{
					do
					{
						DateTime pDateTime = DateTime.Now;
						sFile = String.Format("{0}/print.{1:0000}-{2:00}-{3:00}-{4:00}-{5:00}-{6:00}.txt", m_sLogsFolder, pDateTime.Year, pDateTime.Month, pDateTime.Day, pDateTime.Hour, pDateTime.Minute, pDateTime.Second);
					}
					while (CFile.Exists(sFile));
				}
				else
				{
					CDebug.Debug("Logs folder not set.");
				}
			}

			if (m_iType == HtmlPrinterType.Raw)
			{
				// The Bluetooth address is the rest of m_sTitle after its two-letter prefix, in
				// the form that BluetoothAdapter.GetRemoteDevice expects.
				if (m_sTitle.ToUpper().StartsWith("BT"))
				{
					string sAddress;

					sAddress = m_sTitle.Substring(2);
					CDebug.Debug("CHtmlPrinter::Print: Start printing to BT device. [" + sAddress + "].");
					if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Start printing to BT device. [" + sAddress + "].");

					Stopwatch	pStopwatch;
					pStopwatch = new Stopwatch();
					pStopwatch.Start();

					// Runs once per job in the normal case. It goes round again only through the
					// continue further down, after a status timeout on a reused connection, so the
					// job is sent at most twice.
					while (true)
					{
						bool	bAlreadyConnected = false;
						// A socket left open by an earlier ConnectBluetooth call is reused.
						// Otherwise a connection is opened on this thread, which can block for up
						// to m_iConnectionTimeout while it retries.
						if (m_pBluetoothSocket == null)
						{
							CDebug.Debug("CHtmlPrinter::Print: Connecting to device.");
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Connecting to device.");
							ConnectBluetooth();
						}
						else
						{
							CDebug.Debug("CHtmlPrinter::Print: Already connected to device.");
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Already connected to device.");
							bAlreadyConnected = true;
						}

						if (m_pBluetoothSocket == null)
						{
							CDebug.Debug("CHtmlPrinter::Print: Got error when connecting to device [" + m_sLastError + "].");
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Got error when connecting to device [" + m_sLastError + "].");
							return false;
						}

						// Created over the socket's input stream so the status checks below can
						// poll it; a non-empty GetBuffer result is treated as a reply from the
						// printer.
						CStreamReader pStreamReader = new CStreamReader(m_pBluetoothSocket.InputStream);
	
						bool	bPrinterStatus = false;
						// The status handshake before sending runs only when a non-empty
						// "<status>" translation exists. Its text is encoded and run through
						// ReplaceBraceValues, so it can hold control bytes written as brace
						// numbers.
						if (m_pTranslations.ContainsKey("<status>"))
						{
							byte[]	aBytes = null;  
							string	sValue;
							sValue = m_pTranslations["<status>"] as string;
							if ((sValue != null) && (!sValue.Equals("")))
							{
								aBytes = System.Text.Encoding.UTF8.GetBytes(sValue);
								aBytes = ReplaceBraceValues(aBytes);
							}
							if ((aBytes != null) && (aBytes.Length > 0))
							{
								bPrinterStatus = true;
								CDebug.Debug("CPrinters::Print: Waiting for printer status.");
								if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Waiting for printer status.");
								bool	bReceivedPrinterStatus = false;
								// Sends the request up to 20 times with a 300 ms pause after each
								// send, so the printer gets about 6 seconds to answer. The first
								// non-empty read ends the wait.
								for (int x = 0; x < 20; x++)
								{
									try
									{
										CDebug.Debug("CPrinters::Print: Sending status request " + (x + 1) + ".");
										// With this protocol type every write is framed by a
										// four-byte header whose last byte is the length of the
										// payload that follows. That byte is a single byte, so the
										// length must fit in 0 to 255.
										if (m_sType == "DATECSPP55PROTOCOL")
										{
											byte[] aBytes2 = { (byte)1, (byte)2, (byte)0, (byte)aBytes.Length };
											m_pBluetoothSocket.OutputStream.Write(aBytes2, 0, aBytes2.Length);
											Log(sFile, aBytes2, 0, aBytes2.Length);
										}
										m_pBluetoothSocket.OutputStream.Write(aBytes, 0, aBytes.Length);
										Log(sFile, aBytes, 0, aBytes.Length);
									}
									catch (Exception Exception)
									{
										m_sLastError = "Napaka pri pošiljanju zahteve na tiskalnik.";
										CDebug.Debug("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
										if (m_bLog) CDebug.Write("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
										return false;
									}
									Thread.Sleep(300);
									byte[]	aBuffer;
									aBuffer = pStreamReader.GetBuffer();
									if (aBuffer.Length > 0)
									{
										for (int y = 0; y < aBuffer.Length; y++)
										{
											CDebug.Debug("CPrinters::Print: Received status byte. [" + aBuffer[y] + "].");
											if (m_bLog) CDebug.Write("CPrinters::Print: Received status byte. [" + aBuffer[y] + "].");
										}
										bReceivedPrinterStatus = true;
										break;
									}
									else
									{
										continue;
									}
								}
								// No reply: the socket is torn down and cleared, so the next Print
								// starts with a fresh connection.
								if (!bReceivedPrinterStatus)
								{
									try
									{
										m_pBluetoothSocket.InputStream.Close();
									} 
									catch (Exception)
									{
									}
									try
									{
										m_pBluetoothSocket.OutputStream.Close();
									} 
									catch (Exception)
									{
									}
									try
									{
										m_pBluetoothSocket.Close();
									} 
									catch (Exception)
									{
									}
									m_pBluetoothSocket = null;
									m_sLastError = "Napaka pri čakanju statusa tiskalnika.";
									CDebug.Debug("CPrinters::Print: Error waiting for printer status.");
									if (m_bLog) CDebug.Write("CPrinters::Print: Error waiting for printer status.");
									return false;
								}
								CDebug.Debug("CPrinters::Print: Successfully received printer status.");
								if (m_bLog) CDebug.Write("CPrinters::Print: Successfully received printer status.");
							}
						}
						// Without a status handshake, a fixed 200 ms pause gives the new
						// connection time to settle before data is written.
						if (!bPrinterStatus)
						{
							CDebug.Debug("CPrinters::Print: Not using printer status. Waiting some time to connect.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Not using printer status. Waiting some time to connect.");
							Thread.Sleep(200);
						}
						try
						{
							CDebug.Debug("CPrinters::Print: Sending data to printer.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Sending data to printer.");
							int iSentSoFar = 0;
							int iLength = 0;
							while (true)
							{
								// Data goes out in blocks of at most 128 bytes. For 300 bytes the
								// blocks are 128, 128 and 44, and under the framed protocol each
								// block gets its own header with that length. The loop ends when
								// iSentSoFar equals the total.
								iLength = 128;
								if ((aData.Length - iSentSoFar) < iLength) iLength = (aData.Length - iSentSoFar);
								if (m_sType == "DATECSPP55PROTOCOL")
								{
									byte[] aBytes2 = { (byte)1, (byte)2, (byte)0, (byte)iLength };
									m_pBluetoothSocket.OutputStream.Write(aBytes2, 0, aBytes2.Length);
									Log(sFile, aBytes2, 0, aBytes2.Length);
								}
								m_pBluetoothSocket.OutputStream.Write(aData, iSentSoFar, iLength);
								Log(sFile, aData, iSentSoFar, iLength);
								iSentSoFar += iLength;
								if (iSentSoFar == aData.Length)
								{
									break;
								}
								else if (iSentSoFar > aData.Length)
								{
									CDebug.Debug("CPrinters::Print: Panic error. Got current sending position bigger as buffer length.");
									if (m_bLog) CDebug.Write("CPrinters::Print: Panic error. Got current sending position bigger as buffer length.");
									break;
								}
							}
							CDebug.Debug("CPrinters::Print: Data sent successfuly.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Data sent successfuly.");
						}
						catch (Exception Exception)
						{
							try
							{
								m_pBluetoothSocket.OutputStream.Close();
							} 
							catch (Exception)
							{
							}
							try
							{
								m_pBluetoothSocket.InputStream.Close();
							} 
							catch (Exception)
							{
							}
							try
							{
								m_pBluetoothSocket.Close();
							} 
							catch (Exception)
							{
							}
							m_pBluetoothSocket = null;
							m_sLastError = "Got exception when sending data to printer. [" + Exception.Message + "]";
							CDebug.Debug("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]");
							if (m_bLog) CDebug.Write("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]");
							return false;
						}
						// Waits 500 ms, then reads and discards whatever the printer sent while
						// printing, so the final status check below is not answered by stale
						// bytes.
						Thread.Sleep(500);
	
						CDebug.Debug("CPrinters::Print: Clearing buffer.");
						byte[] aBuffer2 = pStreamReader.GetBuffer();
						if (aBuffer2.Length > 0)
						{
							for (int y = 0; y < aBuffer2.Length; y++)
							{
								CDebug.Debug("CPrinters::Print: Cleared buffer. [" + aBuffer2[y] + "]");
								if (m_bLog) CDebug.Write("CPrinters::Print: Cleared buffer. [" + aBuffer2[y] + "]");
							}
						}
						else
						{
							CDebug.Debug("CPrinters::Print: Buffer is empty already.");
						}
	
						// After the data, the status request is sent once more, if one is set, to
						// confirm that the printer got through the job.
						bool	bSeekPrintStatusAtTheEnd = false;
						if (m_pTranslations.ContainsKey("<status>"))
						{
							byte[]	aBytes = null;  
							string	sValue;
							sValue = m_pTranslations["<status>"] as string;
							if ((sValue != null) && (!sValue.Equals("")))
							{
								aBytes = System.Text.Encoding.UTF8.GetBytes(sValue);
								aBytes = ReplaceBraceValues(aBytes);
							}
							if ((aBytes != null) && (aBytes.Length > 0))
							{
								bSeekPrintStatusAtTheEnd = true;
								try
								{
									if (m_sType == "DATECSPP55PROTOCOL")
									{
										byte[] aBytes2 = { (byte)1, (byte)2, (byte)0, (byte)aBytes.Length };
										m_pBluetoothSocket.OutputStream.Write(aBytes2, 0, aBytes2.Length);
										Log(sFile, aBytes2, 0, aBytes2.Length);
									}
									m_pBluetoothSocket.OutputStream.Write(aBytes, 0, aBytes.Length);
									Log(sFile, aBytes, 0, aBytes.Length);
								}
								catch (Exception Exception)
								{
									m_sLastError = "Napaka pri pošiljanju zahteve na tiskalnik.";
									CDebug.Debug("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
									if (m_bLog) CDebug.Write("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
									return false;
								}
							}
						}
						if (bSeekPrintStatusAtTheEnd)
						{
							CDebug.Debug("CPrinters::Print: Waiting for printer status.");
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Waiting for printer status.");
							bool	bReceivedPrinterStatus	= false;
							// Polls 60 times at 500 ms, which is up to 30 seconds, because the
							// printer may only answer once the job is finished.
							for (int x = 0; x < 60; x++)
							{
								Thread.Sleep(500);
								byte[]	aBuffer3;
								aBuffer3 = pStreamReader.GetBuffer();
								if (aBuffer3.Length > 0)
								{
									for (int y = 0; y < aBuffer3.Length; y++)
									{
										CDebug.Debug("CPrinters::Print: Received status byte. [" + aBuffer3[y] + "].");
										if (m_bLog) CDebug.Write("CPrinters::Print: Received status byte. [" + aBuffer3[y] + "].");
									}
									bReceivedPrinterStatus = true;
									break;
								}
							}
							if (!bReceivedPrinterStatus)
							{
								try
								{
									m_pBluetoothSocket.InputStream.Close();
								} 
								catch (Exception)
								{
								}
								try
								{
									m_pBluetoothSocket.OutputStream.Close();
								} 
								catch (Exception)
								{
								}
								try
								{
									m_pBluetoothSocket.Close();
								} 
								catch (Exception)
								{
								}
								m_pBluetoothSocket = null;
								// When the connection was reused, it may have gone stale while it
								// sat idle, so the job is repeated on a new connection. A
								// connection opened for this job fails outright instead.
								if (bAlreadyConnected)
								{
									CDebug.Debug("CPrinters::Print: Timeout waiting for printer status. Trying again.");
									if (m_bLog) CDebug.Write("CPrinters::Print: Timeout waiting for printer status. Trying again.");
									bAlreadyConnected = false;
									continue;
								}
								else
								{
									m_sLastError = "Napaka pri čakanju statusa tiskalnika.";
									CDebug.Debug("CPrinters::Print: Error waiting for printer status.");
									if (m_bLog) CDebug.Write("CPrinters::Print: Error waiting for printer status.");
									return false;
								}
							}
							CDebug.Debug("CPrinters::Print: Successfully received printer status.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Successfully received printer status.");
						}
						if (!bSeekPrintStatusAtTheEnd)
						{
							CDebug.Debug("CPrinters::Print: Not using printer status. Waiting some time to connect.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Not using printer status. Waiting some time to connect.");
							Thread.Sleep(200);
						}
						// Streams are closed before the socket, with 500 ms pauses, giving the
						// printer time to finish reading before the link drops.
						try
						{
							CDebug.Debug("CPrinters::Print: Closing connection.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Closing connection.");
							try
							{
								m_pBluetoothSocket.OutputStream.Close();
							} 
							catch(Exception)
							{
							}
							try
							{
								m_pBluetoothSocket.InputStream.Close();
							} 
							catch (Exception)
							{
							}
							Thread.Sleep(500);
							try
							{
								m_pBluetoothSocket.Close();
							} 
							catch (Exception)
							{
							}
							Thread.Sleep(500);
							CDebug.Debug("CPrinters::Print: Connection closed successfully.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Connection closed successfully.");
						}
						catch (Exception Exception)
						{
							m_sLastError = "Got exception when closing connection. [" + Exception.Message + "]";
							CDebug.Debug("CPrinters::Print: Got exception when closing connection. [" + Exception.Message + "]");
							if (m_bLog) CDebug.Write("CPrinters::Print: Got exception when closing connection. [" + Exception.Message + "]");
							return false;
						}
						// Every successful Bluetooth job leaves the class disconnected; a later
						// job reconnects unless ConnectBluetooth is called in between.
						m_pBluetoothSocket = null;
	
						pStopwatch.Stop();
						CDebug.Debug("CPrinters::Print: Print job done successfully in " + pStopwatch.ElapsedMilliseconds + "ms.");
						if (m_bLog) CDebug.Write("CPrinters::Print: Print job done successfully in " + pStopwatch.ElapsedMilliseconds + "ms.");
						return true;
					}
				}
				else if (m_sTitle.ToUpper().StartsWith("NET"))
				{
					// Printing over TCP uses m_sAddress rather than m_sTitle. The host name must
					// resolve to an IPv4 address.
					CDebug.Debug("CHtmlPrinter::Print: Start printing to network device. [" + m_sAddress + "]");
					if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Start printing to network device. [" + m_sAddress + "]");
					if ((m_sAddress == null) || (m_sAddress.Equals("")))
					{
						CDebug.Debug("CHtmlPrinter::Print: No network address specified.");
						if (m_bLog) CDebug.Write("CHtmlPrinter::Print: No network address specified.");
						m_sLastError = "Naslov tiskalnika ni podan. Preverite nastavitve.";
						return false;
					}
					// Without a colon the port is 9100. With exactly one colon the part after it
					// must parse as an integer. Two or more colons, as in an IPv6 literal, are
					// rejected as a bad address.
					string[] aParts = m_sAddress.Split(':');
					string sHostname = aParts[0];
					int iPort;
					if (aParts.Length == 1)
					{
						iPort = 9100;
					}
					else if (aParts.Length == 2)
					{
						try
						{
							iPort = int.Parse(aParts[1]);
						}
						catch (Exception)
						{
							m_sLastError = "Napačen naslov mrežnega tiskalnika. Preverite nastavitve.";
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Invalid network printer address.");
							return false;
						}
					}
					else
					{
						m_sLastError = "Napačen naslov mrežnega tiskalnika. Preverite nastavitve.";
						if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Invalid network printer address.");
						return false;
					}
	
					CDebug.Debug("CHtmlPrinter::Print: Creating socket.");
					if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Creating socket.");
					Socket pSocket = null;
					EndPoint pRemoteEndpoint = null;
					try
					{
						// The socket is IPv4-only, so a literal that parses to another family, or
						// a DNS answer with no IPv4 entry, cannot be used. NoDelay turns off Nagle
						// batching so small writes go out at once.
						pSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
						pSocket.NoDelay = true;
						IPAddress pIPAddress = null;
						try
						{
							pIPAddress = IPAddress.Parse(sHostname);
						}
						catch (Exception)
						{
							pIPAddress = null;
						}
						// Only when the host is not a numeric address is DNS asked, and the first
						// IPv4 entry in the answer is used.
						if (pIPAddress == null)
						{
							IPHostEntry pIPHostEntry;
							pIPHostEntry = Dns.GetHostEntry(sHostname);
							if ((pIPHostEntry != null) && (pIPHostEntry.AddressList != null) && (pIPHostEntry.AddressList.Length > 0))
							{
								IPAddress[] aGHBN = pIPHostEntry.AddressList;
								for (int i = 0; i < aGHBN.Length; i++)
								{
									IPAddress pHostIPAddress = aGHBN[i];
									if (pHostIPAddress.AddressFamily == AddressFamily.InterNetwork)
									{
										pIPAddress = pHostIPAddress;
										break;
									}
								}
							}
						}
						if (pIPAddress == null)
						{
							CDebug.Debug("CHtmlPrinter::Print: Unknown hostname.");
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Unknown hostname.");
							m_sLastError = "Neznan naslov tiskanika.";
							return false;
						}
						pRemoteEndpoint = new IPEndPoint(pIPAddress, iPort);
					}
					catch (Exception Exception)
					{
						m_sLastError = "Napaka pri povezavi na tiskalnik." + " [" + Exception.Message + "]";
						CDebug.Debug("CHtmlPrinter::Print: Error creating network socket. [" + Exception.Message + "]");
						if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Error creating network socket. [" + Exception.Message + "]");
						return false;
					}
		
					CDebug.Debug("CHtmlPrinter::Print: Connecting to remote endpoint. [" + pRemoteEndpoint.ToString() + "]");
					if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Connecting to remote endpoint. [" + pRemoteEndpoint.ToString() + "]");
					try
					{
						IAsyncResult	pAsyncResult;
						// Connect runs asynchronously so the wait can be capped at 5 seconds;
						// EndConnect then raises any connection error into the catch below.
						pAsyncResult = pSocket.BeginConnect(pRemoteEndpoint, null, null);
						if (!pAsyncResult.AsyncWaitHandle.WaitOne(5000, true))
						{
							CDebug.Debug("CHtmlPrinter::Print: Error, timeout occured while connecting to remote host.");
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Error, timeout occured while connecting to remote host.");
							m_sLastError = "Povezave na tiskalnik ni bilo mogoče vzpostaviti v predvidenem času.";
							return false;
						}
						pSocket.EndConnect(pAsyncResult);
					}
					catch (Exception Exception)
					{
						m_sLastError = "Napaka pri povezavi na tiskalnik." + " [" + Exception.Message + "]";
						CDebug.Debug("CHtmlPrinter::Print: Error connecting to printer. [" + Exception.Message + "]");
						if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Error connecting to printer. [" + Exception.Message + "]");
						return false;
					}
	
					bool	bPrinterStatus = false;
					if (m_pTranslations.ContainsKey("<status>"))
					{
						byte[] aBytes = null;
						string sValue;
						sValue = m_pTranslations["<status>"] as string;
						if ((sValue != null) && (!sValue.Equals("")))
						{
							aBytes = System.Text.Encoding.UTF8.GetBytes(sValue);
							aBytes = ReplaceBraceValues(aBytes);
						}
						if ((aBytes != null) && (aBytes.Length > 0))
						{
							bPrinterStatus = true;
							// One asynchronous one-byte receive is posted before the requests. Its
							// buffer starts at zero and is checked after each send, so a status
							// byte of zero cannot be told apart from no reply.
							byte[] aBuffer = {(byte)0};
							pSocket.BeginReceive(aBuffer, 0, 1, SocketFlags.None, null, null);
							CDebug.Debug("CPrinters::Print: Waiting for printer status.");
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Waiting for printer status.");
							bool bReceivedPrinterStatus = false;
							// Up to 10 requests, each followed by 200 ms and, if nothing came yet,
							// another 200 ms, which is about 4 seconds in all. A send that throws
							// ends the loop and counts as no reply.
							for (int i = 0; i < 10; i++)
							{
								try
								{
									pSocket.BeginSend(aBytes, 0, aBytes.Length, SocketFlags.None, null, null);
								}
								catch (Exception Exception)
								{
									CDebug.Debug("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
									if (m_bLog) CDebug.Write("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
									break;
								}
								Thread.Sleep(200);
								CDebug.Debug("CPrinters::Print: Current buffer [" + aBuffer[0] + "].");
								if (m_bLog) CDebug.Write("CPrinters::Print: Current buffer [" + aBuffer[0] + "].");
								if (aBuffer[0] != 0)
								{
									bReceivedPrinterStatus = true;
									break;
								}
								else
								{
									Thread.Sleep(200);
								}
							}
							if (!bReceivedPrinterStatus)
							{
								try
								{
									pSocket.Close();
								} 
								catch(Exception)
								{
								}
								
								m_sLastError = "Napaka pri čakanju statusa tiskalnika.";
								if (m_bLog) CDebug.Write("CPrinters::Print: Error waiting for printer status.");
								return false;
							}
							CDebug.Debug("CPrinters::Print: Successfully received printer status. [" + aBuffer[0] + "]");
							if (m_bLog) CDebug.Write("CPrinters::Print: Successfully received printer status. [" + aBuffer[0] + "]");
						}
					}
					if (!bPrinterStatus)
					{
						CDebug.Debug("CPrinters::Print: Not using printer status. Waiting some time to connect.");
						if (m_bLog) CDebug.Write("CPrinters::Print: Not using printer status. Waiting some time to connect.");
						Thread.Sleep(200);
					}
		
					CDebug.Debug("CHtmlPrinter::Print: Sending data.");
					if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Sending data.");
					// One blocking send of the whole buffer; a count smaller than the length is
					// treated as a failed job.
					int iNumBytes = pSocket.Send(aData);
					if (iNumBytes == -1)
					{
						CDebug.Debug("CPrinters::Print: Error sending data to printer. Got result -1.");
						if (m_bLog) CDebug.Write("CPrinters::Print: Error sending data to printer. Got result -1.");
						m_sLastError = "Napaka pri pošiljanju podatkov na tiskalnik.";
						return false;
					}
					else if (iNumBytes < aData.Length)
					{
						CDebug.Debug("CPrinters::Print: Error sending data to printer. Wanted to send " + aData.Length + " bytes, but successfully sent only " + iNumBytes + " bytes.");
						if (m_bLog) CDebug.Write("CPrinters::Print: Error sending data to printer. Wanted to send " + aData.Length + " bytes, but successfully sent only " + iNumBytes + " bytes.");
						m_sLastError = "Napaka pri pošiljanju podatkov na tiskalnik.";
						return false;
					}
	
					// The same status check as before the data, using its own receive buffer and
					// its own posted receive.
					bool	bReceivedPrinterStatus2 = false;
					if (m_pTranslations.ContainsKey("<status>"))
					{
						byte[] aBytes2 = null;
						string sValue;
						sValue = m_pTranslations["<status>"] as string;
						if ((sValue != null) && (!sValue.Equals("")))
						{
							aBytes2 = System.Text.Encoding.UTF8.GetBytes(sValue);
							aBytes2 = ReplaceBraceValues(aBytes2);
						}
						if ((aBytes2 != null) && (aBytes2.Length > 0))
						{
							bReceivedPrinterStatus2 = true;
							byte[]	aBuffer = {(byte)0};
							pSocket.BeginReceive(aBuffer, 0, 1, SocketFlags.None, null, null);
							CDebug.Debug("CPrinters::Print: Waiting for printer status.");
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Waiting for printer status.");
							bool	bHasPrinterStatus = false;
							for (int i = 0; i < 10; i++)
							{
								try
								{
									pSocket.BeginSend(aBytes2, 0, aBytes2.Length, SocketFlags.None, null, null);
								}
								catch (Exception Exception)
								{
									CDebug.Debug("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
									if (m_bLog) CDebug.Write("CPrinters::Print: Got exception when sending data to printer. [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
									break;
								}
								Thread.Sleep(200);
								CDebug.Debug("CPrinters::Print: Current buffer [" + aBuffer[0] + "].");
								if (m_bLog) CDebug.Write("CPrinters::Print: Current buffer [" + aBuffer[0] + "].");
								if (aBuffer[0] != 0)
								{
									bHasPrinterStatus = true;
									break;
								}
								else
								{
									Thread.Sleep(200);
								}
							}
							if (!bHasPrinterStatus)
							{
								try
								{
									pSocket.Close();
								} 
								catch (Exception)
								{
								}
								m_sLastError = "Napaka pri čakanju statusa tiskalnika.";
								if (m_bLog) CDebug.Write("CPrinters::Print: Error waiting for printer status.");
								return false;
							}
							CDebug.Debug("CPrinters::Print: Successfully received printer status. [" + aBuffer[0] + "]");
							if (m_bLog) CDebug.Write("CPrinters::Print: Successfully received printer status. [" + aBuffer[0] + "]");
						}
					}
					if (!bReceivedPrinterStatus2)
					{
						CDebug.Debug("CPrinters::Print: Not using printer status. Waiting some time to connect.");
						if (m_bLog) CDebug.Write("CPrinters::Print: Not using printer status. Waiting some time to connect.");
						Thread.Sleep(200);
					}
		
					CDebug.Debug("CPrinters::Print: Closing connection.");
					if (m_bLog) CDebug.Write("CPrinters::Print: Closing connection.");
					// An error while closing is only logged; the job is still reported as
					// successful.
					try
					{
						pSocket.Close();
					} 
					catch (Exception Exception)
					{
						CDebug.Debug("CPrinters::Print: Got exception when closing connection. [" + Exception.Message + "]");
						if (m_bLog) CDebug.Write("CPrinters::Print: Got exception when closing connection. [" + Exception.Message + "]");
					}
					
					CDebug.Debug("CPrinters::Print: Successful.");
					if (m_bLog) CDebug.Write("CPrinters::Print: Successful.");
					return true;
				}
				else if (m_sTitle.ToUpper().StartsWith("USB"))
				{
					// The address after the USB prefix is the vendor ID and product ID as decimal
					// integers joined by one hyphen. Non-numeric parts make int.Parse throw into
					// the outer handler, which reports the error and returns false with the
					// generic message.
					string sAddress = m_sTitle.Substring(3);
					if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Start printing to USB device. [" + sAddress + "].");
					string[] aAddress = sAddress.Split('-');
					if (aAddress.Length != 2)
					{
						if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Printer settings error.");
						m_sLastError = "Napaka v nastavitvah tiskalnika.";
						return false;
					}
					int iVendorId = int.Parse(aAddress[0]);
					int iProductId = int.Parse(aAddress[1]);

					if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Initializing service.");
					// A missing USB system service ends the job before any device search.
					UsbManager pUsbManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.UsbService) as UsbManager;
					if (pUsbManager == null)
					{
						if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Error initializing service.");
						m_sLastError = "Napaka pri iskanju USB naprav.";
						return false;
					}

					if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Searching device.");
					// Only the first attached device whose vendor and product IDs match is used;
					// every path inside the match returns.
					foreach (KeyValuePair<string, UsbDevice> o in pUsbManager.DeviceList)
					{
						UsbDevice pUsbDevice;
						pUsbDevice = o.Value;
						if ((pUsbDevice.VendorId == iVendorId) && (pUsbDevice.ProductId == iProductId))
						{
							if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Found device.");

							UsbInterface pUsbInterface = null;
							UsbDeviceConnection pUsbDeviceConnection = null;

							// tries counts retries shared by the open step and the claim step.
							// With a limit of 3, the device gets at most four attempts in all,
							// with 500 ms between them.
							for (int tries = 0;;)
							{
								if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Asking for permission.");
								// Permission is requested again on each attempt. OpenDevice
								// returns null while permission is not yet granted, which is one
								// reason the open is retried.
								PendingIntent pPermissionIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, 0, new Android.Content.Intent("com.android.example.USB_PERMISSION"), 0);
								pUsbManager.RequestPermission(pUsbDevice, pPermissionIntent);

								if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Getting interface.");
								pUsbInterface = pUsbDevice.GetInterface(0);

								if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Opening device.");
								pUsbDeviceConnection = pUsbManager.OpenDevice(pUsbDevice);

								if (pUsbDeviceConnection == null)
								{
									if (tries < 3)
									{
										tries++;
										CDebug.Debug("CHtmlPrinter::Print: Got null pUsbDeviceConnection, retrying ...");
										if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Unable to open device, retrying ...");
										Thread.Sleep(500);
										continue;
									}
									if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Unable to open device.");
									m_sLastError = "Napaka pri povezovanju na tiskalnik.";
									return false;
								}

								if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Searching endpoint.");
								UsbEndpoint pUsbEndpoint = null;
								// Find bulk output endpoint.
								for (int ep = 0; ep < pUsbInterface.EndpointCount; ep++)
								{
									// The print data needs an outgoing bulk endpoint on interface
									// 0; the first one found is used.
									if ((pUsbInterface.GetEndpoint(ep).Direction == UsbAddressing.Out)
										&& (pUsbInterface.GetEndpoint(ep).Type == UsbAddressing.XferBulk)
										)
									{
										pUsbEndpoint = pUsbInterface.GetEndpoint(ep);
										break;
									}
								}
								if (pUsbEndpoint == null)
								{
									if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Unable to find endpoint.");
									m_sLastError = "Napaka pri komunikaciji s tiskalnikom.";
									return false;
								}

								if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Claiming interface.");
								// The true argument makes Android detach any kernel driver bound
								// to the interface so this app can claim it.
								if (!pUsbDeviceConnection.ClaimInterface(pUsbInterface, true))
								{
									if (tries < 3)
									{
										tries++;
										CDebug.Debug("CPrinters::Print: Claiming interface failed, retrying ...");
										if (m_bLog) CDebug.Write("CPrinters::Print: Claiming interface failed, retrying ...");
										Thread.Sleep(500);
										continue;
									}
									if (m_bLog) CDebug.Write("CHtmlPrinter::Print: Error claiming interface.");
									m_sLastError = "Napaka pri potrjevanju povezave na tiskalnik.";
									return false;
								}

								int iTimeoutMilliseconds = 10000;

								if (m_bLog) CDebug.Write("CPrinters::Print: Sending " + aData.Length + " bytes.");
								// One bulk transfer of the whole buffer with a 10 second timeout.
								// The result is the number of bytes written, or -1 on failure.
								int iRet = pUsbDeviceConnection.BulkTransfer(pUsbEndpoint, aData, aData.Length, iTimeoutMilliseconds);
								if (iRet == -1)
								{
									if (m_bLog) CDebug.Write("CPrinters::Print: Error sending data to printer. Got result -1.");
									m_sLastError = "Napaka pri pošiljanju podatkov na tiskalnik.";
									return false;
								}
								else if (iRet < aData.Length)
								{
									if (m_bLog) CDebug.Write("CPrinters::Print: Error sending data to printer. Wanted to send " + aData.Length + " bytes, but successfully sent only " + iRet + " bytes.");
									m_sLastError = "Napaka pri pošiljanju podatkov na tiskalnik.";
									return false;
								}

								// Releasing the interface can fail without failing the job; it is
								// only logged.
								if (m_bLog) CDebug.Write("CPrinters::Print: Releasing interface.");
								if (!pUsbDeviceConnection.ReleaseInterface(pUsbInterface))
								{
									if (m_bLog) CDebug.Write("CPrinters::Print: Error releasing interface.");
								}

								if (m_bLog) CDebug.Write("CPrinters::Print: Closing connection.");
								pUsbDeviceConnection.Close();

								if (m_bLog) CDebug.Write("CPrinters::Print: Successful.");
								return true;
							}
						}
					}

					if (m_bLog) CDebug.Write("CPrinters::Print: Unable to find device.");
					m_sLastError = "Ne najdem tiskalnika.";
					return false;
				}
			}
		}
        catch (Exception pException)
		{
			string sMessage = pException.Message + "(";
			sMessage += pException.StackTrace;
			sMessage += ")";
			sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}

		// Reached for a non-Raw type, an unknown title prefix or any exception caught above.
		m_sLastError = "Neznana napaka.";
		return false;
	}

	/// <summary>
	/// Turns text into printer bytes and prints them iNumCopies times. A null or empty input counts
	/// as success. For Raw printers the margins, the footer and pOutput are not used; only the Raw
	/// branch can return true.
	/// </summary>
	public bool
	Print(StringBuilder pInput, string sFile, string sDocumentName, int iNumCopies, int iMarginTop, int iMarginLeft, int iMarginRight, int iMarginBottom, string sFooter, ref object pOutput)
	{
		try
		{
			if (sFooter == null) sFooter = "";

			m_sLastError = "";

			if (pInput == null) return true;
			if (pInput.Length == 0) return true;

			if (m_iType == HtmlPrinterType.Raw)
			{
				string	sTemp;
				byte[]	aBytes;
				int		iStart;
				int		iEnd;
				sTemp = pInput.ToString();

				// Each <label>...</label> block is taken out in turn, always the first one left,
				// since the previous one was just replaced. It is parsed as XML and swapped for a
				// numbered placeholder such as "<label:0>", whose value is kept in pLabels.
				Hashtable	pLabels = new Hashtable();
				try
				{
					for (int iCounter = 0; ; iCounter++)
					{
						string	sLabel = "<label>";
						iStart = sTemp.IndexOf(sLabel);
						if (iStart < 0) break;
						string	sLabel2 = "</label>";
						iEnd = sTemp.IndexOf(sLabel2, iStart);
						if (iEnd < 0) break;
						string sXml = sTemp.Substring(iStart, (iEnd - iStart) + sLabel2.Length);
						XmlDocument xmlLabel = new XmlDocument();
						xmlLabel.LoadXml(sXml);
						string	sValue = null;
						// A block with a LabelTemplate child is rendered through CLabels as one
						// label with one copy, and the first generated output becomes the value. A
						// block without one gets null, and the placeholder is then removed,
						// because StringBuilder.Replace deletes matches when the new value is
						// null.
						if (xmlLabel["label"]["LabelTemplate"] != null)
						{
							List<CLabels.LabelData>	aLabelList;
							CLabels.LabelData			pLabel;
							ArrayList				aOutput;

							aLabelList = new List<CLabels.LabelData>();
							pLabel = new CLabels.LabelData();
							pLabel.m_iNumCopies = 1;
							aLabelList.Add(pLabel);
							aOutput = CLabels.GenerateOutputs(this, xmlLabel["label"]["LabelTemplate"], aLabelList, false, false, null, false, 0, 0);

							StringBuilder pOutputTemp;
							pOutputTemp = (aOutput.Count > 0) ? (aOutput[0] as StringBuilder) : new StringBuilder();
							sValue = pOutputTemp.ToString();
						}
						string	sVariable = "<label:" + iCounter + ">";
						pLabels[sVariable] = sValue;
						sTemp = sTemp.Substring(0, iStart) + sVariable + sTemp.Substring(iEnd + sLabel2.Length);
					}
				}
				catch (Exception pException)
				{
					string sMessage = pException.Message;
					sMessage += "(";
					sMessage += pException.StackTrace;
					sMessage += ")";
					CDebug.Debug("CHtmlPrinter::Print: Got exception [" + sMessage + "]");
					CDebug.Write(sMessage);
				}
				// The order matters. Translations come first, so their output can contain
				// placeholders. Labels are filled in next. Tags are then stripped, and brace
				// numbers become bytes last, so a value such as {60}, which is byte 60, reaches
				// the printer instead of being read as the start of a tag.
				sTemp = ReplaceTranslations(sTemp, m_pTranslations);
				sTemp = ReplaceTranslations(sTemp, pLabels);
				sTemp = DeleteUnknownTags(sTemp);
				aBytes = System.Text.Encoding.UTF8.GetBytes(sTemp);
				aBytes = ReplaceBraceValues(aBytes);

				// Each copy is a separate full call to the byte overload, with its own connection
				// and status checks. The first failure stops the run, and zero or fewer copies
				// print nothing and return true.
				for (int i = 0; i < iNumCopies; i++)
				{
					if (!Print(aBytes, sFile, sDocumentName)) return false;
				}
				return true;
			}
			else if (m_iType == HtmlPrinterType.Browser)
			{
				CStopwatch	pStopwatch;
				pStopwatch = new CStopwatch();
				pStopwatch.Start();

				if (m_sTemporaryPrintFile == null || m_sTemporaryPrintFile.Equals(""))
				{
					CDebug.Show("Začasna datoteka za tiskanje ni nastavljena.", CDebug.Error);
					return false;
				}

				System.Windows.Forms.WebBrowser pWebBrowser = new System.Windows.Forms.WebBrowser();
				string sFilename = m_sTemporaryPrintFile;
				TextWriter pWrite = new StreamWriter(sFilename, false);
				pWrite.Write(pInput.ToString());
				pWrite.Close();
				pWebBrowser.Url = new Uri(sFilename);
			}
			
			return false;
		}
        catch (Exception pException)
		{
			string sMessage = pException.Message + "(";
			sMessage += pException.StackTrace;
			sMessage += ")";
			sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
		return false;
	}

	/// <summary>
	/// Convenience overload for callers that do not need the output object.
	/// </summary>
	public bool
	Print(StringBuilder pInput, string sFile, string sDocumentName, int iNumCopies, int iMarginTop, int iMarginLeft, int iMarginRight, int iMarginBottom, string sFooter)
	{
		object		pOutput = null;
		return Print(pInput, sFile, sDocumentName, iNumCopies, iMarginTop, iMarginLeft, iMarginRight, iMarginBottom, sFooter, ref pOutput);
	}

	/// <summary>
	/// Closes a Bluetooth connection kept open by this instance; printers of other transports hold
	/// nothing open between jobs.
	/// </summary>
	public void
	Die()
	{
		if (m_sTitle.ToUpper().StartsWith("BT"))
		{
			DisconnectBluetooth();
		}
	}

	#endregion

	#region Functions
	
	/// <summary>
	/// Appends the exact bytes sent to sFile and a readable copy to sFile + ".ascii". A null or
	/// empty file name turns logging off, and write errors are only reported through CDebug, so
	/// logging never fails a print.
	/// </summary>
	public static void
	Log(string sFile, byte[] aData, int iPosition, int iLength)
	{
		string sMessage;

		try
		{
			if ((sFile == null) || (sFile.Equals(""))) return;

			FileStream pFileStream = new FileStream(sFile, FileMode.Append, FileAccess.Write);
			pFileStream.Write(aData, iPosition, iLength);
			pFileStream.Close();

			pFileStream = new FileStream(sFile + ".ascii", FileMode.Append, FileAccess.Write);
			// Each byte is written as its decimal value in braces, padded by CFormat to three
			// places, and a line break follows each byte 10, so the readable log keeps the lines
			// of the original output.
			for (int i = iPosition; i < iPosition + iLength; i++)
			{
				byte b = aData[i];
				sMessage = "{" + CFormat.Format(b.ToString(), CFormat.Right, "0", 3) + "}";
				if (b == '\n') sMessage += "\n";
				byte[] aBytes = System.Text.Encoding.ASCII.GetBytes(sMessage);
				pFileStream.Write(aBytes, 0, aBytes.Length);
			}
			pFileStream.Close();
		}
        catch (Exception pException)
		{
			CDebug.Debug(pException.Message);
		}
	}


	/// <summary>
	/// Turns each "{n}" in the input, where n is a decimal number from 0 to 255, into the single
	/// byte n and copies every other byte unchanged. For example "A{27}B" becomes the bytes 65, 27,
	/// 66. Returns null only when something unexpected throws.
	/// </summary>
	public byte[]
	ReplaceBraceValues(byte[] aInput)
	{
		try
		{
			List<byte>	aOutput;
			aOutput = new List<byte>();
			bool	bBrace = false;
			List<byte>	aBrace;
			aBrace = new List<byte>();
			for (int i = 0; i < aInput.Length; i++)
			{
				if (aInput[i] == '{')
				{
					// A new '{' while one is already open flushes the unfinished text as it is, so
					// "{a{5}" gives "{a" followed by byte 5.
					if (aBrace.Count > 0)
					{
						aOutput.AddRange(aBrace.ToArray());
						aBrace.Clear();
					}
					aBrace.Add(aInput[i]);
					bBrace = true;
				}
				else if (bBrace)
				{
					if (aInput[i] == '}')
					{
						aBrace.Add(aInput[i]);
						bBrace = false;
						byte bValue;
						try
						{
							byte[]	aBytes;
							string	sB;
							aBytes = aBrace.ToArray();
							// The text between the braces is checked by CValidators.IsInteger;
							// anything it rejects, such as "{x}", is copied back out unchanged,
							// braces included.
							sB = System.Text.Encoding.ASCII.GetString(aBytes, 1, aBytes.Length - 2);
							if (!CValidators.IsInteger(sB, false))
							{
								aOutput.AddRange(aBrace.ToArray());
								aBrace.Clear();
								continue;
							}
							// byte.Parse throws for values above 255 or below 0, so "{300}" ends
							// in the catch below and also stays as literal text.
							bValue = byte.Parse(sB);
						}
						catch (Exception Exception)
						{
							CDebug.Debug("CHtmlPrinter::ReplaceBraceValues: Got exception [" + Exception.Message + "]");
							aOutput.AddRange(aBrace.ToArray());
							aBrace.Clear();
							continue;
						}
						aOutput.Add(bValue);
						aBrace.Clear();
					}
					else
					{
						aBrace.Add(aInput[i]);
					}
				}
				else
				{
					aOutput.Add(aInput[i]);
				}
			}
			// An opening brace with no closing one before the end of the input is copied out as it
			// is.
			if (aBrace.Count > 0)
			{
				aOutput.AddRange(aBrace.ToArray());
				aBrace.Clear();
			}
			return aOutput.ToArray();
		}
        catch (Exception Exception)
		{
			string sMessage;
			sMessage = Exception.Message;
			sMessage += "(";
			sMessage += Exception.StackTrace;
			sMessage += ")";
			CDebug.Debug("CHtmlPrinter::ReplaceBraceValues: Got exception [" + sMessage + "]");
			CDebug.Write(sMessage);
		}
		return null;
	}

	/// <summary>
	/// Static form of TranslateToString for any table. Print uses it with both the translation
	/// table and the label placeholders. Keys and values are read as strings, and a null value
	/// deletes its key's matches.
	/// </summary>
	public static string
	ReplaceTranslations(string sInput, Hashtable pTranslations)
	{
		try
		{
			StringBuilder s = new StringBuilder(sInput);

			foreach (DictionaryEntry pDictionaryEntry in pTranslations)
			{
				string sValue;
				string sKey;

				sKey = pDictionaryEntry.Key as String;
				sValue = pDictionaryEntry.Value as String;
				s.Replace(sKey, sValue);
			}

			return s.ToString();
			}
        catch (Exception Exception)
		{
			string sMessage;
			sMessage = Exception.Message;
			sMessage += "(";
			sMessage += Exception.StackTrace;
			sMessage += ")";
			CDebug.Debug("CHtmlPrinter::ReplaceBraceValues: Got exception [" + sMessage + "]");
			CDebug.Write(sMessage);
		}
		return null;
	}
	
	/// <summary>
	/// Removes every character from '&lt;' up to and including the next '&gt;', so "a&lt;b&gt;c"
	/// becomes "ac". A '&lt;' that is never closed removes the rest of the text, and a lone '&gt;'
	/// is dropped while the text after it is kept.
	/// </summary>
	public string
	DeleteUnknownTags(string sInput)
	{
		try
		{
			StringBuilder	s;
			s = new StringBuilder();
			bool bInTag	= false;
			for (int i = 0; i < sInput.Length; i++)
			{
				char	cChar;
				cChar = sInput[i];
				if (cChar == '<')
				{
					bInTag = true;
				}
				else if (cChar == '>')
				{
					bInTag = false;
				}
				else if (!bInTag)
				{
					s.Append(cChar);
				}
			}
			return s.ToString();
			}
        catch (Exception Exception)
		{
			string sMessage;
			sMessage = Exception.Message;
			sMessage += "(";
			sMessage += Exception.StackTrace;
			sMessage += ")";
			CDebug.Debug("CHtmlPrinter::DeleteUnknownTags: Got exception [" + sMessage + "]");
			CDebug.Write(sMessage);
		}
		return null;
	}
	
    /// <summary>
    /// Opens the Bluetooth connection for the address in m_sTitle and stores it in
    /// m_pBluetoothSocket. It reports failure only through m_sLastError with the socket left null,
    /// which is how Print detects it. The same thread that takes the mutex releases it on every
    /// return path, as Mutex requires.
    /// </summary>
    public void
    ConnectBluetooth()
    {
		try
		{
            m_pBluetoothMutex.WaitOne();

			m_bBluetoothConnecting = true;
	
			string sAddress = null;
			if (m_sTitle.ToUpper().StartsWith("BT"))
			{
				sAddress = m_sTitle.Substring(2);
			}
			else
			{
				m_sLastError = "Tiskalnik ni nastavljen na Bluetooth.";
				m_bBluetoothConnecting = false;
				m_pBluetoothMutex.ReleaseMutex();
				return;
			}

			// Does nothing when already connected, so calling it again is harmless.
			if (m_pBluetoothSocket != null)
			{
				m_bBluetoothConnecting = false;
	            m_pBluetoothMutex.ReleaseMutex();
				return;
			}

			BluetoothAdapter	pBluetoothAdapter;
			pBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			// When the adapter is missing, the property access throws and the outer catch ends the
			// call with the exception message as the error.
			if (!pBluetoothAdapter.IsEnabled)
			{
				m_sLastError = "Bluetooth ni vklopljen.";
				m_bBluetoothConnecting = false;
	            m_pBluetoothMutex.ReleaseMutex();
				return;
			}

			CDebug.Debug("CPrinters::ConnectBluetooth: Canceling discovery.");
			// Discovery is stopped before connecting because a running scan competes with the
			// connection; a failure to stop it is only logged.
			if (!pBluetoothAdapter.CancelDiscovery())
			{
				CDebug.Debug("CPrinters::Print: Warning, cancel discovery failed.");
				if (m_bLog) CDebug.Write("CPrinters::Print: Warning, cancel discovery failed.");
			}
			else
			{
				CDebug.Debug("CPrinters::Print: Cancel discovery successful.");
				if (m_bLog) CDebug.Write("CPrinters::Print: Cancel discovery successful.");
			}

			BluetoothDevice pBluetoothDevice;
			// A malformed address makes GetRemoteDevice throw, which also ends in the outer catch.
			pBluetoothDevice = pBluetoothAdapter.GetRemoteDevice(sAddress);
			if (pBluetoothDevice == null)
			{
				m_sLastError = "Ne najdem izbranega tiskalnika.";
				m_bBluetoothConnecting = false;
	            m_pBluetoothMutex.ReleaseMutex();
				return;
			}

			const string	sMethodName1 = "createRfcommSocket";
			const string	sMethodName2 = "createInsecureRfcommSocket";
			string			sMethodName;

			Stopwatch	pStopwatch;
			pStopwatch = new Stopwatch();
			pStopwatch.Start();

			BluetoothSocket	pBluetoothSocket = null;
			int				iTriedTimes = 0;
			// Retries until a connect succeeds or m_iConnectionTimeout milliseconds have passed
			// since the first attempt, pausing 300 ms between failures. With the default of 30000,
			// a run of failures gives up after about 30 seconds plus the time the last attempt
			// took.
			while (true)
			{
				// Checked at the start of each attempt, so DisconnectBluetooth can stop a connect
				// that is retrying; an attempt already blocked in Connect is not interrupted.
				if (m_bBluetoothDisconnectPending)
				{
					m_bBluetoothDisconnectPending = false;
					m_sLastError = "Povezovanje na tiskalnik je prekinjeno.";
					m_bBluetoothConnecting = false;
					m_pBluetoothMutex.ReleaseMutex();
					return;
				}

				try
				{
					if (m_bUseReflection)
					{
						CDebug.Debug("CPrinters::Print: Using reflection.");
						if (m_bLog) CDebug.Write("CPrinters::Print: Using reflection.");
						if (m_bSecureConnection) {
							CDebug.Debug("CPrinters::Print: Using secure connection.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Using secure connection.");
						} else {
							CDebug.Debug("CPrinters::Print: Using insecure connection.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Using insecure connection.");
						}
						if (m_bSecureConnection) {
							sMethodName = sMethodName1;
						} else {
							sMethodName = sMethodName2;
						}

						// Calls the device's RFCOMM socket factory through JNI by method name with
						// channel 1, which connects to a fixed channel without a service lookup.
						// m_bSecureConnection chooses the secure or the insecure factory.
						IntPtr mid = Android.Runtime.JNIEnv.GetMethodID(pBluetoothDevice.Class.Handle, sMethodName, "(I)Landroid/bluetooth/BluetoothSocket;");
						Android.Runtime.JValue[] args = new Android.Runtime.JValue[1];
						args[0] = new Android.Runtime.JValue(1);
						IntPtr Ret = Android.Runtime.JNIEnv.CallObjectMethod (pBluetoothDevice.Handle, mid, args);
						pBluetoothSocket = Java.Lang.Object.GetObject<BluetoothSocket>(Ret, Android.Runtime.JniHandleOwnership.TransferLocalRef);

						CDebug.Debug("CPrinters::ConnectBluetooth: Connecting.");
						pBluetoothSocket.Connect();

						break;
					}
					else
					{
						CDebug.Debug("CPrinters::Print: Not using reflection.");
						if (m_bLog) CDebug.Write("CPrinters::Print: Not using reflection.");
						Java.Util.UUID	pSPPUUID;
						// Without reflection the socket is found by service lookup for this fixed
						// RFCOMM service UUID.
						pSPPUUID = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
						if (m_bSecureConnection) {
							CDebug.Debug("CPrinters::Print: Using secure connection.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Using secure connection.");
							pBluetoothSocket = pBluetoothDevice.CreateRfcommSocketToServiceRecord(pSPPUUID);
						} else {
							CDebug.Debug("CPrinters::Print: Using insecure connection.");
							if (m_bLog) CDebug.Write("CPrinters::Print: Using insecure connection.");
							pBluetoothSocket = pBluetoothDevice.CreateInsecureRfcommSocketToServiceRecord(pSPPUUID);
						}
						CDebug.Debug("CPrinters::ConnectBluetooth: Connecting.");
						pBluetoothSocket.Connect();
						
						break;
					}
				}
		        catch (Exception Exception)
				{
					// When creating the socket itself threw, pBluetoothSocket is still null, and
					// the exception from Close is swallowed here.
					iTriedTimes++;
					try
					{
						pBluetoothSocket.Close();
					} 
					catch (Exception)
					{
					}
					pBluetoothSocket = null;
					if (pStopwatch.ElapsedMilliseconds < m_iConnectionTimeout)
					{
						CDebug.Debug("CPrinters::Print: Got exception, retrying in 300 ms ..." + " [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
						if (m_bLog) CDebug.Write("CPrinters::Print: Got exception, retrying in 300 ms ..." + " [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
						Thread.Sleep(300);
					}
					else
					{
						string sConnectionMethod;
						if (m_bUseReflection)
						{
							sConnectionMethod = "using reflection";
						}
						else
						{
							sConnectionMethod = "not using reflection";
						}
						CDebug.Debug("CPrinters::Print: Got exception" + " [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
						CDebug.Write("CPrinters::Print: Got exception when trying to print " + sConnectionMethod + "." + " [" + Exception.Message + "]" + "\r\n" + Exception.StackTrace);
						m_sLastError = "Napaka pri povezavi na tiskalnik.";
						m_bBluetoothConnecting = false;
						m_pBluetoothMutex.ReleaseMutex();
	                    return;
					}
					continue;
				}
			}

			// The socket is published only after Connect succeeded, so other code never sees a
			// half-open connection.
			m_pBluetoothSocket = pBluetoothSocket;
			CDebug.Debug("CPrinters::Print: Successfully connected in " + pStopwatch.ElapsedMilliseconds + "ms. Failed connections: " + iTriedTimes);
			if (m_bLog) CDebug.Write("CPrinters::Print: Successfully connected in " + pStopwatch.ElapsedMilliseconds + "ms. Failed connections: " + iTriedTimes);
			m_bBluetoothConnecting = false;
            m_pBluetoothMutex.ReleaseMutex();
		}
		catch (Exception pException)
		{
			string	sMessage;
			m_sLastError = pException.Message;
			sMessage = "CPrinters::Print: Got unhandled exception." + " [" + pException.Message + "]" + "\r\n" + pException.StackTrace;
			CDebug.Write(sMessage);
			m_bBluetoothConnecting = false;
			m_pBluetoothMutex.ReleaseMutex();
		}
    }
	
    /// <summary>
    /// Starts ConnectBluetooth on a new thread so a connection can be prepared before printing.
    /// Nothing happens while a connect is already running, and ConnectBluetooth itself skips the
    /// work if a socket is already open.
    /// </summary>
    public void
    ConnectBluetoothInNewThread()
    {
		if (m_bBluetoothConnecting)
		{
			return;
		}

        Thread pThread = new Thread(new ThreadStart(ConnectBluetooth));
        pThread.Name = "CHtmlPrinter::ConnectBluetooth";
        pThread.Start();		
    }
	
    /// <summary>
    /// Only acts for Bluetooth titles. If a connect is running, the pending flag asks it to stop at
    /// its next retry; then this call waits for the mutex, so it blocks until that connect has
    /// returned.
    /// </summary>
    public void
    DisconnectBluetooth()
    {
		if (!m_sTitle.ToUpper().StartsWith("BT")) return;

		CDebug.Debug("CHtmlPrinter::DisconnectBluetooth: Waiting mutex to become free.");
		if (m_bLog) CDebug.Write("CHtmlPrinter::DisconnectBluetooth: Waiting mutex to become free.");
		if (m_bBluetoothConnecting)
		{
			m_bBluetoothDisconnectPending = true;
		}
        m_pBluetoothMutex.WaitOne();

        if (m_pBluetoothSocket == null)
		{
			CDebug.Debug("CHtmlPrinter::DisconnectBluetooth: Socket is null, it is already disconnected.");
			if (m_bLog) CDebug.Write("CHtmlPrinter::DisconnectBluetooth: Socket is null, it is already disconnected.");
			m_bBluetoothDisconnectPending = false;
            m_pBluetoothMutex.ReleaseMutex();
			return;
		}

		try
		{
			// Each close is tried on its own, so a failure in one still lets the others run before
			// the socket is cleared.
			m_pBluetoothSocket.InputStream.Close();
		} 
		catch (Exception)
		{
		}
		try
		{
			m_pBluetoothSocket.OutputStream.Close();
		} 
		catch (Exception)
		{
		}
		try
		{
			m_pBluetoothSocket.Close();
		} 
		catch (Exception)
		{
		}
        m_pBluetoothSocket = null;

		CDebug.Debug("CHtmlPrinter::DisconnectBluetooth: Successfully disconnected.");
		if (m_bLog) CDebug.Write("CHtmlPrinter::DisconnectBluetooth: Successfully disconnected.");
		m_bBluetoothDisconnectPending = false;
        m_pBluetoothMutex.ReleaseMutex();
	}

	#endregion

	#region IDisposable

	private void
	Cleanup()
	{
		try
		{
		}
        catch (Exception pException)
		{
			string sMessage = pException.Message + "(";
			sMessage += pException.StackTrace;
			sMessage += ")";
			sMessage += "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	protected virtual void 
	Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			Cleanup();
		}
	}

	/// <summary>
	/// Disposing only runs Cleanup; an open Bluetooth connection is closed by Die or
	/// DisconnectBluetooth, not here.
	/// </summary>
	public void 
	Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	#endregion
}
