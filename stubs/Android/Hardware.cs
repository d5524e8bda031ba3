// Part of the stand-in for the Android host: Bluetooth, USB and location, as a device that has none of them attached.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Bluetooth
{
	/// <summary>An adapter that is on and finds nothing: discovery ends at once, no device is bonded.</summary>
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

	/// <summary>Connect fails as it does when no device answers.</summary>
	public sealed class BluetoothSocket : Java.Lang.Object
	{
		readonly BluetoothDevice m_pDevice;
		internal BluetoothSocket(BluetoothDevice pDevice) { m_pDevice = pDevice; }
		public Stream InputStream => throw new Java.IO.IOException("socket not connected");
		public Stream OutputStream => throw new Java.IO.IOException("socket not connected");
		public void Connect() { throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1"); }
		public void Close() { }
	}
}

namespace Android.Hardware.Usb
{
	public enum UsbAddressing { Out = 0, XferBulk = 2 }

	/// <summary>No USB device is attached.</summary>
	public sealed class UsbManager : Java.Lang.Object
	{
		public IDictionary<string, UsbDevice> DeviceList => new Dictionary<string, UsbDevice>();
		public UsbDeviceConnection OpenDevice(UsbDevice pDevice) => null;
		public void RequestPermission(UsbDevice pDevice, Android.App.PendingIntent pIntent) { }
	}

	public sealed class UsbDevice : Java.Lang.Object
	{
		public int VendorId { get; }
		public int ProductId { get; }
		public UsbInterface GetInterface(int i) => throw new Java.Lang.IndexOutOfBoundsException("interface " + i);
	}

	public sealed class UsbInterface : Java.Lang.Object
	{
		public int EndpointCount => 0;
		public UsbEndpoint GetEndpoint(int i) => throw new Java.Lang.IndexOutOfBoundsException("endpoint " + i);
	}

	public sealed class UsbEndpoint : Java.Lang.Object
	{
		public UsbAddressing Direction { get; }
		public UsbAddressing Type { get; }
	}

	public sealed class UsbDeviceConnection : Java.Lang.Object
	{
		public bool ClaimInterface(UsbInterface pInterface, bool bForce) => false;
		public bool ReleaseInterface(UsbInterface pInterface) => false;
		public int BulkTransfer(UsbEndpoint pEndpoint, byte[] aBuffer, int iLength, int iTimeout) => -1;
		public void Close() { }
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
