namespace System.Drawing
{
	/// <summary>
	/// Where text sits in its box. The values are bit flags in rows of three (top, middle,
	/// bottom), so a mask tells the column and the size tells the row.
	/// </summary>
	public enum ContentAlignment
	{
		TopLeft = 1,
		TopCenter = 2,
		TopRight = 4,
		MiddleLeft = 16,
		MiddleCenter = 32,
		MiddleRight = 64,
		BottomLeft = 256,
		BottomCenter = 512,
		BottomRight = 1024
	}
}
