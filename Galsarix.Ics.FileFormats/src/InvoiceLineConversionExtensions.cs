using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class InvoiceLineConversionExtensions
    {
        /// <summary>
        /// The line's VAT percentage; when not given, worked out from its VAT and net amounts
        /// (25 VAT on 100 net gives 25), and 0 without a net amount.
        /// </summary>
        public static decimal GetVatPercentage(this IInvoiceLine line) =>
            line.VatPercentage ?? line.VatAmount.GetVatPercentage(line.NetAmount.GetValueOrDefault());

        /// <summary>
        /// Returns the same instance when it already is an InvoiceLine; otherwise a copy.
        /// </summary>
        public static InvoiceLine AsInvoiceLine(this IInvoiceLine line) => line == null ? null : line as InvoiceLine ?? line.AsInvoiceLineClone();

        public static InvoiceLine AsInvoiceLineClone(this IInvoiceLine line)
        {
            if (line == null)
                return null;

            return new InvoiceLine
            {
                SourceEntryId = line.SourceEntryId,
                DefaultUnitPrice = line.DefaultUnitPrice,
                NetUnitPrice = line.NetUnitPrice,
                DiscountPercentage = line.DiscountPercentage,
                NetAmount = line.NetAmount,
                VatAmount = line.VatAmount,
                VatPercentage = line.VatPercentage,
                Amount = line.Amount,
                TotalCostPrice = line.TotalCostPrice,
                Text = line.Text,
                ProductNumber = line.ProductNumber,
                ProductCategoryNumber = line.ProductCategoryNumber,
                ProductCategoryName = line.ProductCategoryName,
                SupplierProductNumber = line.SupplierProductNumber,
                UnitCode = line.UnitCode,
                Quantity = line.Quantity,
                Date = line.Date,
                EndDate = line.EndDate,
                SalesAccount = line.SalesAccount,
                SalesAccountName = line.SalesAccountName,
                TaxCode = line.TaxCode,
                InvoiceLineType = line.InvoiceLineType,
                ProjectCode = line.ProjectCode,
                Project = line.Project,
                DepartmentCode = line.DepartmentCode,
                Department = line.Department,
                Properties = line.Properties?.ToImmutableDictionary() ?? ImmutableDictionary<string, string>.Empty
            };
        }

        /// <summary>
        /// Whether the total has a net, VAT or rounding amount that is not zero.
        /// </summary>
        public static bool HasAmounts(this ITotalLine total) =>
            total.NetAmount.GetValueOrDefault() != 0 || total.VatAmount.GetValueOrDefault() != 0 || total.Rounding.GetValueOrDefault() != 0;

        public static TotalLine[] AsTotalLines(this IEnumerable<ITotalLine> totals) => totals?.Select(t => t as TotalLine ?? new TotalLine(t)).ToArray();
    }
}
