/*
 * Flattens the ledger transactions of every voucher into one Sage journal CSV file and writes it
 * to the stream. Each transaction becomes one SageJournalTransactionRecord, numbered from 1 in
 * enumeration order. Tax columns are filled when the VAT amount for the resolved country is
 * non-zero. A batch without any ledger transactions throws ArgumentNullException before anything
 * is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Sage
{
    public class SageJournalTransactionsFileWriter
    {
        /// <summary>
        /// Fallback country for the VAT calculation when a transaction's debtor has no address
        /// country.
        /// </summary>
        public String DefaultCountryCode { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchersEnumerable)
        {
            Write(stream, vouchersEnumerable, null);
        }
        
        public void Write(Stream stream, IEnumerable<IVoucher> vouchersEnumerable, Action<String> debug)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (vouchersEnumerable == null) throw new ArgumentNullException(nameof(vouchersEnumerable));

            var file = new GenericCsvFile();
            // Materialised so that the emptiness check and the loop enumerate the vouchers only
            // once.
            var ledgerTransactions = vouchersEnumerable.SelectMany(v => v.LedgerTransactions).ToReadOnlyCollection();

            if (!ledgerTransactions.Any())
                throw new ArgumentNullException(nameof(ledgerTransactions), @"No ledger transactions were found in the batch.");

            int i = 0;
            foreach (var transaction1 in ledgerTransactions)
            {
                foreach (var transaction2 in new[] { transaction1 })
                {
                    // The record number increments from 1. A capacity of 11 columns covers the
                    // highest position used, which is the IsDebit flag at 10.
                    var line = new SageJournalTransactionRecord(++i, 11)
                        {
                            TransactionDate = transaction2.Date,
                            Description = transaction2.Text,
                            Reference = transaction2.VoucherNumber,
                            TaxType = transaction2.VatClass.ToString(),
                            Account = transaction2.AccountNumber,
                            Project = transaction2.ProjectCode
                        };

                    // The country comes from the debtor address of the transaction and falls back
                    // to DefaultCountryCode. A transaction without a debtor therefore always uses
                    // the default.
                    var countryCode = transaction2?.Debtor?.Address?.CountryCode ?? transaction1?.Debtor?.Address?.CountryCode ?? DefaultCountryCode;
                    var taxAmount = transaction2.GetVatAmount(countryCode);
                    // A non-zero tax amount writes Y, the amount and the transaction's tax code.
                    // Zero tax writes N and 0 and leaves the tax account empty.
                    if (taxAmount != 0m)
                    {
                        line.UseTax = true;
                        line.TaxAmount = taxAmount;
                        line.TaxAccount = transaction2.TaxCode;
                    }
                    else
                    {
                        line.UseTax = false;
                        line.TaxAmount = 0;
                    }

                    // Debit takes precedence, so a transaction with both sides non-zero writes
                    // only its debit. For example, debit 0 and credit 50 writes Amount 50 with
                    // IsDebit N. When both are zero, the amount and direction stay unset but the
                    // record is still added.
                    if (transaction2.Debit != 0)
                    {
                        line.Amount = transaction2.Debit;
                        line.IsDebit = true;
                    }
                    else if (transaction2.Credit != 0)
                    {
                        line.Amount = transaction2.Credit;
                        line.IsDebit = false;
                    }
                    file.Add(line);
                }
            }
            
            file.WriteTo(stream);
        }
    }
}
