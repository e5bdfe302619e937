/*
 * Maps named M21 fields onto fixed character ranges of a 242-character record, with storage and
 * the GetField/SetField access coming from RecordBase. The field ranges run without gaps from 1 to
 * RecordLength, so each position belongs to exactly one field. Dates are written as ddMMyy, and
 * amounts as whole hundredths. The sign of Amount comes from the transaction type, not from the
 * stored text. One constructor wraps an existing line for reading; the other starts a blank record
 * of RecordLength for building through the setters.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.M21
{
    public class M21FileRecord : RecordBase
    {
        /// <summary>
        /// Currency runs to this position, so changing the value moves the end of the last field.
        /// </summary>
        private const int RecordLength = 242;
        private const string DateFormat = "ddMMyy";

        public M21FileRecord(string record) : base(record)
        {
        }

        public M21FileRecord() : base(RecordLength)
        {
        }

        public string CreditorNumber
        {
            get { return GetField(1, 10); }
            set
            {
                // The creditor and debtor numbers reject null or empty values. Every other text
                // setter accepts them.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }

                // FieldSizeExceededBehavior.Fail is used throughout, so a value longer than its
                // field makes the setter fail rather than quietly fitting the value.
                SetField(1, 10, value, false, FieldSizeExceededBehavior.Fail, null, false);
            }
        }

        public string DebtorNumber
        {
            get { return GetField(11, 26); }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value");
                }

                SetField(11, 26, value, false, FieldSizeExceededBehavior.Fail, null, false);
            }
        }

        public DateTime? CollectionNoticeDate
        {
            get { return GetDateNullable(27, 32); }
            set { SetDate(27, 32, value); }
        }

        public string DebtorName
        {
            get { return GetField(33, 72); }
            set { SetField(33, 72, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string DebtorAddress1
        {
            get { return GetField(73, 97); }
            set { SetField(73, 97, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string DebtorAddress2
        {
            get { return GetField(98, 122); }
            set { SetField(98, 122, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string DebtorZipCode
        {
            get { return GetField(123, 126); }
            set { SetField(123, 126, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string DebtorPhone1
        {
            get { return GetField(127, 136); }
            set { SetField(127, 136, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string DebtorPhone2
        {
            get { return GetField(137, 146); }
            set { SetField(137, 146, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string DebtorOrganisationNumber
        {
            get { return GetField(147,157); }
            // Spaces are removed before writing. For example, "123 456 789" is stored as
            // "123456789" so that it fits the 11-character field.
            set { SetField(147, 157, value?.Replace(" ", ""), false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string DebtorOrganisationNumber2
        {
            get { return GetField(158, 168); }
            set { SetField(158, 168, value?.Replace(" ", ""), false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public decimal Amount
        {
            get
            {
                // The stored sign is dropped, and the voucher type sets the sign. Invoice and Fee
                // give a positive amount; CreditNote and PaymentBeforeCollection give a negative
                // one. Interest code "09" maps to Fee, so it reads as positive too.
                var amount = Math.Abs(GetAmount(169, 181));
                if (VoucherType == VoucherType.Invoice || VoucherType == VoucherType.Fee)
                {
                    return amount;
                }

                if (VoucherType == VoucherType.CreditNote || VoucherType == VoucherType.PaymentBeforeCollection)
                {
                    return -amount;
                }

                throw new Exception("Unexpected voucher type " + VoucherType);
            }
            // Assigning a negative value still stores a minus sign, but the getter ignores it.
            set { SetAmount(169, 181, value); }
        }

        public DateTime? DateDue
        {
            get { return GetDateNullable(182, 187); }
            set { SetDate(182, 187, value); }
        }

        public string Text
        {
            get { return GetField(188, 217); }
            set { SetField(188, 217, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string Interest
        {
            get { return GetField(218, 221); }
            set { SetField(218, 221, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string DebtorType
        {
            get { return GetField(222, 222); }
            set { SetField(222, 222, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string InvoiceNumber
        {
            get { return GetField(223, 237); }
            set { SetField(223, 237, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public string TransactionType
        {
            get { return GetField(238, 239); }
            set { SetField(238, 239, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        public VoucherType VoucherType
        {
            // The stored two-character code is passed through GetValueOrDefault with "01", the
            // invoice code, as the default before it is mapped to a voucher type.
            get { return M21TransactionType.GetVoucherType(TransactionType.GetValueOrDefault("01")); }
            // This writes TransactionType. Voucher types that M21TransactionType.Get does not
            // handle throw NotSupportedException.
            set { TransactionType = M21TransactionType.Get(value); }
        }

        public string Currency
        {
            get { return GetField(240, RecordLength); }
            set { SetField(240, RecordLength, value, false, FieldSizeExceededBehavior.Fail, null, false); }
        }

        private DateTime? GetDateNullable(int start, int end)
        {
            // An empty date field is read as no date; any other content must match ddMMyy.
            if (string.IsNullOrEmpty(GetField(start, end)))
            {
                return null;
            }

            return GetDate(start, end);
        }

        private decimal GetAmount(int start, int end)
        {
            var s = GetField(start, end);
            // The stored value is in hundredths. For example, "12345" reads as 123.45.
            return s.ToDecimal()/100;
        }

        private void SetAmount(int start, int end, decimal value)
        {
            // The value is scaled to hundredths and rounded with the default midpoint-to-even
            // rule. For example, 123.45 is stored as "12345", and 1.005 becomes 100.5, which
            // rounds to "100".
            SetField(start, end, Math.Round(value*100, 0).ToString("0"), false, FieldSizeExceededBehavior.Fail, null, false);
        }

        private DateTime GetDate(int start, int end)
        {
            return GetField(start, end).ParseDateExact(DateFormat);
        }

        private void SetDate(int start, int end, DateTime? value)
        {
            // A null date is passed on as null, so the field is left to SetField's handling of
            // null.
            SetField(start, end, value.HasValue?value.Value.ToString(DateFormat):null, false, FieldSizeExceededBehavior.Fail, null, false);
        }
    }
}
