/*
 * Describes one invoice line; its prices, amounts, percentages and quantity are nullable, so a
 * missing value stays distinct from zero, and Date and EndDate are optional as well.
 */
using System.Collections.Generic;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public interface IInvoiceLine
    {
        /// <summary>
        /// SourceEntryId is a string whose format this interface leaves open.
        /// </summary>
        string SourceEntryId { get; }
        decimal? DefaultUnitPrice { get; }
        decimal? NetUnitPrice { get; }
        decimal? DiscountPercentage { get; }
        decimal? NetAmount { get; }
        decimal? VatAmount { get; }
        decimal? VatPercentage { get; }
        decimal? Amount { get; }
        decimal? TotalCostPrice { get; }
        string Text { get; }
        string ProductNumber { get; }
        string ProductCategoryNumber { get; }
        string ProductCategoryName { get; }
        string SupplierProductNumber { get; }
        string UnitCode { get; }
        decimal? Quantity { get; }
        System.DateTime? Date { get; }
        System.DateTime? EndDate { get; }
        string TaxCode { get; }
        string SalesAccount { get; }
        string SalesAccountName { get; }
        InvoiceLineType InvoiceLineType { get; }
        /// <summary>
        /// ProjectCode and DepartmentCode pair with the name-valued Project and Department members
        /// below them.
        /// </summary>
        string ProjectCode { get; }
        string Project { get; } // Name
        string DepartmentCode { get; }
        string Department { get; } // Name
        IReadOnlyDictionary<string, string> Properties { get; }
    }
}
