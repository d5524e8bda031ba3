/// <summary>
/// The scale's command format.
/// </summary>
enum BalanceFormat
{
	MT_SICS = 0
}
