/*
 * Reads the account master fields of an account-register 01 line by fixed positions.
 */
using System;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionAccount01Record : DiExternalTransactionRecord
	{
		public DiExternalTransactionAccount01Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public string AccountNumber
		{
			get { return this.GetString(9, 16).TrimStart('0'); } // The trimStart is necessary because Sinfospar seems to pad account numbers at will
		}

		public string DepartmentNumber
		{
			get { return this.GetString(17, 21); }
		}

		public string AccountName
		{
			get { return this.GetString(22, 51); }
		}

		public bool PartlyDepartmentAccounts
		{
			get { return this.GetBoolean(52); }
		}

		public int FixedTaxCode
		{
			get { return this.GetInt32(53, 55); }
		}

		public decimal GrossProfitPercentage
		{
			// The field holds hundredths of a percent, so 002550 gives 25.50. The cast before
			// dividing keeps the fraction, which integer division would drop.
			get { return ((decimal)this.GetInt32(56, 61) / 100); }
		}
	}
}
