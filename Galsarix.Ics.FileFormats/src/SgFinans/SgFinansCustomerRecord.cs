/*
 * Maps a 251-column fixed-width customer line onto string properties, each of which reads or
 * writes one column range through the GetField and SetField helpers it inherits. Use the
 * parameterless constructor to build a new line; it writes transaction code K and the version
 * field. Use the text-and-line-number constructor to wrap an existing line. The setters pad, strip
 * or check their values before storing them.
 */
using System;

namespace Galsarix.Ics.FileFormats.SgFinans
{
    public class SgFinansCustomerRecord : SgFinansRecordBase
    {
        /// <summary>
        /// The length of 251 matches the last column used, which is Currency at 249-251.
        /// </summary>
        public SgFinansCustomerRecord() : base(251)
        {
            this.TransactionCode = TransactionCodeCustomer;
            this.VersionNumber = "9409";
        }

        /// <summary>
        /// Wraps a line that has already been read; the constructor does not set or check any
        /// field.
        /// </summary>
        public SgFinansCustomerRecord(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public string VersionNumber
        {
            get { return GetField(2, 5); }
            set { SetField(2, 5, value); }
        }

        public string ClientNumber
        {
            get { return GetField(6, 9); }
            set
            {
                // Null is rejected outright, because PadLeft cannot be called on null.
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                // Zero-padded to the 4-column width, so "12" is stored as "0012".
                SetField(6, 9, value.PadLeft(4, '0'));
            }
        }

        public string DebtorNumber
        {
            get { return GetField(10, 18); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                // Zero-padded to 9 columns, so "4711" becomes "000004711". Unlike the voucher
                // record, the getter returns the padding as well.
                SetField(10, 18, value.PadLeft(9, '0'));
            }
        }

        public string OrganisationNumberOrBirthDate
        {
            // Leading zeros are trimmed on read, so a value that starts with zero comes back
            // shorter than it was written.
            get { return GetField(19, 29).TrimStart('0');  }
            // Null becomes empty, and dots and spaces are removed before storing, so "55.12 34" is
            // written as "551234" and padded with '0' into the 11 columns.
            set { SetField(19, 29, (value ?? "").Replace(".", "").Replace(" ", ""), true, FieldSizeExceededBehavior.Skip, paddingCharacter: '0'); }
        }

        public string Name
        {
            get { return GetField(30, 64); }
            // Name, Address, City and Name2 pass FieldSizeExceededBehavior.Trim, and Phone and
            // DistrictOrSalesPersonNumber pass Skip. The other plain setters pass no behaviour.
            set { SetField(30, 64, value, FieldSizeExceededBehavior.Trim); }
        }

        public string FirstName
        {
            get { return GetField(65, 84); }
            set { SetField(65, 84, value); }
        }

        public string Address
        {
            get { return GetField(85, 114); }
            set { SetField(85, 114, value, FieldSizeExceededBehavior.Trim); }
        }

        public string ZipCode
        {
            get { return GetField(115, 118); }
            set { SetField(115, 118, value); }
        }

        public string City
        {
            get { return GetField(119, 141); }
            set { SetField(119, 141, value, FieldSizeExceededBehavior.Trim); }
        }

        public string ContactPerson
        {
            get { return GetField(142, 161); }
            set { SetField(142, 161, value); }
        }

        public string Phone
        {
            get { return GetField(162, 173); }
            set { SetField(162, 173, value, FieldSizeExceededBehavior.Skip); }
        }

        public string Country
        {
            get { return GetField(174, 193); }
            set { SetField(174, 193, value); }
        }

        public string CountryCode
        {
            get { return GetField(194, 195); }
            set
            {
                // An empty string is rejected as well as null, and both raise
                // ArgumentNullException.
                if (String.IsNullOrEmpty(value))
                    throw new ArgumentNullException(nameof(value));
                SetField(194, 195, value);
            }
        }

        public string CountryCodeNumber
        {
            get { return GetField(196, 198); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                // Zero-padded to 3 columns, so "46" is stored as "046".
                SetField(196, 198, value.PadLeft(3, '0'));
            }
        }

        public string BankgiroNumber
        {
            get { return GetField(199, 209); }
            set
            {
                // Null passes through to SetField. Any other value must fill the 11-column field
                // exactly (199-209), so a 10-character value throws.
                if (value != null && value.Length != 11)
                    throw new ArgumentException($"Invalid value {value}", nameof(value));
                SetField(199, 209, value);
            }
        }

        public string DistrictOrSalesPersonNumber
        {
            get { return GetField(210, 213); }
            set { SetField(210, 213, value, FieldSizeExceededBehavior.Skip); }
        }

        public string Name2
        {
            get { return GetField(214, 248); }
            set { SetField(214, 248, value, FieldSizeExceededBehavior.Trim); }
        }

        public string Currency
        {
            get { return GetField(249, 251); }
            set { SetField(249, 251, value); }
        }
    }
}
