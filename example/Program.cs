using System;
using System.Threading;

/// <summary>
/// The example host: starts the program and reads commands from standard input, one a line:
/// tap TEXT|NAME, type TEXT, key NAME, pick TEXT (a dialog's button or item), wait MS, show, quit.
/// The screen is printed after each command.
/// </summary>
public static class Program
{
	public static int Main()
	{
		Host.Start();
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
				case "show": break;
				case "quit": return 0;
				default: Console.WriteLine("? commands: tap, type, key, pick, wait, show, quit"); continue;
			}
			if (!bDone) Console.WriteLine("(not found: " + sArgument + ")");
			Console.Write(Host.Screen());
			if (Android.App.ActivityHost.Current.IsFinishing)
			{
				Console.WriteLine("(the program has ended)");
				return 0;
			}
		}
		return 0;
	}
}
