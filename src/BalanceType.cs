/// <summary>
/// The scale's protocol.
/// </summary>
enum BalanceType
{
	MettlerToledo = 0,
	CAS = 1,
	OHAUS = 2,
	Dibal = 3,
	Digi = 4,
	AgrAm = 5
}
