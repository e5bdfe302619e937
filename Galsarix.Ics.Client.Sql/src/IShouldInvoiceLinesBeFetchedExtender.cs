using Galsarix.Ics.ServiceContracts;
using System.Collections.Generic;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Decides once per batch of vouchers whether invoice lines are fetched at all.
    /// </summary>
    public interface IShouldInvoiceLinesBeFetchedExtender
    {
        /// <summary>
        /// Allows to specify whether invoice lines should be exported.
        /// </summary>
        /// <param name="vouchers">Vouchers that are being exported.</param>
        /// <returns>True - to fetch invoice lines, false - to skip fetching invoice lines.</returns>
        bool ShouldInvoiceLinesBeFetched(IReadOnlyCollection<Invoice> vouchers);
    }
}
