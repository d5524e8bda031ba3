/*
 * Reads one weight from a balance and reports progress and the result through the Response event.
 * GetWeight stores the settings and starts a worker thread. For a BT port name, the worker
 * connects through ConnectBluetooth and wraps the socket in a CStreamReader. It then repeats read
 * attempts, parsed per BalanceType, until a stable, in-range, positive weight is found. It rounds
 * the weight, maps the unit, raises a Successful event and disconnects. Die only flags a stop,
 * which the worker later turns into an Aborted event, and m_pBluetoothMutex keeps connect and
 * disconnect from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using System.Globalization;

using QuareTra;
using System.Data;

using System.Diagnostics;

using System.Runtime.InteropServices;

internal class CBalance
{
	// Za debugging

	public static int InitializeWait = 500;
	/// <summary>
	/// Timings are in milliseconds. InitializeWait is the pause before each read attempt, and
	/// LoopSleep is the pause between polls inside one reply wait.
	/// </summary>
	public static int LoopSleep = 500;
	/// <summary>
	/// Bounds one reply wait. Once it is exceeded, the attempt is abandoned and the outer loop
	/// starts a new one.
	/// </summary>
	public static int MessageTimeout = 2000;
	public static int ReadTimeout = 3000;
	public static int WriteTimeout = 3000;
		
	// Ostalo
	
	public string m_sLastMessage;
	
	/// <summary>
	/// Raised on the worker thread for progress and results, and on the caller's thread by Die.
	/// Handlers that touch Android views must move to the UI thread.
	/// </summary>
	public event BalanceEventHandler Response;
	
	/// <summary>
	/// Set by ConnectBluetooth when it fails. MainLoop then sends it as the message of the
	/// connection-failure event.
	/// </summary>
	public string m_sLastError;
	
	/// <summary>
	/// Serializes ConnectBluetooth and DisconnectBluetooth. Every path through either method that
	/// takes it also releases it before returning.
	/// </summary>
	public System.Threading.Mutex m_pBluetoothMutex;
	/// <summary>
	/// True while ConnectBluetooth holds the mutex. DisconnectBluetooth reads it to decide whether
	/// to ask a running connect to give up through m_bBluetoothDisconnectPending.
	/// </summary>
	public bool m_bBluetoothConnecting;
	public bool m_bBluetoothDisconnectPending;
		
	/// <summary>
	/// Non-null only while a connection is up. ConnectBluetooth returns early when it is set, and
	/// DisconnectBluetooth nulls it after closing it.
	/// </summary>
	public Android.Bluetooth.BluetoothSocket m_pBluetoothSocket;
	/// <summary>
	/// Created by MainLoop over the socket's input stream after a connect succeeds. It is drained
	/// at the start of each attempt and read byte by byte by the Digi case.
	/// </summary>
	public CStreamReader m_pBluetoothReader;
	
	/// <summary>
	/// Chooses between a JNI call to a hidden device method and the public service-record API in
	/// ConnectBluetooth. m_bSecureConnection picks the secure or insecure variant in either path.
	/// </summary>
	public bool m_bUseReflection;
	public bool m_bSecureConnection;
	/// <summary>
	/// Total time ConnectBluetooth keeps retrying. GetWeight resets it to 30000 on every call.
	/// </summary>
	public int m_iConnectionTimeout;
		
	/// <summary>
	/// Lifecycle of one weighing: GetWeight sets StartPending, the worker sets Running, Die
	/// requests StopPending, and the worker finishes at Stopped.
	/// </summary>
	private enum Status
	{
		Stopped,
		StartPending,
		Running,
		StopPending,
	};
	/// <summary>
	/// Static, so all CBalance instances read and write this one status.
	/// </summary>
	private static Status m_iStatus;

	private System.Threading.Thread m_pThread;
	
	private BalanceType m_iType;
	private BalanceFormat m_iFormat;
	/// <summary>
	/// Boxed limits where null disables the check. MainLoop unboxes them with casts, so the minimum
	/// and maximum must box a decimal and m_iRound must box an int.
	/// </summary>
	private System.ValueType m_iMinWeight;
	private System.ValueType m_iMaxWeight;
	private System.ValueType m_iRound;
	
	private bool m_bLog;

	/// <summary>
	/// A name starting with BT, in any case, selects Bluetooth, and the rest after those two
	/// characters is the device address.
	/// </summary>
	private string m_sPortName;
	
	/// <summary>
	/// Creates only the mutex. The socket, reader and worker thread come later from GetWeight and
	/// MainLoop.
	/// </summary>
	public CBalance()
	{
		m_pBluetoothMutex = new System.Threading.Mutex();
	}
		
	// Ta procedura začne tehtanje.	
	public void GetWeight(
		BalanceType iType,
		string sPortName,
		bool bUseReflection,
		bool bSecureConnection,
		BalanceFormat iFormat,
		ValueType iMinWeight,
		ValueType iMaxWeight,
		ValueType iRound,
		bool bLog
	)
	{
		// All settings are stored before the thread starts, so MainLoop sees them set. The call
		// returns at once, and results arrive only through Response.
		m_iType = iType;
		m_sPortName = sPortName;
		m_iFormat = iFormat;
		m_iMinWeight = iMinWeight;
		m_iMaxWeight = iMaxWeight;
		m_iRound = iRound;
		m_bLog = bLog;
		// Stays StartPending until the worker's first step sets Running; until then Die does
		// nothing.
		m_iStatus = Status.StartPending;
		m_iConnectionTimeout = 30000;
		
		m_bUseReflection = bUseReflection;
		m_bSecureConnection = bSecureConnection;
        m_pThread = new Thread(new ThreadStart(MainLoop))
        {
            Name = nameof(CBalance) + "::" + nameof(MainLoop)
        };
		m_pThread.Start();
	}

	// Ta procedura prekine tehnanje.
	public void Die()
	{
		// Only a running weighing can be cancelled. The request is just a flag, which MainLoop
		// sees at the top of its next attempt, or during AgrAm's wait for a sign, before it
		// disconnects and reports Aborted.
		if (m_iStatus == Status.Running)
		{
			m_iStatus = Status.StopPending;
			
			BalanceEventArgs p = new BalanceEventArgs()
			{
				m_sMessage = "Prekinjam tehtanje ...",
			};
			
			string s;
			
			s = nameof(CBalance) + ": Cancelling balance.";
			
			CDebug.Debug(s);
			
			if (m_bLog)
			{
				CDebug.Write(s);
			}
		
			// This immediate notice carries status Error. The Aborted event follows later from the
			// worker thread.
			p.m_iStatus = BalanceStatus.Error;
		
			Response?.Invoke(this, p);
		}
	}
	
	/// <summary>
	/// Runs on the worker thread and holds m_pBluetoothMutex for its whole run. It reports failure
	/// only through m_sLastError and a still-null m_pBluetoothSocket, which MainLoop checks
	/// afterwards.
	/// </summary>
	public void ConnectBluetooth()
	{
		try
		{
			// Each return below releases the mutex itself, and the outer catch releases it for
			// unexpected exceptions.
			m_pBluetoothMutex.WaitOne();
			
			m_bBluetoothConnecting = true;
			
			string sAddress;
			
			if (m_sPortName.ToUpper().StartsWith("BT"))
			{
				// Drops the two-character prefix and keeps the address in its original case.
				sAddress = m_sPortName.Substring(2);
			}
			else
			{
				m_sLastError = "Tehtnica ni nastavljena na Bluetooth.";
				m_bBluetoothConnecting = false;
				m_pBluetoothMutex.ReleaseMutex();
				return;
			}
			
			// An existing socket means a connection from an earlier weighing is still up, so it is
			// left as it is.
			if (m_pBluetoothSocket != null)
			{
				m_bBluetoothConnecting = false;
				m_pBluetoothMutex.ReleaseMutex();
				return;
			}
			
			Android.Bluetooth.BluetoothAdapter pAdapter;
			
			pAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
			
			if (!pAdapter.IsEnabled)
			{
				m_sLastError = "Bluetooth ni vklopljen.";
				m_bBluetoothConnecting = false;
				m_pBluetoothMutex.ReleaseMutex();
				return;
			}
			
			CDebug.Debug("CPrinters::ConnectBluetooth: Canceling discovery.");
			
			// A failed discovery cancel is only logged, and the connect goes ahead either way.
			if (!pAdapter.CancelDiscovery())
			{
				CDebug.Debug("CPrinters::Print: Warning, cancel discovery failed.");
				
				if (m_bLog)
				{
					CDebug.Write("CPrinters::Print: Warning, cancel discovery failed.");
				}
			}
			else
			{
				CDebug.Debug("CPrinters::Print: Cancel discovery successful.");
				
				if (m_bLog)
				{
					CDebug.Write("CPrinters::Print: Cancel discovery successful.");
				}
			}
			
			Android.Bluetooth.BluetoothDevice pDevice;
			
			pDevice = pAdapter.GetRemoteDevice(sAddress);
			
			if (pDevice == null)
			{
				m_sLastError = "Ne najdem izbrane tehtnice.";
				m_bBluetoothConnecting = false;
				m_pBluetoothMutex.ReleaseMutex();
				return;
			}
			
			// Measures the total time spent across all attempts, which is compared with
			// m_iConnectionTimeout.
			Stopwatch pTimer = new Stopwatch();
			
			pTimer.Start();
			
			Android.Bluetooth.BluetoothSocket pSocket;
			
			pSocket = null;
			
			int iFailedConnections;
			
			iFailedConnections = 0;
			
			// Each pass tries one new socket. Success breaks out with pSocket set, and an
			// exception retries after 300 ms until m_iConnectionTimeout has passed. With 30000 ms
			// and instant failures that is about 100 tries, and fewer when Connect itself takes
			// time.
			while (true)
			{
				// DisconnectBluetooth sets this flag to cancel a connect in progress. It is
				// cleared here so the next connect is not cancelled as well.
				if (m_bBluetoothDisconnectPending)
				{
					m_bBluetoothDisconnectPending = false;
					m_sLastError = "Povezovanje na tehtnico je prekinjeno.";
					m_bBluetoothConnecting = false;
					m_pBluetoothMutex.ReleaseMutex();
					return;
				}
				
				try
				{
					if (m_bUseReflection)
					{
						CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Using reflection.");
						
						if (m_bLog)
						{
							CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Using reflection.");
						}
						
						if (m_bSecureConnection)
						{
							CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Using secure connection.");
							
							if (m_bLog)
							{
								CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Using secure connection.");
							}
						}
						else
						{
							CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Using insecure connection.");
							
							if (m_bLog)
							{
								CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Using insecure connection.");
							}
						}
						
						string sMethod;
						
						if (m_bSecureConnection)
						{
							sMethod = "createRfcommSocket";
						}
						else
						{
							sMethod = "createInsecureRfcommSocket";
						}
						
						IntPtr pMethod;
						
						// Looks up a BluetoothDevice method by its JNI name and signature: it
						// takes one int and returns a BluetoothSocket.
						pMethod = Android.Runtime.JNIEnv.GetMethodID(pDevice.Class.Handle, sMethod, "(I)Landroid/bluetooth/BluetoothSocket;");
						
						Android.Runtime.JValue[] pArguments;
						
						// The single int argument passed to that method is 1.
						pArguments = new Android.Runtime.JValue[] { new Android.Runtime.JValue(1) };
						
						IntPtr pHandle;
						
						pHandle = Android.Runtime.JNIEnv.CallObjectMethod(pDevice.Handle, pMethod, pArguments);
						
						// Wraps the returned JNI handle as a managed BluetoothSocket and takes
						// over its local reference.
						pSocket = Java.Lang.Object.GetObject<Android.Bluetooth.BluetoothSocket>(pHandle, Android.Runtime.JniHandleOwnership.TransferLocalRef);
						
						CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Connecting.");
						
						pSocket.Connect();
						
						break;
					}
					
					CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Not using reflection.");
					
					if (m_bLog)
					{
						CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Not using reflection.");
					}
					
					Java.Util.UUID pUuid;
					
					// The well-known Serial Port Profile UUID, used to request an RFCOMM socket
					// from the device's service record.
					pUuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
					
					if (m_bSecureConnection)
					{
						CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Using secure connection.");
						
						if (m_bLog)
						{
							CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Using secure connection.");
						}
						
						pSocket = pDevice.CreateRfcommSocketToServiceRecord(pUuid);
					}
					else
					{
						CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Using insecure connection.");
						
						if (m_bLog)
						{
							CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Using insecure connection.");
						}
						
						pSocket = pDevice.CreateInsecureRfcommSocketToServiceRecord(pUuid);
					}
					
					CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Connecting.");
					
					pSocket.Connect();
					
					break;
				}
				catch (Exception p)
				{
					// The failed socket is closed quietly and dropped, so the next pass builds a
					// fresh one. When creation itself failed, pSocket is null and the Close
					// exception is swallowed here.
					iFailedConnections++;
					
					try
					{
						pSocket.Close();
					}
					catch (Exception)
					{
					}
					
					pSocket = null;
					
					string s;
					
					// If time remains the attempt is retried. Once the budget is spent, the
					// failure is logged, recorded in m_sLastError, and the method returns with no
					// socket.
					if (pTimer.ElapsedMilliseconds < m_iConnectionTimeout)
					{
						s = nameof(CBalance) + "::ConnectBluetooth: Got exception, retrying in 300 ms ..." + " [" + p.Message + "]" + "\r\n" + p.StackTrace;
						
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						Thread.Sleep(300);
						
						continue;
					}
					
					string sReflection;
					
					if (m_bUseReflection)
					{
						sReflection = "using reflection";
					}
					else
					{
						sReflection = "not using reflection";
					}
					
					CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Got exception when trying to connect to BT device " + " [" + p.Message + "]" + "\r\n" + p.StackTrace);
					
					// This log write happens even when m_bLog is false, so connect failures are
					// always written.
					CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Got exception when trying to connect to BT device " + sReflection + "." + " [" + p.Message + "]" + "\r\n" + p.StackTrace);
					
					m_sLastError = "Napaka pri povezavi na tehtnico.";
					m_bBluetoothConnecting = false;
					m_pBluetoothMutex.ReleaseMutex();
					return;
				}
			}
			
			// The socket is published only after Connect succeeded, so a non-null
			// m_pBluetoothSocket always means connected.
			m_pBluetoothSocket = pSocket;
			
			CDebug.Debug(nameof(CBalance) + "::ConnectBluetooth: Successfully connected in " + pTimer.ElapsedMilliseconds + "ms. Failed connections: " + iFailedConnections);
			
			if (m_bLog)
			{
				CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Successfully connected in " + pTimer.ElapsedMilliseconds + "ms. Failed connections: " + iFailedConnections);
			}
			
			m_bBluetoothConnecting = false;
			m_pBluetoothMutex.ReleaseMutex();
		}
		catch (Exception p)
		{
			// Any exception outside the retry loop, such as a missing adapter, ends here. Its
			// message becomes m_sLastError and the socket field is left unchanged.
			m_sLastError = p.Message;
			
			CDebug.Write(nameof(CBalance) + "::ConnectBluetooth: Got unhandled exception." + " [" + p.Message + "]" + "\r\n" + p.StackTrace);
			
			m_bBluetoothConnecting = false;
			m_pBluetoothMutex.ReleaseMutex();
		}
	}
	
	/// <summary>
	/// Non-Bluetooth ports have no socket to close.
	/// </summary>
	public void DisconnectBluetooth()
	{
		if (!m_sPortName.ToUpper().StartsWith("BT"))
		{
			return;
		}
		
		CDebug.Debug(nameof(CBalance) + "::DisconnectBluetooth: Waiting mutex to become free.");
		
		if (m_bLog)
		{
			CDebug.Write(nameof(CBalance) + "::DisconnectBluetooth: Waiting mutex to become free.");
		}
		
		// Set before waiting, so a connect in progress gives up at its next pass and releases the
		// mutex. Without it, this call could block for the whole connection timeout.
		if (m_bBluetoothConnecting)
		{
			m_bBluetoothDisconnectPending = true;
		}
		
		// Blocks until no connect is running, so the socket is never closed while being created.
		m_pBluetoothMutex.WaitOne();
		
		if (m_pBluetoothSocket == null)
		{
			CDebug.Debug(nameof(CBalance) + "::DisconnectBluetooth: Socket is null, it is already disconnected.");
			
			if (m_bLog)
			{
				CDebug.Write(nameof(CBalance) + "::DisconnectBluetooth: Socket is null, it is already disconnected.");
			}
			
			// Cleared on every exit, so a later ConnectBluetooth is not cancelled by a stale
			// request.
			m_bBluetoothDisconnectPending = false;
			m_pBluetoothMutex.ReleaseMutex();
			return;
		}
		
		// Each close has its own try, so a failure on one stream does not stop the others or the
		// socket from being closed.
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
		
		CDebug.Debug(nameof(CBalance) + "::DisconnectBluetooth: Successfully disconnected.");
		
		if (m_bLog)
		{
			CDebug.Write(nameof(CBalance) + "::DisconnectBluetooth: Successfully disconnected.");
		}
		
		m_bBluetoothDisconnectPending = false;
		m_pBluetoothMutex.ReleaseMutex();
	}
		
	/// <summary>
	/// Worker thread body. It connects if needed and announces readiness, then repeats read
	/// attempts until a weight passes the checks or the run is aborted. After that it reports the
	/// result, disconnects, and waits until the status reaches Stopped.
	/// </summary>
	private void MainLoop()
	{		
		string s;
		
		// Copied into iWeight before any reading, so iWeight holds -1 until a case parses a reply.
		int iDebugPresetWeight = -1;
		
		// The reading that counts as an empty balance. It is also the value encoded into the Dibal
		// request.
		int iZero = 0;
		
		// Scales iZero for the Dibal request; with iZero at 0, the encoded number is 0.
		int iMultiplier = 100;
		
		int iBytesRead = 0;
		
		char bByteRead = '\0';
		
		decimal iWeight;

		string sUnit = null;
		string sTemp;
		
		// Set on a connection or read failure, or on a stop request. It skips the read loop and
		// the success report, and the check after the switch uses it to leave the loop.
		bool bAborted = false;
		
		m_iStatus = Status.Running;
		
		s = nameof(CBalance) + "::MainLoop: Started new thread.";
		
		CDebug.Debug(s);
		
		if (m_bLog)
		{
			CDebug.Write(s);
		}

		iWeight = iDebugPresetWeight;
		
		BalanceEventArgs pEventArgs1;
		
		pEventArgs1 = new BalanceEventArgs()
		{
			m_sMessage = "Poteka povezovanje na tehtnico.",
			m_iStatus = BalanceStatus.Error,
		};
		
		// Events are checked against m_sLastMessage, so a notice repeated on every poll, such as
		// the one for waiting on a stable weight, is raised once until a different message goes
		// out. m_sLastMessage is reset to null when the thread ends.
		if (m_sLastMessage != pEventArgs1.m_sMessage)
		{
			Response?.Invoke(this, pEventArgs1);
		}
		
		m_sLastMessage = pEventArgs1.m_sMessage;
		
		s = nameof(CBalance) + "::MainLoop: Connecting to balance.";
		
		CDebug.Debug(s);
		
		if (m_bLog)
		{
			CDebug.Write(s);
		}
		
		// Only Bluetooth ports get a connection and a new reader here. Other port names reach the
		// loop without a reader being created.
		if (m_sPortName.ToUpper().StartsWith("BT"))
		{
			string sAddress;
			
			sAddress = m_sPortName.Substring(2);
			
			CDebug.Debug(nameof(CBalance) + "::MainLoop: Getting weight from BT device. [" + sAddress + "].");
			
			if (m_bLog)
			{
				CDebug.Write(nameof(CBalance) + "::MainLoop: Getting weight from BT device. [" + sAddress + "].");
			}
			
			// A socket left from an earlier weighing is reused. Otherwise ConnectBluetooth blocks
			// this thread for up to m_iConnectionTimeout.
			if (m_pBluetoothSocket == null)
			{
				CDebug.Debug(nameof(CBalance) + "::MainLoop: Connecting to device.");
		
				if (m_bLog)
				{
					CDebug.Write(nameof(CBalance) + "::MainLoop: Connecting to device.");
				}
				
				ConnectBluetooth();
			}
			else
			{
				CDebug.Debug(nameof(CBalance) + "::MainLoop: Already connected to device.");
		
				if (m_bLog)
				{
					CDebug.Write(nameof(CBalance) + "::MainLoop: Already connected to device.");
				}
			}
			
			// Still null means ConnectBluetooth failed. Its m_sLastError becomes the user message,
			// raised without the duplicate check, and the weighing is aborted before the read
			// loop.
			if (m_pBluetoothSocket == null)
			{
				BalanceEventArgs pEventArgs3;
				
				s = nameof(CBalance) + "::MainLoop: Error connecting to device. [" + m_sLastError + "]";
		
				pEventArgs3 = new BalanceEventArgs()
				{
					m_sMessage = m_sLastError,
					m_iStatus = BalanceStatus.Error,
				};
			
				Response?.Invoke(this, pEventArgs3);
		
				CDebug.Debug(s);
		
				if (m_bLog)
				{
					CDebug.Write(s);
				}
			
				bAborted = true;
			}
			else
			{
				// The reader starts its own thread right away and queues every byte the socket
				// delivers until it is stopped or the stream ends.
				m_pBluetoothReader = new CStreamReader(m_pBluetoothSocket.InputStream);
			}
		}
		
		// Javi da je tehtnica pripravljena na tehtanje.
		
		if (!bAborted)
		{
			// AgrAm gets a different prompt that names the PRT key, and every other type gets the
			// generic prompt. Both carry status Ok.
			switch (m_iType)
			{
				case BalanceType.AgrAm:
				{
					BalanceEventArgs pEventArgs12;
					
					pEventArgs12 = new BalanceEventArgs()
					{
						m_sMessage = "Postavite artikel na tehtnico in pritisnite PRT.",
						m_iStatus = BalanceStatus.Ok,
					};
					
					if (m_sLastMessage != pEventArgs12.m_sMessage)
					{	
						Response?.Invoke(this, pEventArgs12);
					}
			
					m_sLastMessage = pEventArgs12.m_sMessage;
					
					break;
				}
				default:
				{
					BalanceEventArgs pEventArgs13;
					
					pEventArgs13 = new BalanceEventArgs()
					{
						m_sMessage = "Postavite artikel na tehtnico.",
						m_iStatus = BalanceStatus.Ok,
					};
					
					if (m_sLastMessage != pEventArgs13.m_sMessage)
					{	
						Response?.Invoke(this, pEventArgs13);
					}
			
					m_sLastMessage = pEventArgs13.m_sMessage;
					
					break;
				}
			}
		}

		// Each pass is one read attempt. A stop request is checked only here, and in AgrAm's sign
		// wait, so Die takes effect between attempts.
		while (!bAborted)
		{
			if (m_iStatus == Status.StopPending)
			{
				bAborted = true;
				break;
			}

			// Runs before every attempt, including retries, so a failed attempt costs at least
			// InitializeWait plus the reply wait.
			Thread.Sleep(InitializeWait);
			
			// Na vsakem začetku počistim buffer.
			
			CDebug.Debug(nameof(CBalance) + "::MainLoop: Clearing buffer.");
			
			{
				byte[] bBuffer;
				
				// Drains whatever the reader queued since the last attempt, so stale or partial
				// replies do not mix into this one. With no reader the result is an empty array.
				bBuffer = m_pBluetoothReader?.GetBuffer() ?? new byte[0];
				
				if (bBuffer.Length > 0)
				{
					CDebug.Debug(nameof(CBalance) + "::MainLoop: Cleared buffer.");
				}
				else
				{
					CDebug.Debug(nameof(CBalance) + "::MainLoop: Buffer is empty already.");
				}
			}
			
			// Inside this switch, continue abandons the attempt and starts the next pass of the
			// outer loop. A break means either a reading was parsed into iWeight and sUnit, or
			// bAborted was set.
			switch (m_iType)
			{
				// Mettler-Toledo
				
				case BalanceType.MettlerToledo:
				{
					// A Mettler-Toledo reply is one line of space-separated fields ending at CR or
					// LF.
					s = nameof(CBalance) + "::MainLoop: Sending request to balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
				
					sTemp = "";
					
					string[] sTemp2;
					
					sTemp2 = null;

					s = nameof(CBalance) + "::MainLoop: Waiting for answer from balance.";
					
					CDebug.Debug(s);
					
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					Stopwatch pTimer = new Stopwatch();
					
					pTimer.Start();
					
					bool bSuccess1;
					
					bSuccess1 = false;
	
					// Polls every LoopSleep and gives up once MessageTimeout has passed without a
					// line end. With the defaults of 500 and 2000 ms, that is after four or five
					// polls, roughly 2 to 2.5 s.
					while (true)
					{
						Thread.Sleep(LoopSleep);
					
						while (iBytesRead > 0)
						{
							if (bByteRead == '\n' || bByteRead == '\r')
							{
								bSuccess1 = true;
								break;
							}
	
							sTemp = sTemp + bByteRead;
						}
					
						if (bSuccess1)
						{
							break;
						}
						
						if (pTimer.ElapsedMilliseconds > MessageTimeout)
						{
							s = nameof(CBalance) + "::MainLoop: Timeout waiting for answer. Starting again.";
							
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							
							break;
						}
					}
					
					if (!bSuccess1)
					{
						continue;
					}
					
					// Collapses runs of spaces to single spaces so Split yields one token per
					// field; "S  S    12.34 g" becomes "S S 12.34 g".
					while (true)
					{
						if (!sTemp.Contains("  "))
						{
							break;
						}
						
						sTemp = sTemp.Replace("  ", " ");
					}
	
					try
					{
						sTemp2 = sTemp.Split(' ');
					}
					catch (Exception)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}

					if (sTemp2.Length == 0)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}

					s = nameof(CBalance) + "::MainLoop: Got message. [" + sTemp + "]";
					
					CDebug.Debug(s);
					
					if (m_bLog)
					{
						CDebug.Write(s);
					}

					s = nameof(CBalance) + "::MainLoop: Processing message.";
					
					CDebug.Debug(s);
					
					if (m_bLog)
					{
						CDebug.Write(s);
					}

					// I4, ES, ET and EL are treated alike: the balance is reported as initializing
					// and polled again.
					if (sTemp2[0] == "I4" || sTemp2[0] == "ES" || sTemp2[0] == "ET" || sTemp2[0] == "EL")
					{
						BalanceEventArgs pEventArgs7;
						
						pEventArgs7 = new BalanceEventArgs()
						{
							m_sMessage = "Tehtnica se inicializira.",
							m_iStatus = BalanceStatus.Ok,
						};
						
						if (m_sLastMessage != pEventArgs7.m_sMessage)
						{
							Response?.Invoke(this, pEventArgs7);

							m_sLastMessage = pEventArgs7.m_sMessage;
						}

						s = nameof(CBalance) + "::MainLoop: Balance is initializing.";
						
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
					else if (sTemp2[0] == "S")
					{
						if (sTemp2.Length < 2)
						{
							s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
							
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							
							continue;
						}
						
						// Vrednost še ni stabilna, kar je označeno z I
						
						if (sTemp2[1] == "I")
						{
							BalanceEventArgs pEventArgs8;
									
							pEventArgs8 = new BalanceEventArgs()
							{
								m_sMessage = "Čakam na stabilno stanje tehtnice.",
								m_iStatus = BalanceStatus.Ok,
							};
						
							if (m_sLastMessage != pEventArgs8.m_sMessage)
							{
								Response?.Invoke(this, pEventArgs8);
		
								m_sLastMessage = pEventArgs8.m_sMessage;
							}
						
							s = nameof(CBalance) + "::MainLoop: Waiting for stable weight.";
							
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							continue;
						}

						// Ali je presegel zgornjo mejo, kar je označeno z znakom +

						if (sTemp2[1] == "+")
						{
							BalanceEventArgs pEventArgs9;
									
							pEventArgs9 = new BalanceEventArgs()
							{
								m_sMessage = "Teža na tehtnici je prevelika.",
								m_iStatus = BalanceStatus.Error,
							};
						
							if (m_sLastMessage != pEventArgs9.m_sMessage)
							{
								Response?.Invoke(this, pEventArgs9);
		
								m_sLastMessage = pEventArgs9.m_sMessage;
							}
						
							s = nameof(CBalance) + "::MainLoop: Overload.";
							
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							continue;
						}
						
						// Ali je presegel spodnjo mejo, kar je označeno z znakom -
						
						if (sTemp2[1] == "-")
						{
							BalanceEventArgs pEventArgs10;
									
							pEventArgs10 = new BalanceEventArgs()
							{
								m_sMessage = "Teža na tehtnici je premajhna.",
								m_iStatus = BalanceStatus.Error,
							};
						
							if (m_sLastMessage != pEventArgs10.m_sMessage)
							{
								Response?.Invoke(this, pEventArgs10);
		
								m_sLastMessage = pEventArgs10.m_sMessage;
							}
						
							s = nameof(CBalance) + "::MainLoop: Underload.";
							
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							continue;
						}
						
						// Za MT je značilen S v drugem mestu.

						if (sTemp2[1] == "S")
						{
							s = nameof(CBalance) + "::MainLoop: Got expected message from balance.";
							
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
						}
						else
						{
							s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";

							CDebug.Debug(s);

							if (m_bLog)
							{
								CDebug.Write(s);
							}
						
							continue;
						}
						
						// A stable reply must also carry the weight and the unit. For "S S 12.34
						// g", field 2 parses to 12.34 and field 3 becomes the unit G.
						if (sTemp2.Length < 4)
						{
							s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";

							CDebug.Debug(s);
						
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							
							continue;
						}
						
						try
						{
							// Parsed with en-US rules, so the decimal separator is a point
							// whatever the device locale.
							iWeight = decimal.Parse(
								sTemp2[2], new CultureInfo("en-US")
							);
						}
						catch (Exception)
						{
							s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							
							continue;
						}
						
						// Uppercased so it matches the unit table after the loop, then trimmed. An
						// empty unit is rejected and the attempt repeats.
						sUnit = sTemp2[3].ToUpper();

						if (sUnit != null && !sUnit.Equals(""))
						{
							sUnit = sUnit.Trim();
						}
						
						if (sUnit.Length == 0)
						{
							s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							
							continue;
						}
					}
					else
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
					
					// A stable, parsed reading leaves the switch for the range checks.
					break;
				}
				
				// CAS
				
				case BalanceType.CAS:
				{
					// CAS waits first for an ACK byte (6), then for a frame enclosed by STX (2)
					// and ETX (3). The log lines mark the ENQ and DC1 steps, and a timeout at
					// either stage restarts the attempt.
					s = nameof(CBalance) + "::MainLoop: Sending request to balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					try
					{
						s = nameof(CBalance) + "::MainLoop: Sending [ENQ].";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
					}
					catch (Exception p1)
					{
						BalanceEventArgs pEventArgs4;
										
						pEventArgs4 = new BalanceEventArgs()
						{
							m_sMessage = "Napaka pri pošiljanju zahtevke na tehtnico. [" + p1.Message + "]",
							m_iStatus = BalanceStatus.Error,
						};
						
						Response?.Invoke(this, pEventArgs4);

						s = nameof(CBalance) + "::MainLoop: Error while sending request to terminal. [" + pEventArgs4.m_sMessage + "]";
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
				
						bAborted = true;
						break;
					}

					s = nameof(CBalance) + "::MainLoop: Waiting for answer from balance. Expecting [ACK].";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}

					Stopwatch pTimer = new Stopwatch();
					pTimer.Start();
					bool bSuccess = false;

					while (true)
					{
						Thread.Sleep(LoopSleep);
								
						if (iBytesRead > 0)
						{
							// Any byte other than ACK is logged and ignored. Waiting continues
							// until ACK arrives or MessageTimeout passes.
							if (bByteRead == 6)
							{
								bSuccess = true;
							}
							else
							{
								s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + bByteRead + "]";
								CDebug.Debug(s);
								
								if (m_bLog)
								{
									CDebug.Write(s);
								}
							}
						}
						
						if (bSuccess)
						{
							break;
						}
						
						if (pTimer.ElapsedMilliseconds > MessageTimeout)
						{
							s = nameof(CBalance) + "::MainLoop: Timeout waiting for answer. Starting again.";
							CDebug.Debug(s);
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							break;
						}
					}
					
					if (!bSuccess)
					{
						continue;
					}

					s = nameof(CBalance) + "::MainLoop: Received [ACK].";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					try
					{
						s = nameof(CBalance) + "::MainLoop: Sending [DC1].";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
					}
					catch (Exception p1)
					{
						BalanceEventArgs pEventArgs3;
										
						pEventArgs3 = new BalanceEventArgs()
						{
							m_sMessage = "Napaka pri pošiljanju zahtevke na tehtnico. [" + p1.Message + "]",
							m_iStatus = BalanceStatus.Error,
						};
						
						Response?.Invoke(this, pEventArgs3);

						s = nameof(CBalance) + "::MainLoop: Error while sending request to terminal. [" + pEventArgs3.m_sMessage + "]";
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
				
						bAborted = true;
						break;
					}
					
					sTemp = "";
					
					s = nameof(CBalance) + "::MainLoop: Waiting for answer from balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					pTimer = new Stopwatch();
					
					pTimer.Start();

					var bSTX = false;
					var bSuccess2 = false;

					while (true)
					{
						Thread.Sleep(LoopSleep);
					
						// Bytes before STX are dropped, and so is an ETX seen before STX. After
						// STX, every byte except ETX is appended, and ETX completes the frame.
						while (iBytesRead > 0)
						{
							if (bByteRead == 2)
							{
								s = nameof(CBalance) + "::MainLoop: Received STX. Waiting packet.";
								CDebug.Debug(s);
								if (m_bLog)
								{
									CDebug.Write(s);
								}
								bSTX = true;
							}
							else if (bByteRead == 3)
							{
								if (bSTX)
								{
									s = nameof(CBalance) + "::MainLoop: Received ETX.";
									CDebug.Debug(s);
									if (m_bLog)
									{
										CDebug.Write(s);
									}
									bSuccess2 = true;
									break;
								}
								else
								{
									s = nameof(CBalance) + "::MainLoop: Received ETX, but did not received STX yet. Ignoring it and still waiting for STX.";
									CDebug.Debug(s);
									if (m_bLog)
									{
										CDebug.Write(s);
									}
								}
							}
							else if (bSTX)
							{
								sTemp = sTemp + bByteRead;
							}
							else
							{
								s = nameof(CBalance) + "::MainLoop: Received some buffer but did not received STX yet. Ignoring it. [" + bByteRead + "]";
								CDebug.Debug(s);
								if (m_bLog)
								{
									CDebug.Write(s);
								}
							}
						}
						
						if (bSuccess2)
						{
							break;
						}
						
						if (pTimer.ElapsedMilliseconds > MessageTimeout)
						{
							s = nameof(CBalance) + "::MainLoop: Timeout waiting for answer. Received buffer [" + sTemp + "]. Starting again.";
							CDebug.Debug(s);
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							break;
						}
					}
					
					if (!bSuccess2)
					{
						continue;
					}
							
					if (sTemp.Length == 0)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
		
					// The frame body must be exactly 11 characters. Character 0 is stability (U or
					// S), 1 is the sign (space or -), 2-7 the weight and 8-9 the unit. For "S
					// 1.250KG " the field " 1.250" parses to 1.250 and the unit is KG.
					if (sTemp.Length != 11)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
		
					s = nameof(CBalance) + "::MainLoop: Got message. [" + sTemp + "]";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
							
					// U marks a still-moving reading: the user is told to wait, and the attempt
					// repeats.
					if (sTemp[0] == 'U')
					{
						BalanceEventArgs pEventArgs7;
									
						pEventArgs7 = new BalanceEventArgs()
						{
							m_sMessage = "Čakam na stabilno stanje tehtnice.",
							m_iStatus = BalanceStatus.Ok,
						};
					
						if (m_sLastMessage != pEventArgs7.m_sMessage)
						{
							Response?.Invoke(this, pEventArgs7);
	
							m_sLastMessage = pEventArgs7.m_sMessage;
						}
					
						s = nameof(CBalance) + "::MainLoop: Waiting for stable weight.";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						continue;
					}
							
					if (sTemp[0] != 'S')
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
								
					// A minus sign is reported as too little weight, and the attempt repeats.
					if (sTemp[1] == '-')
					{
						BalanceEventArgs pEventArgs8;
									
						pEventArgs8 = new BalanceEventArgs()
						{
							m_sMessage = "Teža na tehtnici je premajhna.",
							m_iStatus = BalanceStatus.Error,
						};
					
						if (m_sLastMessage != pEventArgs8.m_sMessage)
						{
							Response?.Invoke(this, pEventArgs8);
	
							m_sLastMessage = pEventArgs8.m_sMessage;
						}
					
						s = nameof(CBalance) + "::MainLoop: Underload.";
						
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						continue;
					}
					
					if (sTemp[1] != ' ')
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						continue;
					}
					
					try
					{
						iWeight = decimal.Parse(
							sTemp.Substring(2, 6), new CultureInfo("en-US")
						);
					}
					catch (Exception)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						continue;
					}
					
					try
					{
						sUnit = sTemp.Substring(8, 2).ToUpper();
					}
					catch (Exception)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
		
					// Trimming lets a one-letter unit padded to two characters match: "G " becomes
					// "G".
					if (sUnit != null && !sUnit.Equals(""))
					{
						sUnit = sUnit.Trim();
					}
					
					break;
				}
				
				// OHAUS sends one line: the first ten characters are the weight, and the unit
				// starts at index 11.
				case BalanceType.OHAUS:
				{
					s = nameof(CBalance) + "::MainLoop: Sending request to balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					sTemp = "";
					
					s = nameof(CBalance) + "::MainLoop: Waiting for answer from balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					Stopwatch pTimer = new Stopwatch();
					
					pTimer.Start();
					
					bool bSuccess3;
					
					bSuccess3 = false;
		
					while (true)
					{
						Thread.Sleep(LoopSleep);
								
						while (iBytesRead > 0)
						{
							if (bByteRead == '\n' || bByteRead == '\r')
							{
								bSuccess3 = true;
								break;
							}
							
							sTemp = sTemp + bByteRead;
						}
						
						if (bSuccess3)
						{
							break;
						}
						
						if (pTimer.ElapsedMilliseconds > MessageTimeout)
						{
							s = nameof(CBalance) + "::MainLoop: Timeout waiting for answer. Starting again.";
							CDebug.Debug(s);
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							break;
						}
					}
					
					if (!bSuccess3)
					{
						continue;
					}
					
					s = nameof(CBalance) + "::MainLoop: Got message. [" + sTemp + "]";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}

					s = nameof(CBalance) + "::MainLoop: Processing message.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					// At least 12 characters guarantees both the ten-character weight field and at
					// least one unit character exist for the Substring calls.
					if (sTemp.Length < 12)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
					
						continue;
					}
						
					try
					{
						// For "     12.50 g", the leading spaces are allowed by the parse, the
						// weight is 12.50, and the unit becomes G.
						iWeight = decimal.Parse(
							sTemp.Substring(0, 10), new CultureInfo("en-US")
						);
					}
					catch (Exception)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}

					sUnit = sTemp.Substring(11).ToUpper();
					
					// At most five unit characters are kept and then trimmed, so any text beyond
					// that is cut off.
					if (sUnit.Length > 5) {
						sUnit = sUnit.Substring(0, 5);
					}

					if (sUnit != null && !sUnit.Equals(""))
					{
						sUnit = sUnit.Trim();
					}
					
					if (sUnit.Length == 0)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}

						continue;
					}
					
					break;
				}
				
				// Dibal builds a 10-byte request frame, then waits for a reply line of exactly 16
				// characters starting with 99.
				case BalanceType.Dibal:
				{
					s = nameof(CBalance) + "::MainLoop: Sending request to balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					try
					{
						byte[] bByte;

						// Frame layout: bytes 0-1 are fixed, 2-6 hold iZero times iMultiplier
						// formatted as five characters padded with "0", 7 is a checksum, and 8-9
						// are CR LF.
						bByte = new byte[10];
						
						bByte[0] = 57;
						bByte[1] = 56;

						sTemp = CFormat.Format(
							((int)((decimal)iZero * (decimal)iMultiplier)).ToString(),
							CFormat.Left,
							"0",
							5
						);
						
						for (int iStep = 0; iStep < 5; iStep++)
						{
							bByte[2 + iStep] = (byte)sTemp[iStep];
						}
						
						byte bSum;
						
						bSum = 0;

						// The checksum is the XOR of bytes 0-6, so changing any single one of them
						// changes byte 7.
						for (int iStep = 0; iStep < 7; iStep++)
						{
							bSum = (byte)(bSum ^ bByte[iStep]);
						}
						
						bByte[7] = bSum;
						bByte[8] = 13;
						bByte[9] = 10;
					}
					catch (Exception p1)
					{
						BalanceEventArgs pEventArgs10;
										
						pEventArgs10 = new BalanceEventArgs()
						{
							m_sMessage = "Napaka pri pošiljanju zahtevke na tehtnico. [" + p1.Message + "]",
							m_iStatus = BalanceStatus.Error,
						};
						
						Response?.Invoke(this, pEventArgs10);

						s = nameof(CBalance) + "::MainLoop: Error while sending request to terminal. [" + pEventArgs10.m_sMessage + "]";
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
				
						bAborted = true;
						break;
					}
					
					sTemp = "";
					
					s = nameof(CBalance) + "::MainLoop: Waiting for answer from balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					Stopwatch pTimer = new Stopwatch();
					
					pTimer.Start();
					
					bool bSuccess4;
					
					bSuccess4 = false;
		
					while (true)
					{
						Thread.Sleep(LoopSleep);
								
						while (iBytesRead > 0)
						{
							if (bByteRead == '\n' || bByteRead == '\r')
							{
								bSuccess4 = true;
								break;
							}
							
							sTemp = sTemp + bByteRead;
						}
						
						if (bSuccess4)
						{
							break;
						}
						
						if (pTimer.ElapsedMilliseconds > MessageTimeout)
						{
							s = nameof(CBalance) + "::MainLoop: Timeout waiting for answer. Starting again.";
							CDebug.Debug(s);
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							break;
						}
					}
					
					if (!bSuccess4)
					{
						continue;
					}
					
					s = nameof(CBalance) + "::MainLoop: Got message. [" + sTemp + "]";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}

					s = nameof(CBalance) + "::MainLoop: Processing message.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					if (sTemp.Length != 16 || !sTemp.StartsWith("99"))
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}

					// Character 2 is the stability flag. Anything other than '0' is treated as
					// unstable, and the attempt repeats.
					if (sTemp[2] != '0')
					{
						BalanceEventArgs pEventArgs18;
									
						pEventArgs18 = new BalanceEventArgs()
						{
							m_sMessage = "Čakam na stabilno stanje tehtnice.",
							m_iStatus = BalanceStatus.Ok,
						};
					
						if (m_sLastMessage != pEventArgs18.m_sMessage)
						{
							Response?.Invoke(this, pEventArgs18);

							m_sLastMessage = pEventArgs18.m_sMessage;
						}

						s = nameof(CBalance) + "::MainLoop: Waiting for stable weight.";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						continue;
					}
					
					try
					{
						// Characters 3-7 are the weight, and the unit is always G. A reply
						// beginning "99000250" reads as 250.
						iWeight = decimal.Parse(
							sTemp.Substring(3, 5), new CultureInfo("en-US")
						);
					}
					catch (Exception)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
					
					sUnit = "G";
					
					break;
				}

				// Digi reads the reader queue directly. Each poll it takes as many bytes as
				// BytesToRead reports and collects them until a line feed.
				case BalanceType.Digi:
				{
					var pBytes = new List<byte>();
					
					int iAvailable;
					
					char bByte;
					
					s = nameof(CBalance) + "::MainLoop: Waiting for answer from balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					Stopwatch pTimer = new Stopwatch();
					
					pTimer.Start();
					
					bool bSuccess5;
					
					bSuccess5 = false;
		
					while (true)
					{
						Thread.Sleep(LoopSleep);
						
						try
						{
							iAvailable = m_pBluetoothReader.BytesToRead;
						}
						catch (Exception p2)
						{
							BalanceEventArgs pEventArgs8;
							
							pEventArgs8 = new BalanceEventArgs()
							{
								m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + p2.Message + "]",
								m_iStatus = BalanceStatus.Error,
							};
							
							Response?.Invoke(this, pEventArgs8);

							s = nameof(CBalance) + "::MainLoop: Error reading from serial port. [" + pEventArgs8.m_sMessage + "]";
							CDebug.Debug(s);
							
							if (m_bLog)
							{
								CDebug.Write(s);
							}
				
							bAborted = true;
							break;
						}
								
						// Only this thread removes bytes while the reader thread only adds them,
						// so the count taken above is all available. Any read failure aborts the
						// weighing.
						while (iAvailable-- > 0)
						{
							try
							{
								bByte = (char)m_pBluetoothReader.ReadByte();
							}
							catch (Exception p2)
							{
								BalanceEventArgs pEventArgs8;
								
								pEventArgs8 = new BalanceEventArgs()
								{
									m_sMessage = "Napaka pri prejemanju odgovora iz tehtnice. [" + p2.Message + "]",
									m_iStatus = BalanceStatus.Error,
								};
								
								Response?.Invoke(this, pEventArgs8);

								s = nameof(CBalance) + "::MainLoop: Error reading from serial port. [" + pEventArgs8.m_sMessage + "]";
								CDebug.Debug(s);
								
								if (m_bLog)
								{
									CDebug.Write(s);
								}
				
								bAborted = true;
								break;
							}

							pBytes.Add((byte)bByte);

							// A line counts only at 37 or 38 bytes including the line feed. Any
							// other length is discarded and collection restarts, which
							// resynchronizes on the next line.
							if (bByte == '\n')
							{
								if (pBytes.Count == 37 || pBytes.Count == 38)
								{
									bSuccess5 = true;
									break;
								}
								else
								{
									pBytes.Clear();
								}
							}
						}
						
						if (bAborted || bSuccess5)
						{
							break;
						}
						
						if (pTimer.ElapsedMilliseconds > MessageTimeout)
						{
							s = nameof(CBalance) + "::MainLoop: Timeout waiting for answer. Starting again.";
							CDebug.Debug(s);
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							break;
						}
					}
					
					if (bAborted)
					{
						break;
					}
					
					if (!bSuccess5)
					{
						continue;
					}
					
					s = nameof(CBalance) + "::MainLoop: Got message. [" + System.Text.Encoding.ASCII.GetString(pBytes.ToArray()) + "]";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}

					s = nameof(CBalance) + "::MainLoop: Processing message.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					char bStatus;
					
					// Byte 1 holds the status bits, and bytes 4-9 the six-character weight.
					bStatus = (char)pBytes[1];
					
					sTemp = System.Text.Encoding.ASCII.GetString(pBytes.ToArray(), 4, 6);
					
					// Bit 0x02 clear means unstable; 0x04 set means negative, 0x08 overflow and
					// 0x10 underflow. Each of these sends a notice with status Ok and repeats the
					// attempt.
					if ((bStatus & 0x02) == 0)
					{
						BalanceEventArgs pEventArgs19;
									
						pEventArgs19 = new BalanceEventArgs()
						{
							m_sMessage = "Čakam na stabilno stanje tehtnice.",
							m_iStatus = BalanceStatus.Ok,
						};
					
						if (m_sLastMessage != pEventArgs19.m_sMessage)
						{
							Response?.Invoke(this, pEventArgs19);

							m_sLastMessage = pEventArgs19.m_sMessage;
						}

						s = nameof(CBalance) + "::MainLoop: Waiting for stable weight.";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
					
					if ((bStatus & 0x04) != 0)
					{
						BalanceEventArgs pEventArgs18;
									
						pEventArgs18 = new BalanceEventArgs()
						{
							m_sMessage = "Negativna teža.",
							m_iStatus = BalanceStatus.Ok,
						};
					
						if (m_sLastMessage != pEventArgs18.m_sMessage)
						{
							Response?.Invoke(this, pEventArgs18);

							m_sLastMessage = pEventArgs18.m_sMessage;
						}
						
						s = nameof(CBalance) + "::MainLoop: Negative weight.";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
					
					if ((bStatus & 0x08) != 0)
					{
						BalanceEventArgs pEventArgs17;
									
						pEventArgs17 = new BalanceEventArgs()
						{
							m_sMessage = "Teža na tehtnici je prevelika.",
							m_iStatus = BalanceStatus.Ok,
						};
					
						if (m_sLastMessage != pEventArgs17.m_sMessage)
						{
							Response?.Invoke(this, pEventArgs17);

							m_sLastMessage = pEventArgs17.m_sMessage;
						}
						
						s = nameof(CBalance) + "::MainLoop: Weight overflow.";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}

					if ((bStatus & 0x10) != 0)
					{
						BalanceEventArgs pEventArgs16;
									
						pEventArgs16 = new BalanceEventArgs()
						{
							m_sMessage = "Teža na tehtnici je premajhna.",
							m_iStatus = BalanceStatus.Ok,
						};
					
						if (m_sLastMessage != pEventArgs16.m_sMessage)
						{
							Response?.Invoke(this, pEventArgs16);

							m_sLastMessage = pEventArgs16.m_sMessage;
						}

						s = nameof(CBalance) + "::MainLoop: Weight underflow.";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
					
					try
					{
						// For a weight field "01.250" the reading is 1.250, and the unit is always
						// KG.
						iWeight = decimal.Parse(
							sTemp, new CultureInfo("en-US")
						);
						
						CDebug.Debug(string.Concat("CBalance::MainLoop: Parsed string [", sTemp, "] to decimal [", iWeight.ToString(CultureInfo.InvariantCulture), "]"));
					}
					catch (Exception)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
	
						CDebug.Debug(s);
						
						if (m_bLog)
						{
							CDebug.Write(s);
						}
					
						continue;
					}

					sUnit = "KG";
					
					break;
				}
				
				// AgrAm sends its reading without a request. The worker waits with no timeout for
				// a leading + or -, checking every 50 ms only for a stop request.
				case BalanceType.AgrAm:
				{
					char bLast;
					bLast = '+';

					s = nameof(CBalance) + "::MainLoop: Waiting for begin message from balance. Expecting [+] or [-].";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					bool bSuccess6;
					
					bSuccess6 = false;
		
					while (true)
					{
						Thread.Sleep(50);
								
						if (iBytesRead > 0)
						{
							if (bByteRead == '-' || bByteRead == '+')
							{
								bLast = bByteRead;
								bSuccess6 = true;
							}
							else
							{
								s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + bByteRead + "]";
								CDebug.Debug(s);
								if (m_bLog)
								{
									CDebug.Write(s);
								}
							}
						}
						
						if (bSuccess6)
						{
							break;
						}
						
						if (m_iStatus == Status.StopPending)
						{
							bAborted = true;
							break;
						}
					}
					
					if (bAborted)
					{
						break;
					}

					// The sign starts the collected text, so the parsed weight keeps it.
					sTemp = Convert.ToString(bLast);
					
					s = nameof(CBalance) + "::MainLoop: Waiting for answer from balance.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
					
					Stopwatch pTimer = new Stopwatch();
					
					pTimer.Start();
					
					bool bSuccess7;
					
					bSuccess7 = false;
		
					while (true)
					{
						Thread.Sleep(LoopSleep);
								
						while (iBytesRead > 0)
						{
							// LF ends the line and CR is dropped, so CRLF and LF endings both
							// work.
							if (bByteRead == '\n')
							{
								s = nameof(CBalance) + "::MainLoop: Received whole message.";
								CDebug.Debug(s);
								if (m_bLog)
								{
									CDebug.Write(s);
								}
								bSuccess7 = true;
								break;
							}
							
							if (bByteRead == '\r')
							{
							}
							else
							{
								sTemp = sTemp + bByteRead;
							}
						}
						
						if (bSuccess7)
						{
							break;
						}
						
						if (pTimer.ElapsedMilliseconds > MessageTimeout)
						{
							s = nameof(CBalance) + "::MainLoop: Timeout waiting for answer. Received buffer [" + sTemp + "]. Starting again.";
							CDebug.Debug(s);
							if (m_bLog)
							{
								CDebug.Write(s);
							}
							break;
						}
					}
					
					if (!bSuccess7)
					{
						continue;
					}
						
					if (sTemp.Length == 0)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}

					s = nameof(CBalance) + "::MainLoop: Got message. [" + sTemp + "]";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}

					string[] sData;
							
					// The text must hold exactly two fields separated by one space. "+12.5 kg"
					// gives weight 12.5 and unit KG, while "+ 12.5 kg" has three fields and is
					// rejected.
					sData = sTemp.Trim().Split(' ');
					
					if (sData.Length != 2 || sData[0].Length == 0 || sData[1].Length == 0)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
							
					try
					{
						iWeight = decimal.Parse(
							sData[0], new CultureInfo("en-US")
						);
					}
					catch (Exception)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
							
					try
					{
						sUnit = sData[1].ToUpper();
					}
					catch (Exception)
					{
						s = nameof(CBalance) + "::MainLoop: Unknown answer from balance. [" + sTemp + "]";
						CDebug.Debug(s);
						if (m_bLog)
						{
							CDebug.Write(s);
						}
						
						continue;
					}
		
					if (sUnit != null && !sUnit.Equals(""))
					{
						sUnit = sUnit.Trim();
					}
						
					break;
				}
			}
			
			// Set either by a case that failed to read or by a stop request seen during AgrAm's
			// wait.
			if (bAborted)
			{
				break;
			}
			
			// The minimum and maximum are checked before zero, so with a minimum of 0.5 an empty
			// balance reports too little weight rather than empty. Any reading that fails these
			// checks is reported, and the loop reads again.
			if (m_iMinWeight != null && iWeight < (decimal) m_iMinWeight)
			{
				BalanceEventArgs pEventArgs13;
									
				pEventArgs13 = new BalanceEventArgs()
				{
					m_sMessage = "Teža na tehtnici je premajhna.",
					m_iStatus = BalanceStatus.Error,
				};
				
				if (m_sLastMessage != pEventArgs13.m_sMessage)
				{
					Response?.Invoke(this, pEventArgs13);

					m_sLastMessage = pEventArgs13.m_sMessage;
				}
			
				s = nameof(CBalance) + "::MainLoop: Read weight under minimal weight.";
				CDebug.Debug(s);
				if (m_bLog)
				{
					CDebug.Write(s);
				}
			}
			else if (m_iMaxWeight != null && iWeight > (decimal) m_iMaxWeight)
			{
				BalanceEventArgs pEventArgs12;
									
				pEventArgs12 = new BalanceEventArgs()
				{
					m_sMessage = "Teža na tehtnici je prevelika.",
					m_iStatus = BalanceStatus.Error,
				};
				
				if (m_sLastMessage != pEventArgs12.m_sMessage)
				{
					Response?.Invoke(this, pEventArgs12);

					m_sLastMessage = pEventArgs12.m_sMessage;
				}
			
				s = nameof(CBalance) + "::MainLoop: Read weight over maximal weight.";
				CDebug.Debug(s);
				if (m_bLog)
				{
					CDebug.Write(s);
				}
			}
			else
			{
				// Only a positive reading within the limits leaves the loop. A zero reading
				// reports an empty balance, and a negative one is only logged.
				if (iWeight == iZero)
				{
					BalanceEventArgs pEventArgs11;
								
					pEventArgs11 = new BalanceEventArgs()
					{
						m_sMessage = "Tehtnica je prazna.",
						m_iStatus = BalanceStatus.Error,
					};
					
					if (m_sLastMessage != pEventArgs11.m_sMessage)
					{
						Response?.Invoke(this, pEventArgs11);
	
						m_sLastMessage = pEventArgs11.m_sMessage;
					}
					
					s = nameof(CBalance) + "::MainLoop: Balance is empty.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
				}
				else if (iWeight < iZero)
				{
					s = nameof(CBalance) + "::MainLoop: Weight under zero.";
					CDebug.Debug(s);
					if (m_bLog)
					{
						CDebug.Write(s);
					}
				}
				else
				{
					break;
				}
			}
		}
		
		if (!bAborted)
		{
			// m_iRound gives the number of decimals: with 2, 1.2345 becomes 1.23. Math.Round on
			// decimal sends midpoints to the even digit, so 1.225 becomes 1.22.
			if (m_iRound != null)
			{
				iWeight = Math.Round(iWeight, (int)m_iRound);
			}
			
			BalanceUnit iBalanceUnit;
			
			// Maps the uppercased unit text to BalanceUnit. Anything not listed, including an
			// empty unit, becomes Unknown, while m_sUnit keeps the text as read.
			if (sUnit == "G")
			{
				iBalanceUnit = BalanceUnit.G;
			}
			else if (sUnit == "KG")
			{
				iBalanceUnit = BalanceUnit.KG;
			}
			else if (sUnit == "MG")
			{
				iBalanceUnit = BalanceUnit.MG;
			}
			else if (sUnit == "CT")
			{
				iBalanceUnit = BalanceUnit.CT;
			}
			else if (sUnit == "LB")
			{
				iBalanceUnit = BalanceUnit.LB;
			}
			else if (sUnit == "OZ")
			{
				iBalanceUnit = BalanceUnit.OZ;
			}
			else if (sUnit == "OZT")
			{
				iBalanceUnit = BalanceUnit.OZT;
			}
			else if (sUnit == "GN")
			{
				iBalanceUnit = BalanceUnit.GN;
			}
			else if (sUnit == "DWT")
			{
				iBalanceUnit = BalanceUnit.DWT;
			}
			else if (sUnit == "MOMME")
			{
				iBalanceUnit = BalanceUnit.Momme;
			}
			else if (sUnit == "MESGHAL")
			{
				iBalanceUnit = BalanceUnit.Mesghal;
			}
			else if (sUnit == "TAEL")
			{
				iBalanceUnit = BalanceUnit.Tael;
			}
			else if (sUnit == "TICAL")
			{
				iBalanceUnit = BalanceUnit.Tical;
			}
			else if (sUnit == "TOLA")
			{
				iBalanceUnit = BalanceUnit.Tola;
			}
			else if (sUnit == "BAHT")
			{
				iBalanceUnit = BalanceUnit.Baht;
			}
			else
			{
				iBalanceUnit = BalanceUnit.Unknown;
			}
							
			// Only a weighing still Running reports success. If Die has already set StopPending,
			// the result is dropped and the Aborted event below goes out instead.
			if (m_iStatus == Status.Running)
			{
				m_iStatus = Status.Stopped;
				
				BalanceEventArgs pEventArgs2;
										
				// The message formats the weight with Slovenian culture, so it shows a decimal
				// comma, while m_iWeight carries the number itself.
				pEventArgs2 = new BalanceEventArgs()
				{
					m_sMessage = "Teža je uspešno prejeta (" + iWeight.ToString(new CultureInfo("sl-SI")) + " " + sUnit + ").",
					m_iStatus = BalanceStatus.Successful,
					m_iUnit = iBalanceUnit,
					m_sUnit = sUnit,
					m_iWeight = iWeight,
				};
				
				if (m_sLastMessage != pEventArgs2.m_sMessage)
				{
					Response?.Invoke(this, pEventArgs2);
				}
			
				m_sLastMessage = pEventArgs2.m_sMessage;
				
				s = nameof(CBalance) + "::MainLoop: Successful. [" + iWeight + " " + sUnit + "]";
				
				CDebug.Debug(s);
				
				if (m_bLog)
				{
					CDebug.Write(s);
				}
			}
		}
		
		// Bluetooth is disconnected after every weighing, success or not, so the next GetWeight
		// connects again.
		if (m_sPortName.ToUpper().StartsWith("BT"))
		{
			DisconnectBluetooth();
		}
		
		// After a success the status is already Stopped, and the thread leaves at once. When the
		// run ended by an error, the status is still Running, so the thread polls every 500 ms
		// until Die sets StopPending, then reports Aborted and exits.
		while (true)
		{
			if (m_iStatus == Status.StopPending)
			{
				m_iStatus = Status.Stopped;
				
				BalanceEventArgs pEventArgs9;
									
				pEventArgs9 = new BalanceEventArgs()
				{
					m_sMessage = "Tehtanje je prekinjeno.",
				};
					
				s = nameof(CBalance) + "::MainLoop: Transaction aborted successfully.";
				CDebug.Debug(s);
				if (m_bLog)
				{
					CDebug.Write(s);
				}

				pEventArgs9.m_iStatus = BalanceStatus.Aborted;
				
				Response?.Invoke(this, pEventArgs9);
			}
			
			if (m_iStatus == Status.Stopped)
			{
				break;
			}
			
			System.Threading.Thread.Sleep(500);
		}

		// Cleared so the first message of the next weighing is never suppressed by the duplicate
		// check.
		m_sLastMessage = null;

		s = nameof(CBalance) + "::MainLoop: Closing thread.";
												
		if (m_bLog)
		{
			CDebug.Write(s);
		}
		
		CDebug.Debug(s);
	}
}
