// Stand-in for a receipt printer on loopback TCP: each connection is one print job, whose bytes are kept (and
// shown on the error output as text with the other bytes as {n}); a status request (DLE EOT n) is answered with
// one status byte, 0x16 (online, paper present). The network printer, and the Android stand-in's Bluetooth and
// USB printers, lead here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Printer
{
	public static class PrinterDevice
	{
		static readonly Dictionary<int, List<byte[]>> s_aJobs = new Dictionary<int, List<byte[]>>();

		/// <summary>Listens on 127.0.0.1 (port 0: any free port) and returns the port.</summary>
		public static int Start(int iPort)
		{
			TcpListener pListener = new TcpListener(IPAddress.Loopback, iPort);
			pListener.Start();
			iPort = ((IPEndPoint)pListener.LocalEndpoint).Port;
			lock (s_aJobs) s_aJobs[iPort] = new List<byte[]>();
			new Thread(() =>
			{
				while (true)
				{
					TcpClient pClient = pListener.AcceptTcpClient();
					new Thread(() => Serve(iPort, pClient)) { IsBackground = true, Name = "PrinterDevice job" }.Start();
				}
			}) { IsBackground = true, Name = "PrinterDevice " + iPort }.Start();
			return iPort;
		}

		/// <summary>The jobs printed so far on that port, oldest first.</summary>
		public static byte[][] Jobs(int iPort)
		{
			lock (s_aJobs) return s_aJobs[iPort].ToArray();
		}

		/// <summary>A job as text: printable characters as they are, every other byte as {n}.</summary>
		public static string Text(byte[] aJob)
		{
			StringBuilder s = new StringBuilder();
			foreach (byte b in aJob) s.Append(b >= 32 && b < 127 ? ((char)b).ToString() : b == 10 ? "\n" : "{" + b + "}");
			return s.ToString();
		}

		static void Serve(int iPort, TcpClient pClient)
		{
			MemoryStream pJob = new MemoryStream();
			try
			{
				using (pClient)
				{
					NetworkStream pStream = pClient.GetStream();
					byte[] aBuffer = new byte[4096];
					int iRead;
					while ((iRead = pStream.Read(aBuffer, 0, aBuffer.Length)) > 0)
					{
						pJob.Write(aBuffer, 0, iRead);
						byte[] a = pJob.GetBuffer();
						// A status request may arrive split; its last byte is the one just read.
						for (long i = Math.Max(2, pJob.Length - iRead); i < pJob.Length; i++)
							if (a[i - 2] == 0x10 && a[i - 1] == 0x04) pStream.WriteByte(0x16);
					}
				}
			}
			catch (IOException) { }
			if (pJob.Length == 0) return;
			lock (s_aJobs) s_aJobs[iPort].Add(pJob.ToArray());
			Console.Error.WriteLine("[tiskalnik 127.0.0.1:" + iPort + "] " + pJob.Length + " B:\n" + Text(pJob.ToArray()));
		}
	}
}
