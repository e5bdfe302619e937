/*
 * Specializes VismaBusinessFile by forwarding its arguments to the base, adding a new
 * VismaAvendoTaxCode as the tax code provider and fixed null or false values for the remaining
 * parameters.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaAvendoFile : VismaBusinessFile
    {
        /// <summary>
        /// The base receives the country code resolver before the rate provider, which is the
        /// reverse of this constructor's own parameter order.
        /// </summary>
        public VismaAvendoFile(string clientNumber, IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors, IVismaBusinessFileSettings settings, IVismaBusinessCurrencyResolver currencyResolver, ICurrencyRateProvider currencyRates, IVismaBusinessCountryCodeResolver countryCodeResolver)
            : base(clientNumber, transactions, debtors, settings, new VismaAvendoTaxCode(), currencyResolver, countryCodeResolver, currencyRates, null, null, false, false, null)
        {
        }
    }
}
