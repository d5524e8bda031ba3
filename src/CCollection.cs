/// <summary>
/// Document kinds of the collection (payment) side; the values are the index document types.
/// </summary>
internal class CCollection
{
	public enum DocumentType
	{
		SalesInvoice = 1,
		CreditNoteToCustomer = 13,
		POSTrade = 6
	}
}
