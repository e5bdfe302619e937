/*
 * Maps one customer row of a semicolon-separated Xledger AR02 import onto named properties over a
 * 90-field line, and ends each row with an "x" end marker. The column numbers given to
 * GetByColumnNumber and SetStringByColumnNumber line up, counting from one, with the AR02 header
 * the writer emits. The indexer counts from zero, so this[3] is the fourth field, Subledger Id.
 * Setters pass a maximum length for each field along with the value. Id and City carry Required,
 * which the writer checks through DataAnnotationsValidation before it adds each record.
 */
using Galsarix.Ics.Library;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.Xledger
{
    public class Ar02FileRecord : XledgerCsvLine
    {
        /// <summary>
        /// Builds a record from fields already split out of a line; the end marker is still written
        /// afterwards, replacing whatever the last field held.
        /// </summary>
        public Ar02FileRecord(int number, IEnumerable<string> csv)
            : base(number, csv)
        {
            CsvInitializer();
        }

        /// <summary>
        /// Starts an empty 90-field record, one slot for each AR02 header field from _ID through
        /// End of Line.
        /// </summary>
        public Ar02FileRecord(int number)
            : base(number, 90)
        {
            CsvInitializer();
        }

        private void CsvInitializer()
        {
            // Index 89 is the 90th field, End of Line in the header.
            this[89] = "x";
        }

        protected void SetInteger(int index, int? value)
        {
            // Writes the integer as plain invariant digits with no group separators, so 1500
            // becomes "1500"; null becomes an empty string.
            this[index] = value.HasValue ? value.Value.ToString("0", CultureInfo.InvariantCulture) : "";
        }

        [Required]
        public string Id
        {
            get { return GetByColumnNumber(1); }
            set { SetStringByColumnNumber(1, value, 255); }
        }

        public string DebtorNumber
        {
            get { return GetByColumnNumber(2); }
            set { SetStringByColumnNumber(2, value, 25); }
        }

        public string Description
        {
            get { return GetByColumnNumber(3); }
            set { SetStringByColumnNumber(3, value, 255); }
        }

        public int? SubledgerId
        {
            // Index 3 sits between Description (column 3) and Group (column 5); a null value
            // writes null into the field.
            get { return this[3].ToInt32Nullable(); }
            set { this[3] = value.HasValue ? value.GetValueOrDefault().ToString("0", CultureInfo.InvariantCulture) : null; }
        }

        public string Group
        {
            get { return GetByColumnNumber(5); }
            set { SetStringByColumnNumber(5, value, 255); }
        }

        public string OrganisationNumber
        {
            get { return GetByColumnNumber(6); }
            set { SetStringByColumnNumber(6, value, 20); }
        }

        public string Company
        {
            get { return GetByColumnNumber(7); }
            set { SetStringByColumnNumber(7, value, 255); }
        }

        public string CompanyCategory
        {
            get { return GetByColumnNumber(8); }
            set { SetStringByColumnNumber(8, value, 255); }
        }

        public string PhoneNumber
        {
            get { return GetByColumnNumber(9); }
            set { SetStringByColumnNumber(9, value, 25); }
        }

        public string Email
        {
            get { return GetByColumnNumber(10); }
            set { SetStringByColumnNumber(10, value, 255); }
        }

        public bool? HtmlEmail
        {
            // Index 10 is the 11th field, HTML E-mail, right after Email in column 10; the bool is
            // stored as the invariant text of its integer form, and null writes null.
            get { return this[10].ToBoolean(); }
            set { this[10] = value.HasValue ? value.GetValueOrDefault().ToInt32().ToString(CultureInfo.InvariantCulture) : null; }
        }

        public int? PhoneType
        {
            get { return this[11].ToInt32NullableSafe(); }
            set { this[11] = value.HasValue ? value.GetValueOrDefault().ToString("0", CultureInfo.InvariantCulture) : null; }
        }

        public string InvoiceDeliveryMethod
        {
            // Index 12 is the 13th field, Invoice Delivery Method; the value is stored as given,
            // with no length limit.
            get { return this[12]; }
            set { this[12] = value; }
        }

        public string CollectionCode
        {
            get { return GetByColumnNumber(21); }
            set { SetStringByColumnNumber(21, value, 255); }
        }

        public string StreetAddress
        {
            get { return GetByColumnNumber(74); }
            set { SetStringByColumnNumber(74, value, 255); }
        }

        public string ZipCode
        {
            get { return GetByColumnNumber(75); }
            set { SetStringByColumnNumber(75, value, 25); }
        }

        [Required]
        public string City
        {
            // The AR02 writer falls back to "-" for a missing city, so this Required field is
            // filled before validation.
            get { return GetByColumnNumber(76); }
            set { SetStringByColumnNumber(76, value, 255); }
        }
    }
}
