/*
 * Holds a bundle record, written under the "WaBnd" tag, together with a list of transaction
 * records, and turns those transactions into vouchers. A batch is either built from a date and a
 * set of transactions, or wrapped around an existing file record and then filled through Add.
 * GetVouchers groups the transactions by voucher number and returns invoices, credit notes, cash
 * invoices or journal vouchers, changing the records it returns as it goes. The batch itself also
 * acts as one journal voucher numbered by its date. Reading that voucher's ledger transactions
 * checks that each currency balances and may renumber every transaction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.VismaBusiness;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    /// <summary>
    /// A bundle of transaction records that can be exported as a file record or read as vouchers.
    /// </summary>
    public sealed class VismaBusinessBatch : VismaBusinessFileRecord, IVoucher
    {
        /// <summary>
        /// Read only by the IVoucher ledger-transaction getter, which uses its AllowDifferences
        /// flag.
        /// </summary>
        private readonly IVismaBusinessFileSettings _settings;
        /// <summary>
        /// Cached value date. It is null until the init accessor runs or the getter first parses
        /// the ValDt column.
        /// </summary>
        private DateTime? _date;

        /// <summary>
        /// The description joins the month of the date with the current time down to milliseconds,
        /// so batches built at different moments get different texts. Name is given that same text
        /// only when writeBundleName is true. A null transaction sequence becomes an empty list. An
        /// empty series number leaves the SrNo column unset.
        /// </summary>
        public VismaBusinessBatch([NotNull] IVismaBusinessFileSettings settings, DateTime date, IEnumerable<VismaBusinessTransactionRecord> transactions, bool writeBundleName, string seriesNumber) : base("WaBnd")
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Date = date;
            Description = $"invoicing.example {date:yyyy-MM} {DateTime.Now:yyMMddHHmmssfff}";

            if (writeBundleName)
                Name = Description;

            SourceType = "12";
            Transactions = transactions?.ToList() ?? new List<VismaBusinessTransactionRecord>();

            if (seriesNumber.IsNotNullOrEmpty())
                SeriesNumber = seriesNumber;
        }

        /// <summary>
        /// Copies the fields of an existing record. Date is not set here, so the first read of Date
        /// parses ValDt from those copied fields. Transactions starts empty and is filled through
        /// Add.
        /// </summary>
        public VismaBusinessBatch([NotNull] IVismaBusinessFileSettings settings, VismaBusinessFileRecord record) : base("WaBnd", record)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Transactions = new List<VismaBusinessTransactionRecord>();
        }

        public DateTime Date
        {
            get
            {
                // Parsing runs once, and the result is cached in _date for later reads.
                if (!_date.HasValue)
                {
                    try
                    {
                        _date = GetDate("ValDt");
                    }
                    catch (Exception)
                    {
                        // Fallback when GetDate fails. Every non-digit is stripped, so a value
                        // written with dashes or slashes becomes plain digits. Only an 8-digit
                        // result is parsed with DateFormat. Any other length rethrows the original
                        // exception.
                        var text = Regex.Replace(Get<string>("ValDt"), "[^0-9]", "");

                        if (text.Length == 8)
                            _date = DateTime.ParseExact(text, DateFormat, CultureInfo.InvariantCulture);
                        else
                            throw;
                    }

                    // A parsed DateTime.MinValue is replaced by the latest transaction date. With
                    // no transactions, MinValue is returned unchanged.
                    if (_date == DateTime.MinValue && Transactions.Any())
                    {
                        _date = Transactions
                            .Max(t => t.Date);
                    }
                }

                return _date.Value;
            }
            init
            {
                // Setting the cache and the column together means the getter never needs to parse
                // a date that was set here.
                _date = value;
                Set("Valdt", value);
            }
        }

        /// <summary>
        /// Name, Description, SourceType and SeriesNumber each read their column through the
        /// indexer and write it with Set.
        /// </summary>
        public string Name
        {
            get => this["Nm"];
            set => Set("Nm", value);
        }

        public string Description
        {
            get => this["Descr"];
            set => Set("Descr", value);
        }

        public string SourceType
        {
            get => this["SrcTp"];
            set => Set("SrcTp", value);
        }

        public string SeriesNumber
        {
            get => this["SrNo"];
            set => Set("SrNo", value);
        }

        /// <summary>
        /// The three fixed columns come first and the remaining keys follow. The case-insensitive
        /// Distinct keeps the first spelling it meets, so a key that differs only in case from a
        /// fixed column is dropped.
        /// </summary>
        public override string[] GetColumns()
        {
            return new[] {"Valdt", "Descr", "SrcTp"}
                .Union(Keys)
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .ToArray();
        }

        public List<VismaBusinessTransactionRecord> Transactions { get; }

        /// <summary>
        /// This has a side effect. When debtorRecordByTaxCode is true, it sets the record's
        /// DebtorRecordByTaxCode flag before IsInvoice and IsCreditNote are read. It never sets the
        /// flag back to false.
        /// </summary>
        private bool IsMainRecord(VismaBusinessTransactionRecord record, bool debtorRecordByTaxCode)
        {
            if (debtorRecordByTaxCode)
                record.DebtorRecordByTaxCode = true;

            return record.IsInvoice || record.IsCreditNote;
        }
        
        private IVoucher GetOneInvoicePerBundle()
        {
            var invoices = Transactions.Where(t => IsMainRecord(t,DebtorRecordByTaxCode())).ToCollection();
            
            // Exactly one invoice or credit note is required in this mode. Zero or several main
            // records throw.
            if (invoices.Count != 1)
                throw new Exception($"Expected 1 invoice/credit note, found {invoices.Count}");
            
            var voucher = invoices.Single().AsVoucher(withDebtor: true, withLedgerTransactions: true, withInvoiceLines: true, withTotals: true, includeOutsideVatTransactions: true);

            // The voucher's ledger transactions are replaced by every transaction in the bundle,
            // including the main record. Each one is stamped with the voucher's formatted number
            // and invoice number.
            voucher.LedgerTransactions = Transactions.Select(t =>
            {
                var ledgerTransaction = t.AsLedgerTransaction();
                ledgerTransaction.VoucherNumber = voucher.NumberFormatted;
                ledgerTransaction.InvoiceNumber = voucher.InvoiceNumber;
                return ledgerTransaction;
            }).ToArray();

            return voucher;
        }

        private bool DebtorRecordByTaxCode()
        {
            // True when any transaction's tax code is not treated as empty or "0" by
            // IsNullOrDefault. The result applies to the whole bundle.
            return Transactions.Any(t => !t.TaxCode.IsNullOrDefault("0", StringComparison.Ordinal));
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is grouped or changed until the caller enumerates
        /// it. When oneInvoicePerBundle is true, the bundle yields a single voucher and the other
        /// flags are ignored.
        /// </summary>
        public IEnumerable<IVoucher> GetVouchers(bool onlyInvoicesAndCreditNotes, bool oneInvoicePerBundle, bool alwaysUseVoucherNumber)
        {
            if (oneInvoicePerBundle)
            {
                yield return GetOneInvoicePerBundle();
                yield break;
            }
            
            var debtorRecordByTaxCode = DebtorRecordByTaxCode();
            
            // When alwaysUseVoucherNumber is true, groups are keyed by the voucher number.
            // Otherwise they are keyed by the formatted number, falling back to the voucher number
            // when that is absent.
            foreach (var number in Transactions.GroupBy(t => alwaysUseVoucherNumber ? t.VoucherNumber : t.NumberFormatted.GetValueOrDefault(t.VoucherNumber)))
            {
                var records = number.Where(t => IsMainRecord(t, debtorRecordByTaxCode)).ToArray();

                // A group with one main record becomes that record's voucher. The exception is
                // when alwaysUseVoucherNumber is set without onlyInvoicesAndCreditNotes, in which
                // case the group goes to the journal branch. For example, an invoice with three
                // other lines yields the invoice with all four records, itself included, added as
                // ledger transactions.
                if (records.Length == 1 && (!alwaysUseVoucherNumber || onlyInvoicesAndCreditNotes))
                {
                    var voucher = records.Single();

                    foreach (var record in number)
                    {
                        // A main record with a voucher type passes that type on to every record in
                        // its group.
                        if (voucher.VoucherType != VoucherType.None)
                            record.VoucherType = voucher.VoucherType;

                        voucher.AddLedgerTransaction(record);
                    }

                    yield return voucher;
                }
                else
                {
                    if (onlyInvoicesAndCreditNotes)
                    {
                        // Cash-invoice detection needs at least two main records whose amounts net
                        // to zero, for example a sale of +1000 offset by a payment of -1000.
                        if (records.Sum(r => r.Amount) == 0 && records.Length > 1)
                        {
                            var cashRecords = new List<VismaBusinessTransactionRecord>();
                            var foundMatchingRecord = false;

                            // This is the total of base-ledger lines on cash accounts, which is
                            // the payment posted in this group.
                            var stackedPayment = number.Where(t => t.LedgerType == LedgerType.Base && NorwegianAccountingStandards.IsCashAccountTransaction(t)).Sum(t => t.Amount);

                            // Main records whose amount equals the payment total are the candidate
                            // cash invoices. If +1000 and -1000 are the main records and the cash
                            // lines sum to +1000, only the +1000 record is kept.
                            foreach (var r in records.Where(r => stackedPayment == r.Amount))
                            {
                                foundMatchingRecord = true;
                                cashRecords.Add(r);
                            }

                            if (foundMatchingRecord)
                            {
                                // When several records match, the highest amount is kept. Among
                                // equal amounts, records with a Kid sort first because false
                                // orders before true.
                                if (cashRecords.Count != 1)
                                {
                                    if (records.Sum(i => i.Amount) == 0)
                                    {
                                        cashRecords = new List<VismaBusinessTransactionRecord> { cashRecords.OrderByDescending(i => i.Amount).ThenBy(i => string.IsNullOrEmpty(i.Kid)).First() };
                                    }
                                    else
                                    {
                                        throw new Exception(
                                            $"Invoice {number.Key} looks like a cash invoice, but after removing payment records, there were {cashRecords.Count} main records left" +
                                            Environment.NewLine +
                                            string.Join(Environment.NewLine, cashRecords.Select(i => i.LedgerType + " " + i.AccountNumber + " " + i.Amount.ToAmountString() + $" ({i.VoucherTypeCode}) " + i.Text)) +
                                            Environment.NewLine +
                                            Environment.NewLine +
                                            "All main records: " +
                                            string.Join(Environment.NewLine, records.Select(i => i.LedgerType + " " + i.AccountNumber + " " + i.Amount.ToAmountString() + $" ({i.VoucherTypeCode}) " + i.Text))
                                        );
                                    }
                                }

                                var totalCashInvoice = cashRecords.Single();

                                totalCashInvoice.CashInvoice = true;

                                // A cash sale is turned into a credit note when the matching main
                                // record is below zero, and into an invoice otherwise.
                                if (totalCashInvoice.VoucherType == VoucherType.CashSale)
                                    totalCashInvoice.VoucherType = totalCashInvoice.Amount < 0 ? VoucherType.CreditNote : VoucherType.Invoice;

                                // Every record in the group, the chosen one included, becomes a
                                // ledger transaction of the cash invoice.
                                totalCashInvoice.AddLedgerTransactions(number);

                                yield return totalCashInvoice;
                            }
                            else
                            {
                                // This branch runs only when nothing matched, so cashRecords is
                                // empty and the group yields no voucher.
                                foreach (var r in cashRecords)
                                    yield return r;
                            }
                        }
                        else
                        {
                            // Each main record is yielded on its own, without adding the group's
                            // other lines. A group with no main record yields nothing.
                            foreach (var r in records)
                                yield return r;
                        }
                            
                    }
                    else
                    {
                        // Journal branch: one voucher is built from all records in the group,
                        // dated at the group's latest transaction date.
                        var date = number.Max(t => t.Date);
                        // A key that is empty or "0" is replaced by the date as yyMMdd, and that
                        // number is filled into lines that lack one.
                        var voucherNumber = number.Key.IsNullOrDefault("0", StringComparison.Ordinal) ? date.ToString("yyMMdd") : number.Key;

                        var ledgerTransactions = number.Select(l =>
                        {
                            try
                            {
                                var lt = l.AsLedgerTransaction();

                                if (lt.VoucherType == VoucherType.None)
                                    lt.VoucherType = VoucherType.Journal;

                                if (lt.VoucherNumber.IsNullOrDefault("0", StringComparison.Ordinal))
                                    lt.VoucherNumber = voucherNumber;

                                if (l.AccountNumber.IsNullOrEmpty())
                                    throw new Exception($"Account Number was not specified on record: {lt}");

                                return lt;
                            }
                            catch (Exception ex)
                            {
                                // When the record knows its source line, the failure is wrapped
                                // with that line number and source identification. Otherwise the
                                // original exception is rethrown unchanged.
                                if (l.SourceFileLineNumber != null)
                                    throw new Exception($"Failed to get ledger transaction from record line number: {l.SourceFileLineNumber}{Environment.NewLine}Source: {l.SourceFileIdentification}" , ex);

                                throw;
                            }
                        }).ToArray();

                        var debtorTransactions = ledgerTransactions.DebtorTransactions().ToReadOnlyCollection();
                        // A debtor is set only when all debtor lines share one account number. A
                        // null debtor makes the voucher a journal.
                        var debtor = debtorTransactions.Select(t => t.AccountNumber).Distinct().Count() == 1 ? debtorTransactions.First().Debtor : null;

                        // A general ledger line with no account number throws here rather than
                        // silently failing the sales-range test.
                        var salesTransactions = ledgerTransactions.GeneralLedgerTransactions().Where(t => NorwegianAccountingStandards.AllSalesAccounts
                            .Any(sa => sa.InRange(t.AccountNumber.ThrowIfNullOrWhiteSpace($"Account Number was not specified on record: {t}"))))
                            .ToReadOnlyCollection();

                        var isCredit = false;
                        var cashTransactions = ledgerTransactions.GeneralLedgerTransactions().Where(NorwegianAccountingStandards.IsCashAccountTransaction).ToReadOnlyCollection();

                        // The credit decision is made in order. A sales total above zero means a
                        // credit. With zero sales, the sign of the cash total decides when cash
                        // lines exist. Otherwise a negative debtor total means a credit.
                        if (salesTransactions.GetAmount() > 0)
                        {
                            isCredit = true;
                        }
                        else if (salesTransactions.GetAmount() == 0 && cashTransactions.Any())
                        {
                            isCredit = cashTransactions.GetAmount() < 0;
                        }
                        else if (salesTransactions.GetAmount() == 0 && debtorTransactions.GetAmount() < 0)
                        {
                            isCredit = true;
                        }

                        // CashInvoice is true when some debtor line is non-zero but the debtor
                        // lines net to zero. Amount is the debtor total, or when that is zero, the
                        // sum of debtor debits negated for a credit. For example, debtor lines of
                        // +500 and -500 on a credit give -500.
                        yield return new Voucher
                        {
                            NumberFormatted = voucherNumber,
                            VoucherType = debtor != null ? (isCredit ? VoucherType.CreditNote : VoucherType.Invoice) : VoucherType.Journal,
                            CashInvoice = debtorTransactions.Any(d => d.GetAmount() != 0) && debtorTransactions.GetAmount() == 0,
                            Date = date,
                            LedgerTransactions = ledgerTransactions,
                            VoucherTypeCode = number.Select(t => t.VoucherTypeCode).TrySingle(),
                            Text = Description,
                            Debtor = debtor,
                            Amount = debtorTransactions.GetAmount().IfNotZero() ?? (debtorTransactions.Sum(t => t.Debit) * (isCredit ? -1 : 1)),
                            Kid = debtorTransactions.Select(t => t.Kid).TrySingleDistinct(),
                            DateDue = debtorTransactions.Select(t => t.DateDue).TrySingleDistinct()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the same list that GetVouchers and the IVoucher members read.
        /// </summary>
        public void Add(VismaBusinessTransactionRecord record)
        {
            Transactions.Add(record);
        }

        #region IVoucher
        /// <summary>
        /// Viewed as a voucher, the batch is numbered by its value date as yyyyMMdd. That string is
        /// also parsed as a long.
        /// </summary>
        long IIntegerNumbered.Number => Convert.ToInt64(Date.ToString("yyyyMMdd"));
        public string NumberFormatted => Date.ToString("yyyyMMdd");
        /// <summary>
        /// Most IVoucher members return null, leaving the batch as an undated-due, debtor-free
        /// journal voucher.
        /// </summary>
        IDebtor IVoucher.Debtor => null;
        VoucherType IVoucher.VoucherType => VoucherType.Journal;
        string IVoucher.VoucherTypeCode => null;
        string IVoucher.InvoiceNumber => null;
        string IVoucher.SourceEntryId => null;
        string IVoucher.SynchronizationReference => null;
        string IVoucher.OrderNumber => null;
        IAddress IVoucher.DeliveryAddress => null;
        string IVoucher.Currency => null;
        DateTime? IVoucher.DateDue => null;
        DateTime? IVoucher.DeliveryDate => null;
        string IVoucher.DebtorReference => null;
        decimal? IVoucher.VatAmount => null;
        decimal? IVoucher.NetAmount => null;
        decimal? IVoucher.Rounding => null;
        /// <summary>
        /// The voucher amount is the sum of debits across all transactions, whatever their
        /// currency.
        /// </summary>
        decimal IVoucher.Amount => Transactions.Sum(t => t.Debit);
        decimal? IVoucher.Remainder => null;
        string IVoucher.Kid => null;
        string IVoucher.Text => Description;
        string IVoucher.SalesPerson => null;
        string IVoucher.Department => null;
        string IVoucher.DepartmentCode => null;
        string IVoucher.ProjectName => null;
        string IVoucher.ProjectCode => null;
        string IVoucher.LanguageCode => null;
        string IVoucher.BankAccountNumber => null;
        string IVoucher.CreditorBankAccountNumber => null;
        string IVoucher.CreditInvoiceNumber => null;
        bool? IVoucher.CashInvoice => null;
        bool? IVoucher.NoMonitoring => null;
        string IVoucher.PaymentMethodCode => null;
        string IVoucher.PaymentMethod => null;
        IEnumerable<IInvoiceLine> IVoucher.Lines => null;
        IEnumerable<ITotalLine> IVoucher.Totals => null;

        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions
        {
            get
            {
                // Balance is checked per currency, so amounts in different currencies never offset
                // each other.
                IEnumerable<IGrouping<string, VismaBusinessTransactionRecord>> grouped = Transactions.GroupBy(t => t.Currency);

                if (!_settings.AllowDifferences)
                {
                    // Unless differences are allowed, any currency whose lines do not net to zero
                    // throws. The message lists each such group with its difference and its lines.
                    var notBalanced = grouped.Where(t => t.GetAmount() != 0).ToReadOnlyCollection();

                    if (notBalanced.Any())
                        throw new Exception(
                            "The following group(s) do not balance." + Environment.NewLine +
                            string.Join(Environment.NewLine, notBalanced.Select(g => $" --- {g.Key} (difference {g.GetAmount().ToAmountString()}) --- {Environment.NewLine}" + string.Join(Environment.NewLine, g.Select(t =>
                                $"{((ILedgerTransaction)t).GetName()} {t.LedgerType.Translate()} {t.AccountNumber} {t.GetAmount().ToAmountString(),10}"
                            )))));
                }

                // This runs on every read and changes the records. If any currency and
                // voucher-number pair does not balance, every transaction is renumbered to the
                // batch number, so the whole batch posts as one voucher.
                if (Transactions.GroupBy(t => new { t.Currency, t.VoucherNumber }).Any(t => t.GetAmount() != 0))
                    foreach (var t in Transactions)
                        t.VoucherNumber = NumberFormatted;
                
                return Transactions;
            }
        }

        IAttachment IVoucher.PrintedInvoice => null;
        IEnumerable<IAttachment> IVoucher.Attachments => null;
        #endregion
        #region ICashInvoice
        /// <summary>
        /// The batch carries no cash payments.
        /// </summary>
        public IEnumerable<ICashPayment> CashPayments => null;
        #endregion
        #region ICustomPropertied
        /// <summary>
        /// The batch exposes no custom properties.
        /// </summary>
        public IReadOnlyDictionary<string, string> Properties => null;
        #endregion
    }
}
