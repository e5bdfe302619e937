/*
 * Contract that takes an invoice, the current reader row, a debtor and a range, and returns an
 * invoice.
 */
using System;
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public interface IGetInvoiceExtender
    {
        Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range);
    }
}
