/*
 * Converts vouchers into a SmartEdge financial-transactions CSV. Write first passes the input
 * through GeneratePaymentsForInvoiceRemainder, which splits partly paid vouchers into a payment
 * followed by the invoice. It then builds one row per invoice line plus a closing totals row for
 * each voucher that has lines, or a single row when it has none. Rows are collected in memory, and
 * the whole file is written to the stream only after every voucher has been processed, so a
 * voucher that throws leaves the stream untouched. The public properties configure account
 * numbers, product creation, debtor type fallback and document generation for every row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SmartEdge
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class SmartEdgeImportFinancialTransactionsFileWriter : IVoucherFileWriter
    {
        public bool CreateNewProducts { get; set; }

        /// <summary>
        /// Account number written on invoice line rows, and on the single row of a non-payment
        /// voucher without lines; totals rows and payment rows carry the debtor number as account
        /// code instead.
        /// </summary>
        [Description("Default: 3001 for invoices")]
        public int AccountNumber { get; set; } = 3001;

        /// <summary>
        /// Required whenever a payment is written, including payments generated from an invoice
        /// remainder; it is parsed to an integer for the row's contra account.
        /// </summary>
        [Description("Used when writing payments")]
        public string ContraAccountNumber { get; set; }

        [Description("Defaults to Service if not set")]
        public SmartEdgeItemType? DefaultNewProductType { get; set; }

        [Description("If no Org.No. or PersonNo is set, fallback to Company, if this is checked, fallback will be Private Person")]
        public bool DebtorTypeFallbackToPrivatePerson { get; set; }

        public enum GenerateDocumentOption
        {
            GenerateAndSend = 0,
            GenerateWithoutSending = 1,
            DoNotGenerateOrSend = 3
        }

        /// <summary>
        /// Mapped to each row's ProduceDocument: null or GenerateAndSend gives "Y",
        /// GenerateWithoutSending gives "C" and DoNotGenerateOrSend gives "N"; vouchers without
        /// lines, which include all payments, always get "N".
        /// </summary>
        [Description("Indicates whether or not SmartEdge should send/distribute the invoice. Is activated by default. ")]        
        public GenerateDocumentOption? GenerateDocument { get; set; }               

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            this.Write(stream, vouchers, null);
        }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers, Action<string> debug)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));

            var csv = new GenericCsvFile();

            // Row counter shared across all vouchers and passed into each SmartEdgeLine; it is
            // incremented even for rows later skipped as text lines, so the numbers in debug and
            // error messages match the row that was built.
            var lineNumber = 0;
            // One-based position of the voucher in the expanded sequence, so a generated payment
            // and its invoice get consecutive numbers; it is used as the rows' order number only
            // when the voucher has lines.
            var voucherOrderNumber = 0;

            foreach (var voucher in this.GeneratePaymentsForInvoiceRemainder(vouchers))
            {
                voucherOrderNumber++;

                if (!voucher.VoucherType.IsInvoiceOrUnspecified() &&
                    voucher.VoucherType != VoucherType.Payment)
                {
                    throw new NotSupportedException("Only invoices, credit notes and payments are supported, got: " + voucher.VoucherType);
                }

                // Checked per voucher, so a missing contra account fails only when a payment is
                // reached, after earlier vouchers have already been turned into rows in memory.
                if (voucher.VoucherType == VoucherType.Payment && this.ContraAccountNumber.IsNullOrWhiteSpace())
                {
                    throw new Exception("Contra account (e.g. 192000) must be specified when writing payments");
                }

                var debtor = voucher.Debtor;

                var lines = voucher.Lines?.ToArray() ?? Array.Empty<IInvoiceLine>();
                var hasLines = lines.Length > 0;

                // Runs one step past the last line: with 2 lines it builds rows 0 and 1 for the
                // lines and row 2 as the totals row; with no lines it builds exactly one plain
                // Line row with no invoice line attached.
                for (var iLine = 0; iLine <= lines.Length; iLine++)
                {
                    var isFinalLine = iLine == lines.Length;

                    int? transactionAccountNumber = null;
                    string transactionAccountCode = null;

                    // Totals rows and every payment row post against the debtor, using the debtor
                    // number as account code; all other rows post against AccountNumber.
                    if (isFinalLine && hasLines || voucher.VoucherType == VoucherType.Payment)
                    {
                        transactionAccountCode = debtor.Number;
                    }
                    else
                    {
                        transactionAccountNumber = this.AccountNumber;
                    }

                    // The order number column is empty for vouchers without lines, and every row
                    // carries the voucher-level gross and net amounts whether or not it also
                    // carries an invoice line.
                    var line = new SmartEdgeLine(++lineNumber, 68, hasLines ? voucherOrderNumber.ToString() : string.Empty)
                    {
                        OriginalInvoiceNumber = voucher.NumberFormatted,
                        TransactionDate = voucher.Date,
                        DueDate = voucher.DateDue,
                        GrossAmount = voucher.Amount,
                        NetAmount = voucher.NetAmount,
                        TransactionAccountNumber = transactionAccountNumber,
                        TransactionAccountCode = transactionAccountCode,
                        CurrencyAmount = voucher.Amount,
                        TransactionCode = GetTransactionCode(voucher),
                        Text = voucher.Text.IfNotNullOrWhiteSpace() ?? voucher.VoucherType.ToString(),
                        CurrencyCode = voucher.Currency,
                        Kid = voucher.Kid,
                        LineType = hasLines && isFinalLine ? SmartEdgeInvoiceLineType.Totals : SmartEdgeInvoiceLineType.Line,

                        DefaultItemType = this.DefaultNewProductType,
                        ProduceDocument = hasLines ? GenerateDocument == GenerateDocumentOption.DoNotGenerateOrSend ? "N" : GenerateDocument == GenerateDocumentOption.GenerateWithoutSending ? "C" : "Y" : "N",

                        ContraAccount = voucher.VoucherType == VoucherType.Payment ? this.ContraAccountNumber.ToInt32Nullable() : (int?)null,
                        Reference = voucher.VoucherType == VoucherType.Payment ? voucher.InvoiceNumber : (string)null,

                        DebtorNumber = debtor.Number,
                        DebtorName = debtor.Name,
                        DebtorFirstName = debtor.FirstName.IfNotNullOrWhiteSpace(),
                        DebtorLastName = debtor.LastName.IfNotNullOrWhiteSpace(),
                        DebtorEmail = debtor.Email,
                        DebtorPhone = debtor.Phone.GetValueOrDefault(debtor.CellPhone),
                        DebtorAddressLines = debtor.Address.Address1.Append(debtor.Address.Address2, ", ")?.Replace("\t", ""),
                        DebtorAddressCity = debtor.Address.City,
                        DebtorAddressZipCode = debtor.Address.ZipCode,
                        DebtorAddressCountryCode = debtor.Address.CountryCode
                    };

                    if (this.CreateNewProducts)
                    {
                        line.CreateProducts = true;
                    }

                    if (hasLines && !isFinalLine)
                    {
                        line.InvoiceLine = lines[iLine];
                    }

                    // An explicit value from IsPrivatePerson wins; otherwise a person number, or a
                    // missing organisation number, makes the debtor private.
                    // DebtorTypeFallbackToPrivatePerson decides between private person and company
                    // only when an organisation number is present without a person number.
                    var isPerson = voucher.Debtor.IsPrivatePerson();

                    if (isPerson != null)
                    {
                        line.IsPrivatePerson = isPerson.Value;
                    }
                    else if (voucher.Debtor?.PersonNumber.IsNullOrEmpty() == false ||
                             voucher.Debtor.OrganisationNumber.IsNullOrEmpty())
                    {
                        line.IsPrivatePerson = true;
                    }
                    else if (this.DebtorTypeFallbackToPrivatePerson)
                    {
                        line.IsPrivatePerson = true;
                    }
                    else
                    {
                        line.IsCompany = true;
                    }

                    // Text lines are dropped with a debug message rather than failing the write;
                    // any other line reporting an error aborts the whole write with its LineError.
                    if (!line.HasError && !line.IsTextLine)
                    {
                        csv.Add(line);
                    }
                    else if (line.IsTextLine)
                    {
                        debug?.Invoke($"Skipping line number {lineNumber} on voucher {voucher.NumberFormatted} because it's a text line.");
                    }
                    else
                    {
                        throw new Exception($"Line error on line {lineNumber} on voucher {voucher.NumberFormatted}: {line.LineError}");
                    }
                }
            }

            csv.WriteTo(stream);
        }

        /// <summary>
        /// Lazily expands the input: a voucher whose remainder equals its amount passes through
        /// unchanged, otherwise a payment for the settled part is yielded first, followed by the
        /// invoice with its remainder cleared. Example: Amount 1000 and remainder 400 give a
        /// payment of -600 (-1000 + 400), then the invoice; a remainder of 0 gives a payment of
        /// -Amount.
        /// </summary>
        public IEnumerable<IVoucher> GeneratePaymentsForInvoiceRemainder(IEnumerable<IVoucher> vouchers)
        {
            foreach (var voucher in vouchers)
            {
                if (voucher.GetRemainder() != voucher.Amount)
                {
                    // The clone drops lines, totals, ledger transactions, net and VAT, so the
                    // payment is written as a single line-less row with transaction code "DP" and
                    // the invoice number as its reference.
                    var payment = voucher.AsVoucherClone();
                    payment.Lines = null;
                    payment.Totals = null;
                    payment.LedgerTransactions = null;
                    payment.NetAmount = null;
                    payment.VatAmount = null;
                    payment.Amount = -voucher.Amount + voucher.GetRemainder();
                    payment.VoucherType = VoucherType.Payment;

                    yield return payment;

                    var invoice = voucher.AsVoucher();
                    invoice.Remainder = null;

                    yield return invoice;
                }
                else
                {
                    yield return voucher;
                }
            }
        }

        /// <summary>
        /// Picks the row's transaction code from the voucher type. For invoices and credit notes, a
        /// voucher with no lines and a non-zero amount gets a different code from one that has
        /// lines or a zero amount; payments give "DP" and any other type throws.
        /// </summary>
        private static string GetTransactionCode(IVoucher v)
        {
            // For an unspecified type, a negative amount is treated as a credit note and zero or a
            // positive amount as an invoice.
            var voucherType = v.VoucherType == VoucherType.Unspecified ? v.Amount < 0 ? VoucherType.CreditNote : VoucherType.Invoice : v.VoucherType;

            switch (voucherType)
            {
                case VoucherType.Invoice:
                    return v.Lines.IsNullOrEmpty() && v.Amount != 0 ? "SR" : "IN";

                case VoucherType.CreditNote:
                    return v.Lines.IsNullOrEmpty() && v.Amount != 0 ? "DC" : "CN";

                case VoucherType.Payment:
                    return "DP";
            }

            throw new Exception($"Unsupported voucher type: {voucherType}");
        }
    }
}
