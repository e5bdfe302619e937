using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats.Datev
{
	/// <summary>
	/// All nullable decimal fields use a ',' (comma) as the decimal point, NOT a point.
	/// </summary>
	internal class DatevEntryBatchRecord : DatevRecord
	{
		/// <summary>
		/// One booking line with 116 positional fields, of which only some are exposed as
		/// properties.
		/// </summary>
		private const int FieldCount = 116;

		public DatevEntryBatchRecord(int lineNumber)
			: base(lineNumber, FieldCount)
		{
		}

		/// <summary>
		/// Field 1
		/// </summary>
		public Decimal UnsignedAmount
		{
			get { return GetDecimal(0); }
			set
			{
				// The sign is never stored in the amount; the debit or credit direction lives only
				// in IsCreditRecord.
				if (value < 0)
				{
					throw new InvalidOperationException("Only positive (unsigned) values are allowed");
				}
				Set(0, value);
			}
		}

		/// <summary>
		/// in Credit Notes (Gutschriften), the value is false (S)
		/// in Amex Statements, the value should be false as well
		/// Field 2
		/// </summary>
		public bool IsCreditRecord
		{
			get
			{
				// Reading fails on an empty field, because only "S" and "H" are accepted.
				var value = this[1];
				switch (value)
				{
					case "S": return false;
					case "H": return true;
					default: throw new Exception("Unknown credit/debit indicator " + value);
				}
			}
			// H marks credit and S marks debit; the setter only ever writes one of these two.
			set { this[1] = value ? "H" : "S"; }
		}

		public string CurrencyCode
		{
			get { return this[2]; }
			set { this[2] = value.IfNoLongerThan(3, true); }
		}

		public decimal? ExchangeRate
		{
			get { return GetDecimalNullable(3); }
			set
			{
				// Null is allowed, but zero is rejected.
				if (value == 0)
				{
					throw new System.InvalidOperationException("The value " + value + " is not allowed");
				}
				// A rate keeps up to six decimals, not the two that amounts are written with.
				Set(3, value?.ToString("0.######", German));
			}
		}

		/// <summary>
		/// Worksheet value: CLOUD_PSINVOICE.AmountBaseCurrency
		/// Field 5
		/// </summary>
		public decimal? BaseCurrencyAmount
		{
			get { return GetDecimalNullable(4); }
			set { Set(4, value); }
		}

		public string BaseCurrencyCode
		{
			get { return this[5]; }
			set { this[5] = value; }
		}

		/// <summary>
		/// Debtor account number (or the credit account if the booking is for credit)
		//  Field 7
		/// </summary>
		public string AccountNumber
		{
			get { return this[6]; }
			set { this[6] = value; }
		}

		/// <summary>
		/// Credit account if the booking is for debit (commonly the sales revenue account)
		/// Field 8
		/// </summary>
		public string ContraAccountNumber
		{
			get { return this[7]; }
			set
			{
				// Null and empty are both rejected, so the setter never clears this field.
				if (value.IsNullOrEmpty())
				{
					throw new System.Exception("ContraAccountNumber must always be specified");
				}
				this[7] = value;
			}
		}

		/// <summary>
		/// Field 9
		/// </summary>
		public string PostingKey
		{
			get { return this[8]; }
			set { this[8] = value; }
		}

		/// <summary>
		/// The date of the indicated document, in WorksheetServiceAdapter, the format 'dd.MM'.
		/// DATEV demands this to be the day before the DocumentDate, which doesn't work for us.
		/// Also can't be longer than 4 chars
		/// Worksheet value: CLOUD_PURCHASEDOCUMENT.DocumentDate
		/// Field 10
		/// </summary>
		public string VoucherDate
		{
			get { return this[9]; }
			// This writes through Set with true instead of the plain indexer that the other string
			// fields use.
			set { Set(9, value, true); }
		}

		/// <summary>
		/// Field 11
		/// </summary>
		public string InvoiceField1
		{
			get { return this[10]; }
			set { this[10] = value; }
		}

		/// <summary>
		/// Field 12
		/// </summary>
		public string InvoiceField2
		{
			get { return this[11]; }
			set { this[11] = value; }
		}

		/// <summary>
		/// Field 13
		/// </summary>
		public decimal? Discount
		{
			// The getter uses GetDecimalNullable, like the other nullable
			// decimal properties.
			get { return GetDecimalNullable(12); }
			set { Set(12, value); }
		}

		/// <summary>
		/// Usage subject to customer requirements (some customers require a value here so the ledger records can be found again)
		/// Field 14
		/// </summary>
		public string PostingText
		{
			get { return this[13]; }
			set { this[13] = value; }
		}

		/// <summary>
		/// Hard booking lock. May generally not be overwritten unless customer wants it
		/// Field 15
		/// </summary>
		public bool PostingLock
		{
			get { return this[14] == "1"; }
			// Unlike MailingAddressIdentifier, false is written explicitly as "0" instead of
			// leaving the field empty.
			set { this[14] = value ? "1" : "0"; }
		}

		/// <summary>
		/// Field 16
		/// Worksheet value: PSINVOICE.CompanyNumber_OK
		/// For posting to the general sub-ledger (SKR 49) only if the contact record is not created in other sub-ledgers
		/// old COMPANYNUMBER_OK is completely replaced by this field (length now 4 .. 8)
		/// </summary>
		public string MiscellaneousAddressNumber
		{
			get { return this[15]; }
			set { this[15] = value; }
		}

		/// <summary>
		/// Only stored in SACH booking records, not in OPOS master data
		/// (See DiscountBanks)
		/// Field 17
		/// </summary>
		public string BusinessPartnerBank
		{
			get { return this[16]; }
			set { this[16] = value; }
		}

		/// <summary>
		/// Field 18
		/// </summary>
		public string ReminderCode
		{
			get { return this[17]; }
			set { this[17] = value; }
		}

		/// <summary>
		/// Field 19
		/// </summary>
		public bool InterestLock
		{
			get { return this[18] == "1"; }
			set { this[18] = value ? "1" : "0"; }
		}

		/// <summary>
		/// Field 20
		/// </summary>
		public string LinkToInvoice
		{
			get { return this[19]; }
			set { this[19] = value; }
		}

		/// <summary>
		/// Field 21
		/// </summary>
		public string AccountingReason
		{
			get { return this[20]; }
			set { this[20] = value; }
		}

		/// <summary>
		/// Only SKR 42
		/// Field 22
		/// </summary>
		public bool Locking
		{
			get { return this[21] == "1"; }
			set { this[21] = value ? "1" : "0"; }
		}

		/// <summary>
		/// Field 95
		/// </summary>
		public string OrderOrProjectNumber
		{
			// Positions 22 to 93 have no properties and are only reachable through the indexer.
			get { return this[94]; }
			set { this[94] = value; }
		}

		/// <summary>
		/// Field 96
		/// </summary>
		public string RecordType
		{
			get { return this[95]; }
			set { this[95] = value; }
		}

		public DateTime? DeliveryDate
		{
			// This reads position 114, which is field 115.
			get { return GetDateNullable(114, true); }
			set { Set(114, value, true); }
		}
	}
}
