// Stand-in for a Digi scale on Bluetooth SPP: it streams the frame of the weight it is given, every 50 ms, to each
// connection. A frame is 38 bytes: STX, the status byte, "00", the weight in kg as six characters (" 1.250"),
// spaces up to 36 bytes, CR LF. Status bits: 0x02 stable, 0x04 negative, 0x08 overflow, 0x10 underflow.
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Devices
{
	public class Scale : Device
	{
		public decimal Weight = 1.25m;
		public byte Status = 0x42;

		public byte[] Frame()
		{
			string s = "\u0002" + (char)Status + "00" + Math.Abs(Weight).ToString("0.000", CultureInfo.InvariantCulture).PadLeft(6);
			return Encoding.ASCII.GetBytes(s.PadRight(36) + "\r\n");
		}

		protected override void Serve(NetworkStream pStream)
		{
			while (true)
			{
				byte[] a = Frame();
				pStream.Write(a, 0, a.Length);
				Thread.Sleep(50);
			}
		}
	}
}
