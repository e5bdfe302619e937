/*
 * Fixed-width payment record of 72 positions, built by passing its length and record type to the
 * base. Voucher number, date, amount, invoice number and the two account numbers fill consecutive
 * spans, with the debtor account running to the end of the record.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SyteVo
{
	public class SyteVoInnfordringPaymentRecord : SyteVoInnfordringFileRecord
	{
		protected const int RecordLength = 72;
		private const int RecordTypePayment = 12;

		public SyteVoInnfordringPaymentRecord()
			: base(RecordLength, RecordTypePayment)
		{
		}

		public string VoucherNumber
		{
			get { return GetField(3, 17, true); }
			set { SetField(3, 17, value); }
		}

		public DateTime? Date
		{
			get { return GetDate(18); }
			set { SetField(18, value); }
		}

		public decimal Amount
		{
			get { return GetAmount(26, 35); }
			set { SetAmount(26, 35, value, false); }
		}

		public string InvoiceNumber
		{
			get { return GetField(36, 50, true); }
			// An invoice number too long for its 15 positions uses Skip behaviour instead of the
			// default.
			set { SetField(36, 50, value, RecordBase.FieldSizeExceededBehavior.Skip); }
		}

		public string CreditorAccountNumber
		{
			get { return GetField(51, 61, true); }
			set { SetField(51, 61, value); }
		}

		public string DebtorAccountNumber
		{
			get { return GetField(62, RecordLength, true); }
			set { SetField(62, RecordLength, value); }
		}
	}
}
