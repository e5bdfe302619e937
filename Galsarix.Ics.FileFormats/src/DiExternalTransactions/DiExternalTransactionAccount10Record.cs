/*
 * Reads the search name, the customer or vendor group and the first address line of an
 * account-register 10 line.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionAccount10Record : DiExternalTransactionRecord
	{
		public DiExternalTransactionAccount10Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public string AlfaSearch
		{
			get { return this.GetString(9, 38); }
		}

		public string CustomerOrVendorGroup
		{
			get { return this.GetString(39, 41); }
		}

		public string Address1
		{
			get { return this.GetString(42, 71); }
		}
	}
}
