using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats.DackData
{
    /// <summary>
    /// Creates Invoice, Cash, and Customer files for DackData 5.
    /// </summary>
    [DisplayName("DäckData 5 Writer")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class DackData5FileWriter : IMultipleInvoiceFilesWriter
    {
        /// <summary>
        /// Gets the encoding.
        /// </summary>
        private readonly Encoding _encoding;

        /// <summary>
        /// Gets or sets the customer ledger account number.
        /// </summary>
        public string CustomerLedgerAccountNumber { get; set; }

        /// <summary>
        /// Gets or sets the default country code (ISO 3166).
        /// </summary>
        /// <remarks>Only used if CountryCode is empty for a debtor.</remarks>
        public string DefaultCountryCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to output two letter ISO 3166 country codes.
        /// Three Letter if disabled.
        /// </summary>
        /// <remarks>Output Three letter in DackData 5 (default)</remarks>
        public bool TwoLetterCountryCodes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to export only the customers file.
        /// Export complete file if disabled.
        /// </summary>
        [Description("Activate this if only the customers file should be exported")]
        public bool CustomersOnly { get; set; }

        /// <summary>
        /// Gets the Invoice Journal lines for the specified vouchers.
        /// </summary>
        /// <param name="voucher">The invoice voucher.</param>
        /// <returns>The invoice journal lines.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="voucher"/> is null.</exception>
        public IEnumerable<DackData5InvoiceJournalFileLine> GenerateInvoiceJournalFile([NotNull]IVoucher voucher)
        {
            if (voucher == null)
            {
                throw new ArgumentNullException(nameof(voucher));
            }

            // A voucher-level debtor number wins; otherwise the lines' debtor numbers are asked
            // for a single non-blank value, and that number goes on every line of this voucher.
            var customerNumber = voucher.Debtor?.Number ?? voucher.LedgerTransactions.Select(d => d.Debtor?.Number).TrySingleNotNullOrWhiteSpace();
            // Transactions that agree on every key field, cost center included, are merged into
            // one output line with summed amounts, so two lines that differ only in text become
            // one row. Row numbers start at 1, in first-seen group order.
            foreach (var t in voucher.LedgerTransactions.GroupBy(t => new { t.LedgerType, t.Kid, t.AccountNumber, t.Date, t.DateDue, t.InvoiceNumber, t.VoucherNumber, CostCenter = GetCostCenter(t) }).Select((g, i) => new { Transaction = g, Index = i }))
            {
                var info = t.Transaction.Key;
                yield return new DackData5InvoiceJournalFileLine(
                    t.Index + 1,
                    info.LedgerType,
                    info.AccountNumber,
                    info.VoucherNumber,
                    info.InvoiceNumber,
                    t.Transaction.Sum(u => u.GetAmount()),
                    info.Kid,
                    info.Date,
                    info.DateDue,
                    CustomerLedgerAccountNumber,
                    customerNumber,
                    info.CostCenter);
            }
        }

        private static string GetCostCenter([NotNull]ILedgerTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            // A "Däckdata.CostCenter" property overrides the department code, which is used only
            // when that property yields nothing.
            return transaction.Properties.TryGet("Däckdata.CostCenter").GetValueOrDefault(transaction.DepartmentCode);
        }

        /// <summary>
        /// Gets the Cash journal lines for the specified voucher.
        /// </summary>
        /// <param name="voucher">The cash invoice voucher.</param>
        /// <returns>The cash journal lines.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="voucher"/> is null, or if the LedgerTransactions are null.</exception>
        public IEnumerable<DackData5CashJournalFileLine> GenerateCashJournalFile([NotNull]IVoucher voucher)
        {
            if (voucher == null)
            {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.LedgerTransactions == null)
            {
                throw new ArgumentNullException(nameof(voucher.LedgerTransactions));
            }

            // Cash lines with no cost center of their own inherit the cost center used most often
            // on this voucher, so one blank line does not form a separate row.
            var mostFrequentCostCenter = voucher.LedgerTransactions.Select(GetCostCenter).WhereNotNullOrEmpty().MostFrequent();
            // Cash grouping leaves out ledger type, KID and due date, so lines differing only in
            // those are summed into one row.
            foreach (var t in voucher.LedgerTransactions.GroupBy(t => new { t.AccountNumber, t.Date, t.InvoiceNumber, t.VoucherNumber, CostCenter = GetCostCenter(t).GetValueOrDefault(mostFrequentCostCenter) }).Select((g, i) => new { Transaction = g, Index = i }))
            {
                var info = t.Transaction.Key;
                yield return new DackData5CashJournalFileLine(
                    t.Index + 1,
                    info.VoucherNumber,
                    info.InvoiceNumber,
                    info.Date,
                    info.AccountNumber,
                    info.CostCenter,
                    t.Transaction.Sum(u => u.GetAmount()));
            }
        }

        /// <summary>
        /// Gets the Customer file lines for the specified debtors.
        /// </summary>
        /// <param name="debtors">The debtors and their payment method code.</param>
        /// <returns>The customer file lines.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="debtors"/> is null.</exception>
        public IReadOnlyCollection<DackData5CustomerFileLine> GenerateCustomerFile([NotNull]IEnumerable<(IDebtor debtor, string paymentMethodCode)> debtors)
        {
            if (debtors == null)
            {
                throw new ArgumentNullException(nameof(debtors));
            }

            // Customer rows are numbered from 0, unlike journal rows, which start at 1.
            return debtors.Select((d, i) => new DackData5CustomerFileLine(i, d.debtor, d.paymentMethodCode, DefaultCountryCode, TwoLetterCountryCodes)).ToReadOnlyCollection();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DackData5FileWriter"/> class using CP1252 encoding.
        /// </summary>
        public DackData5FileWriter()
            : this(Encoding.GetEncoding(1252))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DackData5FileWriter"/> class.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        [InjectionConstructor]
        public DackData5FileWriter(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <inheritdoc />
        public void WriteInvoices([NotNull]IEnumerable<IVoucher> invoices, [NotNull]Func<string, Stream> getFileStream)
        {
            if (invoices == null)
            {
                throw new ArgumentNullException(nameof(invoices));
            }

            if (getFileStream == null)
            {
                throw new ArgumentNullException(nameof(getFileStream));
            }

            // Keyed by debtor number, so a customer seen on several invoices is written once, with
            // the debtor and payment method code of the last invoice seen.
            var customers = new Dictionary<string, (IDebtor debtor, string paymentMethodCode)>();
            // The input is materialised once, so a lazy sequence is never enumerated twice.
            var vouchers = invoices.ToReadOnlyCollection();
            if (vouchers.Any())
            {
                var invoiceLines = new List<CsvLine>();
                foreach (var v in vouchers)
                {
                    // A null CashInvoice counts as an invoice, not a cash sale.
                    if (v.CashInvoice.GetValueOrDefault())
                    {
                        // Cash
                        if (!CustomersOnly)
                        {
                            var cash = GenerateCashJournalFile(v);
                            // Each cash voucher gets its own stream, named from its formatted
                            // number, and is written before the next voucher is handled.
                            WriteAsync(getFileStream("CASH_" + v.NumberFormatted), cash).WaitForResult();
                        }
                    }
                    else
                    {
                        // Invoice
                        if (v.Debtor?.Number != null)
                        {
                            customers[v.Debtor.Number] = (v.Debtor, v.PaymentMethodCode);
                        }

                        if (!CustomersOnly)
                        {
                            var invoice = GenerateInvoiceJournalFile(v);
                            invoiceLines.AddRange(invoice);
                        }
                    }
                }

                // All invoice vouchers share one INVOICE stream, which is requested only when
                // there is at least one line.
                if (!CustomersOnly && invoiceLines.Any())
                {
                    WriteAsync(getFileStream("INVOICE"), invoiceLines).WaitForResult();
                }

                // The customer file is written even when CustomersOnly is off, but only if an
                // invoice voucher supplied a numbered debtor.
                if (customers.Any())
                {
                    var customerLines = GenerateCustomerFile(customers.Values);
                    WriteAsync(getFileStream("CUSTOMER"), customerLines).WaitForResult();
                }
            }
        }

        private async Task WriteAsync([NotNull]Stream stream, [NotNull]IEnumerable<CsvLine> lines)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (lines == null)
            {
                throw new ArgumentNullException(nameof(lines));
            }

            // Disposing the writer also closes the stream that getFileStream returned.
            using (var writer = new StreamWriter(stream, _encoding))
            {
                foreach (var line in lines)
                {
                    await writer.WriteLineAsync(line.ToString()).ConfigureAwait(false);
                }
            }
        }
    }
}
