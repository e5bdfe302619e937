/*
 * Models the fixed-width A02 record that carries creditor details in an Agresso collection file.
 * Reading a line checks that it starts with A02. The parameterless constructor creates a blank
 * 410-character record with only the type set. Every property maps to one fixed slice; the slices
 * sit back to back from position 4 to 410, and the address takes four consecutive 40-character
 * blocks.
 */
using System;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Agresso
{
    public class AgressoA02CreditInformationRecord : AgressoCollectionFileRecordBase
    {
        public AgressoA02CreditInformationRecord(string record, int lineNumber) : base(new Line(lineNumber, record))
        {
            if (RecordType != "A02") throw new NotSupportedException("All A02 records must start with A02. This record started with: " + RecordType + " Full line: " + record);
        }

        public AgressoA02CreditInformationRecord() : base(410)
        {
            RecordType = "A02";
        }

        public string CreditorId
        {
            get => GetField(4, 15);
            set => SetField(4, 15, value);
        }

        public string InternalCreditorId
        {
            get => GetField(16, 17);
            set => SetField(16, 17, value);
        }

        public string CreditorName
        {
            get => GetField(18, 42);
            set => SetField(18, 42, value);
        }

        public (string, string, string, string) CreditorAddress   // 4 lines of 40 characters
        {
            get
            {
                // Reads the whole span 43–202 as one string and splits it into pieces of 40, the
                // same width the setter writes. Item N of the tuple therefore matches block N.
                // TryGet is used instead of direct indexing because the split can return fewer
                // than four pieces.
                var lines = GetField(43, 202).SplitToLines(40).ToArray();
                return (lines.TryGet(0), lines.TryGet(1), lines.TryGet(2), lines.TryGet(3));
            }

            set
            {
                // Each tuple item is written to its own block: 43–82, 83–122, 123–162 and 163–202.
                // An item longer than 40 characters cannot spill into the next block unless
                // SetField allows it.
                SetField(43, 82, value.Item1);
                SetField(83, 122, value.Item2);
                SetField(123, 162, value.Item3);
                SetField(163, 202, value.Item4);
            }
        }

        public string CreditorAddressZipCode
        {
            get => GetField(203, 242);
            set => SetField(203, 242, value);
        }

        public string CreditorAddressCity
        {
            get => GetField(243, 282);
            set => SetField(243, 282, value);
        }

        /// <summary>
        /// State/Province/Region
        /// This is used in e.g. Canada.
        /// </summary>
        public string CreditorAddressStateProvinceRegion
        {
            get => GetField(283, 322);
            set => SetField(283, 322, value);
        }

        public string CreditorAddressCountryCodeIso3
        {
            // The slice is three characters wide, which fits the three-letter ISO country codes
            // the name points to.
            get => GetField(323, 325);
            set => SetField(323, 325, value);
        }

        public string CreditorCompanyOrgNo
        {
            get => GetField(326, 350);
            set => SetField(326, 350, value);
        }

        public string CreditorVatRegNo
        {
            get => GetField(351, 375);
            set => SetField(351, 375, value);
        }

        public string CreditorPhoneNumber
        {
            // This slice ends at 410, the record width passed to the base by the parameterless
            // constructor.
            get => GetField(376, 410);
            set => SetField(376, 410, value);
        }

        public override string ToString() => $"[{nameof(AgressoA02CreditInformationRecord)}] {nameof(CreditorId)}={CreditorId}";
    }
}
