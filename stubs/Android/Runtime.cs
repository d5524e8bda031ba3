// Part of the stand-in for the Android host: Android.Runtime (JNI calls answered by .NET reflection), Android.Util, Android.Net, Android.Resource.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Android.Runtime
{
	public enum JniHandleOwnership { TransferLocalRef = 1 }

	public struct JValue
	{
		internal readonly object m_pValue;
		public JValue(int i) { m_pValue = i; }
	}

	/// <summary>A method id names a method; calling it runs the host object's method of that name (first letter upper-cased).</summary>
	public static class JNIEnv
	{
		static readonly List<string> s_aMethods = new List<string>();
		public static IntPtr GetMethodID(IntPtr jclass, string name, string signature)
		{
			lock (s_aMethods) { s_aMethods.Add(char.ToUpperInvariant(name[0]) + name.Substring(1)); return new IntPtr(s_aMethods.Count); }
		}
		public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms)
		{
			object pTarget = Java.Lang.Object.FromHandle(jobject);
			string sName;
			lock (s_aMethods) sName = s_aMethods[(int)jmethod - 1];
			MethodInfo pMethod = pTarget.GetType().GetMethod(sName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (pMethod == null) throw new Java.Lang.NoSuchMethodError(sName);
			object[] aArgs = Array.ConvertAll(parms, p => p.m_pValue);
			try { return Java.Lang.Object.HandleOf(pMethod.Invoke(pTarget, aArgs)); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) { Exception = e; }
		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	/// <summary>UnhandledExceptionRaiser is raised for an exception that escapes code run on the UI thread.</summary>
	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
		internal static bool Raise(Exception e)
		{
			var pArgs = new RaiseThrowableEventArgs(e);
			UnhandledExceptionRaiser?.Invoke(null, pArgs);
			return pArgs.Handled;
		}
	}
}


namespace Android.Util
{
	public enum ComplexUnitType { Px = 0 }

	public enum DisplayMetricsDensity { }

	public class DisplayMetrics : Java.Lang.Object
	{
		internal DisplayMetrics(int iWidth, int iDpi) { WidthPixels = iWidth; DensityDpi = (DisplayMetricsDensity)iDpi; }
		public int WidthPixels { get; }
		public DisplayMetricsDensity DensityDpi { get; }
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string m_sUri;
		Uri(string s) { m_sUri = s; }
		public static Uri FromFile(Java.IO.File pFile) => new Uri(new System.Uri(pFile.AbsolutePath).AbsoluteUri);
		public override string ToString() => m_sUri;
	}
}

namespace Android
{
	public sealed class Resource
	{
		public sealed class Layout { public const int SimpleListItem1 = 17367043; }
	}
}
