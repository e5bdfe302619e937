/*
 * Contract that takes a sequence of invoices plus connection, transaction, range and open-only
 * flag, and returns a sequence of invoices.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public interface IFilterInvoicesExtender
    {
        IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly);
    }
}
