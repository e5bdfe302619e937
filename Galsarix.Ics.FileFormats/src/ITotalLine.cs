/*
 * One total line; amounts, dates and VatClass are nullable, so a total may omit a VAT class while
 * still carrying a TaxCode string.
 */
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public interface ITotalLine
    {
        decimal? NetAmount { get; }
        decimal? VatAmount { get; }
        decimal? Rounding { get; }
        string GeneralLedgerAccount { get; }
        string GeneralLedgerAccountName { get; }
        string ProjectCode { get; }
        string DepartmentCode { get; }
        System.DateTime? FromDate { get; }
        System.DateTime? ToDate { get; }
        VatClass? VatClass { get; }
        string TaxCode { get; }
        
    }
}
