/*
 * Provides the transaction-code column and the date and amount conversions that the SgFinans
 * record classes build on. All of it goes through the GetField and SetField helpers of RecordBase,
 * using start and end columns that are both included. Dates are six-column yyMMdd text, and
 * amounts are whole numbers of hundredths.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SgFinans
{
    public abstract class SgFinansRecordBase : RecordBase
    {
        /// <summary>
        /// Column 1 holds one of these codes: "1", "9" or "K".
        /// </summary>
        public static readonly string TransactionCodeInvoice = "1";
        public static readonly string TransactionCodeCreditNote = "9";
        public static readonly string TransactionCodeCustomer = "K";

        protected SgFinansRecordBase(int length) : base(length)
        {
        }

        protected SgFinansRecordBase(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public string TransactionCode
        {
            get { return GetField(1, 1); }
            set { SetField(1, 1, value); }
        }

        private const string DATE_FORMAT = "yyMMdd";

        protected DateTime GetDate(int start)
        {
            // A date occupies six columns, start through start + 5, to fit yyMMdd.
            string dateString = GetField(start, start + 5);
            try
            {
                return DateTime.ParseExact(dateString, DATE_FORMAT, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // Any parse failure is rethrown with the raw field text, with the original
                // exception kept as the inner one.
                throw new Exception($"Failed to parse '{dateString}' as DateTime", e);
            }
        }

        protected DateTime? GetDateNullable(int start)
        {
            // A field that is missing, or empty or all zeros after leading zeros are trimmed,
            // yields null, so "000000" means no date. Anything else must parse or GetDate throws.
            if (GetField(start, start + 5)?.TrimStart('0').IsNullOrEmpty() ?? true)
                return default(DateTime?);
            return GetDate(start);
        }

        protected void SetDate(int start, DateTime? value)
        {
            // Null passes null to SetField, with '0' as the padding character.
            SetField(start, start + 5, value?.ToString(DATE_FORMAT, CultureInfo.InvariantCulture), paddingCharacter: '0');
        }

        protected decimal? GetAmount(int start, int end)
        {
            string fieldValue = GetField(start, end);
            if (fieldValue.IsNullOrEmpty())
                return default(decimal?);

            // Two implied decimals, so "00000012345" gives 123.45. Text that is not a number makes
            // decimal.Parse throw.
            return decimal.Parse(fieldValue, CultureInfo.InvariantCulture) / 100;
        }

        protected void SetAmount(int start, int end, decimal? value)
        {
            if (value != null)
            {
                var decimalMaxLength = end - start + 1;
                // The sign is dropped and the value is rounded to whole hundredths with
                // Math.Round's default to-even rule. For an 11-column field, -12.345 becomes
                // 1234.5, then 1234, then "00000001234".
                SetField(start, end, (Math.Round(Math.Abs(value.Value * 100), 0)).ToString("0").PadLeft(decimalMaxLength, '0'));
            }
            else
            {
                SetField(start, end, null);
            }
        }
    }
}
