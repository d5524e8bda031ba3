// Stand-in for a device on loopback TCP (what the Android stand-in's Bluetooth socket or USB connection reaches):
// the base of the scale, scanner and display stand-ins; each accepted connection is served on its own thread.
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
	public abstract class Device
	{
		/// <summary>Listens on 127.0.0.1 (port 0: any free port) and returns the port.</summary>
		public int Start(int iPort)
		{
			TcpListener pListener = new TcpListener(IPAddress.Loopback, iPort);
			// A fixed port is free again at once after a run that left connections closing.
			pListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			pListener.Start();
			iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
			new Thread(() =>
			{
				while (true)
				{
					TcpClient pClient = pListener.AcceptTcpClient();
					new Thread(() => { using (pClient) try { Serve(pClient.GetStream()); } catch (System.IO.IOException) { } }) { IsBackground = true, Name = GetType().Name }.Start();
				}
			}) { IsBackground = true, Name = GetType().Name + " " + iPort }.Start();
			return iPort;
		}

		protected abstract void Serve(NetworkStream pStream);
	}
}
