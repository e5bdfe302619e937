/*
 * Lays out one 399-character customer record of record type 2. Its properties read and write
 * 1-based inclusive character ranges through the base field helpers, and each field chooses how
 * oversized values are handled.
 */
using System;

using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SyteVo
{

    public class SyteVoInnfordringCustomerRecord : SyteVoInnfordringFileRecord
    {
        /// <summary>
        /// Passed to the base constructor and used as the end of OrganisationNumber, so the last
        /// field ends at the record's final character.
        /// </summary>
        protected new const int RecordLength = 399;
        private const int RecordTypeCustomer = 2;
        private const int EmailFieldStart = 339;
        private const int EmailFieldEnd = 388;

        public SyteVoInnfordringCustomerRecord()
        : base(RecordLength, RecordTypeCustomer)
        {
        }

        /// <summary>
        /// Eleven characters, 3 to 13, directly after the two-character record type.
        /// </summary>
        public string CustomerNumber
        {
            get { return GetField(3, 13); }
            set { SetField(3, 13, value, false, FieldSizeExceededBehavior.Trim, null, true); }
        }

        public string CustomerReference
        {
            get { return GetField(14, 33); }
            set { SetField(14, 33, value); }
        }

        public string BankAccountNumber
        {
            get { return GetField(34, 44); }
            set { SetField(34, 44, value); }
        }

        /// <summary>
        /// Eight characters, 45 to 52, written as yyyyMMdd by the base date helpers, so Name starts
        /// at 53.
        /// </summary>
        public DateTime? BirthDate
        {
            get { return GetDate(45); }
            set { SetField(45, value); }
        }

        public string Name
        {
            get { return GetField(53, 102); }
            set { SetField(53, 102, value, FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// Only F reads as a company; P, blank or any other character reads as false.
        /// </summary>
        public bool IsCompany
        {
            get { return GetField(103, 103) == "F"; }
            set { SetField(103, 103, value ? "F" : "P"); }
        }

        public string CoAddress
        {
            get { return GetField(104, 153); }
            set { SetField(104, 153, value, FieldSizeExceededBehavior.Trim); }
        }

        public string Address
        {
            get { return GetField(154, 203); }
            set { SetField(154, 203, value, FieldSizeExceededBehavior.Trim); }
        }

        public string ZipCode
        {
            get { return GetField(204, 208); }
            set { SetField(204, 208, value); }
        }

        public string City
        {
            get { return GetField(209, 248); }
            set { SetField(209, 248, value, FieldSizeExceededBehavior.Trim); }
        }

        public string Country
        {
            get { return GetField(249, 278); }
            set { SetField(249, 278, value, FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// The phone fields use Skip rather than Trim for oversized values, unlike the name and
        /// address fields.
        /// </summary>
        public string PrivatePhone
        {
            get { return GetField(279, 298); }
            set { SetField(279, 298, value, FieldSizeExceededBehavior.Skip); }
        }

        public string CellPhone
        {
            get { return GetField(299, 318); }
            set { SetField(299, 318, value, FieldSizeExceededBehavior.Skip); }
        }

        public string WorkPhone
        {
            get { return GetField(319, 338); }
            set { SetField(319, 338, value, FieldSizeExceededBehavior.Skip); }
        }

        public string Email
        {
            get { return GetField(EmailFieldStart, EmailFieldEnd); }
            set
            {
                // Joins all parsed addresses with semicolons; when that text exceeds the
                // 50-character field, 339 to 388, the setter falls back to TryParse on the raw
                // value. For example, three 20-character addresses join to 62 characters, so the
                // fallback is used.
                var emails = EmailAddress.TryParseMultiple(value);
                var dirtyEmail = string.Join(";", emails);
                if (dirtyEmail.Length > 50) // does not fit the field
                {
                    dirtyEmail = EmailAddress.TryParse(value);
                }

                SetField(EmailFieldStart, EmailFieldEnd, dirtyEmail, FieldSizeExceededBehavior.Skip);
            }
        }

        /// <summary>
        /// Spans 389 to 399, eleven characters.
        /// </summary>
        public string OrganisationNumber
        {
            get { return GetField(389, RecordLength); }
            set { SetField(389, RecordLength, value, FieldSizeExceededBehavior.Skip); }
        }

    }
}
