/*
 * Turns an HTML invoice-journal table into a list of vouchers. The stream is loaded as UTF-8 HTML,
 * and the thead rows set the column layout: the header row, the number of "Totalt" cells in the
 * last row, the number of VAT-free label cells, and whether the two last header cells both name
 * the invoice amount. Each body row whose first cell is a number becomes one Voucher, with one
 * TotalLine per VAT rate, plus a line that absorbs any gap between the invoice amount and the
 * summed lines. Dates are parsed as yyyy-MM-dd and numbers with nb-NO culture.
 */
using HtmlAgilityPack;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Address = Galsarix.Ics.FileFormats.Address;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Report)]
    public class TripletexExcelInvoiceJournalFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var doc = new HtmlDocument();
            doc.Load(stream, Encoding.UTF8);

            var tbodies = doc.DocumentNode.SelectNodes("//tbody");
            if (tbodies.Count != 1)
                throw new Exception("Failed to find single tbody in document");

            var tbody = tbodies[0];

            var ae = new AddressExtractor();

            var r = new List<IVoucher>();
            int vatRates = 0;

            // The header row is the first thead tr that has more than five th cells.
            var headerRow = doc.DocumentNode
                .SelectSingleNode("//thead")
                .ChildNodes
                .Where(n => string.Equals(n.Name, "tr", StringComparison.InvariantCultureIgnoreCase))
                .Select(tr => tr.ChildNodes.Where(n => string.Equals(n.Name, "th", StringComparison.InvariantCultureIgnoreCase)).ToList())
                .FirstOrDefault(tr => tr.Count > 5);
            if (headerRow == null)
                throw new Exception("Failed to find header row");

            // Only the last thead row is searched, and a cell counts only when its whole InnerText
            // is exactly "Totalt".
            var turnoverTotalColumns = doc.DocumentNode
                .SelectSingleNode("//thead")
                .ChildNodes
                .Where(n => string.Equals(n.Name, "tr", StringComparison.InvariantCultureIgnoreCase))
                .Last()
                .ChildNodes
                .Where(n => string.Equals(n.Name, "th", StringComparison.InvariantCultureIgnoreCase))
                .ToArray()
                .Count(c => c.InnerText == "Totalt");

            string[] vatFreeLabels = new[] { "Avgiftsfritt", "Innenfor avg.omr.", "Utenfor avg.omr." };

            // Header cells from every thead row are counted when their text contains any one of
            // the labels, so a cell matching two labels still counts once.
            var vatFreeRates = doc.DocumentNode
                .SelectSingleNode("//thead")
                .ChildNodes
                .Where(n => string.Equals(n.Name, "tr", StringComparison.InvariantCultureIgnoreCase))
                .Sum(row => row.ChildNodes.Where(n => string.Equals(n.Name, "th", StringComparison.InvariantCultureIgnoreCase))
                .Count(t => vatFreeLabels.Any(l => t.InnerText.Contains(l))));
            // When both trailing header cells contain "Fakturabeløp", two extra columns are taken
            // out of the layout arithmetic, and a large amount mismatch is resolved further down
            // instead of throwing.
            int subtractedRightOfAmount = headerRow[headerRow.Count - 2].InnerText.Contains("Fakturabeløp") && headerRow[headerRow.Count - 1].InnerText.Contains("Fakturabeløp") ? 2 : 0;

            foreach (var tr in tbody.SelectNodes(".//tr"))
            {
                var cells = tr.SelectNodes(".//td");
                if (cells.Count > 0)
                {
                    var tdInvoice = cells[0].InnerText;
                    string invoiceNumber = tdInvoice;
                    // Only rows whose first cell is non-empty and passes IsNumber become vouchers;
                    // every other row is skipped silently.
                    if (!string.IsNullOrEmpty(tdInvoice) && tdInvoice.IsNumber())
                    {
                        try
                        {
                            // After HTML decoding, the customer cell is split on commas: the first
                            // part is the debtor name, and the rest is rejoined with newlines for
                            // address extraction.
                            var customerInfo = WebUtility.HtmlDecode(cells[5].InnerText)
                                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            var debtorAddress = ae.Extract(string.Join(Environment.NewLine, customerInfo.Skip(1))).AsAddress();

                            // Integer division applies: with 15 cells, one Totalt column, one
                            // VAT-free column and no trailing columns, (15-6-0-1-1)/2+1 = 3+1 = 4
                            // rates.
                            var vatRatesCount = (cells.Count - 6 - subtractedRightOfAmount - turnoverTotalColumns - vatFreeRates) / 2 + vatFreeRates;
                            // The first row fixes the rate count, and each later row must give the
                            // same count.
                            if (vatRates > 0 && vatRatesCount != vatRates)
                                throw new Exception("Unexpected VAT rates " + vatRates + ", was " + vatRatesCount);
                            vatRates = vatRatesCount;

                            var totalLines = new List<TotalLine>();
                            // In the 15-cell example the loop runs i = 6..9; i = 6 is the VAT-free
                            // net cell and gets no VAT, while i = 7 reads its VAT from cell
                            // 7+(4-1)+1 = 11.
                            for (int i = 6; i < cells.Count - turnoverTotalColumns - vatRates - subtractedRightOfAmount - 1 + vatFreeRates; i++)
                            {
                                decimal? vatAmount = null;
                                if (i >= 6 + vatFreeRates)
                                    vatAmount = ToDecimalNullable(cells[i + (vatRates - vatFreeRates) + (turnoverTotalColumns > 0 ? 1 : 0)].InnerText);

                                totalLines.Add(new TotalLine
                                {
                                    NetAmount = ToDecimalNullable(cells[i].InnerText),
                                    VatAmount = vatAmount,
                                });
                            }

                            // The invoice amount is always the last cell, and an empty cell counts
                            // as 0.
                            decimal amount = ToDecimalNullable(cells[cells.Count - 1].InnerText) ?? 0;

                            var sumOfTotals = totalLines.Sum(t => (t.NetAmount ?? 0) + (t.VatAmount ?? 0));

                            decimal unaccountedAmount = amount - sumOfTotals;

                            // No correction is made when the lines sum to zero. For example,
                            // amount 1250.40 against lines summing to 1250.00 adds a 0.40 rounding
                            // line.
                            if (sumOfTotals != 0 && unaccountedAmount != 0)
                            {
                                if (Math.Abs(unaccountedAmount) < 1)
                                {
                                    totalLines.Add(new TotalLine { Rounding = unaccountedAmount });
                                }
                                else if (subtractedRightOfAmount == 0)
                                {
                                    throw new Exception("Amount " + amount + " does not match totals sum " + sumOfTotals + " for invoice " + invoiceNumber + ", " + vatRates + " VAT rates. TurnoverTotalColumns=" + turnoverTotalColumns + ",VatFreeRates=" + vatFreeRates);
                                }
                                else
                                {
                                    // The net amount comes from the second-to-last cell, or from
                                    // sumOfTotals when that cell is empty. For example, net 800
                                    // against line nets of 1000 adds a -200 line with zero VAT.
                                    var netAmount = ToDecimalNullable(cells[cells.Count - 2].InnerText) ?? sumOfTotals;
                                    var calculatedSubtractedAmount = netAmount - totalLines.Sum(n => n.NetAmount ?? 0);

                                    if (netAmount == 0 || calculatedSubtractedAmount == 0)
                                        throw new Exception("Calculations failed. Net amount: " + netAmount + ", calculated subtracted (e.g. prepaid) amount: " + calculatedSubtractedAmount + ", sum of totals " + sumOfTotals + ", amount " + amount);

                                    totalLines.Add(new TotalLine { NetAmount = calculatedSubtractedAmount, VatAmount = 0 });
                                }
                            }

                            r.Add(new Voucher
                            {
                                NumberFormatted = invoiceNumber,
                                Date = ToDate(cells[1].InnerText),
                                DateDue = ToDateNullable(cells[2].InnerText),
                                Kid = cells[3].InnerText?.Trim(),
                                Debtor = new Debtor { Number = cells[4].InnerText?.Trim().GetValueOrDefault(invoiceNumber), Name = customerInfo.First()?.Trim(), Address = debtorAddress },
                                Amount = amount,
                                NetAmount = totalLines.Sum(t => t.NetAmount),
                                VatAmount = totalLines.Sum(t => t.VatAmount),
                                Totals = totalLines.Where(t => t.HasAmounts()).ToArray(),
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any failure on a row is rethrown wrapped with its invoice number, so
                            // one bad row stops the whole read.
                            throw new Exception("Failed to read invoice " + invoiceNumber, ex);
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Empty input, and any text ToDate cannot parse, both give null instead of an exception.
        /// </summary>
        static DateTime? ToDateNullable(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            try
            {
                return ToDate(value);
            }
            catch(Exception)
            {
                return null;
            }
        }

        static DateTime ToDate(string value)
        {
            try
            {
                // The date must be exactly four-digit year, month and day separated by hyphens.
                return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to parse date '" + value + "'", ex);
            }
        }

        static decimal? ToDecimalNullable(string value)
        {
            if (value.IsNullOrWhiteSpace())
                return null;
            return ToDecimal(value);
        }

        static decimal ToDecimal(object value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            try
            {
                // nb-NO culture is used, so comma is the decimal separator. If this fails, one
                // retry is made on the trimmed text before the error names the value.
                return Convert.ToDecimal(value, CultureInfo.GetCultureInfo("nb-NO"));
            }
            catch
            {
                try
                {
                    return Convert.ToDecimal(value.ToString().Trim(), CultureInfo.GetCultureInfo("nb-NO"));
                }
                catch
                {
                    throw new Exception("Failed to parse '" + value + "' as decimal");
                }
            }
        }
    }
}
