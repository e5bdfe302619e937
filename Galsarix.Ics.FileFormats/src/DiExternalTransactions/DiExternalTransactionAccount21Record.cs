/*
 * Reads the matching, grouping, credit and discount fields of an account-register 21 line. Every
 * field except the tax flag is returned as raw text.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionAccount21Record : DiExternalTransactionRecord
	{
		public DiExternalTransactionAccount21Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public string MatchAccount
		{
			get { return this.GetString(9, 16); }
		}

		public string OtherPayor
		{
			get { return this.GetString(17, 24); }
		}

		public string PriceGroup
		{
			get { return this.GetString(25); }
		}

		public string StatisticsGroup
		{
			get { return this.GetString(26, 28); }
		}

		public string Chain
		{
			get { return this.GetString(29, 31); }
		}

		public string SalesReference
		{
			get { return this.GetString(32, 34); }
		}

		public bool TaxExcisable
		{
			get { return this.GetBoolean(35); }
		}

		/// <summary>
		/// Credit limit, discounts and quantity limit are not parsed here. Callers must convert
		/// them and deal with blank fields themselves.
		/// </summary>
		public string CreditLimit
		{
			get { return this.GetString(36, 44); }
		}

		public string InvoiceMode
		{
			get { return this.GetString(45); }
		}

		public string Discount
		{
			get { return this.GetString(46, 50); }
		}

		public string DiscountGroup
		{
			get { return this.GetString(51, 53); }
		}

		public string QuantityDiscount
		{
			get { return this.GetString(54, 58); }
		}

		public string QuantityLimit
		{
			get { return this.GetString(59, 65); }
		}

		public string RemainderOrderCode
		{
			get { return this.GetString(66); }
		}

		public string FactoringReference
		{
			get { return this.GetString(67, 75); }
		}
	}
}
