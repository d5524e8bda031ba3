namespace System.Drawing
{
	/// <summary>
	/// Only the family name is kept; Font takes the name as a string.
	/// </summary>
	public class FontFamily
	{
		public string Name;

		public FontFamily(string sName)
		{
			Name = sName;
		}
	}
}
