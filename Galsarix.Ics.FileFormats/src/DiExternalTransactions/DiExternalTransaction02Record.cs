/*
 * Reads the voucher fields of a transaction-register 02 line by fixed positions in the raw text.
 */
using System;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransaction02Record : DiExternalTransactionRecord
	{
		public DiExternalTransaction02Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		public DiSystemerVoucherKind VoucherKind
		{
			get
			{
				int val = this.GetInt32(9, 10);

				// A zero kind is rejected when the property is read, not when the record is built,
				// so a bad line only fails once this value is used.
				if (val == 0)
				{
					throw new Exception("Unknown voucher kind " + val);
				}

				return (DiSystemerVoucherKind)val;
			}
		}

		public int VoucherNumber
		{
			get
			{
				int val = this.GetInt32(11, 16);

				// As with VoucherKind, a zero number throws on access rather than at construction.
				if (val == 0)
				{
					throw new Exception("Voucher Number is required");
				}

				return val;
			}
		}

		public DateTime VoucherDate
		{
			get { return this.GetDate(17, 22); }
		}

		public DateTime? DueDate
		{
			get { return this.GetDateNullable(23, 28); }
		}

		public string TaxCode
		{
			get { return this.GetString(29, 30); }
		}

		public string Text
		{
			get { return this.GetString(31, 45); }
		}

		public string InboundInvoiceNumber
		{
			get { return this.GetString(46, 54); }
		}

		public string Kid
		{
			// Leading zeros are stripped before trimming, so "000123  " becomes "123" and an
			// all-zero field becomes empty.
			get { return this.GetString(55, 79).TrimStart('0').Trim(); }
		}
	}
}
