// Part of the stand-in for the Android host: Bluetooth, USB and location. The Bluetooth and USB devices come from
// settings that lead each one to a TCP endpoint on this machine (a device stand-in there): env ANDROID_BLUETOOTH
// "ADDRESS=HOST:PORT,..." (Bluetooth addresses) and ANDROID_USB "VENDOR-PRODUCT=HOST:PORT,..." (decimal ids).
// Without them no device is attached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace Android.Hardware
{
	internal static class DeviceSettings
	{
		/// <summary>The setting's devices: key (address or ids) to HOST:PORT.</summary>
		internal static Dictionary<string, string> Read(string sVariable)
		{
			var a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string sEntry in (System.Environment.GetEnvironmentVariable(sVariable) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				int i = sEntry.IndexOf('=');
				if (i > 0) a[sEntry.Substring(0, i).Trim()] = sEntry.Substring(i + 1).Trim();
			}
			return a;
		}

		internal static TcpClient Connect(string sEndpoint)
		{
			int i = sEndpoint.LastIndexOf(':');
			try { return new TcpClient(sEndpoint.Substring(0, i), int.Parse(sEndpoint.Substring(i + 1))) { NoDelay = true }; }
			catch (SocketException e) { throw new Java.IO.IOException(e.Message); }
		}
	}
}

namespace Android.Bluetooth
{
	/// <summary>An adapter that is on; discovery finds the devices of ANDROID_BLUETOOTH and ends at once.</summary>
	public sealed class BluetoothAdapter : Java.Lang.Object
	{
		public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
		static readonly BluetoothAdapter s_pDefault = new BluetoothAdapter();
		public static BluetoothAdapter DefaultAdapter => s_pDefault;
		public bool IsEnabled => true;
		public bool IsDiscovering { get; private set; }

		public bool StartDiscovery()
		{
			IsDiscovering = true;
			foreach (string sAddress in Android.Hardware.DeviceSettings.Read("ANDROID_BLUETOOTH").Keys)
				Android.App.ActivityHost.SendBroadcast(new Android.Content.Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, new BluetoothDevice(sAddress)));
			Android.App.ActivityHost.Post(() => { IsDiscovering = false; Android.App.ActivityHost.SendBroadcast(new Android.Content.Intent(ActionDiscoveryFinished)); });
			return true;
		}

		public bool CancelDiscovery() { IsDiscovering = false; return true; }

		public BluetoothDevice GetRemoteDevice(string sAddress) => new BluetoothDevice(sAddress);
	}

	public sealed class BluetoothDevice : Java.Lang.Object
	{
		public const string ActionFound = "android.bluetooth.device.action.FOUND";
		public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
		internal BluetoothDevice(string sAddress) { Address = sAddress; }
		public string Address { get; }
		public string Name => null;
		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
		public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
		// The hidden methods that the program reaches through JNIEnv.
		internal BluetoothSocket CreateRfcommSocket(int iChannel) => new BluetoothSocket(this);
		internal BluetoothSocket CreateInsecureRfcommSocket(int iChannel) => new BluetoothSocket(this);
	}

	/// <summary>Connect opens the device's TCP endpoint; a device not in the setting fails as when no device answers.</summary>
	public sealed class BluetoothSocket : Java.Lang.Object
	{
		readonly BluetoothDevice m_pDevice;
		TcpClient m_pClient;
		internal BluetoothSocket(BluetoothDevice pDevice) { m_pDevice = pDevice; }
		public Stream InputStream => m_pClient?.GetStream() ?? throw new Java.IO.IOException("socket not connected");
		public Stream OutputStream => m_pClient?.GetStream() ?? throw new Java.IO.IOException("socket not connected");
		public void Connect()
		{
			if (!Android.Hardware.DeviceSettings.Read("ANDROID_BLUETOOTH").TryGetValue(m_pDevice.Address, out string sEndpoint))
				throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
			m_pClient = Android.Hardware.DeviceSettings.Connect(sEndpoint);
		}
		public void Close() { m_pClient?.Close(); }
	}
}

namespace Android.Hardware.Usb
{
	public enum UsbAddressing { Out = 0, XferBulk = 2 }
	public enum UsbClass { CdcData = 10, VendorSpec = 255 }

	/// <summary>The devices of ANDROID_USB, permission granted; each has interface 0 with one bulk OUT endpoint.</summary>
	public sealed class UsbManager : Java.Lang.Object
	{
		public IDictionary<string, UsbDevice> DeviceList
		{
			get
			{
				var a = new Dictionary<string, UsbDevice>();
				foreach (var p in Android.Hardware.DeviceSettings.Read("ANDROID_USB"))
				{
					string[] aIds = p.Key.Split('-');
					a["/dev/bus/usb/001/" + (a.Count + 2).ToString("000")] = new UsbDevice(int.Parse(aIds[0]), int.Parse(aIds[1]), p.Value);
				}
				return a;
			}
		}
		public UsbDeviceConnection OpenDevice(UsbDevice pDevice) => new UsbDeviceConnection(pDevice);
		public void RequestPermission(UsbDevice pDevice, Android.App.PendingIntent pIntent) { }
	}

	public sealed class UsbDevice : Java.Lang.Object
	{
		internal readonly string m_sEndpoint;
		internal UsbDevice(int iVendorId, int iProductId, string sEndpoint) { VendorId = iVendorId; ProductId = iProductId; m_sEndpoint = sEndpoint; }
		public int VendorId { get; }
		public int ProductId { get; }
		public int InterfaceCount => 1;
		public UsbInterface GetInterface(int i) => i == 0 ? new UsbInterface() : throw new Java.Lang.IndexOutOfBoundsException("interface " + i);
	}

	public sealed class UsbInterface : Java.Lang.Object
	{
		public UsbClass InterfaceClass => UsbClass.VendorSpec;
		public int EndpointCount => 1;
		public UsbEndpoint GetEndpoint(int i) => i == 0 ? new UsbEndpoint() : throw new Java.Lang.IndexOutOfBoundsException("endpoint " + i);
	}

	public sealed class UsbEndpoint : Java.Lang.Object
	{
		public UsbAddressing Direction => UsbAddressing.Out;
		public UsbAddressing Type => UsbAddressing.XferBulk;
	}

	/// <summary>Bulk transfers go to the device's TCP endpoint, opened at the first one; Close ends it.</summary>
	public sealed class UsbDeviceConnection : Java.Lang.Object
	{
		readonly UsbDevice m_pDevice;
		TcpClient m_pClient;
		internal UsbDeviceConnection(UsbDevice pDevice) { m_pDevice = pDevice; }
		public bool ClaimInterface(UsbInterface pInterface, bool bForce) => true;
		public bool ReleaseInterface(UsbInterface pInterface) => true;
		public int BulkTransfer(UsbEndpoint pEndpoint, byte[] aBuffer, int iLength, int iTimeout)
		{
			try
			{
				if (m_pClient == null) m_pClient = Android.Hardware.DeviceSettings.Connect(m_pDevice.m_sEndpoint);
				m_pClient.GetStream().Write(aBuffer, 0, iLength);
				return iLength;
			}
			catch (IOException) { return -1; }
		}
		public void Close() { m_pClient?.Close(); }

		/// <summary>A control transfer (a chipset's serial set-up) is kept for the host as its 8-byte setup packet and the
		/// data sent (ActivityHost.UsbControlTransfers); an IN transfer reads zeros.</summary>
		public int ControlTransfer(UsbAddressing iRequestType, int iRequest, int iValue, int iIndex, byte[] aBuffer, int iLength, int iTimeout)
		{
			bool bIn = ((int)iRequestType & 0x80) != 0;
			byte[] a = new byte[8 + (bIn ? 0 : iLength)];
			a[0] = (byte)iRequestType; a[1] = (byte)iRequest; a[2] = (byte)iValue; a[3] = (byte)(iValue >> 8);
			a[4] = (byte)iIndex; a[5] = (byte)(iIndex >> 8); a[6] = (byte)iLength; a[7] = (byte)(iLength >> 8);
			if (bIn) Array.Clear(aBuffer, 0, iLength); else if (iLength > 0) Array.Copy(aBuffer, 0, a, 8, iLength);
			lock (s_aControlTransfers) s_aControlTransfers.Add(a);
			return iLength;
		}
		internal static readonly List<byte[]> s_aControlTransfers = new List<byte[]>();
	}
}

namespace Android.Locations
{
	public enum Availability { }

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
	}

	public class Location : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
	}

	/// <summary>No location provider: no update ever comes.</summary>
	public class LocationManager : Java.Lang.Object
	{
		public void RemoveUpdates(ILocationListener pListener) { }
	}
}
