using System;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;

#nullable enable

namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    /// <summary>
    /// This is a record that may either be:
    /// * Record 200 "Betalingsspecifikasjon pr. hovedstol"
    /// * Record 300 "Korreksjon hovedstolbeløp"
    ///
    /// All the report and correction message format should derive from it.
    /// It corresponds to page 8 and later pages in:
    /// https://www.renlabex.com/siteassets/local/norway/innkreving/eu-direktiv-2011/renlabex-norway_interface_innlevering-reskontrointerface_version-1-0_15-10-2020.pdf
    /// </summary>
    public class RenlabexCollectionPaymentOrCorrectionReportRecord : RenlabexCollectionRecord
    {
        /// <summary>
        /// Create a fresh new record for payment report/correction report starting out
        /// with default values.
        /// </summary>
        /// <param name="directPayment">true if <b>Breg</b> record type is <b>Metype</b> equal to 200 = <b>Direkte innbetaling</b>,
        /// false if <b>Breg</b> record type is <b>Metype</b> equal to 300 = <b>Korreksjon hovedstolbeløp</b>
        /// </param>
        public RenlabexCollectionPaymentOrCorrectionReportRecord(bool directPayment) : base(101)
        {
            // The cast relies on the enum values DirectPayment and PrincipalAmountCorrection being
            // 200 and 300, the numeric record codes written into the file; renumbering the enum
            // would change the output.
            RecordType = (RenlabexCollectionRecordType)(directPayment ? 200 : 300);
        }

        /// <summary>
        /// Create a new payment report/correction record by loading it with data from a record string.
        /// This will throw an exception if:
        /// * The record was not able to be parsed.
        /// * One or more fields was truncated from <b>record</b> because the record was longer than
        /// the standard length (or a different length that was specified as a fixed length).
        /// * RecordType parsed from <b>record</b> was not supported.
        /// </summary>
        /// <param name="record">The record string to parse the values from.
        /// It will be passed to the base class and end up in the RawValue property.
        /// </param>
        /// <param name="lineNumber">The line number within the file from which this record came.
        /// In the resulting exception messages, this line number is reported.
        /// </param>
        public RenlabexCollectionPaymentOrCorrectionReportRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // A record that parses without a type is rejected here, unlike the start record, which
            // defaults a missing type; payment and correction lines are never assumed.
            if (RecordType == RenlabexCollectionRecordType.NotSet) 
            {
                throw new Exception("RecordType was not set in record");
            }
            // Only types 200 and 300 are accepted, so a start record or any other line passed to
            // this constructor fails with the line number kept by the base class.
            if (RecordType != RenlabexCollectionRecordType.DirectPayment && RecordType != RenlabexCollectionRecordType.PrincipalAmountCorrection) 
            {
                throw new NotSupportedException("RenlabexCollectionPaymentOrCorrectionReportRecord requires RecordType == " + nameof(RenlabexCollectionRecordType.DirectPayment) + " or RecordType == " + nameof(RenlabexCollectionRecordType.PrincipalAmountCorrection));
            }
        }

        /// <summary>
        /// Create a new instance that has not been filled yet with data.
        /// Call AsRecordString soon afterwards, when you are done filling it.
        /// </summary>
        /// <param name="lineNumber">The line number that will be reported in any exception messages.
        /// Of the actual record, which is not filled in yet (but still may refer to actual data that you read
        /// and process while filling it).</param>
        /// <param name="isDirectPayment">
        /// true if <b>Breg</b> record type is <b>Metype</b> equal to 200 = <b>Direkte innbetaling</b>,
        /// false if <b>Breg</b> record type is <b>Metype</b> equal to 300 = <b>Korreksjon hovedstolbeløp</b>
        /// </param>
        public RenlabexCollectionPaymentOrCorrectionReportRecord(int lineNumber, bool isDirectPayment) : base(string.Empty, lineNumber)
        {
            // An empty raw value is given to the base so every field starts blank; the type is set
            // afterwards because parsing the empty string leaves it unset.
            RecordType = (RenlabexCollectionRecordType)(isDirectPayment ? 200 : 300);
        }

        /// <summary>
        /// If this was a direct payment, CaseNumberOrCustomerReference contains the case/sak number.
        /// If this is a principal amount correction, it contains a reference that the customer gave, which we hope is in the reference field on the receivables invoice (/faktura) that it references with InvoiceNumber; the correction report can then reference it ad hoc without having to add sak number into the actual invoices for this to later be able to be updated.
        /// </summary>
        public string CaseNumberOrCustomerReference
        {
            get => GetField(3, 22, true);
            // Field positions are 1-based and inclusive, so 3 to 22 is a 20-character field.
            set => SetField(3, 22, value, false /* trim  because it is a key value and should not have anything removed */);
        }

        /// <summary>
        /// ClientNumber is the identifier assigned by Renlabex.
        /// Always use the number they assigned; we got the impression that they may have multiple ClientNumbers for the same customer if we renumber it and get confused and ask for a new one.
        /// They we have gotten the impression will always map us to the same ClientNumber, though that we may get several ClientNumber values that we support within the same file.
        /// </summary>
        public string ClientNumber
        {
            get => GetField(23, 34, true);
            set => SetField(23, 34, value, false /* trim because it is actually a key value, and should not have anything removed */);
        }

        /// <summary>
        /// DateTime only with date; date the amount was received;
        /// Format: yyyyMMdd
        /// </summary>
        public DateTime DatePaid
        {
            // A blank date throws instead of yielding a default date, so a missing payment date is
            // never booked as a valid date.
            get => (GetField(35, 42, true).IfNotNullOrWhiteSpace() ?? throw new NullReferenceException(nameof(DatePaid))).ParseDateExact("yyyyMMdd", CultureInfo.InvariantCulture);
            set => SetField(35, 42, value.ToInvariantCultureString("yyyyMMdd"), false /* trim because it is a numeric string and no spaces should be inside it, so if it had any it will fail correctly with correct line number */);
        }

        /// <summary>
        /// If direct payment, this is how much was paid (and we will convert it to negative when we book it.
        /// If this is a principal amount correction, this is the new total amount that should apply (and we will convert it to the difference it makes when we book it).
        /// It is specified in currency indicated with CurrencyCode.
        /// </summary>
        public decimal SumAmount
        {
            // The field holds minor units with two implied decimals, so "0000012345" reads as
            // 123.45.
            get => ((decimal)GetInt32(43, 52)) / 100M;
            // Rounding to two decimals before scaling keeps the stored integer exact, so 123.456
            // becomes 12346. An amount beyond the Int32 range is clamped to the max or min rather
            // than failing.
            set => SetInt32(43, 52, (value.RoundAmount(2) * 100M).ToInt32(), true /* overflowUseMaxminNotFail */, false /* failOnNonZeroThousands */);
        }

        /// <summary>
        /// If direct payment, this is the invoice number that should be applied the payment to.
        /// For a principal amount correction, indicates the invoice number that is being corrected.
        /// Left adjusted because it is string.
        /// </summary>
        public string InvoiceNumber
        {
            get => GetField(53, 72, true);
            set => SetField(53, 72, value, false /* trim because it is actually a key value and should not have anything removed, or if there are trailing or preceding spaces, it will fail correctly with line number reported */);
        }

        /// <summary>
        /// These 3 characters show what currency SumAmount was specified in.
        /// </summary>
        public string CurrencyCode
        {
            // Upper-casing on both read and write means "nok" and "NOK" compare equal wherever the
            // code is used.
            get => GetField(73, 75, true)?.ToUpperInvariant();
            set => SetField(73, 75, value?.ToUpperInvariant(), false /* trim because it is a key value and should not have anything removed if by mistake it is there, it will fail correctly with line number reported */);
        }

        /// <summary>
        /// The KID (customer identification) reference of the payment.
        /// </summary>
        public string Kid
        {
            // Position 76 lies between CurrencyCode and Kid and is neither read nor written here.
            get => GetField(77, 101, true);
            set => SetField(77, 101, value, false /* trim because it is actually a key value, and should not have anything removed, and if there were any preceding or trailing spaces it would be better that it fails correctly with line number reported than something be corrected silently */);
        }

        /// <summary>
        /// A direct payment lowers the open balance, so it becomes a negative credit note; a
        /// correction keeps its sign and is booked as an invoice. A payment of 500.00 is therefore
        /// booked as -500.00.
        /// </summary>
        public override IVoucher AsVoucher()
        {
            var isDirectPayment = RecordType == RenlabexCollectionRecordType.DirectPayment;
            var voucher = new Voucher
            {
                NumberFormatted = InvoiceNumber,
                Date = DatePaid,
                Amount = isDirectPayment ? -1 * SumAmount : SumAmount,
                VoucherType = isDirectPayment ? Library.VoucherType.Kreditnota : Library.VoucherType.Faktura,
                Currency = CurrencyCode,
            }
            .AddToProperties("CollectionCaseNumber", CaseNumberOrCustomerReference)
            .AddToProperties("ValueDate", (DateTime?)DatePaid);
            return voucher;
        }
    }
}
