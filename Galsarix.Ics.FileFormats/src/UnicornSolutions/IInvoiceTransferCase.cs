/*
 * Exposes a settable list of cases over invoice transactions.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    public interface IInvoiceTransferCase
    {
        List<Case<InvoiceTransaction>> Cases { get; set; }
    }
}
