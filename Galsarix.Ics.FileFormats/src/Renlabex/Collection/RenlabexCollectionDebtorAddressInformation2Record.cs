/*
 * Models the second debtor address record: zip code, city, two-letter country code and up to three
 * phone numbers in fixed positions. The setters normalize values before storing them. The zip
 * getter reformats Swedish zip codes based on the stored country code.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    /// <summary>
    /// Record type 41
    /// </summary>
    public class RenlabexCollectionDebtorAddressInformation2Record : RenlabexCollectionRecord
    {
        public RenlabexCollectionDebtorAddressInformation2Record()
            : base(130) => RecordType = RenlabexCollectionRecordType.DebtorAddressInformation2;

        /// <summary>
        /// If the base parse leaves the type NotSet, the line is taken as address record 2; any
        /// other parsed type throws NotSupportedException.
        /// </summary>
        public RenlabexCollectionDebtorAddressInformation2Record(string record, int lineNumber)
            : base(record, lineNumber)
        {
            if (RecordType == RenlabexCollectionRecordType.NotSet)
                RecordType = RenlabexCollectionRecordType.DebtorAddressInformation2;
            if (RecordType != RenlabexCollectionRecordType.DebtorAddressInformation2)
                throw new NotSupportedException("RenlabexCollectionDebtorAddressInformation2Record requires RecordType == " + RenlabexCollectionRecordType.DebtorAddressInformation2);
        }

        public string ZipCode
        {
            // Spaces are stripped on write and restored on read only for Sweden: setting "123 45"
            // stores "12345", which reads back as "123 45" when CountryCode is "SE". Other
            // countries get the stored text unchanged, so the result depends on the country field.
            get { return CountryCode == "SE" ? $"{GetField(3,5)} {GetField(6,7)}" : GetField(3, 7); }
            set => SetField(3, 7, value?.Replace(" ", ""), FieldSizeExceededBehavior.Skip);
        }
        public string City
        {
            get => GetField(8, 31);
            set => SetField(8, 31, value);
        }
        public string CountryCode
        {
            // Upper-cased both when written and when read, so "se" is stored as "SE" and matches
            // the zip code check above.
            get => GetField(32, 33)?.ToUpperInvariant();
            set => SetField(32, 33, value?.ToUpperInvariant());
        }

        public string Phone1
        {
            get => GetField(34, 47);
            // Characters the helper treats as invalid are removed before storing. An overlong
            // number gets the Skip overflow behavior, as the zip code does.
            set => SetField(34, 47, PhoneNumberHelper.RemoveInvalidCharacters(value), FieldSizeExceededBehavior.Skip);
        }
        public string Phone2
        {
            get => GetField(48, 61);
            set => SetField(48, 61,  PhoneNumberHelper.RemoveInvalidCharacters(value), FieldSizeExceededBehavior.Skip);
        }
        public string Phone3
        {
            get => GetField(62, 75);
            set => SetField(62, 75, PhoneNumberHelper.RemoveInvalidCharacters(value), FieldSizeExceededBehavior.Skip);
        }
    }
}
