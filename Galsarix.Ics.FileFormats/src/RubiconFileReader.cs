/*
 * Turns a comma-separated ledger export into invoice, credit note and cash-sale vouchers.
 * Read(Stream) decodes the whole stream and joins physical lines that break inside quotes. It
 * splits each line into fields, builds one record per line, and drops records dated before the
 * start date or carrying an excluded voucher type code. The records are then grouped by formatted
 * voucher number, and each group becomes one or more vouchers. When
 * RequireVoucherNumberAndDateBalance is set, an extra pass regroups vouchers that don't balance by
 * date and currency. Both voucher passes are lazy iterators, so their exceptions surface only
 * while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Unity;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Registered as the comma-separated file format. Any public property can be set before Read,
    /// and each call to Read uses the values current at that moment.
    /// </summary>
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class RubiconFileReader : IStartDateInvoiceFileReader
    {
        /// <summary>
        /// Null turns off date filtering. Records dated on the start date itself are kept, and only
        /// earlier ones are skipped.
        /// </summary>
        private DateTime? _startDate;
        public System.Text.Encoding Encoding { get; private set; }
        /// <summary>
        /// In compatibility mode, a line whose field count gives no known offset is skipped instead
        /// of throwing. A voucher with no invoice, credit note or cash account record is also
        /// skipped instead of throwing.
        /// </summary>
        [System.ComponentModel.Description("Set to true for better compatiblity with bad files, but higher probability for ignored invoices")]
        public bool CompatibilityMode { get; set; }
        [System.ComponentModel.Description("If there are more than one debtor number on the same voucher number, more vouchers are created")]
        public bool AllowMultipleInvoicesOnSameVoucherNumber { get; set; }
        [System.ComponentModel.Description("If there are more than one debtor number on the same voucher number, the same voucher is used. It may be random which debtor information is used on the voucher")]
        public bool AllowMultipleDebtorNumbersOnSameVoucherNumber { get; set; }
        [System.ComponentModel.Description("Get invoice number from alternate field")]
        public bool InvoiceNumberFromContraEntry { get; set; }
        [System.ComponentModel.Description("Set to true if all 4 digits long account numbers are ledger accounts, and all customer numbers have 5 digits or more. This makes it easier to distinguish between record types.")]
        public bool FourDigitsGeneralLedgerAccounts { get; set; }
        /// <summary>
        /// Changes how invoice records are grouped in GetMergedMainRecords. It also lets voucher
        /// groups with no debtor invoice record still produce a voucher, built from the group's
        /// first record.
        /// </summary>
        [System.ComponentModel.Description("If this is not used, it is not certain that all transactions will be included in the result")]
        public bool ReadTransactions { get; set; }
        [System.ComponentModel.Description("Activates an extension that makes sure voucher numbers are re-generated if there is not balance per voucher number. Makes sure it fails if there is not balance per voucher date")]
        public bool RequireVoucherNumberAndDateBalance { get; set; }
        [System.ComponentModel.Description("Read date from column with index 1 (entry date) instead of 4 (voucher date)")]
        public bool UseEntryDate { get; set; }
        [System.ComponentModel.Description("On debtor ledger transactions, debtor number is normally used as account number. This option allows the account number to be used instead. Note that this only applies to ledger transactions, not debtor information")]
        public bool AlwaysUseAccountNumberOnDebtorRecords { get; set; }
        [System.ComponentModel.Description("Can be used when the same voucher number is used in different voucher types")]
        public bool AddVoucherTypeCodeToVoucherNumber { get; set; }
        [System.ComponentModel.Description("Set to true if payments should be used to determine invoice remainder")]
        public bool SetRemainder { get; set; }
        /// <summary>
        /// Null falls back to a comma. Any value longer than one character makes every line fail.
        /// </summary>
        public string Separator { get; set; }
        [System.ComponentModel.Description("Accounts that affect turnover. Can be gross or net")]
        public string SalesAccountNumbers { get; set; }
        public string VatAccountNumbers { get; set; }
        public string RoundingAccountNumbers { get; set; }
        public string PaymentAccountNumbers { get; set; }
        /// <summary>
        /// Parsed once per Read call. Records whose VoucherTypeCodeString is in these ranges are
        /// dropped before any grouping.
        /// </summary>
        public string ExcludedVoucherTypeCodeRanges { get; set; }
        /// <summary>
        /// When set, it is used for every line. When null, the offset is worked out again for each
        /// line from its field count.
        /// </summary>
        public int? Offset { get; set; }

        /// <summary>
        /// One shared debtor instance is attached to every cash invoice this reader yields, so a
        /// change to it shows on all of them.
        /// </summary>
        private readonly Debtor _cashDebtor = new Debtor { Number = "0", Name = "Kontantsalg", NoMonitoring = true };

        /// <summary>
        /// Unity picks this constructor when it resolves the reader, so the encoding comes from the
        /// container.
        /// </summary>
        [InjectionConstructor]
        public RubiconFileReader(Encoding encoding)
        {
            Encoding = encoding;
            // A no-op logger by default, so the many Debug calls cost nothing until SetDebugger
            // replaces it.
            Debug = s => { };
        }

        /// <summary>
        /// Without an injected encoding, the file is decoded with code page 850.
        /// </summary>
        public RubiconFileReader() : this(Encoding.GetEncoding(850))
        {
        }

        public Action<string> Debug { get; private set; }

        /// <summary>
        /// Wraps the given logger so every message is prefixed with the local time. It returns the
        /// reader so calls can be chained.
        /// </summary>
        public RubiconFileReader SetDebugger(Action<string> debugger)
        {
            if (debugger == null)
            {
                throw new ArgumentNullException(nameof(debugger));
            }

            Debug = s => debugger(DateTime.Now + " " + s);

            return this;
        }

        /// <summary>
        /// Overridable factory, so a subclass can return a derived record type. The fields are
        /// copied into an array before the record is built.
        /// </summary>
        protected virtual RubiconFileRecord CreateFileRecord(int lineNumber, IEnumerable<string> fields, RubiconFileReaderSettings settings)
        {
            return new RubiconFileRecord(lineNumber, fields.ToArray(), settings);
        }

        /// <summary>
        /// The column offset is inferred only from how many fields the line has. A count that
        /// RubiconFileRecord does not recognise gives null in compatibility mode and throws
        /// otherwise.
        /// </summary>
        private int? CalculateOffset(IReadOnlyCollection<string> fields)
        {
            if (!RubiconFileRecord.TryGetOffset(fields.Count, out int offset))
            {
                return CompatibilityMode ? (int?)null : throw new Exception("The line has " + fields.Count + " fields");
            }
            else
            {
                return offset;
            }
        }

        /// <summary>
        /// Joins physical lines that split a quoted field. Lines are numbered from 1 before blank
        /// lines are dropped, so each Line.Number still points at the source line. Trimming also
        /// removes the '\r' left by Windows line endings.
        /// </summary>
        [SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Reviewed.")]
        public IEnumerable<Line> MergeLines(string file)
        {
            var lines = file.Split('\n').Select((l, i) => new Line(i + 1, l?.Trim())).Where(l => string.IsNullOrEmpty(l.Text) == false).ToArray();

            for (var i = 0; i < lines.Length - 1; i++)
            {
                var line = lines[i];

                // An odd count of quote characters means a quoted field is still open, so the next
                // line is appended and the same index is checked again. For example, three lines
                // that together close one quote end up as a single line. The loop stops one before
                // the end, so an open quote on the last line is left as it is.
                if (line.Text.Count(c => c == '"') % 2 == 1)
                {
                    var nextLine = lines[i + 1];

                    Debug("Merging line " + line.Number + " and " + nextLine.Number);

                    // A next line that starts with a separator, or with a closing quote and a
                    // separator, continues the open field directly. Any other next line gets a
                    // newline in front, so the line break inside the quoted value is kept.
                    if (nextLine.Text.StartsWith("\",") == false && nextLine.Text.StartsWith(",") == false)
                    {
                        // This is a full line
                        nextLine.Text = Environment.NewLine + nextLine.Text;
                    }

                    // Merge with next
                    lines[i].Text = lines[i].Text + nextLine;

                    // Remove the one we merged
                    lines = lines.Where((l, index) => index != i + 1).ToArray();

                    // Retry from the same index
                    // ReSharper disable once RedundantAssignment
                    i = i - 1;
                }
            }

            return lines;
        }

        /// <summary>
        /// The whole stream is read into memory before parsing. Line parsing runs eagerly, so line
        /// errors are thrown from this call, while voucher building runs only when the result is
        /// enumerated.
        /// </summary>
        [SuppressMessage("Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Reviewed.")]
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            Debug("Reading file content");
            string file;

            // Disposing the reader also disposes the caller's stream.
            using (var reader = new StreamReader(stream, Encoding))
            {
                file = reader.ReadToEnd();
            }

            Debug("Splitting and merging lines");
            var records = Read(file);

            var result = Read(records);
            // When this is set, vouchers are passed through the balance pass as they are
            // enumerated.
            if (RequireVoucherNumberAndDateBalance)
            {
                return EnsureVoucherNumberAndDateBalance(result);
            }

            return result;
        }

        /// <summary>
        /// Re-emits vouchers whose ledger transactions sum to zero for every date, voucher number
        /// and currency. The transactions of all other vouchers are pooled and regrouped by date
        /// and currency alone. Balance problems are gathered and thrown only after every voucher
        /// has been yielded, so a caller that stops early never sees them.
        /// </summary>
        private IEnumerable<IVoucher> EnsureVoucherNumberAndDateBalance(IEnumerable<IVoucher> vouchers)
        {
            // Materialised first, because the input may be a lazy sequence and is enumerated once
            // in full here.
            var voucherList = vouchers.ToCollection();

            var unbalancedVouchers = new List<ILedgerTransaction>();
            foreach (var voucher in voucherList)
            {
                if (voucher.LedgerTransactions.GroupBy(t => new { t.Date, t.VoucherNumber, t.Currency })
                    .All(g => g.GetAmount() == 0))
                {
                    yield return voucher;
                }
                else
                {
                    // Once its voucher fails the check, each transaction is pooled regardless of
                    // which original voucher it came from.
                    unbalancedVouchers.AddRange(voucher.LedgerTransactions);
                }
            }

            Debug(unbalancedVouchers.Count + " unbalanced transactions");
            var exceptions = new List<Exception>();

            // A date and currency group that still doesn't balance is noted as an error but is
            // still yielded, so every transaction stays in the output.
            foreach (var group in unbalancedVouchers.GroupBy(t => new { t.Date, t.Currency }))
            {
                var sum = group.GetAmount();
                
                if (sum != 0)
                {
                    exceptions.Add(new Exception("Group " + group.Key + " does not balance (difference " + sum.ToAmountString() + ")" + Environment.NewLine + string.Join(Environment.NewLine, group.Select(t => t.VoucherNumber.PadLeft(10) + " " + t.LedgerType.Translate().PadRight(8) + " " + t.AccountNumber.PadLeft(6) + " " + t.GetAmount().ToAmountString().PadLeft(10) + " " + t.Currency +  " " + t.Text.MaxLength(50)))));
                }

                var debtor = group.Select(t => t.Debtor).TrySingle(d => d != null);
                // Nullable types are used so that TrySingle can report "no single match". In that
                // case the voucher type falls back to Other.
                var type = group.Select(t => (VoucherType?)t.VoucherType).TrySingle(d => d != VoucherType.Unknown) ?? VoucherType.Other;
                // Falls back to the date formatted as two-digit year, month and day when the group
                // has no single non-blank voucher number.
                var voucherNumber = group.TrySingleNotNullOrWhiteSpace(t => t.VoucherNumber)
                    .GetValueOrDefault(group.Key.Date.ToString("yyMMdd"));

                // The voucher amount leaves out Cash ledger transactions. The rest of the header
                // fields are taken from the group's values through TrySingle.
                yield return new Voucher
                {
                    VoucherType = type,
                    NumberFormatted = voucherNumber,
                    Amount = group.Where(t => t.LedgerType != LedgerType.Cash).GetAmount(),
                    Currency = group.Key.Currency,
                    Date = group.Key.Date,
                    Debtor = debtor.AsDebtor(),
                    DateDue = group.Where(t => t.LedgerType != LedgerType.Cash).Select(t => t.DateDue).Distinct().TrySingle(),
                    DepartmentCode = group.Select(t => t.DepartmentCode).Distinct().TrySingle(),
                    InvoiceNumber = group.Select(t => t.InvoiceNumber).Distinct().TrySingle(),
                    Kid = group.Select(t => t.Kid).Distinct().TrySingleNotNullOrWhiteSpace(),
                    ProjectCode = group.Select(t => t.ProjectCode).Distinct().TrySingle(),
                    VoucherTypeCode = group.Select(t => t.VoucherTypeCode).Distinct().TrySingle(),
                    LedgerTransactions = group.Select(t =>
                    {
                        // Each transaction is converted and given the regenerated voucher number,
                        // so all lines of the new voucher share it.
                        var lt = t.AsLedgerTransaction();
                        lt.VoucherNumber = voucherNumber;
                        return lt;
                    }).ToArray()
                };
            }

            if (exceptions.Any())
            {
                throw new Exception(string.Join(Environment.NewLine, exceptions));
            }
        }

        /// <summary>
        /// Parses the merged lines into records eagerly and keeps only those not filtered out. A
        /// failure on any line stops the whole read.
        /// </summary>
        private IEnumerable<RubiconFileRecord> Read(string file)
        {
            var result = new List<RubiconFileRecord>();

            // A null range string is handled by GetIRanges. The IsNullOrEmpty check below skips
            // the lookup when no ranges are set.
            var excludedCodes = ExcludedVoucherTypeCodeRanges.GetIRanges().ToCollection();

            foreach (var line in MergeLines(file))
            {
                var text = line.Text;
                var number = line.Number;

                try
                {
                    Debug("Reading line " + number);
                    // The separator is checked inside the per-line try, so an invalid separator
                    // shows up as a failure of the first line read.
                    var separator = Separator.GetValueOrDefault(",");
                    if (separator.Length != 1)
                    {
                        throw new Exception("Only separators with one character is supported here, got " + Separator);
                    }

                    // Fields are split on the separator with '"' as the quote character.
                    var fields = text.SplitCsv(separator, separator[0], true, '"', false).ToList();

                    // Lines with at most one field, such as stray text or headers without
                    // separators, are silently ignored.
                    if (fields.Count <= 1)
                    {
                        continue;
                    }

                    var offset = Offset;
                    if (offset == null)
                    {
                        offset = CalculateOffset(fields);
                        if (offset == null)
                        {
                            continue;
                        }

                        Debug("Offset: " + offset);
                    }

                    // A fresh settings object is built per line, because the offset can differ
                    // from line to line when it is detected.
                    var settings = new RubiconFileReaderSettings
                    {
                        InvoiceNumberFromContraEntry = InvoiceNumberFromContraEntry,
                        Offset = offset.Value,
                        FourDigitsGeneralLedgerAccounts = FourDigitsGeneralLedgerAccounts,
                        AlwaysUseAccountNumberOnDebtorRecords = AlwaysUseAccountNumberOnDebtorRecords,
                        UseEntryDate = UseEntryDate,
                        AddVoucherTypeCodeToVoucherNumber = AddVoucherTypeCodeToVoucherNumber
                    };

                    try
                    {
                        var record = CreateFileRecord(number, fields, settings);

                        // The start date check comes before the voucher type check, so a line
                        // matching both is logged as a date skip.
                        if (_startDate.HasValue && record.Date < _startDate.Value)
                        {
                            Debug("Skipping line " + number + " with date " + record.Date);
                        }
                        else if (excludedCodes.IsNullOrEmpty() == false && excludedCodes.Contains(record.VoucherTypeCodeString))
                        {
                            Debug("Skipping line " + number + " with voucher type " + record.VoucherTypeCodeString);
                        }
                        else
                        {
                            result.Add(record);
                        }
                    }
                    catch (Exception exception)
                    {
                        // The inner handler adds each field with its index. The outer handler
                        // wraps it again with the line number and text, so an error carries both
                        // views.
                        throw new Exception("Failed to read record from the following fields" + Environment.NewLine +
                                            string.Join(Environment.NewLine,
                                                fields.Select((f, i) => i + ": " + f)), exception);
                    }
                }
                catch (Exception exception)
                {
                    // The line text is cut at 1500 characters, so a huge merged line does not
                    // flood the message.
                    throw new Exception(
                        "Failed to read line " + number + Environment.NewLine + text.MaxLength(1500, false, " (line truncated)"),
                        exception);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds vouchers per formatted voucher number. A group with no invoice or credit note
        /// record becomes a cash invoice. A group with at most one becomes that record. A group
        /// with several is summed per account class. Records are changed in place, so the input
        /// records should not be reused after enumeration.
        /// </summary>
        private IEnumerable<IVoucher> Read(IEnumerable<RubiconFileRecord> items)
        {
            // Records that carry both a debit and a credit account are split into two one-sided
            // records before grouping.
            foreach (var group in SplitDebitAndCreditRecords(items).GroupBy(i => i.NumberFormatted))
            {
                var voucherNumber = group.Key;
                Debug("Reading voucher " + voucherNumber);

                var count = group.Count();
                // The merged records are only counted here. Invoice lines sharing a key count as
                // one main record.
                var mainRecordsCount = GetMergedMainRecords(group).ToCollection().Count;
                var cashAccountRecords = group.Where(NorwegianAccountingStandards.IsCashAccountTransaction).ToCollection();
                var cashAccountRecordsCount = cashAccountRecords.Count;

                // With ReadTransactions on and no cash account records, a group without main
                // records drops to the next branch instead, since mainRecordsCount is zero.
                if (mainRecordsCount == 0 && (ReadTransactions == false || cashAccountRecordsCount > 0))
                {
                    // CashInvoice
                    if (cashAccountRecordsCount == 0)
                    {
                        // Four-digit ledger mode and compatibility mode both skip such groups
                        // instead of failing.
                        if (FourDigitsGeneralLedgerAccounts == false && CompatibilityMode == false)
                        {
                            throw new Exception("Found no invoice/credit note and no cash account records for invoice " +
                                                group.Key + Environment.NewLine + string.Join(
                                                    Environment.NewLine,
                                                    group.Select(r => r.AccountNumber + " " + r.Amount.ToString("0.00") + " Debtor " + r.DebtorNumber)
                                                        .ToArray()));
                        }
                        else
                        {
                            continue;
                        }
                    }

                    var item = cashAccountRecords.First();
                    if (cashAccountRecordsCount > 1)
                    {
                        // Cloned before summing, so the first cash transaction, which also stays
                        // in LedgerTransactions, keeps its own amount. Two cash lines of 100 and
                        // 50 give an item with 150.
                        item = item.Clone();

                        foreach (var record in cashAccountRecords.Skip(1))
                        {
                            item.Amount += record.Amount;
                        }
                    }

                    item.Debtor = _cashDebtor;
                    item.CashInvoice = true;
                    item.LedgerTransactions = group;
                    yield return item;
                }
                else if (count == 1 || mainRecordsCount <= 1)
                {
                    // Sorting on the boolean puts invoice and credit note records first. If there
                    // are none, the group's first record is used. This record is not cloned, so it
                    // is changed in place.
                    var record = group
                        .OrderByDescending(r => r.IsInvoice || r.IsCreditNote)
                        .First();

                    record.LedgerTransactions = group;

                    if (record.Debtor != null)
                    {
                        // A type already set is kept. Otherwise a zero or positive amount means
                        // Invoice and a negative one means CreditNote, and the result is copied to
                        // every record in the group.
                        record.VoucherType = record.VoucherType ?? (record.Amount >= 0 ? VoucherType.Invoice : VoucherType.CreditNote);

                        foreach (var transaction in group)
                        {
                            transaction.VoucherType = record.VoucherType;
                        }
                    }

                    yield return record;
                }
                else
                {
                    // Blank debtor numbers are ignored, so a voucher with one named debtor and
                    // unnamed lines counts as having one debtor.
                    var debtorNumbers = group.Select(r => r.DebtorNumber).Where(n => string.IsNullOrEmpty(n) == false).Distinct().ToArray();

                    if (AllowMultipleInvoicesOnSameVoucherNumber == false &&
                        AllowMultipleDebtorNumbersOnSameVoucherNumber == false &&
                        debtorNumbers.Count() > 1)
                    {
                        throw new Exception("Multiple debtor numbers found on voucher " + group.Key + ": " +
                                            string.Join(",", debtorNumbers));
                    }

                    // Splitting by debtor happens only when multiple invoices are allowed and more
                    // than one debtor exists. Otherwise every record shares the null key and forms
                    // one group.
                    var groupedByDebtor = group.GroupBy(d => AllowMultipleInvoicesOnSameVoucherNumber && debtorNumbers.Count() > 1 ? d.Debtor.TryGet(de => de.Number) : null);

                    foreach (var debtorGroup in groupedByDebtor)
                    {
                        // The header is taken from an invoice or credit note that has a debtor
                        // number. A debtor group without one is skipped unless ReadTransactions is
                        // set.
                        var record = debtorGroup.FirstOrDefault(r =>
                            r.Debtor != null && string.IsNullOrEmpty(r.Debtor.Number) == false &&
                            (r.IsInvoice || r.IsCreditNote));

                        if (record == null)
                        {
                            if (ReadTransactions == false)
                            {
                                continue;
                            }

                            record = debtorGroup.First();
                        }

                        // The header is cloned, so the amounts set below don't overwrite a record
                        // that is also listed in LedgerTransactions.
                        record = record.Clone();

                        decimal? netAmount = null;
                        decimal? vatAmount = null;
                        decimal? rounding = null;
                        decimal? debtorAmount = null;


                        foreach (var item in debtorGroup)
                        {
                            if (item.IsCreditNote || item.IsInvoice)
                            {
                                debtorAmount = debtorAmount == null ? item.Amount : debtorAmount + item.Amount;
                                continue;
                            }

                            // Each non-debtor line is classed by account number in this order:
                            // bank ranges 1900 up to but not including 1999 and 2300 to 2399, then
                            // payment accounts, then tax, revenue and rounding. The bank and
                            // payment checks come first, so they take precedence over the
                            // configured tax and sales lists. A line that fits no class stops the
                            // read.
                            if (item.AccountNumberInt >= 1900 && item.AccountNumberInt < 1999) // Bank
                            {
                                continue;
                            }

                            if (item.AccountNumberInt >= 2300 && item.AccountNumberInt < 2400) // Bank
                            {
                                continue;
                            }

                            if (PaymentAccountNumbers.GetIRanges().Contains(item.AccountNumberInt.ToString())) // Bank
                            {
                                continue;
                            }

                            if ((item.AccountNumberInt >= 2700 && item.AccountNumberInt < 2710) || VatAccountNumbers.GetIRanges().Contains(item.AccountNumberInt.ToString())) // Tax
                            {
                                vatAmount = vatAmount == null ? item.Amount : vatAmount + item.Amount;
                                item.AmountClass = AmountClass.Tax;
                            }
                            else if ((item.AccountNumberInt >= 3000 && item.AccountNumberInt < 4000) || SalesAccountNumbers.GetIRanges().Contains(item.AccountNumberInt.ToString())) // Revenue
                            {
                                netAmount = netAmount == null ? item.Amount : netAmount + item.Amount;
                            }
                            else if (RoundingAccountNumbers.GetIRanges().Contains(item.AccountNumberInt.ToString())) // Rounding
                            {
                                rounding = rounding == null ? item.Amount : rounding + item.Amount;
                                item.AmountClass = AmountClass.Rounding;
                            }
                            else
                            {
                                throw new Exception("Account number " + item.AccountNumberInt + " is unknown, amount " + item.Amount);
                            }
                        }


                        // Revenue and tax lines are posted with the opposite sign to the invoice,
                        // so the sign is flipped. For example, revenue of -1000 and tax of -250
                        // give an amount of 1250, which is an Invoice. Revenue of 1000 and tax of
                        // 250 give -1250, which is a CreditNote.
                        var amount = -netAmount.GetValueOrDefault() - vatAmount.GetValueOrDefault() - rounding.GetValueOrDefault();

                        var voucherType = amount >= 0M ? VoucherType.Invoice : VoucherType.CreditNote;

                        // Ensure all records in the group that are not the first one also have their type set
                        foreach (var i in debtorGroup)
                        {
                            i.VoucherType = voucherType;
                        }

                        // The net and tax split is recorded only when the group had both revenue
                        // and tax lines.
                        if (netAmount != null && vatAmount != null)
                        {
                            record.NetAmount = -netAmount;
                            record.VatAmount = -vatAmount;
                        }

                        // Rounding is tax-free
                        if (rounding != null)
                        {
                            record.Rounding = -rounding;
                        }

                        record.Amount = amount;

                        // A debtor total within 0.01 of zero means the sale was settled in the
                        // same voucher, so it is marked as a cash invoice.
                        if (debtorAmount != null &&
                            Math.Abs(debtorAmount.Value) <= 0.01M)
                        {
                            record.CashInvoice = true;
                        }

                        if (SetRemainder &&
                            debtorAmount != null)
                        {
                            // Every line in the debtor group, bank lines included, must sum to
                            // within 0.01 of zero. Otherwise the remainder would be wrong, so the
                            // read fails with a listing of the transactions.
                            var difference = debtorGroup.Sum(l => l.Amount);

                            if (Math.Abs(difference) > 0.01M)
                            {
                                throw new Exception("Difference of " + difference.ToAmountString() + " detected in voucher " + voucherNumber + (debtorGroup.Key != null ? ", debtor " + debtorGroup.Key : null) + ". Transactions: " + Environment.NewLine + string.Join(Environment.NewLine, debtorGroup.Select(t => t.LedgerType + " " + t.AccountNumber + " "  + t.GetAmount().ToAmountString())));
                            }

                            // Create a remainder from the debtor amount
                            record.Remainder = debtorAmount;
                        }

                        record.LedgerTransactions = debtorGroup;

                        yield return record;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the invoice and credit note records, with lines that share a grouping key merged
        /// into one by summing their amounts. With ReadTransactions on, the key uses the debtor
        /// name instead of the debtor number and account number. A key matched by a single record
        /// returns that record itself, not a copy.
        /// </summary>
        public IEnumerable<RubiconFileRecord> GetMergedMainRecords(IEnumerable<RubiconFileRecord> records)
        {
            foreach (var group in records
                .Where(r => r.IsInvoice || r.IsCreditNote)
                .GroupBy(r => new
                {
                    SupplierNumber = ReadTransactions ? null : r.DebtorNumber,
                    SupplierName = ReadTransactions ? r.Debtor?.Name : null,
                    r.NumberFormatted,
                    r.VoucherTypeCodeString,
                    r.Date,
                    AccountNumber = ReadTransactions ? null : r.AccountNumber,
                    r.IsDebitRecord,
                    r.IsCreditRecord,
                    r.Kid
                }))
            {
                // The check for records that are both debit and credit runs only for groups of two
                // or more records.
                if (group.Count() == 1)
                {
                    yield return group.Single();
                    continue;
                }

                var item = group.First().Clone();
                if (group.Key.IsCreditRecord && group.Key.IsDebitRecord)
                {
                    throw new Exception("Records that are both debit and credit are not supported");
                }
                item.Amount = group.Sum(g => g.Amount);
                yield return item;
            }
        }

        /// <summary>
        /// A record with both a debit and a credit account is changed in place to keep only its
        /// debit side. A clone keeping only the credit side is yielded just before it. One-sided
        /// records pass through unchanged.
        /// </summary>
        private static IEnumerable<RubiconFileRecord> SplitDebitAndCreditRecords(IEnumerable<RubiconFileRecord> records)
        {
            foreach (var record in records)
            {
                if (record.IsCreditRecord && record.IsDebitRecord)
                {
                    var copyRecord = record.Clone();
                    copyRecord.DebitAccount = 0;
                    record.CreditAccount = 0;

                    yield return copyRecord;
                }

                yield return record;
            }
        }

        /// <summary>
        /// Must be called before Read for the filter to apply, because the date is checked while
        /// each line is parsed.
        /// </summary>
        public void SetStartDate(DateTime? startDate)
        {
            _startDate = startDate;
        }

        /// <summary>
        /// Carries the reader options a single record needs when parsing its fields. It is filled
        /// fresh for each line.
        /// </summary>
        [Serializable]
        public class RubiconFileReaderSettings
        {
            public bool InvoiceNumberFromContraEntry { get; set; }

            public int Offset { get; set; }

            public bool FourDigitsGeneralLedgerAccounts { get; set; }

            public bool AlwaysUseAccountNumberOnDebtorRecords { get; set; }

            public bool UseEntryDate { get; set; }

            public bool AddVoucherTypeCodeToVoucherNumber { get; set; }

            /// <summary>
            /// Each access returns a new instance with every flag false and an offset of zero, so
            /// changes to one copy never leak into another.
            /// </summary>
            public static RubiconFileReaderSettings Default
            {
                get
                {
                    return new RubiconFileReaderSettings();
                }
            }
        }
    }
}
