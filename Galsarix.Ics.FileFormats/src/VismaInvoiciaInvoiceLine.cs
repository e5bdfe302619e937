/*
 * Exposes one L1 row of the semicolon-separated invoice file as an invoice line by reading fixed
 * column positions through the CsvLine indexer. Monetary columns hold whole hundredths and are
 * divided by 100. Quantity is parsed with invariant culture, the text comes from column 6, and the
 * remaining members return null or a fixed value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class VismaInvoiciaInvoiceLine : CsvLine, IInvoiceLine
    {
        public VismaInvoiciaInvoiceLine(int number, string line)
            : base(number, line, ";")
        { }

        /// <summary>
        /// Column 2 names the invoice the row belongs to. The reader still attaches rows by file
        /// order, not by this value.
        /// </summary>
        public string InvoiceNumber => this[2];

        public decimal? DefaultUnitPrice => null;
        decimal? IInvoiceLine.NetUnitPrice => null;
        decimal? IInvoiceLine.DiscountPercentage => null;
        decimal? IInvoiceLine.TotalCostPrice => null;
        string IInvoiceLine.Project => null;
        public string DepartmentCode => null;
        public string Department => null;
        public IReadOnlyDictionary<string, string> Properties => null;
        string IInvoiceLine.ProjectCode => null;

        public decimal? NetAmount
        {
            get
            {
                var str = this[12];
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }
                // Column 12 is in hundredths, so "12500" gives 125.00. An empty column gives null
                // rather than zero.
                return str.ToDecimal() / 100m;
            }
        }

        public decimal? VatAmount
        {
            get
            {
                var str = this[13];
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }
                // Same scaling as NetAmount, applied to column 13.
                return str.ToDecimal() / 100m;
            }
        }

        decimal? IInvoiceLine.VatPercentage => null;

        public decimal? Amount
        {
            get
            {
                var str = this[10];
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }
                // Column 10 is scaled by 100 the same way.
                return str.ToDecimal() / 100m;
            }
        }

        public decimal? UnitPrice
        {
            get
            {
                var str = this[11];
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }
                // Column 11 holds the unit price in hundredths.
                return str.ToDecimal() / 100m;
            }
        }

        public string ProductNumber => null;
        string IInvoiceLine.ProductCategoryNumber => null;
        string IInvoiceLine.ProductCategoryName => null;
        public string SupplierProductNumber => null;
        public string UnitCode => null;

        public decimal? Quantity
        {
            get
            {
                var str = this[7];
                if (string.IsNullOrEmpty(str))
                {
                    return null;
                }
                // Unlike the money columns, quantity is not scaled, so "2.5" stays 2.5.
                return str.ToDecimal(CultureInfo.InvariantCulture);
            }
        }

        string IInvoiceLine.Text => this[6];

        public DateTime? Date => null;
        public DateTime? EndDate => null;
        public string SalesAccount => null;
        string IInvoiceLine.SalesAccountName => null;
        /// <summary>
        /// Every row is reported as a Text line, whatever its content.
        /// </summary>
        public InvoiceLineType InvoiceLineType => InvoiceLineType.Text;
        string IInvoiceLine.SourceEntryId => null;
        string IInvoiceLine.TaxCode => null;
    }
}
