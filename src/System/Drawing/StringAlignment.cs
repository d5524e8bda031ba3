namespace System.Drawing
{
	/// <summary>
	/// Near is left or top, Far is right or bottom.
	/// </summary>
	public enum StringAlignment
	{
		Near,
		Center,
		Far
	}

	[Flags]
	public enum StringFormatFlags
	{
		NoClip = 0x4000
	}
}
