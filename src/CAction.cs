/// <summary>
/// Work that a CRunnable carries to the UI thread: it gets the arguments given with it and tells
/// whether it succeeded.
/// </summary>
delegate bool CAction(object[] aArguments);
