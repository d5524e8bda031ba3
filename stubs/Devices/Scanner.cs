// Stand-in for a Bluetooth barcode scanner: each code it is given (Send) goes to the connected program as the
// prefix bytes, the code's ASCII bytes and the suffix bytes (default: no prefix, CR); codes given before a
// connection wait for it.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;

namespace Devices
{
	public class Scanner : Device
	{
		public byte[] Prefix = new byte[0];
		public byte[] Suffix = new byte[] { 13 };
		readonly BlockingCollection<byte[]> m_aCodes = new BlockingCollection<byte[]>();

		public void Send(string sCode)
		{
			byte[] a = Encoding.ASCII.GetBytes(sCode);
			byte[] aPacket = new byte[Prefix.Length + a.Length + Suffix.Length];
			Prefix.CopyTo(aPacket, 0);
			a.CopyTo(aPacket, Prefix.Length);
			Suffix.CopyTo(aPacket, Prefix.Length + a.Length);
			m_aCodes.Add(aPacket);
		}

		/// <summary>Sends raw bytes as they are, e.g. a code split over two packets.</summary>
		public void SendBytes(byte[] a) { m_aCodes.Add(a); }

		protected override void Serve(NetworkStream pStream)
		{
			// The program sends nothing, so a readable connection with no data is one it has closed.
			while (!(pStream.Socket.Poll(0, SelectMode.SelectRead) && pStream.Socket.Available == 0))
				if (m_aCodes.TryTake(out byte[] a, 100)) pStream.Write(a, 0, a.Length);
		}
	}
}
