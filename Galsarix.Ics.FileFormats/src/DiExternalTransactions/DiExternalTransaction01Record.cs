/*
 * Reads the batch header fields of a transaction-register 01 line by fixed positions in the raw
 * text taken from a generic record.
 */
using System;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransaction01Record : DiExternalTransactionRecord
	{
		public DiExternalTransaction01Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public string AccountingPeriod
		{
			get { return this.GetString(9, 14); }
		}

		public string BatchNumber
		{
			get { return this.GetString(15, 19); }
		}

		public DateTime BatchDate
		{
			get { return this.GetDate(20, 25); }
		}

		public string BatchKind
		{
			get { return this.GetString(26, 27); }
		}

		public string BatchDescription
		{
			get { return this.GetString(28, 42); }
		}

		public decimal? DebitSum
		{
			get
			{
				// The field holds hundredths, so 0000012345 gives 123.45. A zero amount becomes
				// null, which the file validator treats as no control sum to check.
				decimal val = this.GetDecimal(43, 53) / 100;
				return val != 0 ? val : (decimal?)null;
			}
		}

		public decimal? CreditSum
		{
			get
			{
				decimal val = this.GetDecimal(54, 64) / 100;
				return val != 0 ? val : (decimal?)null;
			}
		}

		public bool ForceAddBatch
		{
			get { return this.GetBoolean(65); }
		}
	}
}
