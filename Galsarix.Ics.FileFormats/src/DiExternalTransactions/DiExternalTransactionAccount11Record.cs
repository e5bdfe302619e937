/*
 * Reads the second address line and the combined zip and city field of an account-register 11
 * line.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionAccount11Record : DiExternalTransactionRecord
	{
		public DiExternalTransactionAccount11Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public string Address2
		{
			get { return this.GetString(9, 38); }
		}

		public string ZipAndCity
		{
			get { return this.GetString(39, 68); }
		}
	}
}
