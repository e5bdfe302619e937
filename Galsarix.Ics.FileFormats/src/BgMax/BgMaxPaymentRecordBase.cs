/*
 * Holds the fixed-column fields shared by payment-type BgMax records, read and written through the
 * base record's GetField and SetField, plus the attached records that follow such a line. The
 * amount is stored unsigned in hundredths and takes its sign from IsCreditRecord. The reference
 * code type decides whether the value reads as an OCR number or as a free reference.
 */
using System.Collections.Generic;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.BgMax {
    public abstract class BgMaxPaymentRecordBase : BgMaxRecord {
        protected BgMaxPaymentRecordBase(string record, int lineNumber) : base(record, lineNumber) {
            ExtraReferenceNumberRecords = new List<BgMaxExtraReferenceNumberRecord>();
            PaymentInformationRecords = new List<BgMaxPaymentInformationRecord>();
        }

        protected BgMaxPaymentRecordBase() {
            ExtraReferenceNumberRecords = new List<BgMaxExtraReferenceNumberRecord>();
            PaymentInformationRecords = new List<BgMaxPaymentInformationRecord>();
        }

        public List<BgMaxExtraReferenceNumberRecord> ExtraReferenceNumberRecords { get; }

        public List<BgMaxPaymentInformationRecord> PaymentInformationRecords { get; set; }

        public BgMaxNameRecord NameRecord { get; set; }
        public BgMaxAddressRecord1 Address1Record { get; set; }
        public BgMaxAddressRecord2 Address2Record { get; set; }
        public BgMaxOrganisationNumberRecord OrganisationNumberRecord { get; set; }

        /// <summary>
        /// Zero-padded on the left when set and stripped of leading zeros when read, so an all-zero
        /// field reads back as empty.
        /// </summary>
        public string PayerBankgiroNumber { get => GetField(3, 12).TrimStart('0'); set => SetField(3, 12, value, true, paddingCharacter: '0'); }

        /// <summary>
        /// PaymentReference and OcrNumber split on the type: type 2 gives an OCR number, and any
        /// other type gives a free reference.
        /// </summary>
        public string PaymentReference => ReferenceCodeType != "2" ? ReferenceCodeValue.Trim() : null;

        public string ReferenceCodeValue { get => GetField(13, 37, false); }

        public void SetReferenceCodeValue(string value, bool rightAlign) {
            SetField(13, 37, value, rightAlign);
        }

        public decimal Amount {
            // Example: setting -123.45 stores 12345, zero-padded. Reading it back gives 123.45 on
            // a credit record and -123.45 otherwise.
            get => (IsCreditRecord ? 1 : -1) * GetField(38, 55).ToDecimal() / 100;
            set => SetField(38, 55, (System.Math.Abs(value) * 100).ToString("0"), true, paddingCharacter: '0');
        }

        public string ReferenceCodeType { get => GetField(56, 56); set => SetField(56, 56, value); }

        public string OcrNumber => ReferenceCodeType == "2" ? ReferenceCodeValue.Trim() : null;

        public string PaymentChannelCode { get => GetField(57, 57); set => SetField(57, 57, value); }
        public string BankgirotSerialNumber { get => GetField(58, 69).TrimStart('0'); set => SetField(58, 69, value, true, paddingCharacter: '0'); }
        public string ImageMarking { get => GetField(70, 70); set => SetField(70, 70, value); }

        public abstract bool IsCreditRecord { get; }
    }
}
