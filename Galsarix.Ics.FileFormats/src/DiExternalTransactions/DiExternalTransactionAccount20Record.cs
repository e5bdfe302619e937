/*
 * Reads the reference, payment and reminder fields of an account-register 20 line.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionAccount20Record : DiExternalTransactionRecord
	{
		public DiExternalTransactionAccount20Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public string Reference1
		{
			get { return this.GetString(9, 38); }
		}

		public string Reference2
		{
			get { return this.GetString(39, 68); }
		}

		public bool IsMiscellaneousAccount
		{
			get { return this.GetBoolean(69); }
		}

		public DiPaymentTerms PaymentTerms
		{
			// Each read builds a new DiPaymentTerms from the single character at position 70.
			get { return new DiPaymentTerms(this.GetString(70)); }
		}

		public int PaymentDays
		{
			get { return this.GetInt32(71, 73); }
		}

		public string RemindingTemplate
		{
			get { return this.GetString(74); }
		}

		public int ReminderDays
		{
			get { return this.GetInt32(75, 77); }
		}

		public string DefaultCurrency
		{
			// Leading zeros are removed, so an all-zero field gives an empty string.
			get { return this.GetString(78, 79).TrimStart('0'); }
		}
	}
}
