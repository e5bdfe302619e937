/*
 * Returns an Invoice given an input Invoice, a data reader, a Debtor and a Range.
 */
using Galsarix.Ics.ServiceContracts;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public interface IGetInvoiceExtender
    {
        Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range);
    }
}
