// Part of the stand-in for the Android host: Android.Content (contexts, services, intents, receivers, assets from ANDROID_ASSETS, screen metrics, packages).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
	/// <summary>Services, assets and files are the same for every context; started activities and broadcasts go to ActivityHost.</summary>
	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm";
		public const string AudioService = "audio";
		public const string InputMethodService = "input_method";
		public const string UsbService = "usb";
		public const string VibratorService = "vibrator";

		static readonly Dictionary<string, Java.Lang.Object> s_aServices = new Dictionary<string, Java.Lang.Object>();

		public virtual Java.Lang.Object GetSystemService(string sName)
		{
			lock (s_aServices)
			{
				if (!s_aServices.TryGetValue(sName, out var pService))
				{
					switch (sName)
					{
						case AlarmService: pService = new Android.App.AlarmManager(); break;
						case AudioService: pService = new Android.Media.AudioManager(); break;
						case InputMethodService: pService = new Android.Views.InputMethods.InputMethodManager(); break;
						case "location": pService = new Android.Locations.LocationManager(); break;
						case UsbService: pService = new Android.Hardware.Usb.UsbManager(); break;
						case VibratorService: pService = new Android.OS.Vibrator(); break;
						default: return null;
					}
					s_aServices[sName] = pService;
				}
				return pService;
			}
		}

		public Res.AssetManager Assets => Res.AssetManager.s_pInstance;
		public Res.Resources Resources => Res.Resources.s_pInstance;
		public PM.PackageManager PackageManager => PM.PackageManager.s_pInstance;

		/// <summary>The app's private files: a "files" folder under the storage root.</summary>
		public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Android.OS.Environment.Root, "files")).FullName);

		public void StartActivity(Intent pIntent) { Android.App.ActivityHost.StartActivity(pIntent); }

		public Intent RegisterReceiver(BroadcastReceiver pReceiver, IntentFilter pFilter) { Android.App.ActivityHost.RegisterReceiver(pReceiver, pFilter); return null; }

		public void UnregisterReceiver(BroadcastReceiver pReceiver) { Android.App.ActivityHost.UnregisterReceiver(pReceiver); }
	}

	public class ContextWrapper : Context { }

	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000 }

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		readonly Dictionary<string, Java.Lang.Object> m_aExtras = new Dictionary<string, Java.Lang.Object>();
		public Intent(string sAction) { Action = sAction; }
		public string Action { get; set; }
		public Android.Net.Uri Data { get; private set; }
		public string Type { get; private set; }
		public Intent SetDataAndType(Android.Net.Uri pData, string sType) { Data = pData; Type = sType; return this; }
		public Intent SetFlags(ActivityFlags iFlags) { m_iFlags = iFlags; return this; }
		ActivityFlags m_iFlags;
		public Intent PutExtra(string sName, Java.Lang.Object pValue) { m_aExtras[sName] = pValue; return this; }
		public Java.Lang.Object GetParcelableExtra(string sName) => m_aExtras.TryGetValue(sName, out var p) ? p : null;
		public string GetStringExtra(string sName) => GetParcelableExtra(sName)?.ToString();
	}

	public class IntentFilter : Java.Lang.Object
	{
		internal readonly List<string> m_aActions = new List<string>();
		public IntentFilter(string sAction) { m_aActions.Add(sAction); }
		public void AddAction(string sAction) { m_aActions.Add(sAction); }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public enum DialogButtonType { Neutral = -3, Negative = -2, Positive = -1 }

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int iWhich) { Which = iWhich; }
		public int Which { get; }
	}
}

namespace Android.Content.Res
{
	public sealed class Resources : Java.Lang.Object
	{
		internal static readonly Resources s_pInstance = new Resources();
		/// <summary>The screen: ActivityHost's size, density from env ANDROID_SCREEN_DPI (default 160).</summary>
		public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics(Android.App.ActivityHost.ScreenWidth,
			int.TryParse(System.Environment.GetEnvironmentVariable("ANDROID_SCREEN_DPI"), out int i) ? i : 160);
	}

	/// <summary>Assets are files under env var ANDROID_ASSETS (default: the Assets folder next to the program).</summary>
	public sealed class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager s_pInstance = new AssetManager();
		public Stream Open(string sFileName)
		{
			string sRoot = System.Environment.GetEnvironmentVariable("ANDROID_ASSETS");
			if (string.IsNullOrEmpty(sRoot)) sRoot = Path.Combine(AppContext.BaseDirectory, "Assets");
			return File.OpenRead(Path.Combine(sRoot, sFileName));
		}
	}
}

namespace Android.Content.PM
{
	/// <summary>No other app is installed on the stand-in until the host installs one (ActivityHost.InstallPackage).</summary>
	public sealed class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager s_pInstance = new PackageManager();
		internal static readonly HashSet<string> s_aInstalled = new HashSet<string>();
		public Intent GetLaunchIntentForPackage(string sPackageName) { lock (s_aInstalled) return s_aInstalled.Contains(sPackageName) ? new Intent("android.intent.action.MAIN") : null; }
	}
}
