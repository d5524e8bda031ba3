using System;
using System.Threading;

/// <summary>
/// The example host: starts the program and reads commands from standard input, one a line:
/// tap TEXT|NAME, type TEXT, key NAME, pick TEXT (a dialog's button or item), wait MS, show, quit.
/// The screen is printed after each command.
/// </summary>
public static class Program
{
	/// <summary>The stand-ins' and the program's threads end with the host.</summary>
	public static int Main()
	{
		int iResult = Run();
		Environment.Exit(iResult);
		return iResult;
	}

	/// <summary>The time the program last set the system clock to, as shown.</summary>
	static long? s_lClock;

	static int Run()
	{
		StartDevices(9701);
		Host.Start();
		StartBackOffice(BackOffice.BackOfficeServer.DefaultPort());
		StartRegister(int.Parse(Environment.GetEnvironmentVariable("REGISTER_PORT") ?? "20000"));
		StartFurs(8092);
		StartPrinter(9100);
		StartMaps(Maps.MapsServer.DefaultPort());
		Console.Write(Host.Screen());
		string sLine;
		while ((sLine = Console.ReadLine()) != null)
		{
			sLine = sLine.Trim();
			if (sLine.Length == 0) continue;
			int iSpace = sLine.IndexOf(' ');
			string sCommand = iSpace < 0 ? sLine : sLine.Substring(0, iSpace);
			string sArgument = iSpace < 0 ? "" : sLine.Substring(iSpace + 1);
			Console.WriteLine("> " + sLine);
			bool bDone = true;
			switch (sCommand.ToLowerInvariant())
			{
				case "tap": bDone = Host.Tap(sArgument); break;
				case "type": bDone = Host.Type(sArgument); break;
				case "key": Host.Key(sArgument); break;
				case "pick": bDone = Host.Pick(sArgument); break;
				case "wait": Thread.Sleep(int.Parse(sArgument)); break;
				case "scan": s_pScanner.Send(sArgument); Thread.Sleep(500); break;
				case "furs": if (sArgument == "stop") Furs.FursService.Stop(); else Furs.FursService.Start(8092); break;
				case "show": break;
				case "quit": return 0;
				default: Console.WriteLine("? commands: tap, type, key, pick, wait, scan, furs stop|start, show, quit"); continue;
			}
			if (!bDone) Console.WriteLine("(not found: " + sArgument + ")");
			Console.Write(Host.Screen());
			if (s_pDisplay.Received.Length > 0) Console.WriteLine("(display: " + s_pDisplay.Text + ")");
			s_pDisplay.Clear();
			if (Android.App.AlarmManager.TimeSet != s_lClock && (s_lClock = Android.App.AlarmManager.TimeSet) != null)
				Console.WriteLine("(clock set: " + DateTimeOffset.FromUnixTimeMilliseconds(s_lClock.Value).LocalDateTime.ToString("d.M.yyyy HH:mm:ss") + ")");
			if (Android.App.ActivityHost.Current.IsFinishing)
			{
				Console.WriteLine("(the program has ended)");
				return 0;
			}
		}
		return 0;
	}

	/// <summary>
	/// The FURS stand-in in-process on loopback; the FURS addresses point at it unless set, and a test
	/// certificate (References.txt's first pair) waits in the Downloads folder for "import from file".
	/// </summary>
	static void StartFurs(int iPort)
	{
		string sUrl = "http://127.0.0.1:" + Furs.FursService.Start(iPort) + "/";
		Android.App.ActivityHost.RunSync(() =>
		{
			System.Xml.XmlElement pOptions = COptions.m_pOptions["Options"]["FursFiscal"];
			foreach (var (sName, sValue) in new[] { ("sAddress", sUrl + "v1/cash_registers"), ("sTestAddress", sUrl + "v1/cash_registers"), ("sEnrollAddress", sUrl + "DPR-PKI-Enroll/certreq") })
				if (pOptions.GetAttribute(sName) == "") pOptions.SetAttribute(sName, sValue);
			COptions.SaveOptions();
			CFursFiscal.LoadOptions();
		});
		string sFile = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath + "/12345679-1.p12";
		System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sFile));
		if (!System.IO.File.Exists(sFile)) System.IO.File.WriteAllBytes(sFile, Furs.FursService.IssueCertificate("12345679-1", "ABC3DG4HDEGDA"));
	}

	/// <summary>
	/// The network printer stand-in in-process on loopback (set "Mreža", address 127.0.0.1:9100); its command
	/// file waits in the Downloads folder for "Uvoz sekvenc". The printed jobs show on the error output.
	/// </summary>
	static void StartPrinter(int iPort)
	{
		Printer.PrinterDevice.Start(iPort);
		string sFile = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath + "/EscPos.xml";
		System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sFile));
		if (!System.IO.File.Exists(sFile)) System.IO.File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "EscPos.xml"), sFile);
	}

	/// <summary>
	/// The back-office server stand-in in-process on loopback ($BACKOFFICE_PORT, default 18080). A fresh
	/// device gets its address as its initial configuration: the program offers no way to type it before
	/// the PIN activation (the service settings need a login, and a fresh device has no users). The helper
	/// apps' downloads (Options/Mobile@sDownloadsAddress) come from it too.
	/// </summary>
	static void StartBackOffice(int iPort)
	{
		string sUrl = "http://127.0.0.1:" + BackOffice.BackOfficeServer.Start(iPort) + "/";
		Android.App.ActivityHost.RunSync(() =>
		{
			System.Xml.XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
			if (pMobile.GetAttribute("sDownloadsAddress") == "") pMobile.SetAttribute("sDownloadsAddress", sUrl + "downloads/");
			// The registry editors (Šifranti) log in with the service account.
			if (pMobile.GetAttribute("sServiceUsername") == "") { pMobile.SetAttribute("sServiceUsername", "servis"); pMobile.SetAttribute("sServicePassword", "servis123"); }
			COptions.SaveOptions();
			if (pMobile.GetAttribute("sServiceAddress") != "") return;
			pMobile.SetAttribute("sServiceAddress", sUrl);
			COptions.SaveOptions();
		});
	}

	/// <summary>
	/// The tax-payer register stand-in in-process on loopback ($REGISTER_PORT, default 20000); the partner editor's register search
	/// (Options/Mobile@sRpsAddress) points at it unless set.
	/// </summary>
	static void StartRegister(int iPort)
	{
		string sAddress = "127.0.0.1:" + Register.RegisterServer.Start(iPort);
		Android.App.ActivityHost.RunSync(() =>
		{
			System.Xml.XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
			if (pMobile.GetAttribute("sRpsAddress") == "") pMobile.SetAttribute("sRpsAddress", sAddress);
			COptions.SaveOptions();
		});
	}

	/// <summary>
	/// The maps service stand-in in-process on loopback ($MAPS_PORT, default 18093); the passenger transport's
	/// place search, place details and distance (Options/Mobile@sMapsAddress) point at it unless set.
	/// </summary>
	static void StartMaps(int iPort)
	{
		string sAddress = "http://127.0.0.1:" + Maps.MapsServer.Start(iPort);
		Android.App.ActivityHost.RunSync(() =>
		{
			System.Xml.XmlElement pMobile = COptions.m_pOptions["Options"]["Mobile"];
			if (pMobile.GetAttribute("sMapsAddress") == "") pMobile.SetAttribute("sMapsAddress", sAddress);
			COptions.SaveOptions();
		});
	}

	static Devices.Scanner s_pScanner = new Devices.Scanner();
	static Devices.Display s_pDisplay = new Devices.Display();

	/// <summary>
	/// The device stand-ins in-process on loopback, from iPort on: a Bluetooth scanner (scan CODE sends a code,
	/// CR after it), a Bluetooth Digi scale weighing 1.250 kg and a USB customer display, whose received bytes
	/// show after the screen; the display's command file waits in the Downloads folder for "Uvoz sekvenc".
	/// </summary>
	static void StartDevices(int iPort)
	{
		string sBluetooth = "00:11:22:33:44:01=127.0.0.1:" + s_pScanner.Start(iPort) + ",00:11:22:33:44:02=127.0.0.1:" + new Devices.Scale().Start(iPort + 1);
		Environment.SetEnvironmentVariable("ANDROID_BLUETOOTH", sBluetooth + "," + Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH"));
		Environment.SetEnvironmentVariable("ANDROID_USB", "1659-8963=127.0.0.1:" + s_pDisplay.Start(iPort + 2) + "," + Environment.GetEnvironmentVariable("ANDROID_USB"));
		string sFile = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath + "/Display.xml";
		System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(sFile));
		if (!System.IO.File.Exists(sFile)) System.IO.File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "Display.xml"), sFile);
	}
}
