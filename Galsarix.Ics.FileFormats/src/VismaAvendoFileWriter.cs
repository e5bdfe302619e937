/*
 * Reuses VismaBusinessFileWriter unchanged except for CreateFile, which builds a VismaAvendoFile
 * from the base writer's client number, resolvers and currency rates, passing itself as settings.
 */
using System.Collections.Generic;

using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.VismaBusiness;

namespace Galsarix.Ics.FileFormats
{
	public class VismaAvendoFileWriter : VismaBusinessFileWriter
    {
        public VismaAvendoFileWriter(ICurrencyRateProvider currencyRates) : base(currencyRates)
        {
        }

        protected override VismaBusinessFile CreateFile(IEnumerable<ILedgerTransaction> ledgerTransactions, IEnumerable<IDebtor> debtors) =>
            new VismaAvendoFile(ClientNumber, ledgerTransactions, debtors, this, CurrencyResolver, CurrencyRates, CountryCodeResolver);
    }
}
