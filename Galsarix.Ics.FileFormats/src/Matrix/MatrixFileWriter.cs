/*
 * Turns ledger transactions into a Matrix import file. Any voucher type outside the supported set
 * is rejected first. Records are then built in memory: one customer-or-supplier record per
 * distinct debtor, then, for each voucher number, a header, one posting record per transaction and
 * a footer. Each record is numbered by its position in that list. Only after all records are built
 * is anything written, in code page 1252, with a comment line at the top and a blank line after
 * each voucher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.Matrix
{
    public class MatrixFileWriter : ITransactionsFileWriter
    {
        /// <summary>
        /// Used as the posting account for customer-ledger transactions, with 1500 when it has no
        /// value; the supplier account works the same way with 2400. Either value must be four
        /// characters, or the MatrixVoucherRecord setter throws.
        /// </summary>
        public string CustomerLedgerAccountNumber { get; set; }
        public string SupplierLedgerAccountNumber { get; set; }
        private readonly VoucherType[] _supportedVoucherTypes =
        {
            VoucherType.Invoice, VoucherType.CreditNote, VoucherType.Payment, VoucherType.Unknown, VoucherType.Cash
        };

        public void WriteTransactions(Stream stream, IEnumerable<ILedgerTransaction> transactions)
        {
            // Materialised once because the transactions are enumerated three times: for the type
            // check, for the debtors and for grouping.
            var ts = transactions.ToReadOnlyCollection();
            var unsupportedVoucherTypes = ts.Select(v => v.VoucherType).Where(v => !_supportedVoucherTypes.Contains(v)).Distinct().ToReadOnlyCollection();
            if (unsupportedVoucherTypes.Any())
                throw new NotSupportedException($"The following voucher types are not supported: {string.Join(", ", unsupportedVoucherTypes.Select(v => v.ToString()).ToArray())}");

            var lines = new List<MatrixCsvRecord>();
            // Each debtor is written once, as judged by DebtorEqualityComparer, and transactions
            // without a debtor contribute none.
            foreach (var debtor in ts.Where(t => t.Debtor != null).Select(t => t.Debtor).Distinct(new DebtorEqualityComparer()))
            {
                // lines.Count + 1 gives a 1-based running number shared by all record kinds; the
                // first debtor gets 1.
                lines.Add(new MatrixCustomerOrSupplierRecord(lines.Count + 1)
                          {
                              Number = debtor.Number,
                              Name = debtor.Name,
                              Address1 = debtor.Address.Address1,
                              Address2 = debtor.Address.Address2,
                              ZipCode = debtor.Address.ZipCode,
                              City = debtor.Address.City,
                              Phone = debtor.Phone,
                              CellPhone = debtor.CellPhone,
                              Email = debtor.Email,
                              OrganisationNumber = debtor.OrganisationNumber,

                          });
            }

            // Transactions sharing a voucher number form one voucher. A null or empty number
            // throws here, before anything has been written.
            foreach (var voucherGroup in ts.GroupBy(t => t.VoucherNumber))
            {
                // ReSharper disable once PossibleMultipleEnumeration
                var voucherNumber = voucherGroup.Key;
                if (string.IsNullOrEmpty(voucherNumber)) throw new Exception("Voucher number must be specified");
                // ReSharper disable PossibleMultipleEnumeration
                var invoiceNumber = voucherGroup.Select(t => t.InvoiceNumber).TrySingle();
                // A null result from TrySingle falls back to Unknown, which is in the supported
                // set.
                var voucherType = voucherGroup.Select(t => (VoucherType?)t.VoucherType).Distinct().TrySingle() ?? VoucherType.Unknown;
                // ReSharper restore PossibleMultipleEnumeration
                var voucherTypeName = voucherType.Translate();
                // The same text heads and closes the voucher: the translated type name and voucher
                // number, with the invoice part supplied only when an invoice number exists.
                var text = $"{voucherTypeName} {voucherNumber}".Append(invoiceNumber != null ? $", {Translations.InvoiceX.FormatString(invoiceNumber)}" : null, ", ", true);
                // ReSharper disable once PossibleMultipleEnumeration
                var date = voucherGroup.Max(v => v.Date);
                lines.Add(new MatrixVoucherHeaderRecord(lines.Count + 1)
                          {
                              VoucherDate = date,
                              Text = text,
                          });
                // ReSharper disable once PossibleMultipleEnumeration
                foreach (var transaction in voucherGroup)
                {
                    string accountNumber, customerNumber;
                    // A general-ledger line posts to its own account with no customer number. A
                    // customer or supplier line posts to the configured control account and moves
                    // its own account number into the customer-number field.
                    if (transaction.LedgerType == LedgerType.General)
                    {
                        accountNumber = transaction.AccountNumber;
                        customerNumber = null;
                    }
                    else if (transaction.LedgerType == LedgerType.Customer)
                    {
                        accountNumber = CustomerLedgerAccountNumber.GetValueOrDefault("1500");
                        customerNumber = transaction.AccountNumber;
                    }
                    else if (transaction.LedgerType == LedgerType.Supplier)
                    {
                        accountNumber = SupplierLedgerAccountNumber.GetValueOrDefault("2400");
                        customerNumber = transaction.AccountNumber;
                    }
                    else
                        throw new NotSupportedException($"Unsupported ledger type {transaction.LedgerType}");

                    // These setters throw on width violations such as an 8+ character customer
                    // number. That aborts the whole call before any output is written.
                    lines.Add(new MatrixVoucherRecord(lines.Count + 1)
                              {
                                  AccountNumber = accountNumber,
                                  DepartmentCode = transaction.DepartmentCode,
                                  CustomerNumber = customerNumber,
                                  Amount = transaction.GetAmount(),
                                  TaxCode = transaction.TaxCode.GetValueOrDefault(() => GetDefaultTaxCode(transaction)),
                                  InvoiceNumber = transaction.InvoiceNumber,
                                  Text = transaction.Text,
                                  ProjectCode = transaction.ProjectCode
                              });
                }

                // A footer closes every voucher, including one with a single transaction.
                lines.Add(new MatrixVoucherFooterRecord(lines.Count + 1)
                          {
                              Text = text
                          });
            }

            // Disposing the StreamWriter also closes the caller's stream.
            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                // The date in the comment line uses the current culture's short date format.
                writer.WriteLine("// Bilag for postering i Matrix Økonomisystem. Generert av ledgerexport.example " + DateTime.Today.ToShortDateString());
                writer.WriteLine();

                foreach (var line in lines)
                {
                    writer.WriteLine(line.GetText());
                    // The blank line after each footer separates vouchers in the output.
                    if (line is MatrixVoucherFooterRecord)
                        writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// Supplies a tax code when a transaction has none. Customer and supplier lines, lines
        /// without VAT, payments and cash vouchers get "0". General lines map their VAT class to a
        /// fixed code, so LowRate gives "3".
        /// </summary>
        private static string GetDefaultTaxCode(ILedgerTransaction transaction)
        {
            if (transaction.LedgerType != LedgerType.General || transaction.VatClass == VatClass.None ||
                transaction.VoucherType == VoucherType.Payment || transaction.VoucherType == VoucherType.Cash)
            {
                return "0";
            }

            // Low-rate goods or services.
            if (transaction.VatClass == VatClass.LowRate)
            {
                return "3";
            }
            // High-rate goods and services
            if (transaction.VatClass == VatClass.HighRate)
            {
                return "10";
            }
            // Transport-, communication- and food services
            if (transaction.VatClass == VatClass.TransportOrFood)
            {
                return "13";
            }
            // Basis for calculation of tax
            if (transaction.VatClass == VatClass.NegativeBaseAmount)
            {
                return "33";
            }
            // Any other VAT class throws, and the message includes the transaction's text form.
            throw new Exception("Failed to get default tax code for VAT class " + transaction.VatClass + Environment.NewLine + transaction);
        }
    }
}
