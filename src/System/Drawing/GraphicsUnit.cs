namespace System.Drawing
{
	/// <summary>
	/// Sizes and rectangles are always Android pixels; the unit is carried along and not converted.
	/// </summary>
	public enum GraphicsUnit
	{
		Pixel = 2
	}
}
