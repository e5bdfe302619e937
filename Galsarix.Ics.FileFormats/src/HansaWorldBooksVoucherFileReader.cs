/*
 * Reads a tab-separated HansaWorld Books export into vouchers. Read skips ahead to the first line
 * containing "IVVc". It then treats each following non-empty line as an invoice header. The item
 * lines after a header, up to the next blank line, become that invoice's lines. The header fields
 * decide whether the invoice is a credit note and whether it is excluded from monitoring, using
 * CreditNotePaymentTermCode, FilterIfInvoiceDateAndDueDateAreEqual and PaymentTermCodes. The three
 * line-navigation helpers share one StreamReader and pass the current line between calls.
 */
namespace Galsarix.Ics.FileFormats
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Globalization;

    using Contracts;
    using Library;


    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class HansaWorldBooksVoucherFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// The nb-NO culture reads a comma as the decimal separator, so "1234,50" parses as
        /// 1234.50.
        /// </summary>
        private static readonly CultureInfo Norwegian = CultureInfo.GetCultureInfo("nb-NO");
        private readonly AddressExtractor _addressExtractor;

        /// <summary>
        /// When set, an invoice whose payment term code (column 11) is not in this list is marked
        /// NoMonitoring. When null, that rule is skipped.
        /// </summary>
        public IEnumerable<string> PaymentTermCodes { get; set; }
        public string CreditNotePaymentTermCode { get; set; }

        /// <summary>
        /// When true, a positive invoice whose due date equals its invoice date is marked
        /// NoMonitoring, unless column 82 already decided it.
        /// </summary>
        public bool FilterIfInvoiceDateAndDueDateAreEqual { get; set; }

        
        public HansaWorldBooksVoucherFileReader(AddressExtractor addressExtractor)
        {
            _addressExtractor = addressExtractor;
            // With the default "K", a positive invoice with payment term K is turned into a credit
            // note. If this is null or empty, a credit invoice number is used to decide instead.
            CreditNotePaymentTermCode = "K"; 
        }

        private static string[] SplitCsv(string line)
        {
            return line.SplitCsv("\\t", '\t', true);
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var invoices = new List<IVoucher>();
            // Disposing the reader at the end of the using block also closes the caller's stream.
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                // Returns null or empty only when the stream ends before any line containing
                // "IVVc" is found.
                string line = GotoLineContaining("IVVc", reader, alwaysGoAtLeastOneLine: true);
                if (line.IsNullOrEmpty()) throw new Exception("Invalid format - failed to find start line");

                while (!reader.EndOfStream)
                {
                    // This reads at least one line and skips blank lines without trimming. On the
                    // first pass it moves from the "IVVc" line to the first invoice header.
                    line = GoToNextLine(reader, line, true, true);
                    if (string.IsNullOrEmpty(line)) continue;
                    var cols = SplitCsv(line);

                    try
                    {
                        if (cols.Length <= 51) throw new Exception("Invalid format - invoice line has only " + cols.Length + " fields");

                        // The payment term code is used three times: to decide the credit note
                        // sign, for the PaymentTermCodes monitoring rule and as PaymentMethodCode.
                        var paymentTermCode = cols[11];

                        var invoice = new Voucher
                            {
                                NumberFormatted = cols[0],
                                Date = 
                                DateTime.ParseExact(
                                    cols[1],
                                    "dd-MM-yyyy",
                                    CultureInfo.InvariantCulture),
                                Debtor = new Debtor
                                             {
                                                 Number = cols[2],
                                                 Name = cols[4],
                                                 Address = _addressExtractor.Extract(cols[5] + Environment.NewLine + cols[6] + Environment.NewLine + cols[7]).AsAddress(),
                                                 Phone = cols[66]
                                             },
                                DebtorReference = cols[9],
                                Text = cols[27],
                                LanguageCode = cols[34],
                                Amount = ParseDecimal(cols[51]),
                                Kid = cols[65].Replace(" ", ""),
                                CreditInvoiceNumber = cols[28],
                                PaymentMethodCode = paymentTermCode
                            };

                        // && binds tighter than ||. For example, 100 with payment term "K" becomes
                        // -100 and a Credit voucher. 100 with term "30" and credit invoice "1234"
                        // keeps its sign and loses the credit invoice number. An amount that is
                        // already negative matches neither branch and keeps its credit invoice
                        // number.
                        if (invoice.Amount > 0 && 
                            (paymentTermCode == CreditNotePaymentTermCode ||
                             string.IsNullOrEmpty(CreditNotePaymentTermCode) && !invoice.CreditInvoiceNumber.IsNullOrEmpty()))
                            invoice.Amount = -invoice.Amount;
                        else if (invoice.Amount >= 0 && !string.IsNullOrEmpty(invoice.CreditInvoiceNumber)) 
                            invoice.CreditInvoiceNumber = null;
                            
                        // A zero amount counts as an Invoice.
                        invoice.VoucherType = invoice.Amount < 0 ? VoucherType.Credit : VoucherType.Invoice;
 
                        var dateDue = cols[3];
                        // An empty due date leaves DateDue null, which also turns off the
                        // equal-dates rule below.
                        if (!string.IsNullOrEmpty(dateDue))
                            invoice.DateDue = DateTime.ParseExact(
                                dateDue,
                                "dd-MM-yyyy",
                                CultureInfo.InvariantCulture);

                        // noAutomation
                        if (cols[82] == "1")
                            invoice.NoMonitoring = true;
                        else
                        {
                            // For example, with the flag set, an invoice for 500 dated 01-02-2015
                            // and due 01-02-2015 becomes NoMonitoring. If no rule applies,
                            // NoMonitoring stays unset.
                            if (FilterIfInvoiceDateAndDueDateAreEqual &&
                                invoice.DateDue.HasValue &&
                                invoice.DateDue.Value == invoice.Date &&
                                invoice.Amount > 0)
                                invoice.NoMonitoring = true;
                            else if (PaymentTermCodes != null)
                                invoice.NoMonitoring = PaymentTermCodes.All(c => c != paymentTermCode);
                        }
                        
                        var invoiceLines = new List<InvoiceLine>();

                        // parse lines
                        while (!reader.EndOfStream && !string.IsNullOrEmpty(line = reader.ReadLine()))
                        {
                            // The loop condition assigns each item line to line and stops at the
                            // first blank line or at the end of the stream.
                            cols = SplitCsv(line);

                            // The amount is only set on lines that have both an amount and a sales account
                            var amountCol = cols[4];
                            var salesAccount = cols[6];
                            decimal? amount = null;
                            if (!string.IsNullOrEmpty(amountCol) && !string.IsNullOrEmpty(salesAccount))
                                amount = ParseDecimal(amountCol);

                            invoiceLines.Add(new InvoiceLine
                            {
                                Amount = amount,
                                Text = cols[12],
                                SalesAccount = salesAccount,
                                UnitCode = cols.TryGet(24)
                            });
                        }
                        invoice.Lines = invoiceLines.ToArray();

                        // we've read the invoice lines
                        line = GotoEmptyLine(reader, line);

                        invoices.Add(invoice);
                    }
                    catch (Exception ex)
                    {
                        // line holds the last line read. If an item line fails, the message shows
                        // that item line rather than the header.
                        throw new Exception("Failed to parse line" + Environment.NewLine + line, ex);
                    }
                }
            }

            return invoices;
        }

        private static decimal ParseDecimal(string amount)
        {
            try
            {
                // An empty amount field counts as zero, not as an error.
                if (string.IsNullOrEmpty(amount)) return 0;

                // Remove fourth digit thousand delimiter that sometimes exists (only appears when numbers are larger than 1.000.000,00)
                if (amount.Length >= 7 && amount[amount.Length - 7] == '.' && amount[amount.Length - 3] == ',') amount = amount.Replace(".", "");

                // After the dot-stripping step, "1.234.567,89" becomes "1234567,89" and parses as
                // 1234567.89.
                return Convert.ToDecimal(amount, Norwegian);
            }
            catch (Exception)
            {
                throw new Exception("Failed to parse '" + amount + "' as Decimal");
            }
        }


        /// <summary>
        /// Returns null if the stream is already at its end on entry. Otherwise it keeps reading
        /// while the current line is empty, or once anyway when alwaysGoAtLeastOneLine is set.
        /// maxLinesToRead caps the number of reads, and lines are trimmed unless doNotTrim is set.
        /// </summary>
        private string GoToNextLine(StreamReader reader, string line = null, bool alwaysGoAtLeastOneLine = false, bool doNotTrim = false, int? maxLinesToRead = null)
        {
            line = line ?? "";

            int lineCounter = 0;

            if (reader == null || reader.EndOfStream)
                return null;

            while (!reader.EndOfStream && ((alwaysGoAtLeastOneLine && lineCounter == 0) || string.IsNullOrEmpty(line)) && (!maxLinesToRead.HasValue || lineCounter < maxLinesToRead.Value))
            {
                line = reader.ReadLine();
                if (!doNotTrim)
                    line = line.TrimAndReplaceWhiteSpace();
                lineCounter++;
            }

            return line;
        }

        /// <summary>
        /// Each step moves to the next non-empty line, so this stops at the first line containing
        /// searchWord or at null when the stream runs out.
        /// </summary>
        private string GotoLineContaining(string searchWord, StreamReader reader, string line = null,
                                          bool alwaysGoAtLeastOneLine = false)
        {
            // null or empty line = no lines left, lineCounter = 0 is for alwaysGoAtLeastOneLine
            for (var lineCounter = 0;
                 (!string.IsNullOrEmpty(line) || lineCounter == 0) &&
                 ((alwaysGoAtLeastOneLine && lineCounter == 0) ||
                  (!string.IsNullOrEmpty(line) && !line.Contains(searchWord)));
                 lineCounter++)
                line = GoToNextLine(reader, line, true);

            return line;
        }

        /// <summary>
        /// Reads forward until it reaches an empty line or the end of the stream, and returns the
        /// line it stopped on.
        /// </summary>
        private string GotoEmptyLine(StreamReader reader, string line)
        {
            while (!string.IsNullOrEmpty(line) && !reader.EndOfStream)
                line = reader.ReadLine();
            return line;
        }


    }
}
