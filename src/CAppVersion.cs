/// <summary>
/// Holds the database version number as a public static field, so it can be reassigned at run time.
/// </summary>
class CAppVersion 
{
	public static int DATABASE_VERSION = 180;
}
