/*
 * Turns vouchers into layout 308 CSV text. WriteInvoices flattens the ledger transactions of every
 * non-null voucher and groups them by ledger type. It then maps each group through one converter
 * to a debtor, general ledger or supplier line. All lines go to a single stream, taken once from
 * the getFileStream callback, and they share one running line number that starts at 0.
 * CreditorCountryCode and CreditorCurrencyCode must be set before writing. The Stream overloads
 * collect this output in a memory stream and copy it as UTF-8 text to the caller's stream.
 */
namespace Galsarix.Ics.FileFormats.Cdk
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Galsarix.Ics.Library;

    public class CdkLayout308FileWriter : IMultipleInvoiceFilesWriter, ISingleInvoiceFileWriter
    {
        [Description("Alpha-2 | For example: NO, SE, DK")]
        public string CreditorCountryCode { get; set; }

        [Description("Default currency for creditor. For example: NOK")]
        public string CreditorCurrencyCode { get; set; }

        /// <summary>
        /// Shared signature of the three As...Line converters; their more specific return types
        /// still bind, because delegate return types are covariant for reference types.
        /// </summary>
        private delegate CsvLine ToCsvLine(int lineNumber, ILedgerTransaction lt, string creditorCountryCode, string creditorCurrency);

        public void WriteInvoices(IEnumerable<IVoucher> vouchers, Func<string, Stream> getFileStream)
        {
            if (vouchers == null)
            {
                throw new ArgumentNullException(nameof(vouchers));
            }

            if (getFileStream == null)
            {
                throw new ArgumentNullException(nameof(getFileStream));
            }

            if (CreditorCountryCode.IsNullOrEmpty())
            {
                throw new NotSupportedException($"{nameof(this.CreditorCountryCode)} must be set");
            }

            if (CreditorCurrencyCode.IsNullOrEmpty())
            {
                throw new NotSupportedException($"{nameof(this.CreditorCurrencyCode)} must be set");
            }

            // Null vouchers are skipped before their ledger transactions are flattened into one
            // list.
            var ledgerTransactions = vouchers.ToReadOnlyCollection().Where(v => v != null).SelectMany(v => v.LedgerTransactions).ToReadOnlyCollection();

            // getFileStream is called once, with null as its argument. Disposing the writer at the
            // end of the method flushes it and also closes the returned stream.
            using var output = new StreamWriter(getFileStream(null));
            int lineNumber = 0;

            // GroupBy keeps the order in which each ledger type first appears, so the output is
            // grouped by type in that order and not in voucher order.
            var transactionLinesByLedgerType = ledgerTransactions.GroupBy(lt => new { lt.LedgerType });
            foreach (var ledgerTransactions2Line in transactionLinesByLedgerType)
            {
                ToCsvLine ledgerTransactions2CsvLine;
                switch (ledgerTransactions2Line.Key.LedgerType)
                {
                    case LedgerType.Debtor:
                        ledgerTransactions2CsvLine = AsDebtorCsvLine;
                        break;
                    case LedgerType.Kredit:
                        ledgerTransactions2CsvLine = AsSalesCsvLine;
                        break;
                    case LedgerType.Supplier:
                        ledgerTransactions2CsvLine = AsSupplierCsvLine;
                        break;
                    // Any other ledger type throws here, after the lines of earlier groups have
                    // already been written.
                    default:
                        throw new NotSupportedException($"{nameof(LedgerType)} value: {ledgerTransactions2Line.Key.LedgerType} is not supported yet.");
                }
                foreach (var ledgerTransaction in ledgerTransactions2Line)
                {
                    // lineNumber keeps counting across groups, so two debtor transactions and one
                    // supplier transaction get the numbers 0, 1 and 2.
                    var line = ledgerTransactions2CsvLine(lineNumber++, ledgerTransaction, this.CreditorCountryCode, this.CreditorCurrencyCode);
                    output.WriteLineAsync(line.ToString()).WaitForResult();
                }
            }
        }

        public CdkLayout308DebitorTransactionLine AsDebtorCsvLine(int lineNumber, ILedgerTransaction lt, string creditorCountryCode, string creditorCurrency)
        {
            if (lt == null)
            {
                throw new ArgumentNullException(nameof(lt));
            }

            // Department falls back to "0" when null, and VoucherDate repeats the booking date.
            // The voucher type goes into its required column as the enum's integer value.
            var result = new CdkLayout308DebitorTransactionLine(lineNumber)
            {
                BookingDate = lt.Date,
                DueDate = lt.DateDue,
                AccountNumber = lt.AccountNumber,
                Department = lt.DepartmentCode ?? "0",
                CreditAmount = lt.Credit,
                DebitAmount = lt.Debit,
                Text = lt.Text,
                VoucherNumber = lt.VoucherNumber,
                VoucherDate = lt.Date,
                VoucherTypeCode = ((int)lt.VoucherType).ToInvariantCultureString(), // required
                ReferenceNumber = lt.InvoiceNumber
            };

            return result;
        }

        public CdkLayout308GeneralLedgerTransactionLine AsSalesCsvLine(int lineNumber, ILedgerTransaction lt, string creditorCountryCode, string creditorCurrency)
        {
            if (lt == null)
            {
                throw new ArgumentNullException(nameof(lt));
            }

            // The voucher type code is copied as a string, and the line's setter throws on a null
            // or whitespace code. The department falls back to "0" only when null. VatCode takes
            // the transaction's tax code, and GetDefaultVatCode supplies one when none is given.
            var result = new CdkLayout308GeneralLedgerTransactionLine(lineNumber)
            {
                BookingDate = lt.Date,
                AccountNumber = lt.AccountNumber,
                Department = lt.DepartmentCode ?? "0",
                CreditAmount = lt.Credit,
                DebitAmount = lt.Debit,
                Text = lt.Text,
                VoucherNumber = lt.VoucherNumber,
                VoucherTypeCode = lt.VoucherTypeCode,
                Source = "1", // Interface The transaction results from an interface with an external data file. Source can be up to 14 characters (alphanumeric).
                VatCode = lt.TaxCode.GetValueOrDefault(() => this.GetDefaultVatCode(lt))
            };
            return result;
        }

        /// <summary>
        /// Outgoing gives "3", Intgoing gives "4" and Exempt gives "0"; any other VAT class throws
        /// NotSupportedException.
        /// </summary>
        public string GetDefaultVatCode(ILedgerTransaction transaction)
        {
            if (transaction.VatClass == VatClass.Outgoing)
            {
                return "3";
            }

            if (transaction.VatClass == VatClass.Intgoing)
            {
                return "4";
            }

            if (transaction.VatClass == VatClass.Exempt)
            {
                return "0";
            }

            throw new NotSupportedException($"Unable to determine default VAT code for VAT class {transaction.VatClass} (ledger transaction {transaction})");
        }

        public CdkLayout308SupplierTransactionLine AsSupplierCsvLine(int lineNumber, ILedgerTransaction lt, string creditorCountryCode, string creditorCurrency)
        {
            if (lt == null)
            {
                throw new ArgumentNullException(nameof(lt));
            }

            if (creditorCountryCode.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(creditorCountryCode));
            }

            if (creditorCurrency.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(creditorCurrency));
            }

            // A transaction counts as foreign when it names a currency that EqualText finds
            // different from the creditor's; an empty currency means the creditor's own.
            var hasForeignCurrency = lt.Currency.IsNotNullOrEmpty() && !lt.Currency.EqualText(creditorCurrency);
            var result = new CdkLayout308SupplierTransactionLine(lineNumber)
            {
                BookingDate = lt.Date,
                DueDate = lt.DateDue,
                AccountNumber = lt.AccountNumber,
                VatAmount = lt.GetVatAmount(creditorCountryCode),
                CurrencyCode = lt.Currency,
            };

            // For a foreign transaction, the plain amounts are zero and the values move to the
            // currency amount columns. With creditor currency NOK and a EUR credit of 100,
            // CreditAmount is 0 and CreditCurrencyAmount is 100. Otherwise the currency amounts
            // stay null.
            result.CreditAmount = hasForeignCurrency ? 0m : lt.Credit;
            result.DebitAmount = hasForeignCurrency ? 0m : lt.Debit;
            result.Text = lt.Text;
            result.VoucherNumber = lt.VoucherNumber;
            result.VoucherDate = lt.Date;
            result.VoucherTypeCode = ((int)lt.VoucherType).ToInvariantCultureString(); // required
            result.InvoiceNumber = lt.InvoiceNumber;
            // The VAT code here is the VatClass enum name, not the numeric code that
            // GetDefaultVatCode returns.
            result.VatCode = lt.VatClass.ToString();

            result.CreditCurrencyAmount = !hasForeignCurrency ? (decimal?)null : lt.Credit;
            result.DebitCurrencyAmount = !hasForeignCurrency ? (decimal?)null : lt.Debit;

            return result;
        }

        public void WriteInvoice(Stream stream, IVoucher voucher)
        {
            this.WriteInvoices(stream, new[] { voucher });
        }

        public void WriteInvoices(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Each stream the callback hands out is kept, so its content can be read back after
            // the writer has closed it.
            var streams = new List<MemoryStream>();
            MemoryStream ToMemoryStream(string voucherNumber)
            {
                var result = new MemoryStream();
                streams.Add(result);
                return result;
            }

            this.WriteInvoices(vouchers, vn => ToMemoryStream(vn));

            // ToArray still works on a closed MemoryStream. The bytes are decoded as UTF-8, the
            // encoding a StreamWriter uses by default.
            var text = string.Join(Environment.NewLine, streams.Select(s => Encoding.UTF8.GetString(s.ToArray())));
            foreach (var memoryStream in streams)
            {
                memoryStream?.Dispose();
            }

            // Disposing this writer also closes the caller's stream.
            using var streamWriter = new StreamWriter(stream);
            streamWriter.WriteAsync(text).WaitForResult();
        }
    }
}
