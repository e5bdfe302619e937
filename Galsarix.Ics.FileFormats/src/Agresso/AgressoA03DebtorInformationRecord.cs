/*
 * Parses and builds one fixed-width A03 line that describes a debtor, reading and writing each
 * field by start and end position through the base record. The record-reading constructor rejects
 * any line whose first three characters are not A03, and the parameterless one creates a blank
 * record for writing. The reader turns each such record into a Debtor and attaches it to every
 * invoice record that follows it, up to the next A03. One field holds either an organisation
 * number or a person number, and DebtorType decides which.
 */
using System;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Agresso
{
    public class AgressoA03DebtorInformationRecord : AgressoCollectionFileRecordBase
    {
        public AgressoA03DebtorInformationRecord(string record, int lineNumber = 0)
            : base(new Line(lineNumber, record))
        {
            // The RecordType of an AgressoA03DebtorInformationRecord record must be "A03".

            if (this.RecordType != "A03")
                throw new NotSupportedException("All A03 records must start with A03. This record started with: " + RecordType + " Full line: " + record);
        }

        /// <summary>
        /// Builds an empty 519-character record, which is where the last phone field ends, and
        /// stamps the A03 type so the record-reading constructor would accept the line.
        /// </summary>
        public AgressoA03DebtorInformationRecord() : base(length: 519)
        {
            this.RecordType = "A03";
        }

        public AgressoDebtorType? DebtorType
        {
            get
            {
                string debtorTypeString = GetField(4, 4);
                // Upper-casing also accepts "p" and "c". A null value falls to the Company case,
                // the same letter the setter writes for null, so this getter never returns null;
                // any other letter throws.
                string debtorType = debtorTypeString?.ToUpperInvariant().IfNotNullOrWhiteSpace();
                switch (debtorType)
                {
                    case "P":
                        return AgressoDebtorType.Private;
                    case "C":
                        return AgressoDebtorType.Company;
                    case null:
                        return AgressoDebtorType.Company;
                    default:
                        throw new NotSupportedException("Unsupported DebtorType: " + debtorType);
                }
            }
            set
            {
                string agressoCustomerType;
                switch (value)
                {
                    case null:
                        agressoCustomerType = "C";
                        break;
                    case AgressoDebtorType.Company:
                        agressoCustomerType = "C";
                        break;
                    case AgressoDebtorType.Private:
                        agressoCustomerType = "P";
                        break;
                    default:
                        throw new NotSupportedException("Unsupported DebtorType with value: " + value);
                }
                SetField(4, 4, agressoCustomerType);
            }
        }

        public int DebtorId
        {
            get { return GetInt32(5, 13); }
            set { SetInt32(5, 13, value, true); }
        }

        public string DebtorName
        {
            get { return GetField(14, 63); }
            set { SetField(14, 63, value); }
        }

        /// <summary>
        /// The four address lines take consecutive 40-character slots from 64 to 223. The setter
        /// writes each slot on its own, while the getter reads the whole 160-character span, splits
        /// it into 40-character pieces and takes up to four of them.
        /// </summary>
        public (string Address1, string Address2, string Address3, string Address4) DebtorAddress
        {
            get
            {
                string[] lines = GetField(64, 223).SplitToLines(40).ToArray();
                return (lines.TryGet(0), lines.TryGet(1), lines.TryGet(2), lines.TryGet(3));
            }

            set
            {
                SetField(64, 103, value.Item1);
                SetField(104, 143, value.Item2);
                SetField(144, 183, value.Item3);
                SetField(184, 223, value.Item4);
            }
        }

        public string DebtorAddressZipCode
        {
            get { return GetField(224, 263); }
            set { SetField(224, 263, value); }
        }

        public string DebtorAddressCity
        {
            get { return GetField(264, 303); }
            set { SetField(264, 303, value); }
        }

        public string DebtorAddressStateProvinceRegion
        {
            get { return GetField(304, 343); }
            set { SetField(304, 343, value); }
        }

        public string DebtorAddressCountryCodeIso3
        {
            get { return GetField(344, 346); }
            set { SetField(344, 346, value); }
        }

        /// <summary>
        /// One field serves both kinds of debtor, and the reader stores it as either the
        /// organisation number or the person number depending on DebtorType.
        /// </summary>
        public string DebtorCompanyOrgNoOrPersonNumber
        {
            get { return GetField(347, 371); }
            set { SetField(347, 371, value); }
        }

        public DateTime? DebtorBirthDate
        {
            get
            {
                // Stored as eight characters in DateFormat, e.g. 19840317 for 17 March 1984. A
                // null field gives null, and the setter writes null for a null date.
                string nameDebtorBirthdayAsString = GetField(372, 379);
                if (nameDebtorBirthdayAsString == null)
                    return null;
                return DateTimeExtensions.TryParseDateExact(nameDebtorBirthdayAsString, DateFormat);
            }
            set { SetField(372, 379, value == null ? null : value.Value.ToInvariantCultureString(DateFormat)); }
        }

        public string DebtorBankAccount
        {
            get { return GetField(380, 414); }
            set { SetField(380, 414, value); }
        }

        public string DebtorPhoneNumber1
        {
            get { return GetField(415, 449); }
            set { SetField(415, 449, value); }
        }

        public string DebtorPhoneNumber2
        {
            get { return GetField(450, 484); }
            set { SetField(450, 484, value); }
        }

        public string DebtorPhoneNumber3
        {
            get { return GetField(485, 519); }
            set { SetField(485, 519, value); }
        }

        public override string ToString()
        {
            return $"[{nameof(AgressoA03DebtorInformationRecord)}] DebtorId={DebtorId}";
        }
    }
}
