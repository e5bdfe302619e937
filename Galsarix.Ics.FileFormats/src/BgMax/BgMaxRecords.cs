using System;
using System.Linq;

namespace Galsarix.Ics.FileFormats.BgMax
{
    /// <summary>
    /// There is no parameterless constructor and there are no setters, so address records can only
    /// be read from a parsed line, never built for output.
    /// </summary>
    public class BgMaxAddressRecord1 : BgMaxRecord
    {
        public BgMaxAddressRecord1(string record, int lineNumber) : base(record, lineNumber) { }

        public string PayerAddress
        {
            get
            {
                // Same bounds as PayerCity in BgMaxAddressRecord2 and PayerName in
                // BgMaxNameRecord.
                return GetField(3, 37);
            }
        }

        public string PayerPostalCode
        {
            get
            {
                return GetField(38, 46);
            }
        }
    }

    public class BgMaxAddressRecord2 : BgMaxRecord
    {
        public BgMaxAddressRecord2(string record, int lineNumber) : base(record, lineNumber) { }

        public string PayerCity
        {
            get
            {
                return GetField(3, 37);
            }
        }

        public string PayerCountry
        {
            get
            {
                return GetField(38, 72);
            }
        }

        public string PayerCountryCode
        {
            get
            {
                return GetField(73, 74);
            }
        }
    }

    public class BgMaxDeductionRecord : BgMaxPaymentRecordBase
    {
        /// <summary>
        /// Create a new instance of BgMaxDeductionRecord from a parsed BgMax record line.
        /// </summary>
        public BgMaxDeductionRecord(string record, int lineNumber) : base(record, lineNumber) { }

        /// <summary>
        /// Create a new instance of BgMaxDeductionRecord where TransactionCode is initialized.
        /// </summary>
        public BgMaxDeductionRecord() : base()
        {
            // Only this constructor sets the code. A record built from a parsed line keeps
            // whatever code that line carried.
            TransactionCode = "21";
        }

        public string DeductionCode
        {
            get
            {
                // A single-position field at 71. The setter writes through the same bounds.
                return GetField(71, 71);
            }
            set
            {
                SetField(71, 71, value);
            }
        }

        /// <summary>
        /// A deduction always reports credit, whatever its transaction code, unlike
        /// BgMaxExtraReferenceNumberRecord.
        /// </summary>
        public override bool IsCreditRecord
        {
            get { return true; }
        }

    }

    public class BgMaxEndRecord : BgMaxRecord
    {
        /// <summary>
        /// Create a new instance of BgMaxEndRecord from a parsed BgMax record line.
        /// </summary>
        public BgMaxEndRecord(string record, int lineNumber) : base(record, lineNumber) { }

        /// <summary>
        /// Create a new instance of BgMaxEndRecord where TransactionCode is initialized.
        /// </summary>
        public BgMaxEndRecord() : base()
        {
            TransactionCode = "70";
        }

        /// <summary>
        /// The counter ranges 3–10, 11–18, 19–26 and 27–34 follow each other without a gap.
        /// Widening one would overlap the next.
        /// </summary>
        public int NumberOfPaymentRecords
        {
            get
            {
                return GetInt32(3, 10);
            }
            set
            {
                SetInt32(3, 10, value, true, true);
            }
        }

        public int NumberOfDeductionRecords
        {
            get
            {
                return GetInt32(11, 18);
            }
            set
            {
                SetInt32(11, 18, value, true, true);
            }
        }

        public int NumberOfExtraReferenceRecords
        {
            get
            {
                return GetInt32(19, 26);
            }
            set
            {
                SetInt32(19, 26, value, true, true);
            }
        }

        public int NumberOfDepositRecords
        {
            get
            {
                return GetInt32(27, 34);
            }
            set
            {
                SetInt32(27, 34, value, true, true);
            }
        }
    }

    public class BgMaxExtraReferenceNumberRecord : BgMaxPaymentRecordBase
    {
        /// <summary>
        /// Create a new instance of BgMaxExtraReferenceNumberRecord from a parsed BgMax record line.
        /// </summary>
        public BgMaxExtraReferenceNumberRecord(string record, int lineNumber) : base(record, lineNumber) { }

        /// <summary>
        /// Create a new instance of BgMaxExtraReferenceNumberRecord with the given transaction code.
        /// </summary>
        public BgMaxExtraReferenceNumberRecord(string transactionCode) : base()
        {
            // The code is stored without checking, and IsCreditRecord depends on it.
            TransactionCode = transactionCode;
        }

        public override bool IsCreditRecord
        {
            get
            {
                // Exact string comparison: only "23" counts as credit. Any other code, null, or a
                // padded value such as "23 " gives false.
                if (TransactionCode == "23")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }

    public class BgMaxNameRecord : BgMaxRecord
    {
        /// <summary>
        /// Create a new instance of BgMaxNameRecord from a parsed BgMax record line.
        /// </summary>
        public BgMaxNameRecord(string record, int lineNumber) : base(record, lineNumber) { }

        /// <summary>
        /// Create a new instance of BgMaxNameRecord where TransactionCode is initialized.
        /// </summary>
        public BgMaxNameRecord() : base()
        {
            TransactionCode = "26";
        }

        public string PayerName
        {
            get
            {
                return GetField(3, 37);
            }
            set
            {
                // PayerName and ExtraNameField adjoin at 37/38. Writing one leaves the other's
                // positions as they were.
                SetField(3, 37, value);
            }
        }

        public string ExtraNameField
        {
            get
            {
                return GetField(38, 72);
            }
            set
            {
                SetField(38, 72, value);
            }
        }
    }

    public class BgMaxOrganisationNumberRecord : BgMaxRecord
    {
        public BgMaxOrganisationNumberRecord(string record, int lineNumber) : base(record, lineNumber) { }

        public string OrganisationNumber
        {
            get
            {
                // TrimStart removes every leading '0', not just one. For example "000012345678"
                // becomes "12345678", and an all-zero field becomes an empty string. A leading
                // space stops the trimming.
                string str = GetField(3, 14);

                // If the default content of the field is used, "0" is the first character of the string. 
                // Since bg-max does not use this character in organisation number, it will be trimmed.
                str = str.TrimStart('0');

                return str;
            }
        }
    }
}
