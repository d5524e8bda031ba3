namespace System.Windows.Forms
{
	/// <summary>
	/// Fill makes the control match its parent (LayoutParams -1, -1 at 0,0); None keeps the
	/// stored size and location.
	/// </summary>
	public enum DockStyle
	{
		None,
		Fill
	}
}
