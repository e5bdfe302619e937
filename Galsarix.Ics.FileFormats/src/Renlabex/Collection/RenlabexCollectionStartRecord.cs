using System;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;

#nullable enable

namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    /// <summary>
    /// This is a record that may either be:
    /// * Record 130 "Start på ny kunde".
    ///
    /// This is the start record of a new customer.
    /// It corresponds to page 7 in:
    /// https://www.renlabex.com/siteassets/local/norway/innkreving/eu-direktiv-2011/renlabex-norway_interface_innlevering-reskontrointerface_version-1-0_15-10-2020.pdf
    /// </summary>
    public class RenlabexCollectionStartRecord : RenlabexCollectionRecord
    {
        /// <summary>
        /// Create a fresh new record for starting a new customer
        /// with default values.
        /// </summary>
        public RenlabexCollectionStartRecord() : base(130)
        {
            // This constructor gives a 130-character record, and type 130 is the start record.
            RecordType = RenlabexCollectionRecordType.StartRecord_CustomerInformation;
        }

        /// <summary>
        /// Create a new start record by loading it with data from a record string.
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
        public RenlabexCollectionStartRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (RecordType == RenlabexCollectionRecordType.NotSet) 
            {
                // A start line that carries no type is accepted as a start record, so only an
                // explicitly different type is rejected below.
                RecordType = RenlabexCollectionRecordType.StartRecord_CustomerInformation;
            }
            if (RecordType != RenlabexCollectionRecordType.StartRecord_CustomerInformation) 
            {
                throw new NotSupportedException("RenlabexCollectionStartRecord requires RecordType == " + nameof(RenlabexCollectionRecordType.StartRecord_CustomerInformation));
            }
        }

        /// <summary>
        /// The customer number.
        /// </summary>
        public string CustomerNumber
        {
            get => GetField(3, 14, true);
            set => SetField(3, 14, value, false /* trim  because it is a key value and should not have anything removed */);
        }

        /// <summary>
        /// How this case was assigned.
        /// </summary>
        public RenlabexCollectionAssignmentType AssignmentType
        {
            get
            {
                var value = GetField(15, 15, true)?.ToUpperInvariant();
                // Lower-case codes are accepted on read; any other letter maps to Unknown rather
                // than throwing.
                return value switch
                {
                    "I" => RenlabexCollectionAssignmentType.Collection,
                    "P" => RenlabexCollectionAssignmentType.PreCollection,
                    _ => RenlabexCollectionAssignmentType.Unknown
                };
            }
            set
            {
                // Unknown cannot be written back. Reading an unrecognised code and saving it again
                // throws here.
                var valueString = value switch
                {
                    RenlabexCollectionAssignmentType.Collection => "I",
                    RenlabexCollectionAssignmentType.PreCollection => "P",
                    _ => throw new NotSupportedException(value + " is not supported")
                };
                SetField(15, 15, valueString, false /* trim because it is a key value and should not have anything removed, if there are trailing or preceding spaces, it will fail correctly with line number reported */);
            }
        }

        /// <summary>
        /// Free text 1.
        /// </summary>
        public string Text1
        {
            get => GetField(16, 35, true);
            set => SetField(16, 35, value, false /* trim because it is actually a key value, and should not have anything removed, and if there were any preceding or trailing spaces it would be better that it fails correctly with line number reported than something be corrected silently */);
        }

        /// <summary>
        /// Free text 2.
        /// </summary>
        public string Text2
        {
            get => GetField(36, 55, true);
            set => SetField(36, 55, value, false /* trim because it is actually a key value, and should not have anything removed, and if there were any preceding or trailing spaces it would be better that it fails correctly with line number reported than something be corrected silently */);
        }

        /// <summary>
        /// null or not => unknown;
        /// true => from a cancelled case;
        /// false=> from normal case.
        /// </summary>
        public bool? CancelledState
        {
            get
            {
                // Any value other than J or N, including a blank, reads as null.
                var value = GetField(71, 71, true)?.ToUpperInvariant();
                return value switch
                {
                    "J" => true,
                    "N" => false,
                    _ => (bool?)null,
                };
            }
            set
            {
                // Null writes an empty field, so the three-state value survives a write and a
                // later read.
                var valueString = value == null ? null : value == true ? "J" : "N";
                SetField(71, 71, valueString, false /* trim because it is a key value and should not have anything removed, if there are trailing or preceding spaces, it will fail correctly with line number reported */);
            }
        }

        /// <summary>
        /// True if the claim was disputed before it was submitted (field value "TV").
        /// </summary>
        public bool WasDisputedBeforeSubmission
        {
            // Blank or any other code reads as false, and false writes an empty field rather than
            // a placeholder.
            get => GetField(78, 79, true).EqualText("TV");
            set => SetField(78, 79, value ? "TV" : "", false /* trim because it is exactly 2 chars and there won't be any spaces to remove, if it fails correct line number will be used */);
        }

        /// <summary>
        /// Whether electronic signature has been used ("J" or "N").
        /// </summary>
        public bool ElectronicSignature
        {
            // The comparison is exact and case-sensitive, unlike CancelledState, so a lower-case
            // "j" reads as false.
            get => GetField(80, 80, true) == "J";
            set => SetField(80, 80, value ? "J" : "N", false /* trim because it is actually a key value, and should not have anything removed, and if there were any preceding or trailing spaces it would be better that it fails correctly with line number reported than something be corrected silently */);
        }

        /// <summary>
        /// Person signing for it.
        /// </summary>
        public string ContactPerson
        {
            get => GetField(81, 100, true);
            set => SetField(81, 100, value, false /* trim because it is actually a key value, and should not have anything removed, and if there were any preceding or trailing spaces it would be better that it fails correctly with line number reported than something be corrected silently */);
        }

        /// <summary>
        /// Customer segment code. Blank if not used.
        /// </summary>
        public string CustomerSegment
        {
            get => GetField(101, 102, true);
            set => SetField(101, 102, value, false /* trim because it is actually a key value, and should not have anything removed, and if there were any preceding or trailing spaces it would be better that it fails correctly with line number reported than something be corrected silently */);
        }

        /// <summary>
        /// BankKonto because it is a bank account (should be numeric only).
        /// Plassering 105 -115 blir bare brukt nå unntaksvis.
        ///
        /// The location 105-115 is only used on occasion.
        /// </summary>
        public string CaseSpecificBankAccount
        {
            // Positions 103 and 104 between CustomerSegment and this field are not mapped.
            get => GetField(105, 115, true);
            set => SetField(105, 115, value, false /* trim because it is actually a key value, and should not have anything removed, and if there were any preceding or trailing spaces it would be better that it fails correctly with line number reported than something be corrected silently */);
        }
    }
}
