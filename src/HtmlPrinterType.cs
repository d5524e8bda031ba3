/// <summary>
/// How a printer prints: HTML through the preview, raw commands, or a browser file.
/// </summary>
enum HtmlPrinterType
{
	Html = 0,
	Raw = 1,
	Browser = 2
}
