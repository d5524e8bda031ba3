/// <summary>
/// A session on the back-office server, made by CMobile.Login and kept by the pages that talk to
/// the server.
/// </summary>
public class TSession
{
	public string m_sServiceUsername;
}
