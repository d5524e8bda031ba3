using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The barcode scanner: a Bluetooth reader or the camera (ZXing); found barcodes go to the
/// registered delegates.
/// </summary>
internal class CScanner
{
	public enum ConnectionType
	{
		NotAvailable = 0,
		ZXing = 1,
		Bluetooth = 2
	}

	public delegate bool ScannerDelegate(CScanner pScanner, String sBarcode, String sOriginalBuffer);

	public interface BarcodeTranslator
	{
		String Translate(String sBarcode);
	}

	public const int REQUEST_SCAN = 0x5343;

	public ConnectionType m_iType;
	public string m_sPortName;
	public bool m_bUseReflection;
	public bool m_bSecureConnection;
	/// <summary>
	/// The frame of a Bluetooth packet: optional prefix and suffix bytes (null: none); a packet
	/// also ends when no byte comes for m_iWaitTime ms.
	/// </summary>
	public ValueType m_iPrefix;
	public ValueType m_iSuffix;
	public int m_iWaitTime = 200;
	public BarcodeTranslator m_pTranslator;

	private Android.Bluetooth.BluetoothSocket m_pBluetoothSocket;
	private bool m_bRunning;
	private readonly Dictionary<string, ScannerDelegate> m_pDelegates = new Dictionary<string, ScannerDelegate>();

	/// <summary>
	/// A Bluetooth scanner connects and reads on its own thread, and connects again after the link
	/// drops, until Die.
	/// </summary>
	public void Initialize()
	{
		if (m_iType != ConnectionType.Bluetooth || m_sPortName == null || !m_sPortName.ToUpper().StartsWith("BT")) return;
		m_bRunning = true;
		new Thread(MainLoop) { Name = "CScanner::MainLoop", IsBackground = true }.Start();
	}

	public void Die()
	{
		m_bRunning = false;
		Disconnect();
	}

	public void Scan()
	{
		try
		{
			if (m_iType != ConnectionType.ZXing) return;
			// The Barcode Scanner app answers through MainActivity.OnActivityResult.
			global::Application.Context.StartActivityForResult(new Android.Content.Intent("com.google.zxing.client.android.SCAN"), REQUEST_SCAN);
		}
		catch (Exception pException)
		{
			string sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
			CDebug.SendMail("Debug report", sMessage);
			CDebug.Show(sMessage, CDebug.Error);
		}
	}

	public void OnActivityResult(int iRequestCode, Android.App.Result iResultCode, Android.Content.Intent pData)
	{
		if (iRequestCode != REQUEST_SCAN || iResultCode != Android.App.Result.Ok || pData == null) return;
		string sBarcode = pData.GetStringExtra("SCAN_RESULT");
		Process(m_pTranslator == null ? sBarcode : m_pTranslator.Translate(sBarcode), sBarcode);
	}

	public bool IsConnected()
	{
		return m_pBluetoothSocket != null;
	}

	/// <summary>
	/// A delegate added again under the same name replaces the earlier one.
	/// </summary>
	public void AddDelegate(ScannerDelegate pDelegate, String sName)
	{
		lock (m_pDelegates) m_pDelegates[sName] = pDelegate;
	}

	public void RemoveDelegate(ScannerDelegate pDelegate)
	{
		lock (m_pDelegates)
		{
			foreach (string sName in new List<string>(m_pDelegates.Keys))
			{
				if (m_pDelegates[sName] == pDelegate) m_pDelegates.Remove(sName);
			}
		}
	}

	private void MainLoop()
	{
		List<byte> aPacket = new List<byte>();
		byte[] aBuffer = new byte[128];
		Task<int> pRead = null;
		while (m_bRunning)
		{
			try
			{
				if (m_pBluetoothSocket == null)
				{
					m_pBluetoothSocket = Connect();
					CDebug.Debug("CScanner::MainLoop: Connected to " + m_sPortName + ".");
				}
				if (pRead == null) pRead = m_pBluetoothSocket.InputStream.ReadAsync(aBuffer, 0, aBuffer.Length);
				// A pause of the wait time ends the packet.
				if (!pRead.Wait(m_iWaitTime))
				{
					Packet(aPacket);
					continue;
				}
				int iCount = pRead.Result;
				pRead = null;
				if (iCount <= 0) throw new System.IO.IOException("Povezava s čitalcem je prekinjena.");
				for (int i = 0; i < iCount; i++)
				{
					aPacket.Add(aBuffer[i]);
					if (m_iSuffix != null && aBuffer[i] == (byte)m_iSuffix) Packet(aPacket);
				}
			}
			catch (Exception pException)
			{
				CDebug.Debug("CScanner::MainLoop: " + pException.Message);
				Disconnect();
				pRead = null;
				aPacket.Clear();
				if (m_bRunning) Thread.Sleep(1000);
			}
		}
		Disconnect();
	}

	private Android.Bluetooth.BluetoothSocket Connect()
	{
		Android.Bluetooth.BluetoothAdapter pAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
		pAdapter.CancelDiscovery();
		Android.Bluetooth.BluetoothDevice pDevice = pAdapter.GetRemoteDevice(m_sPortName.Substring(2));
		Android.Bluetooth.BluetoothSocket pSocket;
		if (m_bUseReflection)
		{
			// RFCOMM channel 1 through the hidden methods, as CBalance does.
			IntPtr pMethod = Android.Runtime.JNIEnv.GetMethodID(pDevice.Class.Handle, m_bSecureConnection ? "createRfcommSocket" : "createInsecureRfcommSocket", "(I)Landroid/bluetooth/BluetoothSocket;");
			IntPtr pHandle = Android.Runtime.JNIEnv.CallObjectMethod(pDevice.Handle, pMethod, new Android.Runtime.JValue(1));
			pSocket = Java.Lang.Object.GetObject<Android.Bluetooth.BluetoothSocket>(pHandle, Android.Runtime.JniHandleOwnership.TransferLocalRef);
		}
		else
		{
			Java.Util.UUID pUuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
			pSocket = m_bSecureConnection ? pDevice.CreateRfcommSocketToServiceRecord(pUuid) : pDevice.CreateInsecureRfcommSocketToServiceRecord(pUuid);
		}
		try
		{
			pSocket.Connect();
		}
		catch (Exception)
		{
			pSocket.Close();
			throw;
		}
		return pSocket;
	}

	private void Disconnect()
	{
		Android.Bluetooth.BluetoothSocket pSocket = m_pBluetoothSocket;
		m_pBluetoothSocket = null;
		try
		{
			if (pSocket != null) pSocket.Close();
		}
		catch (Exception pException)
		{
			CDebug.Debug("CScanner::Disconnect: " + pException.Message);
		}
	}

	/// <summary>
	/// The barcode is what stands between the prefix and the suffix, trimmed; a packet that lacks
	/// a set prefix or suffix is dropped.
	/// </summary>
	private void Packet(List<byte> aPacket)
	{
		if (aPacket.Count == 0) return;
		byte[] aBytes = aPacket.ToArray();
		aPacket.Clear();
		string sOriginalBuffer = Encoding.UTF8.GetString(aBytes);
		int iStart = m_iPrefix == null ? 0 : Array.IndexOf(aBytes, (byte)m_iPrefix) + 1;
		int iEnd = m_iSuffix == null ? aBytes.Length : Array.LastIndexOf(aBytes, (byte)m_iSuffix);
		if (iStart == 0 && m_iPrefix != null || iEnd < iStart)
		{
			CDebug.Debug("CScanner::Packet: Dropped packet [" + sOriginalBuffer + "].");
			return;
		}
		string sBarcode = Encoding.UTF8.GetString(aBytes, iStart, iEnd - iStart).Trim();
		Process(m_pTranslator == null ? sBarcode : m_pTranslator.Translate(sBarcode), sOriginalBuffer);
	}

	private void Process(string sBarcode, string sOriginalBuffer)
	{
		CDebug.Debug("CScanner::Process: Barcode [" + sBarcode + "] from [" + sOriginalBuffer + "].");
		List<ScannerDelegate> aDelegates;
		lock (m_pDelegates) aDelegates = new List<ScannerDelegate>(m_pDelegates.Values);
		foreach (ScannerDelegate pDelegate in aDelegates)
		{
			pDelegate(this, sBarcode, sOriginalBuffer);
		}
	}
}
