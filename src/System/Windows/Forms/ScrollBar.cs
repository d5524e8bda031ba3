namespace System.Windows.Forms
{
	/// <summary>
	/// A plain control that only takes up its place at the edge of a panel.
	/// </summary>
	public class ScrollBar : Control
	{
	}

	public class VScrollBar : ScrollBar
	{
	}
}
