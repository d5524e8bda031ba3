using System;
using Android.App;
using Android.Content;
using Android.Views;

/// <summary>
/// The application's host: the running activity and what the pages ask of it.
/// System.Windows.Forms.Application is the same host under the facade's name.
/// </summary>
public static class Application
{
	/// <summary>
	/// The activity that Android started; set by MainActivity.OnCreate before anything else runs.
	/// </summary>
	public static Activity Context;

	private static System.EventArgs m_pDummyEventArgs = new System.EventArgs();

	public static System.EventArgs GetDummyEventArgs()
	{
		return m_pDummyEventArgs;
	}

	public static void ShowLayout(View pView)
	{
		Context.SetContentView(pView);
	}

	public static void RunOnUiThread(Action pAction)
	{
		Context.RunOnUiThread(pAction);
	}

	/// <summary>
	/// The name of the audio service, for GetSystemService.
	/// </summary>
	public const string AudioService = Android.Content.Context.AudioService;

	public static void Exit()
	{
		Context.Finish();
	}
}
