/*
 * Returns an InvoiceLine given an input InvoiceLine and a data reader.
 */
using Galsarix.Ics.ServiceContracts;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public interface IGetInvoiceLineExtender
    {
        InvoiceLine GetInvoiceLine(InvoiceLine invoiceLine, IDataReader reader);
    }
}
