/// <summary>
/// A session on the back-office server, made by CMobile.Login and kept by the pages that talk to
/// the server.
/// </summary>
public class TSession
{
	public string m_sServiceUsername;
	/// <summary>
	/// The server's address and the session id it gave at the login; every request carries it.
	/// </summary>
	public string m_sServiceAddress;
	public string m_sSession;
}
