/*
 * Declares hooks that derive an invoice-lines command from an original command and an invoice
 * batch, and give a nullable per-voucher flag.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System.Data;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.ServiceContracts;

    public interface IFetchInvoiceLinesCommandExtender
    {
        IDbCommand GetFetchInvoiceLinesCommand(IDbCommand original, Invoice[] invoiceBulk);

        bool? GetLinesForVoucher(IVoucher voucher);
    }
}
