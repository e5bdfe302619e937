/*
 * Parses a UniMicro CSV export into vouchers. Read loads the whole stream, classifies each line by
 * its leading record type, and collects customers, invoices, invoice lines and transaction lines.
 * It then groups the transactions into one voucher per voucher number and date. Customers are
 * attached as debtors by account number, and a matching invoice record overrides amounts, dates
 * and debtor details; it also supplies invoice lines whose VAT split is computed by
 * SetAmountsOnInvoiceLines. Virtual members let subclasses change the creditor country, how
 * transaction records are built, and how the voucher number and type are found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class UniMicroFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// <see cref="Encoding.Default"/> (depends on culture settings)
        /// caused a scramble of "Åsveien" to "Âsveien" within Ics on a machine with Swedish locale settings.
        /// </summary>
        private readonly Encoding _encoding;
        /// <summary>
        /// Country passed to the VAT rate lookup together with each invoice date.
        /// </summary>
        protected virtual String CreditorCountryCode { get; } = "NO";
        
        /// <summary>
        /// Defaults to Windows code page 1252 rather than a culture-dependent encoding.
        /// </summary>
        public UniMicroFileReader() : this(Encoding.GetEncoding(1252))
        {
        }

        /// <summary>
        /// Marked for Unity so the container builds readers through this constructor, with the
        /// encoding supplied from its registration.
        /// </summary>
        [InjectionConstructor]
        public UniMicroFileReader(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// This is an iterator, so nothing is read until the result is enumerated. The
        /// StreamReader, which closes the stream when disposed, stays open until enumeration ends
        /// or the enumerator is disposed.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            Dictionary<String, UniMicroCustomerFileRecord> customers;

            using (var reader = new StreamReader(stream, _encoding))
            {
                customers = new Dictionary<string, UniMicroCustomerFileRecord>();

                List<UniMicroTransactionVoucherRecord> unimicroTransactionRecords = new List<UniMicroTransactionVoucherRecord>();
                List<UniMicroVoucherFileRecord> invoiceRecords = new List<UniMicroVoucherFileRecord>();
                Dictionary<int, List<UniMicroInvoiceLineFileRecord>> invoiceLines = new Dictionary<int, List<UniMicroInvoiceLineFileRecord>>();

                var text = reader.ReadToEnd();
                // Whichever of ';' and ',' occurs more often in the whole text becomes the
                // separator, with ties going to ','. A file with 40 semicolons and 12 commas is
                // read as semicolon-separated.
                var separator = text.Count(c => c == ';') > text.Count(c => c == ',') ? ';' : ',';

                // Lines are numbered from 1 before empty ones are filtered out, so the numbers in
                // error messages match the file, and a carriage return left by CRLF endings is
                // trimmed.
                var lines = text.Split('\n').Select((l, i) => new Line(i + 1, l.TrimEnd('\r')));
                // Tracks the most recent invoice record so that the invoice lines after it can be
                // attached to it; each invoice must come before its lines.
                int? currentInvoiceNumber = null;
                foreach (var line in lines.Where(l => !l.IsNullOrEmpty()))
                {
                    try
                    {
                        var lineText = line.Text;
                        // The first field, parsed as an integer, selects the record type.
                        var recordType = lineText.Split(separator).First().ToInt32();

                        if (recordType == (int) UniMicroAccountingFileRecordType.Customer)
                        {
                            var customer = new UniMicroCustomerFileRecord(line.Number, lineText, separator);
                            // A later customer with the same number replaces the earlier one.
                            customers[customer.Number] = customer;
                        }
                        else if (recordType == (int) UniMicroAccountingFileRecordType.Invoice)
                        {
                            var invoice = new UniMicroVoucherFileRecord(line.Number, lineText, separator);
                            invoiceRecords.Add(invoice);
                            currentInvoiceNumber = invoice.InvoiceNumber;
                        }
                        else if (recordType == (int)UniMicroAccountingFileRecordType.InvoiceLine)
                        {
                            // An invoice line that appears before any invoice record stops the
                            // read.
                            if (currentInvoiceNumber == null) throw new Exception("Unexpected invoice line when there was no invoice record before it");
                            var invoiceLine = new UniMicroInvoiceLineFileRecord(line.Number, lineText, separator);
                            if (!invoiceLines.ContainsKey(currentInvoiceNumber.Value)) invoiceLines[currentInvoiceNumber.Value] = new List<UniMicroInvoiceLineFileRecord>();
                            invoiceLines[currentInvoiceNumber.Value].Add(invoiceLine);
                        }
                        else if (recordType == (int)UniMicroAccountingFileRecordType.TransactionVoucher)
                        {
                            unimicroTransactionRecords.Add(CreateTransactionRecord(line.Number, lineText, separator));
                        }
                        else
                        {
                            // Any record type other than the four handled above aborts the whole
                            // read.
                            throw new Exception($"Reading records of type {recordType} is not yet supported. This read is implemented for reading customers and transactions, but not for example invoices and invoice lines.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure is rewrapped with the 1-based line number and the raw
                        // text, keeping the original as the inner exception.
                        throw new Exception("Failed to read line " + line.Number + Environment.NewLine + line.Text, ex);
                    }
                }

                // Groups by voucher number and date together, so lines that share a voucher number
                // but carry different dates become separate vouchers. The voucher number comes
                // from GetVoucherNumber, otherwise from the invoice number as invariant text, and
                // a line with neither is rejected. GroupBy is deferred, so these key errors
                // surface when the foreach below starts.
                var groups = unimicroTransactionRecords.GroupBy(t =>
                {
                    try
                    {
                        return new
                        {
                            VoucherNumber = GetVoucherNumber(t) ??
                                            t.InvoiceNumber.ToInvariantCultureString() ??
                                            throw new Exception(
                                                "At least one of Voucher number or invoice number must be set on all transaction lines"),
                            t.Date
                        };
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"Failed to read voucher number and date from line {t.LineNumber}{Environment.NewLine}{t.Text}", e);
                    }
                });
                foreach (var voucherGroup in groups)
                {
                    var transactions = voucherGroup.ToReadOnlyCollection();

                    // ToArray forces this projection once. Each transaction gets its debtor,
                    // looked up by account number in the customer map, and the group's voucher
                    // number before the voucher is built.
                    var lines2 = transactions.Select(t =>
                    {
                        t.Debtor = customers.TryGet(t.AccountNumber).AsDebtor();
                        t.VoucherNumber = voucherGroup.Key.VoucherNumber;
                        return t;
                    }).ToArray();

                    // Only Reskontro lines decide the due date, amount, debtor and KID, each taken
                    // with TrySingle, while currency is checked across all lines of the group.
                    var withLedgerType = lines2.Where(t => t.LedgerType == LedgerType.Reskontro).ToReadOnlyCollection();
                    var voucher = new Voucher()
                    {
                        NumberFormatted = voucherGroup.Key.VoucherNumber,
                        Date = voucherGroup.Key.Date,

                        DateDue = withLedgerType.Select(t => t.DateDue).TrySingle(),
                        LedgerTransactions = lines2.AsLedgerTransactions(),
                        Amount = withLedgerType.GetAmount(),
                        Debtor = withLedgerType.Select(t => t.Debtor).Distinct().TrySingle().AsDebtor(),
                        VoucherType = GetVoucherType(transactions),
                        Kid = withLedgerType.Select(t => t.Kid).Distinct().TrySingle(),
                        Currency = lines2.Select(t => t.Currency).TrySingleDistinct()
                    };

                    // An invoice record matches when its invoice number as invariant text equals
                    // the voucher number, and SingleOrDefault throws if two invoice records share
                    // it. Invoice records with no matching transaction group never produce a
                    // voucher.
                    var invoice = invoiceRecords.SingleOrDefault(i => i.InvoiceNumber.ToInvariantCultureString() == voucherGroup.Key.VoucherNumber);
                    if (invoice != null)
                    {
                        voucher.DateDue = invoice.DueDate;
                        voucher.Amount = invoice.Amount;
                        voucher.SalesPerson = invoice.SalesPersonNumber.ToInvariantCultureString();
                        // Without a debtor from the transactions, one is built from the invoice.
                        // Otherwise the existing debtor keeps its other data but takes the
                        // invoice's customer name and address.
                        if (voucher.Debtor == null) voucher.Debtor = invoice.AsDebtor();
                        else
                        {
                            voucher.Debtor.Name = invoice.CustomerName;
                            voucher.Debtor.Address = invoice.AsAddress();
                        }
                        voucher.DebtorReference = invoice.DebtorReference;
                        voucher.ProjectCode = invoice.ProjectCode;
                        voucher.DepartmentCode = invoice.DepartmentCode;
                        voucher.VatAmount = invoice.VatAmount;

                        // An invoice with no lines gets an empty list, so the VAT computation and
                        // the conversion still run.
                        var invoiceLineRecords = invoiceLines.TryGet(invoice.InvoiceNumber) ?? new List<UniMicroInvoiceLineFileRecord>();
                        // Must run before the next line, because it writes the prices, quantities
                        // and amounts onto the records that are converted there.
                        SetAmountsOnInvoiceLines(invoiceLineRecords, invoice);

                        voucher.Lines = invoiceLineRecords.AsInvoiceLines();
                        // Rounding is the sum of the net amounts of lines whose absolute amount is
                        // below 1 and whose product text contains "avrunding" (a case-sensitive
                        // match).
                        voucher.Rounding = invoiceLineRecords.Where(l => Math.Abs(l.Amount.GetValueOrDefault()) < 1 && (l.ProductText?.Contains("avrunding") ?? false)).Sum(l => l.NetAmount);

                        // Removes VAT and rounding from the invoice total: 1250 with 250 VAT and
                        // 0.40 rounding gives 999.60.
                        voucher.NetAmount = voucher.Amount - voucher.VatAmount - voucher.Rounding;
                    }

                    yield return voucher;
                }
            }
        }

        /// <summary>
        /// Fills in missing price and quantity on each invoice line, then splits every line value
        /// into net, VAT and gross amounts, using the rate valid for the invoice date.
        /// </summary>
        protected virtual void SetAmountsOnInvoiceLines(IEnumerable<UniMicroInvoiceLineFileRecord> invoiceLines, UniMicroVoucherFileRecord invoiceRecord)
        {
            // Materialised with ToReadOnlyCollection so the defaults written to Price and Quantity
            // happen once, before both the sum check and the loop below.
            var lineAmounts = invoiceLines.Select(l =>
            {
                if (l.Price == null)
                {
                    l.Price = 0;
                }
                if (l.Quantity == null)
                {
                    // A missing quantity becomes 0 when the price is 0, otherwise 1 or -1
                    // following the sign of the invoice amount, so a negative invoice total gives
                    // negative lines.
                    l.Quantity = l.Quantity ?? (l.Price == 0 ? 0 : (invoiceRecord.Amount >= 0 ? 1 : -1));
                }

                // Line value before VAT handling: quantity 2 at price 50 with no discount gives
                // 100.
                var lineAmount = l.Quantity.Value * l.Price.Value * (1 - l.Discount / 100);
                return new {InvoiceLine = l, LineAmount = lineAmount};
            }).ToReadOnlyCollection();

            // When the line values add up exactly to the invoice total, the prices are taken to
            // include VAT on every line.
            var isTotalAmountSumOfLines = lineAmounts.Sum(l => l.LineAmount) == invoiceRecord.Amount;
            
            foreach (var lineAmount in lineAmounts)
            {
                var line = lineAmount.InvoiceLine;
                
                // Otherwise, only lines with one of the three VAT-included codes are treated as
                // including VAT.
                bool? vatIncluded = isTotalAmountSumOfLines || line.VatCode == UniMicroInvoiceLineVatCode.HighVatIncluded || line.VatCode == UniMicroInvoiceLineVatCode.MidVatIncluded || line.VatCode == UniMicroInvoiceLineVatCode.LowVatIncluded;

                var vatRate = VatRateMapping.GetVatRate(line.VatCode.ToVatClass(), invoiceRecord.InvoiceDate, CreditorCountryCode);

                // A rate of 0.25 is stored as 25.
                line.VatPercentage = vatRate * 100;


                // With VAT included, a line value of 125 at rate 0.25 gives net 100 and VAT 25,
                // and the unit price is reduced the same way.
                if (vatIncluded.Value)
                {
                    line.Amount = lineAmount.LineAmount;
                    line.NetAmount = lineAmount.LineAmount / (1 + vatRate);

                    line.VatAmount = line.Amount - line.NetAmount;
                    line.NetUnitPrice = line.Price / (1 + vatRate);
                }
                else
                {
                    // With VAT excluded, a line value of 100 at rate 0.25 gives VAT 25 and amount
                    // 125, and the price is already net.
                    line.NetAmount = lineAmount.LineAmount;
                    line.VatAmount = lineAmount.LineAmount * vatRate;

                    line.Amount = line.NetAmount + line.VatAmount;
                    line.NetUnitPrice = line.Price;
                }
            }
        }

        /// <summary>
        /// Lets a subclass build a different transaction record type from the raw line.
        /// </summary>
        protected virtual UniMicroTransactionVoucherRecord CreateTransactionRecord(int number, string line, Char separator)
        {
            return new UniMicroTransactionVoucherRecord(number, line, separator);
        }

        /// <summary>
        /// Every voucher is an invoice unless a subclass decides otherwise from the group's
        /// transactions.
        /// </summary>
        protected virtual VoucherType GetVoucherType(IReadOnlyCollection<UniMicroTransactionVoucherRecord> transactionVoucherRecords)
        {
            return VoucherType.Invoice;
        }

        /// <summary>
        /// Returning null here makes the grouping fall back to the invoice number.
        /// </summary>
        protected virtual String GetVoucherNumber(UniMicroTransactionVoucherRecord transactionVoucherRecord)
        {
            return transactionVoucherRecord.VoucherNumber;
        }
    }
}
