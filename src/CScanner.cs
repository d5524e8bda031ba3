using System;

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

	public ConnectionType m_iType;

	public void Scan()
	{
		throw new NotImplementedException("area: devices");
	}

	public bool IsConnected()
	{
		throw new NotImplementedException("area: devices");
	}

	public void AddDelegate(ScannerDelegate pDelegate, String sName)
	{
		throw new NotImplementedException("area: devices");
	}

	public void RemoveDelegate(ScannerDelegate pDelegate)
	{
		throw new NotImplementedException("area: devices");
	}
}
