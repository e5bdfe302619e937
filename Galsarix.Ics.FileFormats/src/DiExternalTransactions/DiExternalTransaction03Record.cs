/*
 * Reads the posting fields of a transaction-register 03 line: department, debit or credit account,
 * amount and period.
 */
using System;
using System.CodeDom.Compiler;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransaction03Record : DiExternalTransactionRecord
	{
		public DiExternalTransaction03Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public string Department
		{
			get
			{
				var val = this.GetString(9, 13);
				// A department made only of zeros or blanks yields null. Any other value is
				// returned with its zeros kept, so "00100" stays "00100".
				return string.IsNullOrWhiteSpace(val?.TrimStart('0')) ? null : val;
			}
		}

		public string DebitAccount
		{
			get { return this.GetString(14, 21).TrimStart('0'); }
		}

		public string CreditAccount
		{
			get { return this.GetString(22, 29).TrimStart('0'); }
		}

		public decimal PostedAmount
		{
			// The amount is stored in hundredths. Unlike the header sums, zero stays zero here.
			get { return this.GetDecimal(30, 40) / 100; }
		}

		public DateTime StartPeriod
		{
			get { return this.GetDate(41, 44); }
		}

		public int NumberOfPeriods
		{
			get { return this.GetInt32(45, 46); }
		}
	}
}
