/*
 * Fixed-width invoice line record of 390 positions, built by passing its length and record type to
 * the base. Each property reads or writes one column span, and text spans are read trimmed.
 * Overlong Text uses Trim behaviour, while product number, unit code and sales account use Skip.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SyteVo
{
	public class SyteVoInnfordringInvoiceLineRecord : SyteVoInnfordringFileRecord
	{
		public const int InvoiceLineRecordType = 9;
		public const int RecordLength = 390;

		public SyteVoInnfordringInvoiceLineRecord() : base(RecordLength, InvoiceLineRecordType)
		{
		}

		public string ProductNumber
		{
			get { return GetField(3, 13, true); }
			set { SetField(3, 13, value, FieldSizeExceededBehavior.Skip); }
		}

		public string Text
		{
			get { return GetField(14, 78, true); }
			set { SetField(14, 78, value, FieldSizeExceededBehavior.Trim); }
		}

		public string UnitCode
		{
			get { return GetField(79, 88, true); }
			set { SetField(79, 88, value, FieldSizeExceededBehavior.Skip); }
		}

		public decimal? Quantity
		{
			get { return GetAmount(89, 98); }
			set { SetAmount(89, 98, value, false); }
		}

		public decimal NetUnitPrice
		{
			get { return GetAmount(99, 108); }
			set { SetAmount(99, 108, value, false); }
		}

		public decimal? VatPercentage
		{
			get { return GetAmount(109, 112); }
			// A percentage whose magnitude is 100 or more is written as empty: 25 is kept, while
			// 100 or -150 become null, and null stays null.
			set { SetAmount(109, 112, +Math.Abs(value ?? 0) < 100 ? value : (decimal?) null, true); }
		}

		public decimal Amount
		{
			get { return GetAmount(113, 122); }
			set { SetAmount(113, 122, value, false); }
		}

		public decimal NetAmount
		{
			get { return GetAmount(123, 132); }
			set { SetAmount(123, 132, value, false); }
		}

		public string SalesAccount
		{
			get { return GetField(133, 136, true); }
			set { SetField(133, 136, value, FieldSizeExceededBehavior.Skip); }
		}

		public decimal? DiscountPercentage
		{
			get
			{
				string @field = GetField(137, 141, true);
				// The column is read as an integer of hundredths, so "1250" reads back as 12.5; an
				// empty column gives null.
				return @field.IsNullOrEmpty() ? (decimal?)null : ((decimal)@field.ToInt32()) / 100;
			}
			set { SetAmount(137, 141, value, false); }
		}
	}
}
