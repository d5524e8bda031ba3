namespace System.Windows.Forms
{
	/// <summary>
	/// The facade's name for the app host; everything is handed on to global::Application.
	/// </summary>
	public static class Application
	{
		public static Android.App.Activity Context
		{
			get
			{
				return global::Application.Context;
			}
		}

		/// <summary>
		/// Android runs the message loop of the activity itself, so this returns at once and the
		/// caller goes on to show its form.
		/// </summary>
		public static void Run()
		{
		}

		public static void Exit()
		{
			global::Application.Exit();
		}
	}
}
