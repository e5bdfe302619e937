/*
 * Contract that maps an invoice line and a data reader to an invoice line.
 */
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public interface IGetInvoiceLineExtender
    {
        InvoiceLine GetInvoiceLine(InvoiceLine invoice, IDataReader reader);
    }
}
