/*
 * Reads a product sales sheet from an Excel workbook with Infragistics and folds the usable rows
 * of the first worksheet into one invoice voucher dated today. Column positions come from
 * properties or, when HasHeaders is true, from the row at HeaderRowIndex, and the Number, Quantity
 * and TotalAmount columns must be known before any row is read. Each row becomes an InvoiceLine
 * whose missing net amount, discount percentage, undiscounted unit price and cost price are
 * derived from the other columns. The voucher totals are the sums of the lines, and the debtor is
 * a fixed product-sales customer.
 */
using Infragistics.Documents.Excel;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class GenericExcelProductSalesFileReader : InfragisticsGenericExcelFileReaderBase, IInvoiceFileReader
    {
        public GenericExcelProductSalesFileReader(AddressExtractor addressExtractor)
            : base(addressExtractor) { }

        public string SkipRowsStartingWith { get; set; }

        public string Text { get; set; }

        public string Number { get; set; }

        public int? NumberColumn { get; set; }

        public int? NameColumn { get; set; }

        public int? QuantityColumn { get; set; }

        public int? TotalAmountColumn { get; set; }

        public int? TotalNetAmountColumn { get; set; }

        public int? TotalVatAmountColumn { get; set; }

        public int? TotalDiscountColumn { get; set; }

        public int? TotalContributionMarginColumn { get; set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Only the first worksheet is read; statements holds its rows, indexed from zero.
            var statements = Workbook.Load(stream).Worksheets[0].Rows;

            if (HasHeaders == true)
            {
                // The header row comes from HeaderRowIndex, not from the row before StartRowIndex,
                // so the two are configured separately.
                ReadHeaders(statements[HeaderRowIndex].Cells);
            }

            // Required
            if (!NumberColumn.HasValue)
            {
                // This runs after header detection and is one of three required columns; the name,
                // VAT, net, discount and margin columns are not checked here.
                throw new Exception(
                    string.Format(
                        Translations.CouldNotDetermineColumn,
                        Translations.Number));
            }

            // Required
            if (!QuantityColumn.HasValue)
            {
                throw new Exception(
                    string.Format(
                        Translations.CouldNotDetermineColumn,
                        Translations.Quantity));
            }

            // Required
            if (!TotalAmountColumn.HasValue)
            {
                throw new Exception(
                    string.Format(
                        Translations.CouldNotDetermineColumn,
                        Translations.Amount));
            }

            List<InvoiceLine> invoiceLines = new List<InvoiceLine>();

            // StartRowIndex is the zero-based first data row, and the loop runs to the last row
            // the worksheet reports.
            for (var rowIndex = StartRowIndex; rowIndex < statements.Count(); rowIndex++)
            {
                try
                {
                    var cells = statements[rowIndex].Cells;

                    if (SkipRowsStartingWith != null)
                    {
                        // The prefix test on the first cell ignores case by lowering both sides;
                        // for example, a row starting "Total" is skipped when SkipRowsStartingWith
                        // is "tot".
                        if (cells.GetValue(0).ToLower().StartsWith(SkipRowsStartingWith.ToLower()))
                        {
                            continue;
                        }
                    }

                    // A row is treated as empty if every cell holds a null or blank value.
                    if (cells.All(c => string.IsNullOrWhiteSpace(c.Value?.ToString())))
                    {
                        continue;
                    }

                    var invoiceLine = new InvoiceLine
                    {
                        ProductNumber = cells.GetValue(NumberColumn),
                        Text = cells.GetValue(NameColumn),
                        Quantity = cells.GetDecimal(QuantityColumn),
                        Amount = cells.GetDecimal(TotalAmountColumn),
                        VatAmount = cells.GetDecimal(TotalVatAmountColumn),
                        NetAmount = cells.GetDecimal(TotalNetAmountColumn)
                    };
                    // Net is derived as gross minus VAT when no net value is present; for example,
                    // Amount 125 and VAT 25 give NetAmount 100.
                    if (!invoiceLine.NetAmount.HasValue && invoiceLine.Amount.HasValue && invoiceLine.VatAmount.HasValue)
                    {
                        invoiceLine.NetAmount = invoiceLine.Amount.Value - invoiceLine.VatAmount.Value;
                    }

                    // Discount handling needs both a gross amount and a discount column; the
                    // percentage itself comes from InvoiceLineExtensions.DiscountPercentage.
                    if (invoiceLine.Amount.HasValue && TotalDiscountColumn.HasValue)
                    {
                        var discount = cells.GetDecimal(TotalDiscountColumn.Value);
                        if (discount != 0)
                        {
                            invoiceLine.DiscountPercentage = InvoiceLineExtensions.DiscountPercentage(invoiceLine, discount);
                        }
                        // Rebuilds the undiscounted unit price by dividing the net amount per unit
                        // by the share left after the discount. Example: NetAmount 90, Quantity 3
                        // and 10 percent give 30 / 0.9 = 33.33; with no percentage the result is
                        // just 30. Zero quantity and a 100 percent discount are excluded because
                        // each would divide by zero.
                        if (!invoiceLine.NetUnitPrice.HasValue && invoiceLine.NetAmount.HasValue && invoiceLine.Quantity.HasValue && invoiceLine.Quantity.Value != 0 && invoiceLine.DiscountPercentage != 100)
                        {
                            var discountedUnitPrice = invoiceLine.NetAmount.Value / invoiceLine.Quantity.Value;
                            invoiceLine.NetUnitPrice = discountedUnitPrice / (1 - invoiceLine.DiscountPercentage.GetValueOrDefault() / 100);
                        }
                    }

                    // Cost is net minus the contribution margin, divided by quantity; for example,
                    // net 300, margin 120 and quantity 3 give 60.
                    if (TotalContributionMarginColumn.HasValue && invoiceLine.NetAmount.HasValue && invoiceLine.Quantity.HasValue && invoiceLine.Quantity.Value != 0)
                    {
                        invoiceLine.TotalCostPrice = (invoiceLine.NetAmount.Value - cells.GetDecimal(TotalContributionMarginColumn.Value)) / invoiceLine.Quantity.Value;
                    }

                    invoiceLines.Add(invoiceLine);
                }
                catch (Exception exception)
                {
                    // The error reports the zero-based rowIndex and ends the whole read.
                    throw new Exception("Failed to read at row index " + rowIndex, exception);
                }
            }

            // One voucher covers the whole sheet, and its totals sum the lines with missing values
            // counted as zero.
            return new[]
            {
                new Voucher
                {
                    // When Number has no value, the voucher number falls back to today's date
                    // written as yyyyMMdd.
                    NumberFormatted = Number.GetValueOrDefault(DateTime.Today.ToString("yyyyMMdd")),
                    Date = DateTime.Today,
                    Text = Text,
                    Lines = invoiceLines.ToArray(),
                    VoucherType = VoucherType.Invoice,
                    Amount = invoiceLines.Sum(l => l.Amount.GetValueOrDefault()),
                    NetAmount = invoiceLines.Sum(l => l.NetAmount.GetValueOrDefault()),
                    VatAmount = invoiceLines.Sum(l => l.VatAmount.GetValueOrDefault()),
                    Debtor = new Debtor
                    {
                        Name = Translations.ProductSales,
                        Number = "9999999",
                        Address = new Address()
                    }
                }
            };
        }

        /// <summary>
        /// Only null columns are looked up, so configured indexes win; the lookups for number, name
        /// and quantity pass true as the second argument, and the rest pass false.
        /// </summary>
        private void ReadHeaders(IEnumerable<WorksheetCell> row)
        {
            if (!NumberColumn.HasValue)
            {
                NumberColumn = GetColumnIndex(row, true, "Nummer", "Produktnu", "Product Nu", "Product No");
            }
            if (!NameColumn.HasValue)
            {
                NameColumn = GetColumnIndex(row, true, "Produktna", "Navn", "Product Na");
            }
            if (!QuantityColumn.HasValue)
            {
                QuantityColumn = GetColumnIndex(row, true, "Antall", "Quantity");
            }
            if (!TotalAmountColumn.HasValue)
            {
                TotalAmountColumn = GetColumnIndex(row, false, "Salg", "Beløp", "Amount");
            }
            if (!TotalVatAmountColumn.HasValue)
            {
                TotalVatAmountColumn = GetColumnIndex(row, false, "Mva", "VAT");
            }
            if (!TotalDiscountColumn.HasValue)
            {
                TotalDiscountColumn = GetColumnIndex(row, false, "Rabatt", "Discount");
            }
            if (!TotalContributionMarginColumn.HasValue)
            {
                TotalContributionMarginColumn = GetColumnIndex(row, false, "DB", "Dekningsbidrag");
            }
        }
    }
}
