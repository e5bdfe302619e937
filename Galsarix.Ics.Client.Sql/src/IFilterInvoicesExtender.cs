/*
 * Filters an invoice sequence, given the connection, transaction, a Range and an open-only export
 * flag, returning an invoice sequence.
 */
using Galsarix.Ics.ServiceContracts;
using System.Collections.Generic;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public interface IFilterInvoicesExtender
    {
        IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly);
    }
}
