/*
 * Holds the fields shared by payment-type lines: reference, amount and serial number at fixed
 * positions, plus the optional sub-records that belong to one payment. Both constructors create
 * the two lists, so they start empty rather than null. Subclasses decide the amount's sign through
 * IsCreditRecord.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public abstract class TotalInPaymentRecordBase : TotalInRecord
    {
        public TotalInPaymentRecordBase(string record, int lineNumber) : base(record, lineNumber)
        {
            ExtraReferenceNumberRecords = new List<TotalInExtraReferenceNumberRecord>();
            MessageRecords = new List<TotalInMessageRecord>();
        }

        public TotalInPaymentRecordBase()
        {
            ExtraReferenceNumberRecords = new List<TotalInExtraReferenceNumberRecord>();
            MessageRecords = new List<TotalInMessageRecord>();
        }

        public abstract bool IsCreditRecord { get; }

        public List<TotalInExtraReferenceNumberRecord> ExtraReferenceNumberRecords { get; set; }

        public List<TotalInMessageRecord> MessageRecords { get; set; }

        public TotalInNameRecord NameRecord { get; set; }

        public TotalInAddressRecord AddressRecord { get; set; }

        public TotalInZipCityCountryRecord ZipCityCountryRecord { get; set; }

        public TotalInSenderRecord SenderRecord { get; set; }

        public TotalInSenderNameRecord SenderNameRecord { get; set; }

        public TotalInSenderAddressRecord SenderAddressRecord { get; set; }

        public TotalInSenderZipCityCountryRecord SenderZipCityCountryRecord { get; set; }

        public TotalInInternationalPaymentRecord InternationalPaymentRecord { get; set; }

        public string Reference { get { return GetField(3, 37); } set { SetField(3, 37, value); } }

        /// <summary>
        /// The getter multiplies by 1 for credit records and by -1 otherwise, so a non-credit
        /// record holding 150.00 reads back as -150.00. The setter passes the value unchanged to
        /// SetAmount with 2 decimals.
        /// </summary>
        public decimal Amount { get { return (IsCreditRecord ? 1 : -1) * GetAmount(38, 52, 2); } set { SetAmount(38, 52, value, 2); } }

        public long SerialNumber { get { return GetInt64(53, 69); } set { SetInt64(53, 69, value); } }

        /// <summary>
        /// Plain property here; a subclass may override it to map the value to a record field.
        /// </summary>
        public virtual string RecipientBankgiroNumber { get; set; }
    }
}
