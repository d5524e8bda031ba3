using Android;
using Android.Content;


/// <summary>
/// Platform management.
/// </summary>
internal class CSystem
{
    #region Platform management

    public enum OS
    {
        Unknown = 0,
        Windows = 1,
        Mono = 2
    }
    /// <summary>
    /// Left at Unknown until it is assigned somewhere.
    /// </summary>
    public static OS Target;

    #endregion
} // END Class CSystem
