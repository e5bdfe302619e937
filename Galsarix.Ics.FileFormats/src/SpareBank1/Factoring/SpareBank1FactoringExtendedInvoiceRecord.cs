namespace Galsarix.Ics.FileFormats.SpareBank1.Factoring
{
    using System;
    using System.Globalization;

    using Galsarix.Ics.Library;

    using JetBrains.Annotations;

    /// <summary>
    /// Working with invoice files for SpareBank1 Factoring. Also formerly called Glitnir or Factornor.
    /// Supports the long format (over 6 characters in invoice and customer numbers)
    /// </summary>
    [PublicAPI]
    public sealed class SpareBank1FactoringExtendedInvoiceRecord : RecordBase
    {
        /// <summary>
        /// Record format identifier of "Utvidet fakturafilformat"
        /// </summary>
        public const string FormatIdentifier = "U";

        /// <summary>
        /// Format for date and time fields (string)
        /// </summary>
        public const string DateTimeFormat = "yyMMdd";

        /// <summary>
        /// Default currency, used if no other currency is provided.
        /// </summary>
        public const string DefaultCurrency = "NOK";

        /// <summary>
        /// Default country code, used if no other code is provided.
        /// </summary>
        public const string DefaultCountryCode = "NO";

        /// <summary>
        /// Initializes a new instance of the <see cref="SpareBank1FactoringExtendedInvoiceRecord"/> class.
        /// </summary>
        /// <param name="record">Take a fixed length record as string and cuts off extra characters if too long</param>
        public SpareBank1FactoringExtendedInvoiceRecord(string record)
            : base(record.IfNoLongerThan(107))
        {
            // Only records whose first character is "U" are accepted. Checked after truncation to
            // 107 characters.
            if (!IsValidRecordFormat)
            {
                throw new NotSupportedException($"Expected format to be {FormatIdentifier} but it was {RecordFormat}");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpareBank1FactoringExtendedInvoiceRecord"/> class.
        /// </summary>
        /// <param name="voucher">
        /// The voucher.
        /// </param>
        /// <param name="clientNumber"></param>
        public SpareBank1FactoringExtendedInvoiceRecord([System.Diagnostics.CodeAnalysis.NotNull] IVoucher voucher, [System.Diagnostics.CodeAnalysis.NotNull] string clientNumber)
            : base(107)
        {
            if (voucher == null)
            {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Debtor == null)
            {
                throw new ArgumentException("voucher.Debtor cannot be null");
            }

            if (voucher.Debtor.Number.IsNullOrWhiteSpace())
            {
                throw new ArgumentException("voucher.Debtor must have Number set.");
            }

            if (clientNumber.IsNullOrWhiteSpace())
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(clientNumber));
            }
            
            // Despite the message, this accepts whatever IsInvoiceOrUnspecified allows; credit
            // notes are handled below through IsCreditNote.
            if (!voucher.IsInvoiceOrUnspecified())
            {
                throw new NotSupportedException($"{nameof(voucher)} must be an invoice or a credit note.");
            }
        
            // Pre-fills all 107 positions with '0' so fields that are never set read as zeros, for
            // example a missing KID or due date.
            this.SetField(1, 107, "0", true, FieldSizeExceededBehavior.Fail, '0');

            this.RecordFormat = FormatIdentifier;
            this.ClientNumber = clientNumber;
            this.DebtorNumber = voucher.Debtor.Number;
            // Uses the numeric voucher number, not NumberFormatted, so a voucher from the Specter
            // reader relies on Number being set elsewhere.
            this.InvoiceNumber = voucher.Number.ToInvariantCultureString();
            this.InvoiceDate = voucher.Date;
            this.DueDate = voucher.DateDue;
            // The department code is cut to 2 characters and kept only if numeric. An overflow is
            // skipped rather than failing.
            this.DepartmentCode = voucher.DepartmentCode.IfNoLongerThan(2, false)?.IfNumber();
            this.IsCreditNote = voucher.VoucherType == VoucherType.CreditNote;
            this.GrossAmount = voucher.Amount;
            this.CreditedInvoiceNumber = voucher.VoucherType == VoucherType.CreditNote ? voucher.CreditInvoiceNumber : null;
            // Prefers the explicit country code, then a lookup from the country name, then "NO".
            // A missing Address passes a null country name to the lookup.
            this.CountryCode = (voucher.Debtor.Address?.CountryCode).GetValueOrDefault(CountryCodes.TryGetCountryCode(voucher.Debtor.Address?.Country)).GetValueOrDefault(DefaultCountryCode);
            this.CurrencyCode = voucher.Currency.GetValueOrDefault(DefaultCurrency);
            // Must come after GrossAmount only by convention; each field is independent, and
            // positions 89-98 stay zero-filled.
            this.VatPercentage = voucher.GetVatPercentage();
            this.Kid = voucher.Kid;
        }

        /// <summary>
        /// Gets a value indicating whether IsValidRecordFormat
        /// </summary>
        public bool IsValidRecordFormat => RecordFormat.EqualText(FormatIdentifier);

        /// <summary>
        /// Gets or sets RecordFormat
        /// </summary>
        public string RecordFormat
        {
            get => this.GetField(1, 1);
            set => this.SetField(1, 1, value, true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets or sets the client number.
        /// </summary>
        /// <value>
        /// The client number.
        /// </value>
        public string ClientNumber
        {
            // Fields are zero-padded on write, so leading zeros are stripped on read; "00042"
            // reads back as "42".
            get => this.GetField(2, 5).TrimStart('0');
            set => this.SetField(2, 5, value, true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets or sets the debtor number.
        /// </summary>
        /// <value>
        /// The debtor number.
        /// </value>
        public string DebtorNumber
        {
            get => this.GetField(6, 14).TrimStart('0');
            set => this.SetField(6, 14, value, true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets or sets the number invoice number.
        /// </summary>
        /// <value>
        /// The voucher number.
        /// </value>
        public string InvoiceNumber
        {
            get => this.GetField(15, 24).TrimStart('0');
            set => this.SetField(15, 24, value, true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets or sets the date invoice Date.
        /// </summary>
        /// <value>
        /// The invoice date.
        /// </value>
        public DateTime InvoiceDate
        {
            get => this.GetField(25, 30).ParseDateExact(DateTimeFormat, CultureInfo.InvariantCulture);
            set => this.SetField(25, 30, value.ToInvariantCultureString(DateTimeFormat), true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets or sets the due date. Gets null if the date cannot be parsed.
        /// </summary>
        /// <value>
        /// The due date.
        /// </value>
        public DateTime? DueDate
        {
            get => this.GetField(31, 36).TryParseDateExact(DateTimeFormat, CultureInfo.InvariantCulture);
            // A null due date leaves the field zero-filled, and the getter then returns null
            // because "000000" does not parse.
            set => this.SetField(31, 36, value?.ToInvariantCultureString(DateTimeFormat), true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets or sets the department code.
        /// </summary>
        /// <value>
        /// The department code.
        /// </value>
        public string DepartmentCode
        {
            get => this.GetField(37, 38);
            set => this.SetField(37, 38, value, true, FieldSizeExceededBehavior.Skip, '0');
        }

        /// <summary>
        /// Gets or sets a value indicating whether InvoiceIsCreditNote
        /// </summary>
        /// <exception cref="NotSupportedException">value in field 49-50</exception>
        public bool IsCreditNote
        {
            // Code "21" is an invoice and "22" is a credit note; any other code, including the
            // "00" fill, throws.
            get
            {
                switch (this.GetField(49, 50))
                {
                    case "21":
                        return false;
                    case "22":
                        return true;
                    case null:
                        throw new NullReferenceException(nameof(this.IsCreditNote));
                    case var voucherTypeCode:
                        throw new NotSupportedException($"Unsupported code in field 49-50 (Voucher Type Code): '{voucherTypeCode}'");
                }
            }

            set => this.SetField(49, 50, value ? "22" : "21", false);
        }

        /// <summary>
        /// Gets or sets the gross amount.
        /// </summary>
        /// <value>
        /// The gross amount.
        /// </value>
        public decimal GrossAmount
        {
            // Stored in øre as an 11-digit integer: 8482.00 is written as 848200, and reading
            // divides by 100 again.
            get => this.GetDecimal(51, 61) / 100;
            set => this.SetInt64(51, 61, (value * 100).RoundAmount().ToInt64());
        }

        /// <summary>
        /// Gets or sets the kid.
        /// </summary>
        /// <value>
        /// The kid.
        /// </value>
        public string Kid
        {
            get => this.GetField(62, 77);
            set => this.SetField(62, 77, value, true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets or sets the credited invoice number (field 78 - 88). Only valid for credit notes (InvoiceType = "22")
        /// </summary>
        /// <value>
        /// The credited invoice number.
        /// </value>
        public string CreditedInvoiceNumber
        {
            get => this.GetField(78, 88);
            set => this.SetField(78, 88, value, true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets the country code. Count letters must be exactly 2
        /// </summary>
        public string CountryCode
        {
            // Zero padding is trimmed, and anything not exactly 2 letters reads as null.
            get => this.GetField(99, 100).Trim('0').IfNotNullOrWhiteSpace()?.IfLengthEquals(2)?.ToUpperInvariant();
            set => this.SetField(99, 100, value?.ToUpperInvariant(), true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets or sets the currency code. Count letters must be exactly 3
        /// </summary>
        public string CurrencyCode
        {
            get => this.GetField(101, 103).Trim('0').Trim('0').IfNotNullOrWhiteSpace()?.IfLengthEquals(3)?.ToUpperInvariant();
            // A null currency throws here; the constructor always supplies "NOK" as a fallback.
            set => this.SetField(101, 103, value.ToUpperInvariant(), true, FieldSizeExceededBehavior.Fail, '0');
        }

        /// <summary>
        /// Gets the vat percentage. Expressed without decimal sign. Example: 000 = 0%, 025 = 25%, 123 = 1.23% (1%, 23 øre).
        /// </summary>
        public decimal VatPercentage
        {
            get => this.GetDecimalNullable(104, 107).GetValueOrDefault() / 100;
            // Stored as percent times 100 in 4 digits: 25% becomes 2500, and 1.23% becomes 123.
            // Values of 100% or more need 5 digits and fail.
            set => this.SetField(104, 107, Convert.ToInt32(value.RoundAmount(2) * 100).ToInvariantCultureString(), true, FieldSizeExceededBehavior.Fail, '0');
        }
    }
}
