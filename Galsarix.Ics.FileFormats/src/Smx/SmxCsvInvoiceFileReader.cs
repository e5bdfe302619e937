/*
 * Reads an SMX CSV export into invoice vouchers. Read loads the entire stream as text, splits it
 * into records and groups them, so that each "OH" head record opens an order and the "OL" records
 * after it become that order's lines. ToVouchers then turns each head and its lines into a
 * Voucher, computing each line's net, VAT and gross amounts from price, quantity, discount and VAT
 * percentage, and summing them into the invoice totals. SmxCsvOrderHead and SmxCsvOrderLine expose
 * fixed column positions of the two record kinds as typed properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Smx
{
    [DisplayName("SMX CSV Invoices")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class SmxCsvInvoiceFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Encoding used to decode the whole input; the constructor rejects null.
        /// </summary>
        private readonly System.Text.Encoding _encoding;

        public SmxCsvInvoiceFileReader([NotNull] System.Text.Encoding encoding)
        {
            this._encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Disposing the reader also closes the caller's stream, but the vouchers are fully
            // built into a list before that happens.
            using (var sr = new StreamReader(stream, this._encoding))
            {
                // Blocks until the full text is read, so the whole file is held in memory.
                var csv = sr.ReadToEndAsync().WaitForResult();

                var rawCsvLines = csv.SplitToCsvLines();
                // A null split result is an error reported with at most the first 500 characters
                // of the text, while an empty result yields no vouchers.
                if (rawCsvLines == null) throw new NotSupportedException("Could not read anything from: " + csv?.Substring(0, Math.Min(500, csv.Length)));

                if (rawCsvLines.Count == 0) return Array.Empty<IVoucher>();

                // head is the order currently being filled and lines buffers its records; the
                // buffer is copied into orders when the next head or the end of input is reached,
                // then cleared for reuse.
                SmxCsvOrderHead head = null;
                var lines = new List<SmxCsvOrderLine>();
                var orders = new Dictionary<SmxCsvOrderHead, IReadOnlyList<SmxCsvOrderLine>>();

                // Counts records of both kinds from 1 and is given to each parsed record.
                var lineNumber = 0;

                foreach (var rawCsvLine in rawCsvLines)
                {
                    // The tag is matched together with its quotes and trailing comma, so an
                    // unquoted or differently spaced tag falls through to the exception below.
                    if (rawCsvLine.StartsWith("\"OH\","))
                    {
                        if (head != null)
                        {
                            orders[head] = new List<SmxCsvOrderLine>(lines);
                            lines.Clear();
                        }

                        head = new SmxCsvOrderHead(++lineNumber, rawCsvLine);
                        continue;
                    }

                    if (rawCsvLine.StartsWith("\"OL\","))
                    {
                        // Lines that come before the first head stay in the buffer and end up
                        // attached to that first head; if there is no head at all they are
                        // discarded and no vouchers are returned.
                        lines.Add(new SmxCsvOrderLine(++lineNumber, rawCsvLine));
                        continue;
                    }

                    throw new NotSupportedException("rawCsvLine did not start with a known identifier in the first column. Line was: " + rawCsvLine);
                }

                // Flushes the last order, which has no following head to trigger it.
                if (head != null)
                {
                    orders[head] = new List<SmxCsvOrderLine>(lines);
                    lines.Clear();
                }

                return this.ToVouchers(orders);
            }
        }

        private IEnumerable<IVoucher> ToVouchers([NotNull] Dictionary<SmxCsvOrderHead, IReadOnlyList<SmxCsvOrderLine>> orders)
        {
            if (orders == null) throw new ArgumentNullException(nameof(orders));

            var retval = new List<IVoucher>();

            foreach (var order in orders)
            {
                var head = order.Key;

                // The order number comes from the lines' non-blank order numbers through
                // TrySingleDistinct, with the head's OrderNumber used when that gives null; the
                // head's Address2 and Address3 are combined into the debtor's second address line.
                var invoice = new Voucher
                {
                    NumberFormatted = head.InvoiceNumber,
                    Date = head.InvoiceDate,
                    DateDue = head.DateDue,
                    OrderNumber = order.Value.Select(l => l.OrderNumber).WhereNotNullOrWhiteSpace().TrySingleDistinct() ?? head.OrderNumber,
                    Debtor = new Debtor
                    {
                        Number = head.DebtorNumber,
                        Name = head.DebtorName,
                        Address = new Address
                        {
                            Address1 = head.Address1,
                            Address2 = StringExtensions.Append(head.Address2, head.Address3, null),
                            ZipCode = head.ZipCode,
                            City = head.City
                        }
                    },
                    Lines = order.Value.Select(ol =>
                    {
                        // Net is price times quantity reduced by the discount percentage, with a
                        // missing discount treated as 0, and it is not rounded. Example: price
                        // 200, quantity 3 and discount 10 give 200 × 3 × 0.9 = 540. A missing
                        // price or quantity makes net, VAT and gross all null.
                        var lineNetAmount = ol.SalePrice * ol.Quantity * (decimal.One - (ol.DiscountPercentage ?? decimal.Zero) / 100);
                        // Only VAT is rounded, through RoundAmount; with VAT 25 the example gives
                        // 540 / 100 × 25 = 135 and a gross of 675. A missing VAT percentage gives
                        // zero VAT.
                        var lineVatAmount = (lineNetAmount / 100 * (ol.VatPercentage ?? decimal.Zero)).RoundAmount();
                        var lineAmount = lineNetAmount + lineVatAmount;

                        var invoiceLine = new InvoiceLine
                        {
                            Quantity = ol.Quantity,
                            Text = ol.ProductName,
                            TotalCostPrice = ol.CostPrice * ol.Quantity,
                            NetAmount = lineNetAmount,
                            VatAmount = lineVatAmount,
                            Amount = lineAmount,
                            VatPercentage = ol.VatPercentage,
                            NetUnitPrice = ol.SalePrice,
                            DiscountPercentage = ol.DiscountPercentage,
                            ProductNumber = ol.ProductNumber,
                        };

                        // Each line keeps its own order number as a property, even when it differs
                        // from the invoice's order number.
                        return invoiceLine.AddToProperties("OrderNumber", ol.OrderNumber);
                    }).ToArray(),
                    ProjectCode = head.ProjectNumber
                }.AddToProperties("OurReference", head.TechnicianName);

                // Invoice totals come only from the lines, with null amounts counted as zero, so a
                // line missing price or quantity adds nothing to them.
                invoice.NetAmount = invoice.Lines.Sum(l => l.NetAmount ?? decimal.Zero);
                invoice.VatAmount = invoice.Lines.Sum(l => l.VatAmount ?? decimal.Zero);
                invoice.Amount = invoice.Lines.Sum(l => l.Amount ?? decimal.Zero);

                retval.Add(invoice);
            }

            return retval;
        }
    }

    /// <summary>
    /// Head record whose properties map to fixed column positions through the base indexer;
    /// unlisted columns such as 3, 13 and 16 are not exposed.
    /// </summary>
    public class SmxCsvOrderHead : CsvLine
    {
        public SmxCsvOrderHead(int lineNumber, string rawCsvLine) : base(lineNumber, rawCsvLine, ",", ',', "\"") { }

        public string InvoiceNumber
        {
            get => this[1];
            set => this[1] = value;
        }

        public DateTime InvoiceDate
        {
            // Dates use the exact pattern ddMMyyyy with invariant culture in both directions, so a
            // value in any other shape fails to parse here.
            get => this[2].ParseDateExact("ddMMyyyy", CultureInfo.InvariantCulture);
            set => this[2] = value.ToString("ddMMyyyy", CultureInfo.InvariantCulture);
        }

        public string TechnicianSalaryNumber
        {
            get => this[4];
            set => this[4] = value;
        }

        public string TechnicianName
        {
            get => this[5];
            set => this[5] = value;
        }

        public string DebtorNumber
        {
            get => this[6];
            set => this[6] = value;
        }

        public string DebtorName
        {
            get => this[7];
            set => this[7] = value;
        }

        public string Address1
        {
            get => this[8];
            set => this[8] = value;
        }

        public string Address2
        {
            get => this[9];
            set => this[9] = value;
        }

        public string Address3
        {
            get => this[10];
            set => this[10] = value;
        }

        public string ZipCode
        {
            get => this[11];
            set => this[11] = value;
        }

        public string City
        {
            get => this[12];
            set => this[12] = value;
        }

        public string DepartmentNumber
        {
            get => this[14];
            set => this[14] = value;
        }

        public string ProjectNumber
        {
            get => this[15];
            set => this[15] = value;
        }

        public string OrderNumber
        {
            get => this[17];
            set => this[17] = value;
        }

        public DateTime? DateDue
        {
            // The due date is optional: the raw value passes through IfNotNullOrZero before the
            // nullable parse, and assigning null writes null to the column.
            get => this[18].IfNotNullOrZero().ParseDateExactNullable("ddMMyyyy", CultureInfo.InvariantCulture);
            set => this[18] = value?.ToString("ddMMyyyy", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Line record whose numeric columns are trimmed and parsed as nullable decimals with invariant
    /// culture, and are written back in the "0.00" format.
    /// </summary>
    public class SmxCsvOrderLine : CsvLine
    {
        public SmxCsvOrderLine(int lineNumber, string rawCsvLine) : base(lineNumber, rawCsvLine, ",", ',', "\"") { }

        public string ProductNumber
        {
            get => this[1];
            set => this[1] = value;
        }

        public string ProductName
        {
            get => this[2];
            set => this[2] = value;
        }

        public string SalaryNumber
        {
            get => this[3];
            set => this[3] = value;
        }

        public string OrderNumber
        {
            get => this[7];
            set => this[7] = value;
        }

        public decimal? VatPercentage
        {
            get => this[9]?.Trim().ToDecimalNullable(CultureInfo.InvariantCulture);
            set => this[9] = value?.ToInvariantCultureString("0.00");
        }

        public decimal? SalePrice
        {
            get => this[11]?.Trim().ToDecimalNullable(CultureInfo.InvariantCulture);
            set => this[11] = value?.ToInvariantCultureString("0.00");
        }

        public decimal? DiscountPercentage
        {
            get => this[12]?.Trim().ToDecimalNullable(CultureInfo.InvariantCulture);
            set => this[12] = value?.ToInvariantCultureString("0.00");
        }

        public decimal? Quantity
        {
            get => this[15]?.Trim().ToDecimalNullable(CultureInfo.InvariantCulture);
            set => this[15] = value?.ToInvariantCultureString("0.00");
        }

        public decimal? CostPrice
        {
            get => this[17]?.Trim().ToDecimalNullable(CultureInfo.InvariantCulture);
            set => this[17] = value?.ToInvariantCultureString("0.00");
        }
    }
}
