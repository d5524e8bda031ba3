namespace System.Windows.Forms
{
	/// <summary>
	/// Keeps the address it is given; nothing is loaded or shown.
	/// </summary>
	public class WebBrowser : Control
	{
		public Uri Url;
	}
}
