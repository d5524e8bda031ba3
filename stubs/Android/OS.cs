// Part of the stand-in for the Android host: Android.OS (storage roots from ANDROID_STORAGE, the UI thread's Handler/Looper, device info, vibrator).
using System;
using System.IO;

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object { }

	public interface IBinder { }

	internal sealed class Binder : Java.Lang.Object, IBinder { }

	public static class Build
	{
		public static string Manufacturer => System.Environment.GetEnvironmentVariable("ANDROID_MANUFACTURER") ?? "unknown";
	}

	/// <summary>Storage root: env var ANDROID_STORAGE, default "android-storage" under the temp folder.</summary>
	public static class Environment
	{
		public static readonly string DirectoryDownloads = "Download";
		internal static string Root
		{
			get
			{
				string s = System.Environment.GetEnvironmentVariable("ANDROID_STORAGE");
				if (string.IsNullOrEmpty(s)) s = Path.Combine(Path.GetTempPath(), "android-storage");
				return Directory.CreateDirectory(s).FullName;
			}
		}
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Root);
		public static Java.IO.File GetExternalStoragePublicDirectory(string sType) => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Root, sType)).FullName);
	}

	/// <summary>The UI thread's looper; its queue is ActivityHost's.</summary>
	public sealed class Looper : Java.Lang.Object
	{
		internal static readonly Looper s_pMain = new Looper();
		public static Looper MainLooper => s_pMain;
	}

	/// <summary>Posts to the UI thread (the only looper there is).</summary>
	public class Handler : Java.Lang.Object
	{
		public Handler(Looper pLooper) { }
		public bool PostDelayed(Java.Lang.IRunnable pRunnable, long iDelayMillis) { Android.App.ActivityHost.PostDelayed(pRunnable.Run, iDelayMillis, pRunnable); return true; }
		public void RemoveCallbacks(Java.Lang.IRunnable pRunnable) { Android.App.ActivityHost.RemoveCallbacks(pRunnable); }
	}

	/// <summary>Vibrates nothing.</summary>
	public class Vibrator : Java.Lang.Object
	{
		public void Vibrate(long iMilliseconds) { }
	}
}
