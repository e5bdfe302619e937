/*
 * Plain settable data holder implementing IGeneralLedgerAccount, carrying an account's id, number,
 * name, tax code and its name, and currency as strings.
 */
using System.Collections.Concurrent;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public class GeneralLedgerAccount : IGeneralLedgerAccount
    {
        public string Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string TaxCode { get; set; }
        public string TaxCodeName { get; set; }
        public string Currency { get; set; }
    }
}
