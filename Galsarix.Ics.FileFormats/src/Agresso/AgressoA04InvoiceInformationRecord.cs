/*
 * Parses and builds one fixed-width A04 line that describes a single invoice: collection type,
 * invoice type, dates, interest, currency, amount and identifiers, each read and written by
 * position. The amount is stored without a sign, and the debit or credit flag carries the sign, so
 * callers must set both. The reader turns each A04 into a voucher. It links the voucher to A05
 * comments through InvoiceIdNumber and to the nearest preceding A03 debtor through the line
 * number.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Agresso
{
    public class AgressoA04InvoiceInformationRecord : AgressoCollectionFileRecordBase
    {
        public AgressoA04InvoiceInformationRecord(string record, int lineNumber = 0)
            : base(new Line(lineNumber, record))
        {
            // 1: Record Type: The RecordType of an AgressoA04InvoiceInformationRecord record must be "A04".

            if (this.RecordType != "A04")
                throw new NotSupportedException("All A04 records must start with A04. This record started with: " + RecordType + " Full line: " + record);
        }

        public AgressoA04InvoiceInformationRecord() : base(length: 159)
        {
            this.RecordType = "A04";
        }

        public AgressoCollectionType? CollectionType
        {
            get
            {
                // Unlike DebtorType, a missing value stays null here, and the setter writes null
                // for null. Any letter other than C or R, in either case, throws.
                string recordTypeString = GetField(4, 4);
                string recordType = recordTypeString?.ToUpperInvariant();
                switch (recordType)
                {
                    case "C":
                        return AgressoCollectionType.Collection;
                    case "R":
                        return AgressoCollectionType.Reminder;
                    case null:
                        return null;
                    default:
                        throw new NotSupportedException("Unsupported CollectionType: " + recordType);
                }
            }
            set
            {
                string agressoCollectionType = null;
                switch (value)
                {
                    case AgressoCollectionType.Reminder:
                        agressoCollectionType = "R";
                        break;
                    case AgressoCollectionType.Collection:
                        agressoCollectionType = "C";
                        break;
                    default:
                        if (value != null)
                            throw new NotSupportedException($"Unsupported {nameof(CollectionType)} with value: {value}");
                        break;
                }
                SetField(4, 4, agressoCollectionType);
            }
        }

        public AgressoInvoiceType InvoiceType
        {
            get
            {
                // Enum.TryParse also accepts numeric text, which is what the setter writes through
                // the cast to int. If parsing fails, including on a null field, the out value is
                // the enum's zero default and no error is raised.
                Enum.TryParse(GetField(5, 5), out AgressoInvoiceType invoiceType);
                return invoiceType;
            }
            set { SetInt32(5, 5, (int)value); }
        }

        public DateTime? InvoiceDate
        {
            get
            {
                string invoiceDateAsString = GetField(6, 13);
                if (invoiceDateAsString == null)
                    return null;
                return DateTimeExtensions.TryParseDateExact(invoiceDateAsString, DateFormat);
            }
            set { SetField(6, 13, value == null ? null : value.Value.ToInvariantCultureString(DateFormat)); }
        }

        public DateTime? DueDate
        {
            get
            {
                string invoiceDueDateAsString = GetField(14, 21);
                if (invoiceDueDateAsString == null)
                    return null;
                return DateTimeExtensions.TryParseDateExact(invoiceDueDateAsString, DateFormat);
            }
            set { SetField(14, 21, value == null ? null : value.Value.ToInvariantCultureString(DateFormat)); }
        }

        /// <summary>
        /// Interest Percentage, two decimals. Should be 0.00
        /// </summary>
        public decimal InterestPercentage
        {
            // Stored as a four-digit integer of hundredths. For example, 2.5 is rounded to 2.50
            // and written as 250, and 250 reads back as 2.50, so four digits reach at most 99.99.
            get { return Convert.ToDecimal(GetInt32(22, 25)) / 100; }
            set { SetInt32(22, 25, (value.RoundAmount(2) * 100).ToInt32(), true); }
        }

        public string Currency
        {
            get { return GetField(26, 28); }
            set { SetField(26, 28, value); }
        }

        public bool IsCreditNote
        {
            // Only "C" counts as a credit note. "D", a blank field or any other character reads as
            // false.
            get { return GetField(29, 29) == "C"; }
            set { SetField(29, 29, value ? "C" : "D"); }
        }

        public decimal AmountInCurrency
        {
            get { return Convert.ToDecimal(GetInt64(30, 49)) / 100; }
            // Only the magnitude is stored, in hundredths across 20 positions. For example,
            // -125.40 is written as 12540, and the sign has to be set separately through
            // IsCreditNote, which the reader applies when building a voucher.
            set { SetInt64(30, 49, (Math.Abs(value).RoundAmount(2) * 100).ToInt64(), true); }
        }

        public string InvoiceNumber
        {
            get { return GetField(50, 64); }
            set { SetField(50, 64, value); }
        }

        public string InvoiceBankAccount
        {
            get { return GetField(65, 99); }
            set { SetField(65, 99, value); }
        }

        /// <summary>
        /// A05 comment records repeat this value to point at their invoice. The reader also takes
        /// the voucher number from it when it rejects InvoiceNumber.
        /// </summary>
        public string InvoiceIdNumber
        {
            get { return GetField(100, 129); }
            set { SetField(100, 129, value); }
        }

        public string RefNo3
        {
            get { return GetField(130, 159); }
            set { SetField(130, 159, value); }
        }

        public override string ToString()
        {
            // The reader puts this text into its wrapped exceptions. A null InvoiceDate leaves the
            // date part empty.
            return $"[{nameof(AgressoA04InvoiceInformationRecord)}] InvoiceNumber={InvoiceNumber},InvoiceDate={InvoiceDate?.ToString("yyyy-MM-dd")}";
        }
    }
}
