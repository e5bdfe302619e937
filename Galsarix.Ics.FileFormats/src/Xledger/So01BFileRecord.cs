/*
 * Maps one sales order line of a semicolon-separated Xledger SO01B import onto named properties
 * over an 83-field line. Text fields go through the column helpers, which count from one and apply
 * a length limit to each field. The indexer and the integer, bool and reference properties count
 * from zero, so this[5] and column 6 are the same field. Money values are written as fixed
 * invariant text and read back as nullable decimals. Setting Discount or DiscountPercentage
 * derives the other from the net amount, which is unit price minus cost price, times quantity.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.Xledger
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class So01BFileRecord : XledgerCsvLine
    {
        /// <summary>
        /// Overrides the base date format with an eight-digit year, month and day pattern with no
        /// separators, used for the Date field.
        /// </summary>
        protected override string DateFormat { get; set; } = "yyyyMMdd";

        public So01BFileRecord(int number, IEnumerable<string> csv)
            : base(number, csv)
        {
            CsvInitializer();
        }

        /// <summary>
        /// An empty record has 83 fields, the last of which is the end marker.
        /// </summary>
        public So01BFileRecord(int number) : base(number, 83)
        {
            CsvInitializer();
        }

        private void CsvInitializer()
        {
            // Columns 10 and 43 default to "1" only when they are empty, so values read from a
            // parsed line are kept; column 43 is the field UpdateAddress reads at index 42.
            if (GetByColumnNumber(10).IsNullOrEmpty()) SetStringByColumnNumber(10, "1", 1);
            if (GetByColumnNumber(43).IsNullOrEmpty()) SetStringByColumnNumber(43, "1", 1);
            // The marker is written on every construction, replacing any value parsed into column
            // 83.
            SetStringByColumnNumber(83, "x", 1); // Field to identify end of line (x)
        }

        /// <summary>
        /// Null unless a subclass supplies a culture, in which case AsNullableDecimal is given the
        /// invariant culture as the default.
        /// </summary>
        protected virtual CultureInfo OverrideDecimalParsingCultureInfo { get; set; }

        /// <summary>
        /// Takes a column number counting from one; an empty field gives null, and other text is
        /// parsed with Convert.ToDecimal, so "000123.50" reads as 123.50 and non-numeric text
        /// throws a FormatException.
        /// </summary>
        protected decimal? AsNullableDecimal(int column)
        {
            return this[column - 1].IsNullOrEmpty() ? null : (decimal?) Convert.ToDecimal(this[column - 1], OverrideDecimalParsingCultureInfo.GetValueOrDefault(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Takes an index counting from zero, unlike the column-number helpers.
        /// </summary>
        protected int? GetInteger(int index)
        {
            return this[index].ToInt32Nullable();
        }

        /// <summary>
        /// A null value writes an empty string here, while SetAsMoneyString and InvoiceBatch write
        /// null for a missing value.
        /// </summary>
        protected void SetInteger(int index, int? value)
        {
            this[index] = value.HasValue ? value.Value.ToString("0", CultureInfo.InvariantCulture) : "";
        }

        public int? EntityCode
        {
            get { return GetInteger(0); }
            set { SetInteger(0, value); }
        }

        public int? InvoiceBatch
        {
            get { return this[1].ToInt32Nullable(); }
            set { this[1] = value.HasValue ? value.Value.ToInvariantCultureString() : null; }
        }

        public string OrderNumber
        {
            get { return GetByColumnNumber(5); }
            set { SetStringByColumnNumber(5, value, 50); }
        }

        public int LineNo
        {
            // Index 5 is column 6, the field after OrderNumber; an empty or missing value reads as
            // 0.
            get { return this[5].ToInt32Nullable().GetValueOrDefault(); }
            set { SetInteger(5, value); }
        }

        /// <summary>
        /// Voucher date (Fakturadato)
        /// </summary>
        public DateTime Date
        {
            // Index 6 is column 7.
            get { return GetDate(6); }
            set { SetDate(6, value); }
        }

        public string DebtorNumber
        {
            get { return GetByColumnNumber(8); }
            set
            {
                // Assigning null or empty throws, so a blank debtor can't be set; a record that is
                // never assigned one keeps an empty field.
                if (value.IsNullOrEmpty()) throw new Exception("DebtorNumber is required");
                SetStringByColumnNumber(8, value, 25);
            }
        }

        /// <summary>
        /// STI
        /// </summary>
        public string WorkOrder
        {
            get { return GetByColumnNumber(11); }
            set { SetStringByColumnNumber(11, value, 25); }
        }

        public string ProjectCode
        {
            // The value is kept in two columns, 12 with a limit of 25 and 16 with a limit of 255;
            // reading prefers column 12 and falls back to column 16 when column 12 is blank or
            // whitespace.
            get { return GetByColumnNumber(12).IfNotNullOrWhiteSpace() ?? GetByColumnNumber(16); }
            set
            {
                SetStringByColumnNumber(12, value, 25);
                SetStringByColumnNumber(16, value, 255);
            }
        }

        public string DepartmentCode
        {
            get { return this[14]; }
            // Index 14 is column 15.
            set { Set(14, value.IfNoLongerThan(255)); } // L-004438
        }

        public string Currency
        {
            get { return GetByColumnNumber(18); }
            set { SetStringByColumnNumber(18, value, 255); }
        }

        public string Product
        {
            get { return GetByColumnNumber(19); }
            set
            {
                // As with DebtorNumber, an empty product throws at assignment.
                if (value.IsNullOrEmpty()) throw new Exception("Product is required");
                SetStringByColumnNumber(19, value, 255);
            }
        }

        public string ProductItem
        {
            get { return GetByColumnNumber(20); }
            set { SetStringByColumnNumber(20, value, 25); }
        }

        public string Xlg
        {
            get { return GetByColumnNumber(21); }
            set { SetStringByColumnNumber(21, value, 255); }
        }

        public string Text
        {
            get { return GetByColumnNumber(22); }
            set { SetStringByColumnNumber(22, value, 240); }
        }

        public string Unit
        {
            get { return GetByColumnNumber(26); }
            set { SetStringByColumnNumber(26, value, 255); }
        }

        public decimal? Quantity
        {
            // Quantity, CostPrice and UnitPrice are columns 27 to 29, read back through
            // AsNullableDecimal and written as money strings.
            get { return AsNullableDecimal(27); }
            set { SetAsMoneyString(27, value); }
        }

        public decimal? CostPrice
        {
            get { return AsNullableDecimal(28); }
            set { SetAsMoneyString(28, value); }
        }

        public decimal? UnitPrice
        {
            get { return AsNullableDecimal(29); }
            set { SetAsMoneyString(29, value); }
        }

        public decimal? DiscountPercentage
        {
            get { return AsNullableDecimal(30); }
            // The setter hands the percentage to CalculateDiscount together with the amount
            // already in column 31; the percentage reaches the record only through that
            // calculation.
            set { CalculateDiscount(Discount, value); }
        }

        private decimal CalculatedNetAmount()
        {
            // Missing values count as zero; a unit price of 50, a cost price of 10 and a quantity
            // of 5 give (50 − 10) × 5 = 200.
            return (UnitPrice.GetValueOrDefault() - CostPrice.GetValueOrDefault()) * Quantity.GetValueOrDefault();
        }

        private decimal CalculatedAmount()
        {
            // Net amount minus discount plus tax, for example 200 − 20 + 45 = 225.
            return CalculatedNetAmount() - Discount.GetValueOrDefault() + TaxAmount.GetValueOrDefault();
        }

        /// <summary>
        /// Fills in whichever of amount and percentage is missing; when both or neither are
        /// present, nothing is written.
        /// </summary>
        private void CalculateDiscount(decimal? amount, decimal? percentage)
        {
            // For example, 10 percent on a net amount of 200 gives 0.10 × 200 = 20, written to
            // column 31 as "000020.00".
            if (!amount.HasValue && percentage.HasValue) // (100/100) * 200 = 200
            {
                var amt = CalculatedNetAmount();
                var p = percentage/100;
                var cal = amt*p;
                SetAsMoneyString(31, cal);
            }

            // For example, a discount of 20 on a net amount of 200 gives 20 / 200 × 100 = 10,
            // written to column 30. A net amount of 0 leaves column 30 empty.
            if (amount.HasValue && !percentage.HasValue && CalculatedNetAmount() != 0) // (200/200) * 100 = 100
            {
                var p = amount;
                var a = CalculatedNetAmount();
                var cal = p/a*100;
                SetAsMoneyString(30, cal);
            }
        }

        public decimal? Discount
        {
            get { return AsNullableDecimal(31); }
            // Passes the new amount along with the percentage already in column 30, so a
            // percentage is derived only when column 30 is still empty and the net amount is not
            // zero.
            set { CalculateDiscount(value, DiscountPercentage); }
        }

        public string Kid
        {
            get { return GetByColumnNumber(36); }
            set { SetStringByColumnNumber(36, value, 50); }
        }

        public string ExternalOrderReference
        {
            get { return GetByColumnNumber(37); }
            set { SetStringByColumnNumber(37, value, 50); }
        }

        public string DebtorName
        {
            get { return GetByColumnNumber(38); }
            set { SetStringByColumnNumber(38, value, 255); }
        }

        public string DebtorOrganisationNumber
        {
            get { return GetByColumnNumber(39); }
            set { SetStringByColumnNumber(39, value, 255); }
        }

        public string CustomerGroup
        {
            get { return GetByColumnNumber(40); }
            set { SetStringByColumnNumber(40, value, 255); }
        }

        public string BankAccount
        {
            get { return GetByColumnNumber(41); }
            set { SetStringByColumnNumber(41, value, 50); }
        }

        public string PaymentTerms
        {
            get { return GetByColumnNumber(42); }
            set { SetStringByColumnNumber(42, value, 255); }
        }

        public bool UpdateAddress
        {
            get { return this[42].ToBoolean(); }
            // Index 42 is column 43, which CsvInitializer fills with "1" when it is empty; the
            // bool is written as the invariant text of its integer form.
            set { this[42] = value.ToInt32().ToString(CultureInfo.InvariantCulture); }
        }

        public string Address1
        {
            get { return GetByColumnNumber(44); }
            set { SetStringByColumnNumber(44, value, 255); }
        }

        public string Address2
        {
            get { return GetByColumnNumber(45); }
            set { SetStringByColumnNumber(45, value, 255); }
        }

        public string ZipCode
        {
            get { return GetByColumnNumber(46); }
            set { SetStringByColumnNumber(46, value, 25); }
        }

        public string City
        {
            get { return GetByColumnNumber(47); }
            set { SetStringByColumnNumber(47, value, 255); }
        }

        public string Country
        {
            get { return GetByColumnNumber(49); }
            set { SetStringByColumnNumber(49, value, 255); }
        }

        public string InvoiceAddress1
        {
            get { return GetByColumnNumber(50); }
            set { SetStringByColumnNumber(50, value, 255); }
        }

        public string InvoiceAddress2
        {
            get { return GetByColumnNumber(51); }
            set { SetStringByColumnNumber(51, value, 255); }
        }

        public string InvoiceZipCode
        {
            get { return GetByColumnNumber(52); }
            set { SetStringByColumnNumber(52, value, 25); }
        }

        public string InvoiceCity
        {
            get { return GetByColumnNumber(53); }
            set { SetStringByColumnNumber(53, value, 255); }
        }

        public string InvoiceCountry
        {
            get { return GetByColumnNumber(55); }
            set { SetStringByColumnNumber(55, value, 255); }
        }

        public string DebtorPhoneNumber
        {
            get { return GetByColumnNumber(56); }
            set { SetStringByColumnNumber(56, value, 25); }
        }

        public string DebtorEmailAddress
        {
            get { return GetByColumnNumber(57); }
            set { SetStringByColumnNumber(57, value, 255); }
        }

        public string InvoiceDeliveryMethod
        {
            get { return GetByColumnNumber(59); }
            set { SetStringByColumnNumber(59, value, 255); }
        }

        public string DebtorReference
        {
            get { return this[60]; }
            // Index 60 is column 61; a null value stays null, and other text goes through
            // IfNoLongerThan with a limit of 255.
            set { this[60] = value?.IfNoLongerThan(255); }
        }

        public string OurReference
        {
            get { return this[63]; }
            // Index 63 is column 64.
            set { this[63] = value?.IfNoLongerThan(255); }
        }

        public decimal? TaxAmount
        {
            // Column 71, which CalculatedAmount also adds to the net amount.
            get { return AsNullableDecimal(71); }
            set { SetAsMoneyString(71, value); }
        }

        public string HeaderInfo
        {
            get { return GetByColumnNumber(74); }
            // Header and footer info allow up to 1000 characters, more than any other field here.
            set { SetStringByColumnNumber(74, value, 1000); }
        }

        public string FooterInfo
        {
            get { return GetByColumnNumber(75); }
            set { SetStringByColumnNumber(75, value, 1000); }
        }

        public string HeaderText
        {
            get { return GetByColumnNumber(76); }
            set { SetStringByColumnNumber(76, value, 255); }
        }

        public string FooterText
        {
            get { return GetByColumnNumber(77); }
            set { SetStringByColumnNumber(77, value, 255); }
        }

        /// <summary>
        /// Takes a column number counting from one; values are padded to at least six integer
        /// digits with two decimals in invariant culture, so 12.5 becomes "000012.50", 1234567.891
        /// becomes "1234567.89" and -3 becomes "-000003.00"; null writes null.
        /// </summary>
        private void SetAsMoneyString(int column, decimal? input)
        {
            this[column - 1] = input.HasValue ? input.GetValueOrDefault().ToString("000000.00", CultureInfo.InvariantCulture) : null;
        }

        public string TaxRule
        {
            // Index 31 is column 32, right after Discount in column 31; the value is stored as
            // given, with no length limit.
            get { return this[31]; }
            set { this[31] = value; }
        }
    }
}
