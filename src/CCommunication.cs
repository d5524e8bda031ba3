/// <summary>
/// Shared status codes (1 success, 2 error) and a 16 KiB read-buffer size.
/// </summary>
internal class CCommunication
{
    #region Constants

    public CCommunication()
    {
    }

    public static int Successful = 1;
    public static int Error = 2;

    public static int ReadBufferSize = 16 * 1024;

    #endregion
}
