using System;
using Android.Hardware.Usb;

/// <summary>
/// Serial set-up of USB chipsets (CDC/ACM, Prolific PL2303, FTDI) for devices on a USB port.
/// </summary>
internal class CUsb
{
	public enum UsbChipset
	{
		Common = 0,
		FTDI = 1,
		PL2303 = 2,
		CdcAcm = 3
	}

	public class CCdcAcm
	{
		public static void Initialize(UsbDevice pDevice, UsbDeviceConnection pConnection, ref UsbEndpoint pEndPoint, int iBaudRate)
		{
			throw new NotImplementedException("area: devices");
		}
	}

	public class CProlific2303
	{
		public static void Initialize(UsbDevice pDevice, UsbDeviceConnection pConnection, int iBaudRate)
		{
			throw new NotImplementedException("area: devices");
		}
	}

	public class CFtdi
	{
		public static void Initialize(UsbDeviceConnection pConnection, int iBaudRate)
		{
			throw new NotImplementedException("area: devices");
		}
	}
}
