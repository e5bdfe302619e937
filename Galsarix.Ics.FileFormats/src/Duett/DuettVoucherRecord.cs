/*
 * Represents one 45-character line of a Duett voucher file and exposes it as an
 * ILedgerTransaction, so parsed lines flow through the same code as other transactions. Fields
 * live directly in the record text: invoice number 1–6, account 7–12, voucher type 13–15,
 * department 16–18, project 19–23, VAT code 24–25, date 26–33 and amount 34–45. Members the format
 * lacks return null or fixed defaults.
 */
using JetBrains.Annotations;

using System;
using System.Collections.Generic;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Duett
{
	public class DuettVoucherRecord : DuettRecord, ILedgerTransaction
	{
		public IVoucher? Voucher => null;
		/// <summary>
		/// Same bound SetAmount derives for the 12-character amount field.
		/// </summary>
		private const decimal MAX_AMOUNT = 999999999;
		public const int RecordLength = 45;

		public DuettVoucherRecord(string record, int lineNumber) : base(record, RecordLength, lineNumber)
		{
			// The check uses the unpadded input, so shorter lines are rejected even though the
			// base constructor padded them.
			if (record.Length != RecordLength)
			{
				throw new Exception($"Invalid record length {record.Length} (expected {RecordLength})");
			}
		}

		[UsedImplicitly]
		public DuettVoucherRecord() : base(RecordLength)
		{
		}

		public string? AccountName => null;

		public string? InvoiceNumber
		{
			get => GetField(1, 6);
			// An overlong number is trimmed to six characters instead of throwing.
			set => SetField(1, 6, value, false, FieldSizeExceededBehavior.Trim, null, true);
		}

		string? ILedgerTransaction.CreditInvoiceNumber => null;
		public IDebtor? Debtor => null;

		public string? Kid => null;

		public string? GeneralLedgerAccountNumber
		{
			get => GetField(7, 12);
			set
			{
				// An empty account is refused because this field decides the line's ledger in
				// LedgerType.
				if (string.IsNullOrEmpty(value)) throw new ArgumentNullException(nameof(value));
				SetField(7, 12, value, false, FieldSizeExceededBehavior.Trim, null, true);
			}
		}

		public string? AccountNumber => LedgerType == LedgerType.Debtor ? CustomerNumber : GeneralLedgerAccountNumber;

		/// <summary>
		/// Held only in memory and not in the record text, so a parsed line never has a customer
		/// number.
		/// </summary>
		public string? CustomerNumber { get; set; }

		public string? TaxCode => null;

		public int VoucherTypeCode
		{
			get => GetInt32(13, 15);
			set => SetInt32(13, 15, value, true);
		}

		public DuettVoucherType VoucherType
		{
			get => (DuettVoucherType)VoucherTypeCode;
			set => VoucherTypeCode = (int)value;
		}

		public string? VoucherNumber => InvoiceNumber;

		public int DepartmentNumber
		{
			get => GetInt32Nullable(16, 18) ?? 0;
			set => SetInt32(16, 18, value);
		}

		string? ILedgerTransaction.DepartmentCode => DepartmentNumber == 0 ? null : DepartmentNumber.ToString();

		public string? ProjectCode => ProjectNumber == 0 ? null : ProjectNumber.ToString();

		public string? ProjectName => null;

		public string? CostsBearer => null;

		public IReadOnlyDictionary<string, string>? Properties => null;

		public int ProjectNumber
		{
			get => GetInt32Nullable(19, 23) ?? 0;
			set => SetInt32(19, 23, value);
		}

		public DuettVatCode VatCode
		{
			// A blank VAT field reads as DuettVatCode.None, and setting None writes the field
			// blank, so None round-trips as empty text; the raw value 0 is refused.
			get => (DuettVatCode?)GetInt32Nullable(24, 25) ?? DuettVatCode.None;
			set
			{
				if (value == 0) throw new ArgumentException("Can not set to " + value);
				var rawValue = value == DuettVatCode.None ? null : ((int)value).ToString();
				SetField(24, 25, rawValue);
			}
		}

		public DateTime InvoiceDate
		{
			get => GetDateTime(26);
			set => SetDateTime(26, value);
		}

		public decimal Amount
		{
			get => GetAmount(34, RecordLength);
			set
			{
				if (value > MAX_AMOUNT) throw new ArgumentOutOfRangeException($"Max amount value is {MAX_AMOUNT}");
				SetAmount(34, RecordLength, value);
			}
		}

		/// <summary>
		/// Account 1500 marks a debtor line, the same default the writer uses for customer-ledger
		/// postings; any other account is general ledger.
		/// </summary>
		public LedgerType LedgerType => GeneralLedgerAccountNumber == "1500" ? LedgerType.Debtor : LedgerType.GeneralLedger;

		public AmountClass AmountClass => AmountClass.None;

		public DateTime? DeliveryDate => null;

		public VatClass VatClass => VatClass.Unspecified;

		public string? Text => null;

		/// <summary>
		/// Credit and Debit split the signed amount, so -250 gives Credit 250 and Debit 0.
		/// </summary>
		public decimal Credit => Amount < 0 ? -Amount : 0;

		public decimal Debit => Amount > 0 ? Amount : 0;

		public string? Currency => null;

		public DateTime Date => InvoiceDate;

		public DateTime? FromDate => null;

		public DateTime? EndDate => null;

		public DateTime? DateDue => null;

		/// <summary>
		/// Only Invoice and CreditNote map to library voucher types; every other Duett type becomes
		/// Unspecified.
		/// </summary>
		VoucherType ILedgerTransaction.VoucherType => VoucherType switch
		{
			DuettVoucherType.Invoice => Galsarix.Ics.Library.VoucherType.Sales,
			DuettVoucherType.CreditNote => Galsarix.Ics.Library.VoucherType.CreditNote,
			_ => Galsarix.Ics.Library.VoucherType.Unspecified
		};

		string ILedgerTransaction.VoucherTypeCode => VoucherTypeCode.ToString();

		public static bool IsCorrectRecordLength(int length) => length == RecordLength;
	}
}
