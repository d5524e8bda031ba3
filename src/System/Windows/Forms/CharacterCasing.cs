namespace System.Windows.Forms
{
	public enum CharacterCasing
	{
		Normal,
		Upper,
		Lower
	}
}
