/*
 * Reads the delivery address number and the invoicing mode code of an account-register 22 line.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionAccount22Record : DiExternalTransactionRecord
	{
		public DiExternalTransactionAccount22Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public int DeliveryAddressNumber
		{
			get { return this.GetInt32(9, 17); }
		}

		/// <summary>
		/// Each read wraps the character at position 18 in a new DiInvoicingMode.
		/// </summary>
		public DiInvoicingMode AutoGiroKode
		{
			get { return new DiInvoicingMode(this.GetString(18)); }
		}
	}
}
