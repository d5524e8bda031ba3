using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program runs once per test run, on a fresh storage folder, as the example host starts it.
/// </summary>
public class App
{
	public static readonly string Storage = Path.Combine(Path.GetTempPath(), "mobile-tests-" + Guid.NewGuid().ToString("N"));
	public static string Data => Storage + "/TSMobile";
	static bool s_bStarted;

	public static void Start()
	{
		lock (Storage)
		{
			if (s_bStarted) return;
			Environment.SetEnvironmentVariable("ANDROID_STORAGE", Storage);
			Host.Start();
			s_bStarted = true;
		}
	}

	/// <summary>Writes a registry file (root Packet) into the data folder.</summary>
	public static void Registry(string sFile, string sRows)
	{
		File.WriteAllText(Data + "/" + sFile, "<Packet>" + sRows + "</Packet>");
	}
}
