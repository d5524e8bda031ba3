using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ByName", "Mobile.Tests")]

/// <summary>Test classes run by name; the exit test's collection "~Exit" runs last, since it ends the program.</summary>
public class ByName : ITestCollectionOrderer
{
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> aCollections) => aCollections.OrderBy(p => p.DisplayName, StringComparer.Ordinal);
}

/// <summary>
/// The program runs once per test run, on a fresh storage folder, as the example host starts it.
/// </summary>
public class App
{
	public static readonly string Storage = Path.Combine(Path.GetTempPath(), "mobile-tests-" + Guid.NewGuid().ToString("N"));
	public static string Data => Storage + "/TSMobile";
	static bool s_bStarted;
	/// <summary>The screen right after the start.</summary>
	public static string FirstScreen;

	public static void Start()
	{
		lock (Storage)
		{
			if (s_bStarted) return;
			Environment.SetEnvironmentVariable("ANDROID_STORAGE", Storage);
			Host.Start();
			FirstScreen = Host.Screen();
			s_bStarted = true;
		}
	}

	/// <summary>Closes the messages and shows the login page.</summary>
	public static void ToLogin()
	{
		for (int iClose = 0; iClose < 20 && Host.Tap("V REDU"); iClose++) { }
		Android.App.ActivityHost.RunSync(() => CWndMobile.SelectPage(CPageLogin.Instance));
	}

	static string s_sBackOffice;

	/// <summary>The back-office server stand-in, started once per test run (any free port); its address.</summary>
	public static string BackOffice()
	{
		lock (Storage) return s_sBackOffice ??= "http://127.0.0.1:" + global::BackOffice.BackOfficeServer.Start(0) + "/";
	}

	/// <summary>Writes a registry file (root Packet) into the data folder.</summary>
	public static void Registry(string sFile, string sRows)
	{
		File.WriteAllText(Data + "/" + sFile, "<Packet>" + sRows + "</Packet>");
	}
}
