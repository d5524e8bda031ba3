namespace System.Drawing.Drawing2D
{
	public enum DashStyle
	{
		Solid
	}
}
