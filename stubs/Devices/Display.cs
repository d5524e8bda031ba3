// Stand-in for a customer (pole) display on USB: it records every byte the program sends it (Received) and shows
// it as text (printable ASCII as it is, other bytes as {n}); the serial set-up of its chipset is kept by the Android
// stand-in (ActivityHost.UsbControlTransfers). Display.xml holds sample commands for a 20x2 display.
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace Devices
{
	public class Display : Device
	{
		readonly List<byte> m_aReceived = new List<byte>();

		public byte[] Received { get { lock (m_aReceived) return m_aReceived.ToArray(); } }

		public string Text
		{
			get
			{
				StringBuilder s = new StringBuilder();
				foreach (byte b in Received) s.Append(b >= 32 && b < 127 ? ((char)b).ToString() : "{" + b + "}");
				return s.ToString();
			}
		}

		public void Clear() { lock (m_aReceived) m_aReceived.Clear(); }

		protected override void Serve(NetworkStream pStream)
		{
			byte[] a = new byte[4096];
			int i;
			while ((i = pStream.Read(a, 0, a.Length)) > 0)
				lock (m_aReceived) for (int j = 0; j < i; j++) m_aReceived.Add(a[j]);
		}
	}
}
