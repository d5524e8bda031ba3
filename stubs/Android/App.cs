// Part of the stand-in for the Android host: Android.App (activity, application context, dialogs, instrumentation) and ActivityHost, the host's controls.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	/// <summary>
	/// How the host (a console program or a test) drives the stand-in:
	/// - Start(typeof(MainActivity)) makes the activity on the UI thread and calls its OnCreate(null) there. The one UI
	///   thread starts with the first work posted to it.
	/// - Post(action) queues work on the UI thread; RunSync(action) runs it there and waits (inline when already on it);
	///   WaitForIdle() waits until nothing is queued that is due (delayed posts such as timers do not count).
	/// - Current, ContentView: the running activity and the view it shows; Dialogs: the dialogs shown now.
	/// - Describe(dialog) gives title, message, items and button texts; PressButton(dialog, DialogButtonType.Positive)
	///   and PickItem(dialog, index) call the handlers as Android does, then dismiss.
	/// - Tap(view) gives the view a Down and an Up touch at its centre (DispatchTouchEvent); TypeText(text) types into the
	///   focused EditText as the soft keyboard does; PressKey(Keycode) sends a key down and up to the focused view.
	/// - ScreenWidth/ScreenHeight (env ANDROID_SCREEN_WIDTH/ANDROID_SCREEN_HEIGHT, default 800x1280); SetScreenSize(w, h)
	///   changes them and lays the content out again.
	/// - StartedActivities: intents passed to StartActivity (nothing starts); SendBroadcast(intent) reaches registered receivers.
	///   InstallPackage(name) installs an app, as a person finishing the package installer does.
	/// - UsbControlTransfers: the control transfers made on USB connections, each its setup packet and the data sent.
	/// - Errors: exceptions that escaped work posted to the UI thread (after AndroidEnvironment.UnhandledExceptionRaiser).
	/// </summary>
	public static class ActivityHost
	{
		static readonly object s_pLock = new object();
		static readonly List<(long iDue, long iSeq, Action pAction, object pToken)> s_aQueue = new List<(long, long, Action, object)>();
		static long s_iSeq;
		static bool s_bBusy, s_bLayoutPending;
		static Thread s_pThread;
		static readonly List<Dialog> s_aDialogs = new List<Dialog>();
		static readonly List<Intent> s_aStarted = new List<Intent>();
		static readonly List<(BroadcastReceiver, IntentFilter)> s_aReceivers = new List<(BroadcastReceiver, IntentFilter)>();
		static readonly List<Exception> s_aErrors = new List<Exception>();
		static List<View> s_aLayoutRequesters = new List<View>();
		internal static readonly IBinder s_pWindowToken = new Binder();
		internal static bool InLayout;

		public static int ScreenWidth { get; private set; } = EnvInt("ANDROID_SCREEN_WIDTH", 800);
		public static int ScreenHeight { get; private set; } = EnvInt("ANDROID_SCREEN_HEIGHT", 1280);
		public static Activity Current { get; private set; }
		public static View ContentView => Current?.m_pContentView;
		public static bool IsUiThread => Thread.CurrentThread == s_pThread;
		public static Dialog[] Dialogs { get { lock (s_aDialogs) return s_aDialogs.ToArray(); } }
		public static Intent[] StartedActivities { get { lock (s_aStarted) return s_aStarted.ToArray(); } }
		public static Exception[] Errors { get { lock (s_aErrors) return s_aErrors.ToArray(); } }
		public static byte[][] UsbControlTransfers { get { lock (Android.Hardware.Usb.UsbDeviceConnection.s_aControlTransfers) return Android.Hardware.Usb.UsbDeviceConnection.s_aControlTransfers.ToArray(); } }

		static int EnvInt(string sName, int iDefault) => int.TryParse(System.Environment.GetEnvironmentVariable(sName), out int i) ? i : iDefault;

		public static Activity Start(Type pActivityType)
		{
			RunSync(() =>
			{
				Current = (Activity)Activator.CreateInstance(pActivityType);
				Current.OnCreate(null);
			});
			return Current;
		}

		public static void Post(Action pAction) { PostDelayed(pAction, 0, null); }

		internal static void PostDelayed(Action pAction, long iDelayMillis, object pToken)
		{
			lock (s_pLock)
			{
				if (s_pThread == null)
				{
					s_pThread = new Thread(Loop) { Name = "main", IsBackground = true };
					s_pThread.Start();
				}
				s_aQueue.Add((System.Environment.TickCount64 + Math.Max(0, iDelayMillis), ++s_iSeq, pAction, pToken));
				Monitor.PulseAll(s_pLock);
			}
		}

		internal static void RemoveCallbacks(object pToken)
		{
			lock (s_pLock) s_aQueue.RemoveAll(p => p.pToken == pToken);
		}

		static void Loop()
		{
			while (true)
			{
				Action pAction;
				lock (s_pLock)
				{
					while (true)
					{
						int iNext = -1;
						for (int i = 0; i < s_aQueue.Count; i++)
							if (iNext < 0 || s_aQueue[i].iDue < s_aQueue[iNext].iDue || (s_aQueue[i].iDue == s_aQueue[iNext].iDue && s_aQueue[i].iSeq < s_aQueue[iNext].iSeq)) iNext = i;
						long iWait = iNext < 0 ? Timeout.Infinite : s_aQueue[iNext].iDue - System.Environment.TickCount64;
						if (iNext >= 0 && iWait <= 0)
						{
							pAction = s_aQueue[iNext].pAction;
							s_aQueue.RemoveAt(iNext);
							s_bBusy = true;
							break;
						}
						Monitor.Wait(s_pLock, (int)Math.Min(iWait, int.MaxValue));
					}
				}
				try { pAction(); }
				catch (Exception e) { ReportError(e); }
				lock (s_pLock) { s_bBusy = false; Monitor.PulseAll(s_pLock); }
			}
		}

		static void ReportError(Exception e)
		{
			if (Android.Runtime.AndroidEnvironment.Raise(e)) return;
			lock (s_aErrors) s_aErrors.Add(e);
			Console.Error.WriteLine("Android stand-in: unhandled exception on the UI thread: " + e);
		}

		/// <summary>Runs the action on the UI thread and waits; its exception comes back to the caller.</summary>
		public static void RunSync(Action pAction)
		{
			if (IsUiThread) { pAction(); return; }
			Exception pError = null;
			using (var pDone = new ManualResetEventSlim())
			{
				Post(() => { try { pAction(); } catch (Exception e) { pError = e; } finally { pDone.Set(); } });
				pDone.Wait();
			}
			if (pError != null) ExceptionDispatchInfo.Capture(pError).Throw();
		}

		public static T RunSync<T>(Func<T> pFunction)
		{
			T pResult = default;
			RunSync(() => { pResult = pFunction(); });
			return pResult;
		}

		/// <summary>False when work was still due after the timeout.</summary>
		public static bool WaitForIdle(int iTimeoutMillis = 30000)
		{
			long iEnd = System.Environment.TickCount64 + iTimeoutMillis;
			lock (s_pLock)
				while (s_bBusy || s_aQueue.Exists(p => p.iDue <= System.Environment.TickCount64))
				{
					long iLeft = iEnd - System.Environment.TickCount64;
					if (iLeft <= 0) return false;
					Monitor.Wait(s_pLock, (int)Math.Min(iLeft, 50));
				}
			return true;
		}

		public static void SetScreenSize(int iWidth, int iHeight)
		{
			ScreenWidth = iWidth;
			ScreenHeight = iHeight;
			RunSync(() => ContentView?.RequestLayout());
		}

		internal static void ScheduleLayout(View pRoot)
		{
			if (pRoot != ContentView) return;
			lock (s_pLock)
			{
				if (s_bLayoutPending) return;
				s_bLayoutPending = true;
			}
			Post(DoLayout);
		}

		internal static void AddLayoutRequester(View pView) { s_aLayoutRequesters.Add(pView); }

		/// <summary>One pass: the content is measured and placed as a match-parent child of a screen-sized window; requests made during it are made again after it.</summary>
		static void DoLayout()
		{
			lock (s_pLock) s_bLayoutPending = false;
			View pRoot = ContentView;
			if (pRoot == null) return;
			var pParams = pRoot.LayoutParameters;
			int iWidthSpec = ViewGroup.GetChildMeasureSpec(View.MeasureSpec.MakeMeasureSpec(ScreenWidth, MeasureSpecMode.Exactly), 0, pParams?.Width ?? ViewGroup.LayoutParams.MatchParent);
			int iHeightSpec = ViewGroup.GetChildMeasureSpec(View.MeasureSpec.MakeMeasureSpec(ScreenHeight, MeasureSpecMode.Exactly), 0, pParams?.Height ?? ViewGroup.LayoutParams.MatchParent);
			InLayout = true;
			try
			{
				pRoot.Measure(iWidthSpec, iHeightSpec);
				pRoot.Layout(0, 0, pRoot.MeasuredWidth, pRoot.MeasuredHeight);
			}
			finally { InLayout = false; }
			List<View> aRequesters = s_aLayoutRequesters;
			s_aLayoutRequesters = new List<View>();
			foreach (View v in aRequesters) v.RequestLayout();
		}

		internal static bool IsShown(View pView)
		{
			View p = pView;
			while (p.m_pParent != null) p = p.m_pParent;
			return p == ContentView && p != null;
		}

		internal static bool SetFocus(View pView)
		{
			Activity a = Current;
			if (a == null) return false;
			View pOld = a.CurrentFocus;
			if (pOld == pView) return true;
			a.CurrentFocus = pView;
			pOld?.OnFocusChanged(false);
			pView.OnFocusChanged(true);
			return true;
		}

		internal static void ClearFocusIn(View pView)
		{
			Activity a = Current;
			View pOld = a?.CurrentFocus;
			if (pOld == null || !pOld.IsInside(pView)) return;
			a.CurrentFocus = null;
			pOld.OnFocusChanged(false);
		}

		internal static void ShowDialog(Dialog d) { lock (s_aDialogs) if (!s_aDialogs.Contains(d)) s_aDialogs.Add(d); }
		internal static void DismissDialog(Dialog d) { lock (s_aDialogs) s_aDialogs.Remove(d); }

		/// <summary>Title, message, item texts and the texts of the positive, negative and neutral buttons (null where absent).</summary>
		public static (string Title, string Message, string[] Items, string[] Buttons) Describe(Dialog d)
		{
			var a = d as AlertDialog;
			string[] aItems = new string[0];
			if (a?.m_pAdapter is BaseAdapter pAdapter) aItems = RunSync(() => { var s = new string[pAdapter.Count]; for (int i = 0; i < s.Length; i++) s[i] = pAdapter.GetItem(i)?.ToString(); return s; });
			return (d.m_sTitle, a?.m_sMessage, aItems, new[] { a?.m_aButtons[0].sText, a?.m_aButtons[1].sText, a?.m_aButtons[2].sText });
		}

		public static void PressButton(Dialog d, DialogButtonType iWhich) { RunSync(() => ((AlertDialog)d).Press(iWhich)); }
		public static void PickItem(Dialog d, int iIndex) { RunSync(() => ((AlertDialog)d).Pick(iIndex)); }

		/// <summary>A Down at the view's centre (in its own coordinates) and, when the view took it, an Up. False when it did not.</summary>
		public static bool Tap(View pView)
		{
			return RunSync(() =>
			{
				float x = pView.Width / 2f, y = pView.Height / 2f;
				if (!pView.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, MetaKeyStates.None))) return false;
				pView.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x, y, MetaKeyStates.None));
				return true;
			});
		}

		/// <summary>Types into the focused EditText at its cursor (no key events, as the soft keyboard); false when no EditText has focus.</summary>
		public static bool TypeText(string sText)
		{
			return RunSync(() =>
			{
				if (!(Current?.CurrentFocus is EditText e)) return false;
				e.Type(sText);
				return true;
			});
		}

		/// <summary>A key down and up: to the top dialog when one is shown (Back cancels a cancelable one), else to the activity.</summary>
		public static void PressKey(Keycode iKey)
		{
			foreach (KeyEventActions iAction in new[] { KeyEventActions.Down, KeyEventActions.Up })
				RunSync(() =>
				{
					Dialog[] aDialogs = Dialogs;
					if (aDialogs.Length == 0) Current?.DispatchKeyEvent(new KeyEvent(iAction, iKey));
					else if (iKey == Keycode.Back && iAction == KeyEventActions.Up && aDialogs[aDialogs.Length - 1].m_bCancelable) aDialogs[aDialogs.Length - 1].Dismiss();
				});
		}

		internal static void StartActivity(Intent pIntent) { lock (s_aStarted) s_aStarted.Add(pIntent); }
		public static void InstallPackage(string sPackageName) { lock (Android.Content.PM.PackageManager.s_aInstalled) Android.Content.PM.PackageManager.s_aInstalled.Add(sPackageName); }
		internal static void RegisterReceiver(BroadcastReceiver r, IntentFilter f) { lock (s_aReceivers) s_aReceivers.Add((r, f)); }
		internal static void UnregisterReceiver(BroadcastReceiver r)
		{
			lock (s_aReceivers)
				if (s_aReceivers.RemoveAll(p => p.Item1 == r) == 0) throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + r);
		}

		/// <summary>Each receiver registered for the intent's action gets OnReceive on the UI thread.</summary>
		public static void SendBroadcast(Intent pIntent)
		{
			(BroadcastReceiver, IntentFilter)[] a;
			lock (s_aReceivers) a = s_aReceivers.ToArray();
			foreach (var (r, f) in a)
				if (f.m_aActions.Contains(pIntent.Action)) Post(() => r.OnReceive(Application.Context, pIntent));
		}
	}

	public enum Result { Canceled = 0, Ok = -1 }

	public class Activity : ContextWrapper
	{
		internal View m_pContentView;

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public void StartActivityForResult(Intent pIntent, int iRequestCode) { StartActivity(pIntent); }

		public View CurrentFocus { get; internal set; }
		public bool IsFinishing { get; private set; }

		public void SetContentView(View pView)
		{
			m_pContentView = pView;
			pView.RequestLayout();
		}

		public void RunOnUiThread(Action pAction) { if (ActivityHost.IsUiThread) pAction(); else ActivityHost.Post(pAction); }
		public void RunOnUiThread(Java.Lang.IRunnable pRunnable) { RunOnUiThread(pRunnable.Run); }

		public void Finish() { IsFinishing = true; }

		/// <summary>The focused view first (OnKeyPreIme, then its listener and handlers); an unhandled Back finishes the activity.</summary>
		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			View f = CurrentFocus;
			if (f != null && (f.OnKeyPreIme(e.KeyCode, e) || f.DispatchKeyEvent(e))) return true;
			if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up) { Finish(); return true; }
			return false;
		}
	}

	/// <summary>The application's context (not an activity).</summary>
	public class Application : ContextWrapper
	{
		static readonly Application s_pContext = new Application();
		public static Context Context => s_pContext;
	}

	public class Dialog : Java.Lang.Object
	{
		internal string m_sTitle;
		internal bool m_bCancelable = true;
		readonly Context m_pContext;

		public Dialog(Context pContext) { m_pContext = pContext; }

		public bool IsShowing { get; private set; }
		public void SetTitle(string sTitle) { m_sTitle = sTitle; }
		public void SetCancelable(bool bCancelable) { m_bCancelable = bCancelable; }

		/// <summary>As on Android, a dialog needs an activity's window: one built on the application's context is refused.</summary>
		public void Show()
		{
			if (!(m_pContext is Activity)) throw new Android.Views.WindowManagerBadTokenException("Unable to add window -- token null is not for an application");
			IsShowing = true;
			ActivityHost.ShowDialog(this);
		}
		public void Dismiss() { IsShowing = false; ActivityHost.DismissDialog(this); }
	}

	public class AlertDialog : Dialog
	{
		internal string m_sMessage;
		internal IListAdapter m_pAdapter;
		internal EventHandler<DialogClickEventArgs> m_pItemHandler;
		internal readonly (string sText, EventHandler<DialogClickEventArgs> pHandler)[] m_aButtons = new (string, EventHandler<DialogClickEventArgs>)[3];

		protected AlertDialog(Context pContext) : base(pContext) { }

		public void SetMessage(string sMessage) { m_sMessage = sMessage; }

		internal void Press(DialogButtonType iWhich)
		{
			var b = m_aButtons[-1 - (int)iWhich];
			if (b.sText == null) throw new InvalidOperationException("The dialog has no " + iWhich + " button.");
			b.pHandler?.Invoke(this, new DialogClickEventArgs((int)iWhich));
			Dismiss();
		}

		internal void Pick(int iIndex)
		{
			m_pItemHandler?.Invoke(this, new DialogClickEventArgs(iIndex));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog m_pDialog;
			public Builder(Context pContext) { m_pDialog = new AlertDialog(pContext); }
			public Builder SetTitle(string sTitle) { m_pDialog.SetTitle(sTitle); return this; }
			public Builder SetNegativeButton(string sText, EventHandler<DialogClickEventArgs> pHandler) { m_pDialog.m_aButtons[1] = (sText, pHandler); return this; }
			public Builder SetAdapter(IListAdapter pAdapter, EventHandler<DialogClickEventArgs> pHandler) { m_pDialog.m_pAdapter = pAdapter; m_pDialog.m_pItemHandler = pHandler; return this; }
			public AlertDialog Create() => m_pDialog;
		}
	}

	/// <summary>The system clock's setter: the stand-in keeps the time it is given and leaves this machine's clock.</summary>
	public class AlarmManager : Java.Lang.Object
	{
		/// <summary>The last time set, in milliseconds since 1970 (UTC); null until one is set.</summary>
		public static long? TimeSet { get; private set; }
		public void SetTime(long lMillis) { TimeSet = lMillis; }
	}

	public enum ProgressDialogStyle { Spinner = 0 }

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context pContext) : base(pContext) { }
		public bool Indeterminate { get; set; }
		public void SetProgressStyle(ProgressDialogStyle iStyle) { }
	}

	/// <summary>Key injection for the program's SendKeys; like Android it refuses to run on the UI thread.</summary>
	public class Instrumentation : Java.Lang.Object
	{
		public void SendKeyDownUpSync(Keycode iKey)
		{
			if (ActivityHost.IsUiThread) throw new Java.Lang.RuntimeException("This method can not be called from the main application thread");
			ActivityHost.PressKey(iKey);
			ActivityHost.WaitForIdle();
		}
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		readonly Intent m_pIntent;
		PendingIntent(Intent pIntent) { m_pIntent = pIntent; }
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
	}

	[Flags]
	public enum PendingIntentFlags { }
}
