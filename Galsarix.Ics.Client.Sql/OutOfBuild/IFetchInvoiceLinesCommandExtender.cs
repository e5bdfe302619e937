/*
 * Contract that takes a command and a batch of invoices and returns a command.
 */
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public interface IFetchInvoiceLinesCommandExtender
    {
        IDbCommand GetFetchInvoiceLinesCommand(IDbCommand original, Invoice[] invoiceBulk);
    }
}
