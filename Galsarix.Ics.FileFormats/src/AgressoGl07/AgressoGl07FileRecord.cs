/*
 * Maps one fixed-width text line of 2414 characters onto typed properties, each bound to a start
 * and end column pair that it hands to RecordBase's GetField and SetField. Strings pass straight
 * through, while the private helpers below turn amounts into whole hundredths and dates into
 * yyyyMMdd text, and read blank nullable amounts and dates back as null. Column pairs mostly
 * follow on from each other, as 1–25 then 26–50, but some columns are never mapped, such as
 * 420–490, 777–783 and 1288–1295, and the last mapped pair ends at 2141.
 */
namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    using System;
    using Library;

    public class AgressoGl07FileRecord : RecordBase
    {
        /// <summary>
        /// Total record width given to the base constructor; it runs past the last mapped column,
        /// 2141, so columns after that are never set by this class.
        /// </summary>
        private const int Length = 2414; // This is only used when calling RecordBase().

        public AgressoGl07FileRecord() : base(Length)
        {
        }

        /// <summary>
        /// Most string properties read and write their columns unchanged; the column pair sets the
        /// width, so 1–25 here holds 25 characters.
        /// </summary>
        public string BatchId { get => GetField(1, 25); set => SetField(1, 25, value); }
        public string Interface { get => GetField(26, 50); set => SetField(26, 50, value); }
        /// <summary>
        /// Unlike most setters, this one refuses null and empty strings with ArgumentNullException
        /// before touching the record; the writer fills it from each transaction's voucher type
        /// code.
        /// </summary>
        public string VoucherType { get => GetField(51, 75); set { if (string.IsNullOrEmpty(value)) throw new ArgumentNullException(nameof(value)); SetField(51, 75, value); } }
        public string TransactionType { get => GetField(76, 77); set => SetField(76, 77, value); }
        public string ClientNumber { get => GetField(78, 102); set => SetField(78, 102, value); }
        public string AccountNumber { get => GetField(103, 127); set => SetField(103, 127, value); }
        public string Dimension1 { get => GetField(128, 152); set => SetField(128, 152, value); }
        public string Dimension2 { get => GetField(153, 177); set => SetField(153, 177, value); }
        public string Dimension3 { get => GetField(178, 202); set => SetField(178, 202, value); }
        public string Dimension4 { get => GetField(203, 227); set => SetField(203, 227, value); }
        public string Dimension5 { get => GetField(228, 252); set => SetField(228, 252, value); }
        public string Dimension6 { get => GetField(253, 277); set => SetField(253, 277, value); }
        public string Dimension7 { get => GetField(278, 302); set => SetField(278, 302, value); }
        public string TaxCode { get => GetField(303, 327); set => SetField(303, 327, value); }
        public string TaxSystem { get => GetField(328, 352); set => SetField(328, 352, value); }
        /// <summary>
        /// This setter likewise rejects values that the IsNullOrWhiteSpace extension flags,
        /// throwing ArgumentNullException, so every record must carry a currency code.
        /// </summary>
        public string Currency { get => GetField(353, 377); set { if (value.IsNullOrWhiteSpace()) throw new ArgumentNullException(nameof(value)); SetField(353, 377, value); } }
        /// <summary>
        /// Stored as a two-column signed number: true writes 1 and false writes -1, which needs
        /// both columns. Reading compares with 1 only, so a field holding 0, -1 or any other number
        /// reads as false.
        /// </summary>
        public bool IsDebitRecord { get => GetInt32(378, 379) == 1; set => SetInt32(378, 379, value ? 1 : -1); }
        /// <summary>
        /// Amounts are kept as whole hundredths in 20 columns; GetAmount and SetAmount below do the
        /// scaling.
        /// </summary>
        public decimal CurrencyAmount { get => GetAmount(380, 399); set => SetAmount(380, 399, value); }
        public decimal Amount { get => GetAmount(400, 419); set => SetAmount(400, 419, value); }
        public string Description { get => GetField(491, 745); set => SetField(491, 745, value); }
        public DateTime TransactionDate { get => GetDate(746, 753); set => SetDate(746, 753, value); }
        public DateTime VoucherDate { get => GetDate(754, 761); set => SetDate(754, 761, value); }
        public long VoucherNumber { get => GetInt64(762, 776); set => SetInt64(762, 776, value); }
        public string ExternalInvoiceReference { get => GetField(784, 883); set => SetField(784, 883, value); }
        public string ExternalReference { get => GetField(884, 1138); set => SetField(884, 1138, value); }
        public DateTime DueDate { get => GetDate(1139, 1146); set => SetDate(1139, 1146, value); }
        /// <summary>
        /// Nullable date: a blank field reads as null, and setting null passes null on to SetField.
        /// </summary>
        public DateTime? DiscountDate { get => GetDateNullable(1147, 1154); set => SetDate(1147, 1154, value); }
        public decimal? Discount { get => GetAmountNullable(1155, 1174); set => SetAmount(1155, 1174, value); }
        public string Commitment { get => GetField(1175, 1199); set => SetField(1175, 1199, value); }
        public long? OrderNumber { get => GetInt64Nullable(1200, 1214); set => SetInt64(1200, 1214, value); }
        public string Kid { get => GetField(1215, 1241); set => SetField(1215, 1241, value); }
        public string PaymentTransferMethod { get => GetField(1242, 1243); set => SetField(1242, 1243, value); }
        /// <summary>
        /// Single-column fields such as this one and CustomerOrSupplierType hold one character; the
        /// writer sets the latter to "R".
        /// </summary>
        public string InvoiceStatus { get => GetField(1244, 1244); set => SetField(1244, 1244, value); }
        public string CustomerOrSupplierType { get => GetField(1245, 1245); set => SetField(1245, 1245, value); }
        public string CustomerSupplierNumber { get => GetField(1246, 1270); set => SetField(1246, 1270, value); }
        public string PaymentFlag { get => GetField(1271, 1271); set => SetField(1271, 1271, value); }
        public string VoucherReference { get => GetField(1272, 1286); set => SetField(1272, 1286, value); }
        public string SequenceReference { get => GetField(1287, 1287); set => SetField(1287, 1287, value); }

        // Note the offset.
        public string InterestRuleId { get => GetField(1296, 1320); set => SetField(1296, 1320, value); }
        public string FactorShort { get => GetField(1321, 1345); set => SetField(1321, 1345, value); }
        public string Responsible { get => GetField(1346, 1370); set => SetField(1346, 1370, value); }

        /// <summary>
        /// These four setters pass FieldSizeExceededBehavior.Trim to SetField for values longer
        /// than their columns, while every other setter uses the overload without it; Name spans
        /// 255 columns.
        /// </summary>
        public string Name { get => GetField(1371, 1625); set => SetField(1371, 1625, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        public string Address { get => GetField(1626, 1785); set => SetField(1626, 1785, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        public string Province { get => GetField(1786, 1825); set => SetField(1786, 1825, value, RecordBase.FieldSizeExceededBehavior.Trim); }
        public string Place { get => GetField(1826, 1865); set => SetField(1826, 1865, value, RecordBase.FieldSizeExceededBehavior.Trim); }

        public string BankAccount { get => GetField(1866, 1900); set => SetField(1866, 1900, value); }
        public string PaymentMethod { get => GetField(1901, 1902); set => SetField(1901, 1902, value); }
        public string VatRegistrationNumber { get => GetField(1903, 1927); set => SetField(1903, 1927, value); }
        public string ZipCode { get => GetField(1928, 1942); set => SetField(1928, 1942, value); }
        public string CurrencyLicense { get => GetField(1943, 1945); set => SetField(1943, 1945, value); }
        public string BaseAccount { get => GetField(1946, 1970); set => SetField(1946, 1970, value); }
        /// <summary>
        /// The getter goes through GetAmountNullable, so a blank field is returned as null, like
        /// Discount.
        /// </summary>
        public decimal? NetAmount { get => GetAmountNullable(1971, 1990); set => SetAmount(1971, 1990, value); }
        /// <summary>
        /// Reads a blank field as null in the same way as NetAmount; the writer fills both only on
        /// VAT lines.
        /// </summary>
        public decimal? CurrencyNetAmount { get => GetAmountNullable(1991, 2010); set => SetAmount(1991, 2010, value); }
        public string PaymentPlanTemplateId { get => GetField(2011, 2014); set => SetField(2011, 2014, value); }
        public string AllocationKey { get => GetField(2015, 2017); set => SetField(2015, 2017, value); }
        public string PeriodNumber { get => GetField(2018, 2019); set => SetField(2018, 2019, value); }
        public string ClearingCode { get => GetField(2020, 2032); set => SetField(2020, 2032, value); }
        public string Swift { get => GetField(2033, 2043); set => SetField(2033, 2043, value); }
        public long? ArriveId { get => GetInt64Nullable(2044, 2058); set => SetInt64(2044, 2058, value); }
        public string BankAccountType { get => GetField(2059, 2060); set => SetField(2059, 2060, value); }
        public string PaymentCurrency { get => GetField(2061, 2085); set => SetField(2061, 2085, value); }
        public DateTime? ArrivalDate { get => GetDateNullable(2086, 2093); set => SetDate(2086, 2093, value); }
        public long? OriginalInvoiceReference { get => GetInt64Nullable(2094, 2108); set => SetInt64(2094, 2108, value); }
        public string ComplaintCode { get => GetField(2109, 2133); set => SetField(2109, 2133, value); }
        public DateTime? ComplaintDelayDate { get => GetDateNullable(2134, 2141); set => SetDate(2134, 2141, value); }

        #region Private

        /// <summary>
        /// Reads the columns as a whole number and shifts two decimal places, so a stored 12345
        /// becomes 123.45 and -500 becomes -5.00.
        /// </summary>
        private decimal GetAmount(int start, int end)
        {
            return GetInt64(start, end) / 100m;
        }

        /// <summary>
        /// Blank or whitespace columns give null instead of being parsed; otherwise the text goes
        /// through the ToDecimal extension and is divided by 100 as in GetAmount.
        /// </summary>
        private decimal? GetAmountNullable(int start, int end)
        {
            string field = GetField(start, end);
            if (string.IsNullOrWhiteSpace(field)) return null;
            return field.ToDecimal() / 100m;
        }

        /// <summary>
        /// Multiplies by 100 and casts to long; the decimal-to-long cast truncates toward zero, so
        /// 123.456 is stored as 12345 and -1.239 as -123. A value whose hundredths exceed the long
        /// range makes the cast throw OverflowException.
        /// </summary>
        private void SetAmount(int start, int end, decimal value)
        {
            SetInt64(start, end, (long)(value * 100m));
        }

        /// <summary>
        /// A present value is scaled as in the other overload; null is handed to SetField as null
        /// rather than written as zero.
        /// </summary>
        private void SetAmount(int start, int end, decimal? value)
        {
            if (value.HasValue)
            {
                SetInt64(start, end, (long)(value.Value * 100m));
            }
            else
            {
                SetField(start, end, null);
            }
        }

        /// <summary>
        /// Parses the eight columns exactly as year, month and day with no separators; unlike
        /// GetDateNullable it does not check for a blank field first.
        /// </summary>
        private DateTime GetDate(int start, int end)
        {
            return GetField(start, end).ParseDateExact("yyyyMMdd", null);
        }

        private DateTime? GetDateNullable(int start, int end)
        {
            string field = GetField(start, end);
            if (string.IsNullOrWhiteSpace(field)) return null;
            return field.ParseDateExact("yyyyMMdd", null);
        }

        /// <summary>
        /// ToString with this format and no provider uses the current culture's calendar, and
        /// yields eight digits for four-digit years, matching the eight-column date fields.
        /// </summary>
        private void SetDate(int start, int end, DateTime value)
        {
            SetField(start, end, value.ToString("yyyyMMdd"));
        }

        /// <summary>
        /// Null propagates through the ?. call, so SetField receives null for an absent date.
        /// </summary>
        private void SetDate(int start, int end, DateTime? value)
        {
            SetField(start, end, value?.ToString("yyyyMMdd"));
        }

        #endregion
    }
}
