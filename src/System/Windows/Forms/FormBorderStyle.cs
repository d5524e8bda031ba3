namespace System.Windows.Forms
{
	/// <summary>
	/// A Form always covers the screen, so these are only kept on it.
	/// </summary>
	public enum FormBorderStyle
	{
		None
	}

	public enum FormWindowState
	{
		Normal,
		Maximized
	}

	public enum DialogResult
	{
		None,
		OK,
		Cancel
	}
}
