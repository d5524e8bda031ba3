// Part of the stand-in for the Android host: the Java.* types the program calls, done in plain .NET.
using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace Java.Lang
{
	/// <summary>Base of every host object. Handle is a key into a table of live objects, so JNI calls can find them.</summary>
	public class Object : IDisposable
	{
		static readonly Dictionary<IntPtr, object> s_aHandles = new Dictionary<IntPtr, object>();
		static long s_iNext;
		IntPtr m_pHandle;
		public IntPtr Handle { get { lock (s_aHandles) { if (m_pHandle == IntPtr.Zero) { m_pHandle = new IntPtr(++s_iNext); s_aHandles[m_pHandle] = this; } return m_pHandle; } } }
		public Class Class => new Class();
		internal static IntPtr HandleOf(object p) => p == null ? IntPtr.Zero : p is Object o ? o.Handle : Register(p);
		internal static IntPtr Register(object p) { lock (s_aHandles) { var h = new IntPtr(++s_iNext); s_aHandles[h] = p; return h; } }
		internal static object FromHandle(IntPtr h) { lock (s_aHandles) return h == IntPtr.Zero ? null : s_aHandles[h]; }
		public static T GetObject<T>(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) where T : class => FromHandle(handle) as T;
		public void Dispose() { Dispose(true); }
		protected virtual void Dispose(bool disposing) { lock (s_aHandles) { if (m_pHandle != IntPtr.Zero) s_aHandles.Remove(m_pHandle); m_pHandle = IntPtr.Zero; } }
	}

	/// <summary>Only its Handle is asked for (JNIEnv.GetMethodID, which ignores it).</summary>
	public sealed class Class : Object { }

	public interface ICharSequence { }

	public class RuntimeException : Exception { public RuntimeException(string s) : base(s) { } }
	public class IllegalArgumentException : ArgumentException { public IllegalArgumentException(string s) : base(s) { } }
	public class IllegalStateException : InvalidOperationException { public IllegalStateException(string s) : base(s) { } }
	public class IndexOutOfBoundsException : ArgumentOutOfRangeException { public IndexOutOfBoundsException(string s) : base(null, s) { } }
	public class NoSuchMethodError : Exception { public NoSuchMethodError(string s) : base(s) { } }

	public sealed class String : Object, ICharSequence
	{
		readonly string m_sValue;
		public String(string s) { m_sValue = s; }
		public override string ToString() => m_sValue;
	}

	public interface IRunnable { void Run(); }

	public class Runnable : Object, IRunnable
	{
		readonly Action m_pAction;
		public Runnable(Action pAction) { m_pAction = pAction; }
		public virtual void Run() { m_pAction(); }
	}

	/// <summary>Exec emulates the device shell's "input text X" by typing into the focused view; other commands start a process here.</summary>
	public class Runtime : Object
	{
		static readonly Runtime s_pRuntime = new Runtime();
		public static Runtime GetRuntime() => s_pRuntime;
		public Process Exec(string[] aArgs)
		{
			if (aArgs.Length == 3 && aArgs[0] == "input" && aArgs[1] == "text")
			{
				Android.App.ActivityHost.Post(() => Android.App.ActivityHost.TypeText(aArgs[2]));
				return new Process(null);
			}
			var pInfo = new System.Diagnostics.ProcessStartInfo(aArgs[0]);
			for (int i = 1; i < aArgs.Length; i++) pInfo.ArgumentList.Add(aArgs[i]);
			return new Process(System.Diagnostics.Process.Start(pInfo));
		}
	}

	public class Process : Object
	{
		internal readonly System.Diagnostics.Process m_pProcess;
		internal Process(System.Diagnostics.Process p) { m_pProcess = p; }
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object { }
	public sealed class Method : Java.Lang.Object { }
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string sPath) { AbsolutePath = System.IO.Path.GetFullPath(sPath); }
		public string AbsolutePath { get; }
	}

	public class IOException : Exception { public IOException(string s) : base(s) { } }
}

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		readonly Guid m_pGuid;
		UUID(Guid g) { m_pGuid = g; }
		public static UUID FromString(string s) => new UUID(Guid.Parse(s));
		public override string ToString() => m_pGuid.ToString();
	}
}

namespace Java.Util.Zip
{
	public class ZipEntry : Java.Lang.Object
	{
		internal readonly ZipArchiveEntry m_pEntry;
		internal ZipEntry(ZipArchiveEntry p) { m_pEntry = p; }
		public string Name => m_pEntry.FullName;
	}

	/// <summary>Reads the entries of a zip in order; Read reads the current entry.</summary>
	public class ZipInputStream : Java.Lang.Object
	{
		readonly ZipArchive m_pArchive;
		int m_iNext;
		System.IO.Stream m_pEntryStream;
		public ZipInputStream(System.IO.Stream pStream) { m_pArchive = new ZipArchive(pStream, ZipArchiveMode.Read, true); }
		public ZipEntry NextEntry
		{
			get
			{
				m_pEntryStream?.Dispose();
				m_pEntryStream = null;
				if (m_iNext >= m_pArchive.Entries.Count) return null;
				var pEntry = m_pArchive.Entries[m_iNext++];
				m_pEntryStream = pEntry.Open();
				return new ZipEntry(pEntry);
			}
		}
		public int Read(byte[] aBuffer, int iOffset, int iCount)
		{
			int n = m_pEntryStream == null ? 0 : m_pEntryStream.Read(aBuffer, iOffset, iCount);
			return n == 0 ? -1 : n;
		}
		public void Close() { m_pEntryStream?.Dispose(); m_pArchive.Dispose(); }
	}
}
