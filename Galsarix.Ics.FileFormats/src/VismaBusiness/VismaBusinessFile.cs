/*
 * Builds an import file in memory from ledger transactions and debtors, or holds one filled by the
 * parser, and writes it out as a text stream of commands and tables. The building constructor
 * first creates one account record per debtor. AddBatches then groups the nonzero transactions by
 * month into batches of transaction records. WriteTo emits, in order, an optional log-file
 * wrapper, an optional client block, the account table, the batch and transaction tables, and
 * optional bundle update commands, all read from the shared Accounts and Batches collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaBusinessFile
    {
        private readonly IVismaBusinessFileSettings _settings;

        public VismaBusinessFile(
            string clientNumber,
            IEnumerable<ILedgerTransaction> transactions,
            IEnumerable<Contracts.IDebtor> debtors,
            IVismaBusinessFileSettings settings,
            ITaxCodeProvider taxCodeProvider,
            IVismaBusinessCurrencyResolver currencyResolver,
            IVismaBusinessCountryCodeResolver countryCodeResolver,
            ICurrencyRateProvider currencyRates,
            string webPgValueTemplate,
            string dstGrValueTemplate,
            bool writeTransactionClass,
            bool writeBundleName,
            string seriesNumber)
            : this(settings)
        {
            // Chaining to the settings constructor runs first and creates the Accounts and Batches
            // collections that this body then fills.
            ClientNumber = clientNumber;
            var transactionsCollection = transactions.ToReadOnlyCollection();
            var debtorsCollection = debtors.ToReadOnlyCollection();

            if (debtorsCollection != null)
            {
                foreach (var debtor in debtorsCollection)
                {
                    // A debtor's currency comes from the first debtor-ledger transaction with the
                    // same account number; a debtor with no such transaction gets a null currency.
                    var debtorTransaction = transactionsCollection
                        .FirstOrDefault(t => t.LedgerType == LedgerType.Debtor && t.AccountNumber == debtor.Number);
                    var debtorCurrency = debtorTransaction?.Currency;
                    var account = new VismaBusinessAccountRecord(
                        debtor,
                        debtorCurrency,
                        0,
                        currencyResolver,
                        countryCodeResolver);
                    // Because accounts are indexed by number, a later debtor with a repeated
                    // number replaces the earlier one.
                    Accounts[debtor.Number] = account;
                }
            }

            AddBatches(
                settings,
                taxCodeProvider,
                currencyResolver,
                currencyRates,
                transactionsCollection,
                debtorsCollection,
                webPgValueTemplate,
                dstGrValueTemplate,
                writeTransactionClass, 
                writeBundleName,
                seriesNumber);
        }

        private void AddBatches(
            IVismaBusinessFileSettings settings,
            ITaxCodeProvider taxCodeProvider,
            IVismaBusinessCurrencyResolver currencyResolver,
            ICurrencyRateProvider currencyRates,
            IEnumerable<ILedgerTransaction> transactionsCollection,
            IReadOnlyCollection<IDebtor> debtorsCollection,
            string webPgValueTemplate,
            string dstGrValueTemplate,
            bool writeTransactionClass,
            bool writeBundleName,
            string seriesNumber)
        {
            var errors = new List<Exception>();
            // Zero-amount transactions are dropped before grouping, so they never reach a batch.
            var monthlyGroups = transactionsCollection
                .Where(t => t.GetAmount() != decimal.Zero)
                .GroupBy(t =>
                {
                    // The key is the month's last day: the 14th of February becomes the 1st, then
                    // the 1st of March, then the last day of February. All transactions from one
                    // month therefore share one key.
                    var month = new DateTime(t.Date.Year, t.Date.Month, 1).AddMonths(1);
                    return month.AddDays(-1);
                });

            foreach (var transactions in monthlyGroups)
            {
                // The record index restarts at 1 for each month and advances even when a record
                // fails, so each index matches the transaction's position within its month group.
                var i = 1;
                var transactionRecords = new List<VismaBusinessTransactionRecord>();
                foreach (var transaction in transactions)
                {
                    try
                    {
                        IDebtor debtor = null;
                        // Only debtor-ledger transactions are looked up; all other transactions
                        // get a null debtor.
                        if (debtorsCollection != null && transaction.LedgerType == LedgerType.Debtor)
                        {
                            debtor = debtorsCollection.FirstOrDefault(d => d.Number == transaction.AccountNumber);
                        }

                        transactionRecords.Add(new VismaBusinessTransactionRecord(
                            i,
                            settings,
                            transaction,
                            debtor,
                            taxCodeProvider ?? new VismaBusinessTaxCode(),
                            currencyResolver,
                            currencyRates,
                            webPgValueTemplate,
                            dstGrValueTemplate,
                            writeTransactionClass));
                    }
                    catch (Exception e)
                    {
                        // Failures are collected rather than thrown, so every transaction in every
                        // month is attempted and all problems are reported together.
                        errors.Add(e);
                    }

                    i++;
                }

                // The batch date is the latest transaction date in the group, not the month-end
                // key. The batch is added even when some of its records failed.
                Batches.Add(new VismaBusinessBatch(@_settings, transactions.Max(t => t.Date), transactionRecords, writeBundleName, seriesNumber));
            }

            // A single error is thrown on its own, and several are wrapped in an
            // AggregateException. Since this runs from the constructor, the caller receives no
            // file in either case.
            if (errors.Count == 1)
            {
                throw errors.Single();
            }

            if (errors.Count > 1)
            {
                throw new AggregateException(errors);
            }
        }

        /// <summary>
        /// Sets up empty collections only; the parser uses this constructor and fills the file
        /// itself.
        /// </summary>
        public VismaBusinessFile(IVismaBusinessFileSettings settings)
        {
            @_settings = settings;
            Accounts = new Dictionary<string, VismaBusinessAccountRecord>();
            Batches = new List<VismaBusinessBatch>();
        }

        public string ClientNumber { get; set; }

        public Dictionary<string, VismaBusinessAccountRecord> Accounts { get; private set; }

        public List<VismaBusinessBatch> Batches { get; set; }

        public void WriteTo(StreamWriter writer, bool updateBundle, bool writeAccounts, bool updateAccounts, string logFilePath)
        {
            if (!string.IsNullOrEmpty(logFilePath))
            {
                writer.WriteLine("@OPEN_LOG_FILE(\"" + logFilePath + "\")");
            }

            if (!string.IsNullOrEmpty(ClientNumber))
            {
                writer.WriteLine("@FIRM_BEGIN(" + ClientNumber + ")");
                writer.WriteLine();
            }

            if (writeAccounts)
            {
                // Only accounts with a non-empty name are written. If none has a name, the whole
                // account section, including its import-method line, is left out.
                var namedAccounts = Accounts
                    .Where(a => !string.IsNullOrEmpty(a.Value.Name))
                    .ToDictionary();
                if (namedAccounts.Any())
                {
                    // Method 1 is written only when updateAccounts is set and at least one
                    // transaction in any batch has a voucher type other than Purchase or Cash;
                    // otherwise method 3 is written.
                    if (updateAccounts && Batches.Any(b => b.Transactions.Any(t => t.VoucherType != VoucherType.Purchase && t.VoucherType != VoucherType.Cash)))
                    {
                        writer.WriteLine("@IMPORT_METHOD(1)");
                    }
                    else
                    {
                        writer.WriteLine("@IMPORT_METHOD(3)");
                    }

                    writer.WriteLine();

                    // Headers are computed across all named accounts so each row uses the same
                    // column set, and only the first row is told to write the header.
                    var headers = namedAccounts.Values.GetHeaders();

                    foreach (var account in namedAccounts.Values.Select((a, i) => new { Account = a, Index = i }))
                    {
                        account.Account.Write(writer, headers, account.Index == 0);
                    }

                    writer.WriteLine();
                }
            }

            if (Batches.Any())
            {
                writer.WriteLine("@IMPORT_METHOD(3)");

                // Batch headers span all batches and transaction headers span all transactions in
                // all batches, so every batch table shares one column list and every transaction
                // table shares another.
                var batchHeaders = Batches.GetHeaders();
                var transactionHeaders = Batches
                    .SelectMany(b => b.Transactions)
                    .GetHeaders();

                foreach (var batch in Batches)
                {
                    writer.WriteLine();

                    // Every batch writes its own header line, while within each batch's
                    // transaction table only the first transaction writes one.
                    batch.Write(writer, batchHeaders, true);

                    writer.WriteLine();

                    foreach (var transaction in batch.Transactions.Select((t, i) => new { Transaction = t, Index = i }))
                    {
                        transaction.Transaction.Write(writer, transactionHeaders, transaction.Index == 0);
                    }
                }

                if (updateBundle)
                {
                    writer.WriteLine();

                    writer.WriteLine("@DEFAULT_PARAMETERS(1)");
                    writer.WriteLine("@OPEN_SUBWINDOW(44)");

                    // Each batch is located by searching for its Description, and a command is
                    // then run on the match.
                    foreach (var batch in Batches)
                    {
                        writer.WriteLine();

                        writer.WriteLine("@GO_TO_COLUMN(846)");
                        writer.WriteLine("@FIND(\"" + batch.Description + "\")");
                        writer.WriteLine("@EXEC_PMC(156)");
                    }
                }
            }

            // FIRM_END and CLOSE_LOG_FILE close the blocks in the reverse order of opening and use
            // the same conditions, which keeps each pair matched.
            if (!string.IsNullOrEmpty(ClientNumber))
            {
                writer.WriteLine("@FIRM_END(" + ClientNumber + ")");
                writer.WriteLine();
            }

            if (!string.IsNullOrEmpty(logFilePath))
            {
                writer.WriteLine("@CLOSE_LOG_FILE()");
            }
        }
    }
}
