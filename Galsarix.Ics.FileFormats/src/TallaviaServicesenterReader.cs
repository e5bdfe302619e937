/*
 * Builds monthly invoices per customer from a spreadsheet of transactions. The second sheet maps
 * reference prefixes to a customer number, name and department. Each row of the first sheet, from
 * index 4, is matched by its reference to the longest fitting prefix and dated to the last day of
 * its month. Row errors are collected and thrown together before any invoice is yielded.
 * Transactions are then grouped by customer and month into one voucher each, with lines grouped by
 * reference and then by product and car number. Invoice numbers count up per month in a counter
 * held by the instance, so repeated Read calls continue the sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Excel)]
    public class TallaviaServicesenterReader : IInvoiceFileReader
    {
        /// <summary>
        /// Maps each month-end date to the next invoice sequence number for that month. It lives as
        /// long as the reader instance, not a single Read call.
        /// </summary>
        private readonly Dictionary<DateTime, int> _invoiceNumberCounters = new Dictionary<DateTime, int>();

        private class TransactionInfo
        {
            public PrefixMapping CustomerInfo { get; set; }
            public DateTime MonthEndDate { get; set; }
            public string Reference { get; set; }
            public string Product { get; set; }
            public decimal Quantity { get; set; }
            public string CarNumber { get; set; }
            public decimal NetAmount { get; set; }
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var wb = Workbook.Load(stream);
            var mappings = ReadMappings(wb).ToCollection();

            var sheet1 = wb.Worksheets[0];

            var transactions = new List<TransactionInfo>();
            var readExceptions = new List<Exception>();

            var index = 4;
            var r = sheet1.Rows[index];
            // The first row with an empty column 1 ends the transaction list.
            while (!string.IsNullOrEmpty(r.Cells.GetValue(1)))
            {
                try
                {
                    var cells = r.Cells;
                    var date = cells.GetDate(0);
                    // A date of 14 Feb 2024 becomes 1 Feb, then 1 Mar, then 29 Feb 2024, which
                    // also handles leap years and 31-day months.
                    var monthEnd = new DateTime(date.Year, date.Month, 1).AddMonths(1).AddDays(-1);
                    var reference = cells.GetValue(4);
                    var product = cells.GetValue(6);
                    // Washing products are collapsed under "Vask" so they add up into one line per
                    // reference and car.
                    if (product.StartsWith("Vask ") || product.StartsWith("Selvvask") || product.StartsWith("Nøglekøb"))
                    {
                        product = "Vask";
                    }
                    var quantity = cells.GetDecimal(7);
                    var carNumber = cells.GetValue(8);
                    // A car number is kept only when the reference contains "nybil", "ny bil" or
                    // "brukt" in any case, and the number is not treated as empty or "0".
                    if (carNumber.IsNullOrDefault("0", StringComparison.Ordinal) || (!(reference.ToLowerInvariant().Contains("nybil") || reference.ToLowerInvariant().Contains("ny bil") || reference.ToLowerInvariant().Contains("brukt"))))
                    { carNumber = null; }
                    var netAmount = cells.GetDecimal(11);
                    // Rows with a zero net amount are skipped entirely, so they need no matching
                    // prefix.
                    if (netAmount != decimal.Zero)
                    {
                        // Longer prefixes are tried first, so a reference "ABC 1 x" picks prefix
                        // "ABC 1" over "ABC". Double spaces are replaced on both sides before
                        // comparing.
                        var mapping = mappings.OrderByDescending(m => m.Prefix.Length).FirstOrDefault(m => reference.Replace("  ", " ").StartsWith(m.Prefix.Replace("  ", " ")));

                        if (mapping == null) throw new Exception("Failed to find mapping to customer number, name and department for the following reference: " + reference);

                        transactions.Add(new TransactionInfo
                        {
                            MonthEndDate = monthEnd,
                            Reference = reference,
                            Product = product,
                            Quantity = quantity,
                            CarNumber = carNumber,
                            NetAmount = netAmount,
                            CustomerInfo = mapping
                        });
                    }
                }
                catch (Exception e)
                {
                    // index + 1 reports the one-based row number as it appears in the spreadsheet.
                    readExceptions.Add(new Exception("Failed to read at row " + (index + 1), e));
                }
                r = sheet1.Rows[++index];
            }

            // A single bad row aborts the read, and all row failures are reported at once.
            if (readExceptions.Any()) throw new AggregateException(readExceptions);

            // The key includes name and department, so one customer number mapped to two
            // departments gets two invoices per month.
            var invoices = transactions
                .GroupBy(t => new { t.CustomerInfo.CustomerNumber, t.CustomerInfo.Name, t.CustomerInfo.Department, t.MonthEndDate });

            foreach (var inv in invoices)
            {
                var lines = new List<InvoiceLine>();

                if (!string.IsNullOrWhiteSpace(inv.Key.Department))
                {
                    // Department and reference headings are text-only lines with quantity 0.
                    lines.Add(new InvoiceLine { Text = "Avdeling " + inv.Key.Department, Quantity = 0 });
                }

                var byReference = inv.GroupBy(t => t.Reference);

                foreach (var reference in byReference)
                {
                    lines.Add(new InvoiceLine { Text = Environment.NewLine + reference.Key, Quantity = 0 });

                    // Net amounts and quantities are summed per product and car number within each
                    // reference. Text becomes e.g. "Bilnr. AB12345, Vask", or just the product
                    // when there is no car number.
                    lines.AddRange(reference.GroupBy(t => new { t.Product, t.CarNumber }).Select(g => new InvoiceLine
                    {
                        NetAmount = g.Sum(h => h.NetAmount),
                        Quantity = g.Sum(h => h.Quantity),
                        ProductNumber = g.Key.Product,
                        Text = (!string.IsNullOrEmpty(g.Key.CarNumber) ? "Bilnr. " + g.Key.CarNumber + ", " : null) + g.Key.Product
                    }));
                }

                // The first invoice of a month starts at 1.
                if (!_invoiceNumberCounters.ContainsKey(inv.Key.MonthEndDate))
                    _invoiceNumberCounters.Add(inv.Key.MonthEndDate, 1);

                // The number is "yyMM" followed by a three-digit counter that is post-incremented,
                // so the second invoice dated 29 Feb 2024 is "2402002".
                var v = new Voucher
                {
                    NumberFormatted = inv.Key.MonthEndDate.ToString("yyMM") + _invoiceNumberCounters[inv.Key.MonthEndDate]++.ToString("000"),
                    Date = inv.Key.MonthEndDate,
                    Debtor = new Debtor { Number = inv.Key.CustomerNumber, Name = inv.Key.Name },
                    Lines = lines.ToArray(),
                    NetAmount = lines.Sum(l => l.NetAmount)
                };

                yield return v;
            }
        }

        /// <summary>
        /// Reads prefix mappings from the second sheet, starting at row index 1 and stopping at the
        /// first row with an empty column 0.
        /// </summary>
        private static IEnumerable<PrefixMapping> ReadMappings(Workbook wb)
        {
            var sheet2 = wb.Worksheets[1];

            var i = 1;
            var r = sheet2.Rows[i];
            while (!string.IsNullOrEmpty(r.Cells.GetValue(0)))
            {
                yield return new PrefixMapping
                {
                    Prefix = r.GetValue(0),
                    CustomerNumber = r.GetValue(1),
                    Name = r.GetValue(2),
                    Department = r.GetValue(3)
                };

                r = sheet2.Rows[++i];
            }
        }

        private class PrefixMapping
        {
            public string Prefix { get; set; }
            public string CustomerNumber { get; set; }
            public string Name { get; set; }
            public string Department { get; set; }
        }
    }
}
