/*
 * Wraps an account-register 02 line without reading any fields from it.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionAccount02Record : DiExternalTransactionRecord
	{
		public DiExternalTransactionAccount02Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}
	}
}
