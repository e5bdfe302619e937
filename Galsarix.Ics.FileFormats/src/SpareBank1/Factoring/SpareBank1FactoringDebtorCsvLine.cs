namespace Galsarix.Ics.FileFormats.SpareBank1.Factoring
{
    using System;

    using Galsarix.Ics.Contracts;
    using Galsarix.Ics.Library;

    using JetBrains.Annotations;

    /// <summary>
    ///     Helps read and create valid files for: "Kundefil Layout 1"
    /// </summary>
    [PublicAPI]
    public sealed class SpareBank1FactoringDebtorCsvLine : CsvLine
    {
        /// <summary>Default country code</summary>
        public const string DefaultCountryCode = "NO";

        /// <summary>
        ///     Initializes a new instance of the <see cref="SpareBank1FactoringDebtorCsvLine"/> class.
        /// </summary>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="line">The line.</param>
        public SpareBank1FactoringDebtorCsvLine(int lineNumber, string line)
            : base(lineNumber, line, ";")
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SpareBank1FactoringDebtorCsvLine"/> class.
        /// </summary>
        /// <param name="debtor"></param>
        /// <param name="clientNumber"> </param>
        /// <param name="lineNumber">
        /// The line number.
        /// </param>
        /// <exception cref="ArgumentException">Expected <paramref name="debtor"/> to have Number set</exception>
        public SpareBank1FactoringDebtorCsvLine(int lineNumber, [System.Diagnostics.CodeAnalysis.NotNull] IDebtor debtor, [System.Diagnostics.CodeAnalysis.NotNull] string clientNumber)
            : base(lineNumber, 18)
        {
            if (debtor == null)
            {
                throw new ArgumentNullException(nameof(debtor));
            }
            if (debtor.Number.IsNullOrWhiteSpace())
            {
                throw new ArgumentException("debtor.Number must be set.");
            }
            if (clientNumber.IsNullOrWhiteSpace())
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(clientNumber));
            }
            
            // The bank expects the client number to start with "A"; "123" becomes "A123".
            this.ClientNumber = clientNumber.EnsureStartsWith("A");
            this.DebtorNumber = debtor.Number;
            this.Name = debtor.Name;
            this.Address1 = debtor.Address?.Address1;
            this.Address2 = debtor.Address?.Address2;
            this.ZipCode = debtor.Address?.ZipCode;
            this.City = debtor.Address?.City;
            // The first non-empty value wins among the main phone, the cell phone and the private
            // phone.
            this.Phone = debtor.Phone.GetValueOrDefault(debtor.CellPhone.GetValueOrDefault(debtor.PrivatePhone.GetValueOrDefault()));
            this.OrganisationNumber = debtor.OrganisationNumber;
            // Without an organisation number the debtor is always marked private ("P"); otherwise
            // it is private only when IsPrivatePerson says so, and "F" is written.
            this.IsPrivatePerson = debtor.OrganisationNumber.IsNullOrEmpty() || debtor.IsPrivatePerson().GetValueOrDefault();
            this.BankAccountNumber = debtor.Properties.TryGet("Debtor.SpareBank1.Factoring.BankAccountNumber");
            // Stays null when there is no address. A country name that cannot be looked up also
            // gives null, and codes not of length 2 are dropped by the setter.
            this.CountryCode =
                debtor.Address?.CountryCode.GetValueOrDefault(
                    debtor.Address.Country.IsNotNullOrEmpty() ? CountryCodes.TryGetCountryCode(debtor.Address.Country) : DefaultCountryCode);
            // Must run after CountryCode is set. Norway maps to "NOK" as the language code, and
            // unknown countries give "", which the setter stores as "".
            this.LanguageCode = this.CountryCode?.Trim()?.ToUpperInvariant() switch
            {
                DefaultCountryCode => "NOK",
                "DE" => "TYS",
                "ES" => "SPA",
                "IT" => "ITA",
                "FR" => "FRA",
                _ => ""
            };
            this.CurrencyCode = debtor.Properties.TryGet("Debtor.DefaultCurrencyCode");
            this.Email = debtor.Email;
            // Written empty so all 18 columns are present in the line.
            this.AlphaSearchField = "";
        }

        /// <summary>
        /// Gets or sets the client number.
        /// </summary>
        public string ClientNumber
        {
            get => this[0];
            set => this[0] = value;
        }
        
        /// <summary>
        /// Gets or sets the debtor number.
        /// </summary>
        public string DebtorNumber
        {
            get => this[1];
            set => this[1] = value;
        }

        /// <summary>First customer name/company name, if needed. Row 2 of postal address</summary>
        public string Name
        {
            get => this[2];
            set => this[2] = value;
        }

        /// <summary>Customer street address 1. Row 3 of postal address</summary>
        public string Address1
        {
            get => this[3];
            set => this[3] = value;
        }

        /// <summary>Customer street address 2. Row 4 of postal address</summary>
        public string Address2
        {
            get => this[4];
            set => this[4] = value;
        }

        /// <summary>Customer street address 3. Row 5 of postal address</summary>
        public string Address3
        {
            get => this[5];
            set => this[5] = value;
        }

        /// <summary>Zip code. Last row of postal address</summary>
        public string ZipCode 
        {
            get => this[6];
            set => this[6] = value;
        }

        /// <summary>Zip code area. Last row of postal address</summary>
        public string City
        {
            get => this[7];
            set => this[7] = value;
        }

        /// <summary>Contact phone number</summary>
        public string Phone
        {
            get => this[8];
            set => this[8] = value;
        }

        /// <summary>Customer fax number</summary>
        public string Fax
        {
            get => this[9];
            set => this[9] = value;
        }

        /// <summary>
        /// Customer organisation number.
        /// If no organization number is present, above field should not be present, and <see cref="IsPrivatePerson"/> must be true
        /// </summary>
        public string OrganisationNumber
        {
            get => this[10];
            set => this[10] = value;
        }

        /// <summary>Type=P (Private)</summary>
        public bool IsPrivatePerson
        {
            get => this[11].EqualText("P");
            set => this[11] = value ? "P" : "F";
        }

        /// <summary>Bank account number of debtor. Bank account number format is dependent on Country code. 30 characters max.</summary>
        public string BankAccountNumber
        {
            get => this[12];
            // Values longer than 30 characters are cut to 30.
            set => this[12] = value!.IfNoLongerThan(30);
        }

        /// <summary>ISO 3166-1 alpha 2 country code</summary>
        public string? CountryCode
        {
            get => this[13]?.ToUpperInvariant().IfLengthEquals(2);
            set => this[13] = value?.ToUpperInvariant().IfLengthEquals(2);
        }

        /// <summary>ISO 639-2 (Table L. limited to Nordic language codes)</summary>
        public string LanguageCode
        {
            // A missing value or one that is not 3 letters reads back as "NOK".
            get => this[14]?.ToUpperInvariant().IfLengthEquals(3, false) ?? "NOK";
            // ReSharper disable once StringLiteralTypo
            set => this[14] = value?.ToUpperInvariant().IfNotNullOrWhiteSpace()?.IfLengthEquals(3) ?? "";
        }

        /// <summary>Invoice currency. NOK is default.</summary>
        public string? CurrencyCode
        {
            get => this[15]?.ToUpperInvariant().IfLengthEquals(3);
            set => this[15] = value?.ToUpperInvariant().IfLengthEquals(3);
        }

        /// <summary>
        /// Customer email address. Required for sending invoice as email and/ or sms (if allowed). Max 50 characters
        /// </summary>
        public string Email
        {
            get => this[16];
            set => this[16] = value;
        }

        /// <summary>Customer description. Max 10 characters</summary>
        public string? AlphaSearchField
        {
            get => this[17];
            // Keeps at most 10 characters, trimmed of whitespace.
            set => this[17] = value?.SubstringTrimWhiteSpace(0, 10);
        }
    }
}
