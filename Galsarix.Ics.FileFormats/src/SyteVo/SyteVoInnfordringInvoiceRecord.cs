/*
 * Fixed-width invoice header record of 486 positions, built by passing its length and record type
 * to the base. Each property maps to one column span. Dates are given only a start position, and
 * the next field begins eight positions later, so the invoice date spans 3 to 10. Overlong names
 * and references use Trim, delivery address parts use Skip, and other text fields use the base
 * default.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SyteVo
{
	public class SyteVoInnfordringInvoiceRecord : SyteVoInnfordringFileRecord
	{
		protected const int RecordLength = 486;
		private const int RecordTypeInvoice = 8;

		public SyteVoInnfordringInvoiceRecord()
			: base(RecordLength, RecordTypeInvoice)
		{
		}

		public DateTime InvoiceDate
		{
			// An empty invoice date reads as today, and an empty due date reads as the invoice
			// date, so both getters always return a value.
			get { return GetDate(3) ?? DateTime.Today; }
			set { SetField(3, value); }
		}

		public DateTime DateDue
		{
			get { return GetDate(11) ?? InvoiceDate; }
			set { SetField(11, value); }
		}

		public string InterestType
		{
			get { return GetField(19, 19, true); }
			set { SetField(19, 19, value); }
		}

		public decimal? InterestPercentage
		{
			// Stored as hundredths without decimals: 2.5 percent is written as "250" and divided
			// by 100 when read back.
			get { return GetField(20, 23, true).ToDecimal() / 100; }
			set
			{
				if (value == null)
					SetField(20, 23, null);
				else
					SetField(20, 23, (value.Value * 100).ToString("0"));
			}
		}

		public decimal InvoiceAmount
		{
			get { return GetAmount(24, 33); }
			set { SetAmount(24, 33, value, false); }
		}

		public int InvoiceNumber
		{
			// The number spans 34 to 48; Kid starts at 54, so this class writes nothing to
			// positions 49 to 53.
			get { return GetInt32(34, 48); }
			set { SetInt32(34, 48, value); }
		}

		public string Kid
		{
			get { return GetField(54, 78, true); }
			set { SetField(54, 78, value); }
		}

		public string CreditorReference
		{
			get { return GetField(79, 98, true); }
			set { SetField(79, 98, value, RecordBase.FieldSizeExceededBehavior.Trim); }
		}

		public DateTime? ReminderDate
		{
			get { return GetDate(99); }
			set { SetField(99, value); }
		}

		public DateTime? CollectionNoticeDate
		{
			get { return GetDate(107); }
			set { SetField(107, value); }
		}

		public decimal? NetAmount
		{
			get { return GetAmount(115, 124); }
			set { SetAmount(115, 124, value, false); }
		}

		public decimal? VatAmount
		{
			get { return GetAmount(125, 134); }
			set { SetAmount(125, 134, value, false); }
		}

		public DateTime? DeliveryDate
		{
			get { return GetDate(135); }
			set { SetField(135, value); }
		}

		public string DeliveryName
		{
			get { return GetField(143, 192, true); }
			set { SetField(143, 192, value, RecordBase.FieldSizeExceededBehavior.Trim); }
		}

		public string DeliveryAddress
		{
			get { return GetField(193, 242, true); }
			set { SetField(193, 242, value, RecordBase.FieldSizeExceededBehavior.Skip); }
		}

		public string DeliveryZipCode
		{
			get { return GetField(243, 247, true); }
			set { SetField(243, 247, value, RecordBase.FieldSizeExceededBehavior.Skip); }
		}

		public string DeliveryCity
		{
			get { return GetField(248, 287, true); }
			set { SetField(248, 287, value, RecordBase.FieldSizeExceededBehavior.Skip); }
		}

		public string DebtorReference
		{
			get { return GetField(288, 322, true); }
			set { SetField(288, 322, value, RecordBase.FieldSizeExceededBehavior.Trim); }
		}

		public string CaseReference
		{
			get { return GetField(323, 357, true); }
			set { SetField(323, 357, value, RecordBase.FieldSizeExceededBehavior.Trim); }
		}

		public DateTime? OrderDate
		{
			get { return GetDate(358); }
			set { SetField(358, value); }
		}

		public string CreditInvoiceNumber
		{
			get { return GetField(366, 380, true); }
			set { SetField(366, 380, value); }
		}

		public string CurrencyCode
		{
			get { return GetField(381, 385, true); }
			set { SetField(381, 385, value); }
		}

		public string ClaimReason
		{
			get { return GetField(386, RecordLength, true); }
			// The claim reason runs from 386 to the last position of the record.
			set { SetField(386, RecordLength, value); }
		}
	}
	
}
