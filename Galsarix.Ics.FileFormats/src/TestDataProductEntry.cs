/*
 * Describes one product that test data can draw on: a product number plus optional unit, category,
 * account, department, project, pricing, VAT, line type and text fields, all settable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Serializable]
    public class TestDataProductEntry
    {
        private string? _productNumber;

        [Required]
        public string ProductNumber
        {
            // Falls back to "1" when no value has been set or null was assigned, so reads never
            // return null.
            [return: NotNull]
            get => _productNumber ?? "1";
            set => _productNumber = value;
        }

        public string? ProductUnit { get; set; }
        public string? ProductCategoryNumber { get; set; }
        public string? ProductCategoryName { get; set; }
        public string? SupplierProductNumber { get; set; }
        public string? SalesAccount { get; set; }
        public string? DepartmentCode { get; set; }
        public string? DepartmentName { get; set; }
        public string? Project { get; set; }
        public string? ProjectCode { get; set; }
        public decimal? NetUnitPrice { get; set; }
        public decimal? CostPrice { get; set; }
        public decimal? DefaultUnitPrice { get; set; }
        public decimal? VatPercentage { get; set; }
        public InvoiceLineType? InvoiceLineType { get; set; }
        public string? PrependText { get; set; }
        public string? OverrideText { get; set; }
        public string? ProductName { get; set; }
    }
}
