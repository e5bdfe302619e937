/*
 * Represents one customer line of a UniMicro export as a positional field record. Each property
 * reads or writes a fixed column index through the base indexer, capping text with MaxLength and
 * zero-padding number-like fields. The same object serves as both the debtor and its address, so
 * it can be passed wherever IDebtor or IAddress is wanted. Name and contact members that this
 * record does not map are answered with null through explicit interface members.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public class UniMicroCustomerFileRecord : UniMicroFileRecord, IDebtor, IAddress
    {
        private const int FIELDS = 23;
        
        /// <summary>
        /// Builds an empty record of FIELDS columns tagged as a customer, while the other
        /// constructor parses an existing line split on the given separator.
        /// </summary>
        public UniMicroCustomerFileRecord(int lineNumber) : base(lineNumber, FIELDS, UniMicroAccountingFileRecordType.Customer)
        {
        }
        
        public UniMicroCustomerFileRecord(int lineNumber, String line, char separator) : base(lineNumber, line, separator)
        {
        }

        /// <summary>
        /// The setter left-pads with zeros to ten characters, so a value such as "123" is stored as
        /// "0000000123".
        /// </summary>
        public String Number { get { return this[1];  } set { this[1] = value.MaxLength(10).PadLeft(10, '0'); } }

        public String Name { get { return this[2]; } set { this[2] = value.MaxLength(30); } }

        String IActor.Email => null;

        String IActor.PrivatePhone => null;

        public String Address1 { get { return this[3]; } set { this[3] = value.MaxLength(25); } }

        public String Address2 { get { return this[4]; } set { this[4] = value.MaxLength(25); } }

        public String ZipCode { get { return this[5]; } set { this[5] = value.MaxLength(6); } }

        public String City { get { return this[6]; } set { this[6] = value.MaxLength(25); } }

        /// <summary>
        /// Returns the record itself, because the address columns live on the same line.
        /// </summary>
        public IAddress Address { get => this; }

        /// <summary>
        /// Null becomes empty, dots and spaces are removed, and the result is zero-padded to 13
        /// characters: "1234.56.78903" becomes "12345678903" and is stored as "0012345678903".
        /// </summary>
        public String BankAccountNumber { get { return this[8]; } set { this[8] = (value ?? "").Replace(".", "").Replace(" ", "").MaxLength(13).PadLeft(13, '0'); } }

        public Int32? CreditDays { get { return this[9].ToInt32Nullable(); } set { Set(9, value); } }

        public String ChainNumber { get { return this[10]; } set { this[10] = value.MaxLength(10); } }

        /// <summary>
        /// CustomerGroup
        /// </summary>
        public Int32? Category { get { return this[11].ToInt32Nullable(); } set { Set(11, value); } }

        public Int32? EconomyCategory { get { return this[12].ToInt32Nullable(); } set { Set(12, value); } }

        public String Phone { get { return this[13]; } set { this[13] = value.MaxLength(14); } }

        String IActor.CellPhone => null;

        /// <summary>
        /// The organisation number is taken from the VAT number column.
        /// </summary>
        String IActor.OrganisationNumber => VatNumber;

        String IActor.PersonNumber => null;

        public String VatNumber { get { return this[19]; } set { this[19] = value.MaxLength(20); } }

        public String CountryCode { get { return this[20]; } set { this[20] = value.MaxLength(10); } }

        public String Country { get { return this[21]; } set { this[21] = value.MaxLength(50); } }

        public String CurrencyCode { get { return this[22]; } set { this[22] = value.MaxLength(10); } }

        String IDebtor.Title => null;

        String IDebtor.FirstName => null;

        String IDebtor.LastName => null;

        /// <summary>
        /// Category is exposed as the debtor's customer group, formatted with invariant culture,
        /// and a null category stays null.
        /// </summary>
        String IDebtor.CustomerGroup => this.Category?.ToInvariantCultureString();

        bool? IDebtor.NoMonitoring => null;

        String IDebtor.DebtorReference => null;

        IReadOnlyDictionary<String, String> IDebtor.Properties => null;
    }
}
