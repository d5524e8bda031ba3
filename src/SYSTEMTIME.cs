/// <summary>
/// Holds a date and time as eight unsigned 16-bit parts, each starting at zero.
/// </summary>
internal class SYSTEMTIME // class
{
	public ushort wYear = 0;
	public ushort wMonth = 0;
	public ushort wDayOfWeek = 0;
	public ushort wDay = 0;
	public ushort wHour = 0;
	public ushort wMinute = 0;
	public ushort wSecond = 0;
	public ushort wMilliseconds = 0;
}
