/*
 * Wraps a column-keyed record tagged "Actor" and exposes it as an IDebtor. The read path starts
 * from an existing record plus settings and resolvers. The export path builds a fresh record from
 * a debtor and writes each column through the property setters. Getters translate stored text
 * back: country and currency pass through their resolvers, zero-only zip codes and a "0" business
 * number become null, and the address is built once and cached in _address.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Linq;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    /// <summary>
    ///     This record class represents an account record in the Visma Business file format.
    /// </summary>
    public class VismaBusinessAccountRecord : VismaBusinessFileRecord, IDebtor
    {
        private readonly IVismaBusinessCountryCodeResolver _countryCodeResolver;

        private readonly IVismaBusinessCurrencyResolver _currencyResolver;
        /// <summary>
        /// May be null, because the first constructor stores it unchecked and the second never sets
        /// it, so Number reads it through ?. with a false default.
        /// </summary>
        private readonly IVismaBusinessFileSettings _settings;
        /// <summary>
        /// Filled on the first read of Address or by its setter. Once it is set, later writes to
        /// the address columns through the indexer no longer change what Address returns.
        /// </summary>
        private IAddress _address;

        /// <summary>
        /// Passes "Actor" and the source record to the base. Both resolvers are required, but
        /// settings may be null.
        /// </summary>
        public VismaBusinessAccountRecord(VismaBusinessFileRecord record, IVismaBusinessFileSettings settings, IVismaBusinessCurrencyResolver currencyResolver, IVismaBusinessCountryCodeResolver countryCodeResolver)
            : base("Actor", record)
        {
            _settings = settings;
            _currencyResolver = currencyResolver ?? throw new ArgumentNullException(nameof(currencyResolver));
            _countryCodeResolver = countryCodeResolver ?? throw new ArgumentNullException(nameof(countryCodeResolver));
        }

        /// <summary>
        /// Builds a new actor record from a debtor for export. No settings are kept, so reading
        /// Number on this instance treats a debtor number of zero as null.
        /// </summary>
        public VismaBusinessAccountRecord(IDebtor debtor, string currency, int paymentTerms, IVismaBusinessCurrencyResolver currencyResolver, IVismaBusinessCountryCodeResolver countryCodeResolver)
            : base("Actor")
        {
            if (debtor == null)
            {
                throw new ArgumentNullException(nameof(debtor));
            }

            _currencyResolver = currencyResolver ?? throw new ArgumentNullException(nameof(currencyResolver));
            _countryCodeResolver = countryCodeResolver ?? throw new ArgumentNullException(nameof(countryCodeResolver));

            // Each assignment writes its column through the setter. debtor.Address must not be
            // null, because the Address setter reads its members straight away.
            Number = debtor.Number;
            Name = debtor.Name;
            Address = debtor.Address;
            Phone = debtor.Phone;
            PrivatePhone = debtor.PrivatePhone;
            CellPhone = debtor.CellPhone;
            Currency = currency;
            PaymentTerms = paymentTerms;
            Email = debtor.Email;
            OrganisationNumber = debtor.OrganisationNumber;
        }

        public override string[] GetColumns()
        {
            string[] required = new[] { "=CustNo", "Nm", "Ad1", "Ad2", "PNo", "PArea", "Ctry", "Phone", "PrivPh", "MobPh", "CpmtTrm", "Cur", "Inf", "BsNo" };

            // Union keeps the required columns first, in this order, and then appends any other
            // keys, such as MailAd when it is present. The case-insensitive Distinct then drops a
            // key that differs from an earlier one only by case, for example "nm" after "Nm".
            return required.Union(Keys).Distinct(StringComparer.InvariantCultureIgnoreCase).ToArray();
        }

        /// <summary>
        ///     Use either CustNo or =CustNo. CustNo is read-only.
        /// </summary>
        public string Number
        {
            get
            {
                // =CustNo takes precedence when present, and CustNo is read only as the fallback.
                // The setter always writes =CustNo.
                if (ContainsKey("=CustNo"))
                {
                    return GetAccountNumber("=CustNo", _settings?.DoNotTreatDebtorZeroAsNull ?? false);
                }

                return GetAccountNumber("CustNo", _settings?.DoNotTreatDebtorZeroAsNull ?? false);
            }
            set => this["=CustNo"] = value;
        }

        public string Name
        {
            get => this["Nm"];
            set => this["Nm"] = value;
        }

        string IDebtor.Title => null;

        string IDebtor.FirstName => null;

        string IDebtor.LastName => null;

        public IAddress Address
        {
            get
            {
                if (_address == null)
                {
                    var zipCode = this["PNo"];

                    // Trimming leading zeros turns "0000" or an empty value into an empty string,
                    // so such zip codes read as null, while "0150" is kept as is.
                    if (string.IsNullOrEmpty((zipCode ?? "").TrimStart('0')))
                    {
                        zipCode = null;
                    }

                    // Address2 combines Ad2, Ad3 and Ad4 through Append, and the stored country
                    // text is mapped through the resolver.
                    _address = new Address
                    {
                        Address1 = this["Ad1"],
                        Address2 = this["Ad2"].Append(this["Ad3"]).Append(this["Ad4"]),
                        City = this["PArea"],
                        CountryCode = _countryCodeResolver.Get(this["Ctry"]),
                        ZipCode = zipCode
                    };
                }

                return _address;
            }
            set
            {
                // The given object itself is cached, so a later read returns it unchanged, with
                // its original country code, instead of rebuilding it from the columns.
                _address = value;
                this["Ad1"] = _address.Address1;
                this["Ad2"] = _address.Address2;
                this["PArea"] = _address.City;
                // The GB check runs on the resolver's output, not on the raw input, so any input
                // that resolves to GB is stored as UK.
                string countryCode = _countryCodeResolver.Get(_address.CountryCode);
                if (countryCode.EqualText("GB"))
                {
                    countryCode = "UK"; //Special case for Visma Proff, UK is not correct 
                }

                this["Ctry"] = countryCode;
                this["PNo"] = _address.ZipCode;
            }
        }

        public string Phone
        {
            get => this["Phone"];
            set => this["Phone"] = value;
        }

        public string PrivatePhone
        {
            get => this["PrivPh"];
            set => this["PrivPh"] = value;
        }

        public string CellPhone
        {
            get => this["MobPh"];
            set => this["MobPh"] = value;
        }

        public string Email
        {
            get => this["MailAd"];
            set => this["MailAd"] = value;
        }

        public string Currency
        {
            // The value is stored raw and only mapped through the currency resolver on read, so a
            // read may differ from what was set.
            get => _currencyResolver.Get(this["Cur"]);
            set => this["Cur"] = value;
        }

        public int? PaymentTerms
        {
            get => GetInt32Nullable("CpmtTrm");
            set => Set("CpmtTrm", value);
        }

        public string OrganisationNumber
        {
            // A stored "0" reads as null, and any other value is returned as stored.
            get => this["BsNo"].IsNullOrDefault("0", StringComparison.Ordinal) ? null : this["BsNo"];
            set => this["BsNo"] = value;
        }

        /// <summary>
        /// These IDebtor members have no column in this record and always return null.
        /// </summary>
        public string CustomerGroup => null;

        public bool? NoMonitoring => null;

        public string DebtorReference => null;

        public string PersonNumber => null;

        System.Collections.Generic.IReadOnlyDictionary<string, string> IDebtor.Properties => null;
    }
}
