using System;
using Android.Hardware.Usb;

/// <summary>
/// Serial set-up of USB chipsets (CDC/ACM, Prolific PL2303, FTDI) for devices on a USB port.
/// Each set-up is a series of control transfers; a failed one throws.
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

	public const int TIMEOUT = 5000;

	public static void Control(UsbDeviceConnection pConnection, int iRequestType, int iRequest, int iValue, int iIndex, byte[] aBuffer)
	{
		int iLength = aBuffer == null ? 0 : aBuffer.Length;
		if (pConnection.ControlTransfer((UsbAddressing)iRequestType, iRequest, iValue, iIndex, aBuffer, iLength, TIMEOUT) < iLength)
		{
			throw new Exception("Control transfer " + iRequestType + "/" + iRequest + " failed.");
		}
	}

	/// <summary>
	/// Line coding 8N1 at the baud rate: the 7 bytes of SET_LINE_CODING.
	/// </summary>
	public static byte[] LineCoding(int iBaudRate)
	{
		return new byte[] { (byte)iBaudRate, (byte)(iBaudRate >> 8), (byte)(iBaudRate >> 16), (byte)(iBaudRate >> 24), 0, 0, 8 };
	}

	public class CCdcAcm
	{
		/// <summary>
		/// The data goes to the bulk OUT endpoint of the CDC data interface, when the device has one
		/// apart from interface 0; then line coding and DTR/RTS on the control interface.
		/// </summary>
		public static void Initialize(UsbDevice pDevice, UsbDeviceConnection pConnection, ref UsbEndpoint pEndPoint, int iBaudRate)
		{
			for (int i = 0; i < pDevice.InterfaceCount; i++)
			{
				UsbInterface pInterface = pDevice.GetInterface(i);
				if (pInterface.InterfaceClass != UsbClass.CdcData) continue;
				if (!pConnection.ClaimInterface(pInterface, true)) throw new Exception("Claiming CDC data interface failed.");
				for (int j = 0; j < pInterface.EndpointCount; j++)
				{
					UsbEndpoint pEndPoint2 = pInterface.GetEndpoint(j);
					if (pEndPoint2.Direction == UsbAddressing.Out && pEndPoint2.Type == UsbAddressing.XferBulk) pEndPoint = pEndPoint2;
				}
			}
			// SET_LINE_CODING, SET_CONTROL_LINE_STATE (DTR and RTS).
			Control(pConnection, 0x21, 0x20, 0, 0, LineCoding(iBaudRate));
			Control(pConnection, 0x21, 0x22, 0x03, 0, null);
		}
	}

	public class CProlific2303
	{
		/// <summary>
		/// The PL2303 vendor start-up sequence (vendor reads 0xC0/1, writes 0x40/1), then the same
		/// line coding and DTR/RTS as CDC.
		/// </summary>
		public static void Initialize(UsbDevice pDevice, UsbDeviceConnection pConnection, int iBaudRate)
		{
			byte[] aByte = new byte[1];
			int[] aSequence = { 0x8484, -1, 0x0404, 0, 0x8484, -1, 0x8383, -1, 0x8484, -1, 0x0404, 1, 0x8484, -1, 0x8383, -1, 0, 1, 1, 0, 2, 0x44 };
			for (int i = 0; i < aSequence.Length; i += 2)
			{
				if (aSequence[i + 1] < 0) Control(pConnection, 0xC0, 0x01, aSequence[i], 0, aByte);
				else Control(pConnection, 0x40, 0x01, aSequence[i], aSequence[i + 1], null);
			}
			Control(pConnection, 0x21, 0x20, 0, 0, LineCoding(iBaudRate));
			Control(pConnection, 0x21, 0x22, 0x03, 0, null);
		}
	}

	public class CFtdi
	{
		/// <summary>
		/// Reset, baud rate divisor of the 3 MHz clock in eighths (sub-integer code in bits 14-16),
		/// then 8N1.
		/// </summary>
		public static void Initialize(UsbDeviceConnection pConnection, int iBaudRate)
		{
			int[] aFraction = { 0, 3, 2, 4, 1, 5, 6, 7 };
			int iDivisor = (3000000 * 8 + iBaudRate / 2) / iBaudRate;
			int iValue = (iDivisor >> 3) | (aFraction[iDivisor & 7] << 14);
			Control(pConnection, 0x40, 0, 0, 0, null);
			Control(pConnection, 0x40, 3, iValue & 0xFFFF, iValue >> 16, null);
			Control(pConnection, 0x40, 4, 8, 0, null);
		}
	}
}
