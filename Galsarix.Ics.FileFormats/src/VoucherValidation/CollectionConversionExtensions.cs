using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public static class CollectionConversionExtensions
    {
        /// <summary>
        /// Each line as an InvoiceLine (the same instance where it already is one); null stays null.
        /// </summary>
        public static InvoiceLine[] AsInvoiceLines(this IEnumerable<IInvoiceLine> lines) => lines?.Select(l => l.AsInvoiceLine()).ToArray();

        /// <summary>
        /// Each transaction as a LedgerTransaction (the same instance where it already is one); null
        /// stays null.
        /// </summary>
        public static LedgerTransaction[] AsLedgerTransactions(this IEnumerable<ILedgerTransaction> transactions) => transactions?.Select(t => t.AsLedgerTransaction()).ToArray();
    }
}
