namespace System.Drawing
{
	/// <summary>
	/// Direction of a LinearGradientBrush. It sits in System.Drawing, not Drawing2D, because the
	/// brush users import no Drawing2D.
	/// </summary>
	public enum LinearGradientMode
	{
		Horizontal,
		Vertical,
		ForwardDiagonal,
		BackwardDiagonal
	}
}
