using System;

/// <summary>
/// Screen facts of the device, read from the activity's display metrics.
/// </summary>
class CScreen
{
	public class TResolution
	{
		public int m_iWidth;
	}

	/// <summary>
	/// The screen density in dots per inch as a boxed int, or null when it is not known.
	/// </summary>
	public static object GetDpi()
	{
		try
		{
			int iDpi = (int)global::Application.Context.Resources.DisplayMetrics.DensityDpi;
			if (iDpi > 0)
			{
				return iDpi;
			}
		}
		catch (Exception e)
		{
			CDebug.Debug("CScreen::GetDpi: " + e.Message);
		}
		return null;
	}

	/// <summary>
	/// The screen width in pixels.
	/// </summary>
	public static TResolution GetResolution()
	{
		TResolution pResolution = new TResolution();
		try
		{
			Android.Util.DisplayMetrics pDisplayMetrics = global::Application.Context.Resources.DisplayMetrics;
			pResolution.m_iWidth = pDisplayMetrics.WidthPixels;
		}
		catch (Exception e)
		{
			string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(s);
			CDebug.Write(s);
			CDebug.SendMail("Debug report", s);
			CDebug.Show(s, CDebug.Error);
		}
		return pResolution;
	}
}
