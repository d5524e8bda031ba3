namespace System.Windows.Forms
{
	/// <summary>
	/// A plain control at the edge of a panel. Value is the scroll offset; setting it raises ValueChanged.
	/// </summary>
	public class ScrollBar : Control
	{
		private int p_iValue;

		public int Maximum;
		public int LargeChange;
		public event EventHandler ValueChanged;

		public int Value
		{
			get { return p_iValue; }
			set
			{
				if (p_iValue == value)
					return;
				p_iValue = value;
				ValueChanged?.Invoke(this, new EventArgs());
			}
		}
	}

	public class VScrollBar : ScrollBar
	{
	}
}
