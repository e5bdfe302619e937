/*
 * Ties a VAT class, rate and tax code to sales, VAT and accrual account numbers; VatRate is
 * nullable.
 */
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public interface IVatAccountMapping
    {
        string AccountName { get; }
        decimal? VatRate { get; }
        string SalesAccountNumber { get; }
        string VatAccountNumber { get; }
        string AccrualAccountNumber { get; }
        VatClass VatClass { get; }
        string TaxCode { get; }
    }
}
