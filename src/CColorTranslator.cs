using System;

/// <summary>
/// Colours of the markup and the pages: "#RRGGBB" in either case, or an HTML colour name such as
/// "white", "black", "red" or "gray".
/// </summary>
class CColorTranslator
{
	public static System.Drawing.Color FromHtml(string sHtml)
	{
		return System.Drawing.ColorTranslator.FromHtml(sHtml);
	}
}
