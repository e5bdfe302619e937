/*
 * Reads invoices, payments and debtors from a relational database through ADO.NET and turns each
 * row into an Invoice voucher; it also runs ad-hoc SQL, lists databases and schema objects, and
 * inserts vouchers. A range fetch may first be split into pieces whose bounds have the same number
 * of digits. Each piece then opens a connection and a ReadCommitted transaction and builds a
 * select command that extenders may replace. Header rows are read into invoices with debtors, and
 * lines and ledger transactions are attached in chunks, matched by voucher number; total lines are
 * derived after the connection closes. Subclasses supply the SQL by overriding the
 * Create...Command methods, whose defaults either return null, which skips that step, or throw
 * NotImplementedException. Objects in Extenders are picked out by interface type at each stage of
 * the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using BankAccount = Galsarix.Ics.ServiceContracts.BankAccount;
using ValidationException = System.ComponentModel.DataAnnotations.ValidationException;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using ExecuteSqlCommand = Galsarix.Ics.ServiceContracts.ExecuteSqlCommand;
using GetDatabaseObjectInformationCommand = Galsarix.Ics.ServiceContracts.GetDatabaseObjectInformationCommand;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using LedgerTransaction = Galsarix.Ics.ServiceContracts.LedgerTransaction;
using TotalLine = Galsarix.Ics.ServiceContracts.TotalLine;
using Galsarix.Ics.ServiceContracts.Exceptions;
using log4net;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Subclasses must implement CreateSelectInvoicesCommand. Payments, debtors and voucher
    /// delivery work only once their command factories are overridden. Lines and ledger
    /// transactions are fetched only when their factories, or an extender, return a command. The
    /// settings type must derive from SqlSettings, which supplies the connection string, command
    /// timeout, row cap and start date used throughout.
    /// </summary>
    public abstract class SqlImplementationBase<TSystemSettings> 
        : IInvoiceRangeFetcher<TSystemSettings>, 
        IPaymentRangeFetcher<TSystemSettings>,
        IDebtorRangeFetcher<TSystemSettings>,
        IExecuteSqlCommands<TSystemSettings>,
        IExtendable,
        IBookTransactions<TSystemSettings>,
        IDeliverVouchers<TSystemSettings>
        where TSystemSettings:SqlSettings
    {
        /// <summary>
        /// Created in the constructor from GetType(), so log entries carry the concrete subclass
        /// name rather than this base class.
        /// </summary>
        protected readonly ILog Log;

        /// <summary>
        /// Stands in for a missing upper bound in FetchAllBulks, and VoucherNumberParseSafe clamps
        /// to it. Because it has 15 digits, the digit-length loop in FetchAllBulks never goes past
        /// 15-digit bulks.
        /// </summary>
        private const long MaxNumber = 999999999999999;

        /// <summary>
        /// When set, CreateConnection returns this instance instead of building a new one. The
        /// callers wrap CreateConnection in using blocks, so whatever connection it returns is
        /// disposed when that call finishes.
        /// </summary>
        public System.Data.IDbConnection OverrideConnection { get; set; }

        /// <summary>
        /// Controls whether a ValidationException passes through unchanged or is wrapped in a
        /// generic Exception carrying context text. FetchWcfInvoices and GenerateTotalsForInvoices
        /// rethrow ValidationException whatever this flag says.
        /// </summary>
        public bool ThrowOriginalValidationExceptions { get; set; }

        /// <summary>
        /// Assigned once in the constructor after a null check, so every method can read settings
        /// without guarding against null.
        /// </summary>
        public TSystemSettings Settings { [return: NotNull]
        get; }

        /// <summary>
        /// When false, GetChunk returns the whole sequence as one chunk with index 0, so line and
        /// invoice ledger queries each run as a single command over all invoices.
        /// </summary>
        public bool UseChunks { get; set; } = true;

        /// <summary>
        /// Used only to serialize CreditorInfo into the CreditorInfoJson invoice property. Null and
        /// default-valued members are left out, so empty bank account or address fields add nothing
        /// to the JSON.
        /// </summary>
        protected readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore};

        /// <summary>
        /// Starts as an empty array. Each pipeline stage filters it with OfType for its own
        /// interface, so one object can hook several stages. Extenders of the same interface run in
        /// array order, and each one receives the previous one's result.
        /// </summary>
        public object[] Extenders { get; set; }

        /// <summary>
        /// ReadDate returns null for any date not strictly later than this cutoff, so placeholder
        /// epoch-or-earlier values in the source read as missing.
        /// </summary>
        private readonly DateTime _minDate = new DateTime(1970, 01, 01);

        /// <summary>
        /// A null settings object is rejected at once. Extenders start empty, so no extension runs
        /// until the caller assigns the array.
        /// </summary>
        protected SqlImplementationBase([NotNull] TSystemSettings settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");

            Settings = settings;

            Extenders = Array.Empty<object>();

            Log = LogManager.GetLogger(GetType());            
        }

        /// <summary>
        /// Must return a command that selects invoice header rows, with the column names that
        /// GetInvoice, GetDebtor and GetCreditorInfo read. GetSelectInvoicesCommand passes the
        /// result through IFetchInvoiceCommandExtender instances and then applies the timeout.
        /// </summary>
        protected abstract System.Data.IDbCommand CreateSelectInvoicesCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, bool exportOpenOnly, Range range);

        [return: NotNullIfNotNull("value")]
        [return: NotNullIfNotNull("queryToInsert")]
        protected static string AddIfNotNullOrEmpty(string value, string queryToInsert)
        {
            return StringExtensions.IsNotNullOrEmpty(value) ? queryToInsert : null;
        }

        /// <summary>
        /// Like AddIfNotNullOrEmpty, but it tests only for null, so an empty string still counts as
        /// present and returns the fragment.
        /// </summary>
        [return: NotNullIfNotNull("value")]
        [return: NotNullIfNotNull("queryToInsert")]
        protected static string AddIfNotNull(object value, string queryToInsert)
        {
            return value != null ? queryToInsert : null;
        }

        /// <summary>
        /// Takes the same path as FetchInvoiceRanges, but with exportOpenOnly set. ReadInvoices
        /// then skips the range and StartDate test, ledger transactions are not read, and lines are
        /// fetched only when an extender asks for them.
        /// </summary>
        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            return FetchInvoiceRanges(ranges, true);
        }

        /// <summary>
        /// When true, invoice and payment ranges are split by FetchAllBulks into pieces whose
        /// bounds have equal digit counts.
        /// </summary>
        protected virtual bool RequiresFirstAndLastWithSameDigits => false;

        /// <summary>
        /// The debtor counterpart of RequiresFirstAndLastWithSameDigits, read only by
        /// FetchDebtorRanges.
        /// </summary>
        protected virtual bool RequiresFirstAndLastWithSameDigitsForDebtors => false;

        /// <summary>
        /// Captures exportOpenOnly in a closure, so the generic bulk splitter can call
        /// FetchInvoices with just a Range.
        /// </summary>
        private IEnumerable<IVoucher> FetchAllInvoiceBulks(Range r, bool exportOpenOnly)
        {
            return FetchAllBulks(r, range =>
            {
                    return FetchInvoices(range, exportOpenOnly);
            }, RequiresFirstAndLastWithSameDigits);
        }

        /// <summary>
        /// Payments share the invoice splitting flag, not the debtor one.
        /// </summary>
        private IEnumerable<IVoucher> FetchAllPaymentBulks(Range r)
        {
            return FetchAllBulks(r, FetchPaymentRange, RequiresFirstAndLastWithSameDigits);
        }

        /// <summary>
        /// Runs fetchBulk once per digit length between the bounds and concatenates the results.
        /// For From = 5 and To = 1200, the bulks are [5,9], [10,99], [100,999] and [1000,1200],
        /// fetched in that order.
        /// </summary>
        private static IEnumerable<IVoucher> FetchAllBulks(Range r, Func<Range, IEnumerable<IVoucher>> fetchBulk, bool requireFirstAndLastWithSameDigits)
        {
            // With no splitting required, or with both bounds open, the original range is passed
            // through untouched, including its null bounds.
            if (!requireFirstAndLastWithSameDigits || (!r.From.HasValue && !r.To.HasValue)) return fetchBulk.Invoke(r);

            var vouchers = new List<IVoucher>();

            // Open ends are filled in so the digit loop has finite limits. A missing To becomes
            // MaxNumber, giving up to 15 bulks.
            var from = r.From ?? 0;
            var to = r.To ?? MaxNumber;

            // The digit lengths come from the decimal string form of the bounds. For example, 5
            // has one digit and 1200 has four, so n runs from 1 to 4.
            for (var n = from.ToString().Length; n <= to.ToString().Length; n++)
            {
                // For n = 3, first is 100 and last is 999. The parse helper clamps both into the
                // range from 0 to MaxNumber.
                var first = VoucherNumberParseSafe("1" + new string('0', n - 1));
                var last = VoucherNumberParseSafe(new string('9', n));

                // Intersects the n-digit band with the requested bounds and keeps the caller's
                // NumberFormat.
                var bulkRange = new Range(Math.Max(first, from), Math.Min(last, to), r.NumberFormat);

                // Each bulk goes through the full fetch path, so with the default FetchInvoices
                // every bulk opens and commits its own connection and transaction.
                vouchers.AddRange(fetchBulk.Invoke(bulkRange));
            }

            return vouchers;
        }

        /// <summary>
        /// Parses a decimal string, clamps the result to the range 0..MaxNumber, and wraps any
        /// parse failure, such as overflow, in an Exception that quotes the input. The strings
        /// built in FetchAllBulks are at most 15 digits long, so they always parse.
        /// </summary>
        private static long VoucherNumberParseSafe(string str)
        {
            try
            {
                long result = long.Parse(str);

                if (result > MaxNumber) return MaxNumber;

                return result < 0 ? 0 : result;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to parse '" + str + "' as Int64", e);
            }
        }

        /// <summary>
        /// Full export: every invoice in the ranges that passes the range and StartDate filter,
        /// with its lines and ledger transactions.
        /// </summary>
        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            return FetchInvoiceRanges(ranges, false);
        }

        /// <summary>
        /// Ranges are fetched in order until the collected count reaches MaximumRows, which
        /// defaults to 10,000,000. The check runs before each range, so the last range fetched can
        /// push the total over the cap. The result is ordered by the NumberFormatted string, so
        /// "10" sorts before "9".
        /// </summary>
        protected virtual IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            var vouchers = new List<IVoucher>();

            foreach (var r in ranges)
            {
                if (vouchers.Count >= Settings.MaximumRows.GetValueOrDefault(10000000)) break;

                vouchers.AddRange(FetchAllInvoiceBulks(r, exportOpenOnly));
            }

            return vouchers.OrderBy(i => i.NumberFormatted);
        }

        /// <summary>
        /// Override point that returns IVoucher. By default it delegates to the Invoice-typed
        /// FetchWcfInvoices.
        /// </summary>
        protected virtual IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            return FetchWcfInvoices(range, exportOpenOnly);
        }

        /// <summary>
        /// Opens one connection and transaction, reads and commits, then computes totals in memory
        /// after the connection is disposed. Last, it hands the invoices to the FetchedInvoices
        /// hook.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
        {
            IReadOnlyCollection<Invoice> invoices;

            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                using (var transaction = BeginTransaction(connection))
                {
                    // Headers, lines and ledger transactions are all read inside this one
                    // transaction before the commit.
                    invoices = FetchWcfInvoices(range, exportOpenOnly, connection, transaction);

                    CommitTransaction(transaction);
                }
            }

            // Totals need the lines, so this must run after the lines have been attached by the
            // inner overload.
            GenerateTotalsForInvoices(invoices);

            return FetchedInvoices(invoices, range, exportOpenOnly);
        }

        /// <summary>
        /// Order matters here: extenders are told the connection is ready, the header command is
        /// built and read fully, then lines, then ledger transactions (full export only), and
        /// finally filter extenders. ValidationException escapes unwrapped; any other failure is
        /// wrapped with the range, when it is bounded, and with the command text.
        /// </summary>
        protected virtual IReadOnlyCollection<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            IReadOnlyCollection<Invoice> invoices;
            System.Data.IDbCommand command = null;

            try
            {
                // Runs before any command is built, so extenders can prepare the shared connection
                // and transaction first.
                foreach (var extender in Extenders.OfType<IDbConnectedExtender>())
                {
                    extender.OnConnected(connection, transaction);
                }

                // Declared outside the try so the catch block can include the failing command's
                // text in its message.
                command = GetSelectInvoicesCommand(connection, transaction, exportOpenOnly, range);

                if (Log.IsDebugEnabled) Log.Debug("Reading invoices with sql command " + command.CommandText);

                // ReadInvoices returns after its reader is disposed. The header reader is
                // therefore closed before the line and ledger commands run on the same connection.
                invoices = ReadInvoices(command, range, exportOpenOnly).ToArray();

                // Full exports always fetch lines. Open-only exports fetch them only when at least
                // one IShouldInvoiceLinesBeFetchedExtender answers true for this batch.
                if (!exportOpenOnly ||
                    Extenders.OfType<IShouldInvoiceLinesBeFetchedExtender>().Any(e => e.ShouldInvoiceLinesBeFetched(invoices)))
                {
                    FetchInvoiceLinesForInvoices(connection, transaction, invoices);
                }
                if (!exportOpenOnly) FetchLedgerTransactions(connection, transaction, invoices);

                // Filters are chained, each receiving the previous filter's output. Each result is
                // turned into an array so that later filters and the caller see a fixed
                // collection.
                foreach (var extender in Extenders.OfType<IFilterInvoicesExtender>())
                {
                    invoices = extender.FilterInvoices(invoices, connection, transaction, range, exportOpenOnly).ToArray();
                }

                if (Log.IsDebugEnabled) Log.Debug("Finished reading invoices");
            }
            catch (ValidationException)
            {
                throw;
            }
            catch (Exception exception)
            {
                var text = "Failed to fetch invoices";

                // Adds the range to the message only when at least one bound is set, so unbounded
                // fetches don't print an empty range.
                if (range.From.HasValue || range.To.HasValue) text += " in range " + range;
                if (command != null) text += " (" + command.CommandText + ")";

                throw new Exception(text, exception);
            }

            return invoices;
        }

        /// <summary>
        /// Public so callers can see the exact command that would run. Each
        /// IFetchInvoiceCommandExtender may replace the command, a null result after the whole
        /// chain throws, and the timeout is set afterwards so a replaced command also gets it.
        /// </summary>
        public System.Data.IDbCommand GetSelectInvoicesCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            var command = CreateSelectInvoicesCommand(connection, transaction, exportOpenOnly, range);

            foreach (var extender in Extenders.OfType<IFetchInvoiceCommandExtender>())
            {
                command = extender.GetFetchInvoiceCommand(connection, transaction, command, exportOpenOnly, range);
            }

            if (command == null) throw new Exception("Failed to get select invoices command (was null)");

            if (Settings.CommandTimeout.HasValue)
            {
                command.CommandTimeout = Settings.CommandTimeout.Value;
            }

            return command;
        }

        /// <summary>
        /// Last hook on the invoice path. It receives invoices after lines, ledger transactions and
        /// totals are attached; by default it returns them unchanged.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchedInvoices(IEnumerable<Invoice> invoices, Range range, bool exportOpenOnly)
        {
            return invoices;
        }

        /// <summary>
        /// Reads rows until the reader ends or the number of kept invoices reaches MaximumRows. For
        /// each row it builds the debtor and the invoice, lets IGetInvoiceExtender instances
        /// replace the invoice or drop it by returning null, and then applies the range and
        /// start-date filter.
        /// </summary>
        protected virtual IEnumerable<Invoice> ReadInvoices(System.Data.IDbCommand command, Range range, bool exportOpenOnly)
        {
            using (var reader = CreateReader(command))
            {
                var invoices = new List<Invoice>();

                while (reader.Read() && invoices.Count < Settings.MaximumRows.GetValueOrDefault(10000000))
                {
                    // Read before the try, so a failure in any later column can name the voucher
                    // it happened on.
                    string voucherNumber = GetVoucherNumber(reader);

                    if (Log.IsDebugEnabled) Log.Debug($"Reading voucher {voucherNumber}");

                    try
                    {
                        // With allowEmptyNumber false, GetDebtor returns null when CustomerNumber
                        // is empty. The invoice is still built, with a null Debtor.
                        var debtor = GetDebtor(reader, includeAddress: true, allowEmptyNumber: false);
                        var invoice = GetInvoice(reader, debtor, range, exportOpenOnly);

                        foreach (var extender in Extenders.OfType<IGetInvoiceExtender>())
                        {
                            invoice = extender.GetInvoice(invoice, reader, debtor, range);
                        }

                        // Open-only exports keep every non-null invoice. Full exports also require
                        // the invoice to be in range and dated on or after StartDate, which
                        // becomes DateTime.MinValue when unset, so no date cut applies then.
                        if (invoice != null && (exportOpenOnly || (range.InRange(invoice) && invoice.Date >= (Settings.StartDate ?? DateTime.MinValue))))
                        {
                            invoices.Add(invoice);
                        }
                    }
                    catch (Exception e)
                    {
                        // The count in the message is the number of invoices kept so far, not the
                        // number of rows read.
                        throw new Exception($"Failed to read voucher with number {voucherNumber} after reading {invoices.Count} other vouchers", e);
                    }
                }

                return invoices;
            }
        }

        /// <summary>
        /// Builds Totals only for invoices that have no Remainder and no existing Totals, and whose
        /// every line has both VatAmount and NetAmount. Lines are grouped by VAT rate, VAT class,
        /// sales account, department and project; amounts are summed and rounded, and a rounding
        /// line is appended. An invoice that hits an UnknownVatRateException is left without
        /// totals.
        /// </summary>
        protected virtual void GenerateTotalsForInvoices(IReadOnlyCollection<Invoice> invoices)
        {
            // A local function, so the filter is written once and evaluated lazily by the foreach
            // below.
            IEnumerable<Invoice> GetInvoicesWithoutTotals() => invoices.Where(i => !i.Remainder.HasValue && i.Totals==null && i.Lines!=null && i.Lines.All(l => l.VatAmount.HasValue && l.NetAmount.HasValue));

            foreach (var invoice in GetInvoicesWithoutTotals())
            {
                try
                {
                    var totalLines = new List<TotalLine>();

                    // Country code for VAT lookups: the last hyphen-separated part of CultureName,
                    // so "nb-NO" gives "NO" and "sv" gives "sv". When CultureName is null, it is
                    // the current culture's two-letter region.
                    var countryCode = Settings.CultureName?.Split('-').LastOrDefault() ?? new RegionInfo(CultureInfo.CurrentCulture.LCID).TwoLetterISORegionName;

                    // Drops correction lines when AddCorrectionToTotals is set, because they are
                    // merged separately below. Also drops lines with zero net amount and no sales
                    // account. The VAT rate comes from VatPercentage divided by 100 (25 becomes
                    // 0.25), or, when that is null, from VatRateMapping using the line's amounts,
                    // its date (falling back to the invoice date) and the country.
                    var lineGroups = invoice.Lines.Where(l => !AddCorrectionToTotals || l.InvoiceLineType != InvoiceLineType.Correction).Where(l => l.NetAmount.GetValueOrDefault(0) != 0 || !StringExtensions.IsNullOrEmpty(l.SalesAccount)).GroupBy(l => new
                    {
                        VatRate = (l.VatPercentage / 100) ?? VatRateMapping.GetRoundedRate( (l.NetAmount ?? 0), (l.VatAmount ?? 0), l.Date ?? invoice.Date, countryCode),
                        VatClass = VatRateMapping.TryGetVatClass((l.NetAmount ?? 0), (l.VatAmount ?? 0), l.Date ?? invoice.Date, countryCode),
                        l.SalesAccount,
                        l.DepartmentCode,
                        l.ProjectCode
                    }).ToArray();

                    foreach (var lineGroup in lineGroups)
                    {
                        // Net is summed as given; null NetAmount counts as zero.
                        var net = lineGroup.Sum(l => l.NetAmount.GetValueOrDefault());

                        // Per-line mode sums the VAT stored on each line. Otherwise VAT is the
                        // group net times the group rate. For nets 100 and 33.33 at 0.25, that
                        // gives 33.3325 before rounding, while the stored line VAT might add up to
                        // 25.00 + 8.33 = 33.33.
                        var vat = VatRoundingPerLine ? lineGroup.Sum(l => l.VatAmount.GetValueOrDefault()) : (net * lineGroup.Key.VatRate);

                        totalLines.Add(new TotalLine { NetAmount = net, VatAmount = vat, GeneralLedgerAccount = lineGroup.Key.SalesAccount, DepartmentCode = lineGroup.Key.DepartmentCode, ProjectCode = lineGroup.Key.ProjectCode, VatClass = lineGroup.Key.VatClass});
                    }

                    // Correction lines are merged only when at least one regular total exists.
                    // They are grouped by sales account, and each group's VAT ratio is compared
                    // with the ratio of the existing totals.
                    if (AddCorrectionToTotals)
                    {
                        var correctionLines = invoice.Lines.Where(l => l.InvoiceLineType == InvoiceLineType.Correction).ToArray();

                        if (totalLines.Any() && correctionLines.Any())
                        {
                            var correctionLinesGrouped = correctionLines.GroupBy(l => l.SalesAccount);

                            foreach (var line in correctionLinesGrouped)
                            {
                                var correctionNet = line.Sum(l => l.NetAmount.GetValueOrDefault());
                                var correctionVat = line.Sum(l => l.VatAmount.GetValueOrDefault());
                                // because we can't put the correction line negative when the original was 25% we need to add the correction vat rate to the total not just the correction vat amount
                                var correctionVatRate = correctionNet != 0 ? correctionVat / correctionNet : 1;

                                // Picks the last total on the same account whose VAT-to-net ratio
                                // equals the correction's. For example, a correction of -10 / -2.5
                                // (ratio 0.25) lands on a 100 / 25 total on that account, giving
                                // 90 / 22.5. With no match, a new total without an account is
                                // appended.
                                var correctionTotalLine = totalLines.LastOrDefault(t => t.GeneralLedgerAccount == line.Key && t.NetAmount.GetValueOrDefault() != 0 && correctionVatRate == t.VatAmount.GetValueOrDefault() / t.NetAmount.GetValueOrDefault());
                                if (correctionTotalLine == null)
                                {
                                    correctionTotalLine = new TotalLine();
                                    totalLines.Add(correctionTotalLine);
                                }

                                correctionTotalLine.NetAmount = correctionTotalLine.NetAmount.GetValueOrDefault() + correctionNet;
                                correctionTotalLine.VatAmount = correctionTotalLine.VatAmount.GetValueOrDefault() + correctionVat;
                            }
                        }
                    }

                    // Totals are rounded to two decimals before the rounding difference is
                    // computed, so the difference reflects the rounded values.
                    foreach (var totalLine in totalLines)
                    {
                        totalLine.NetAmount = RoundTotal(totalLine.NetAmount);
                        totalLine.VatAmount = RoundTotal(totalLine.VatAmount);                       
                    }

                    // Any rounding becomes its own total line, booked to the account in the
                    // invoice property RoundingAccountNumber. Only lines with amounts or an
                    // account are kept.
                    var rounding = this.GetRounding(invoice, totalLines);

                    if (rounding.HasValue)
                    {
                        totalLines.Add(new TotalLine
                        {
                            Rounding = rounding.Value, 
                            GeneralLedgerAccount = invoice.Properties.TryGet("RoundingAccountNumber")
                        });

                        invoice.Totals = totalLines.Where(t => t.HasAmounts() || !StringExtensions.IsNullOrEmpty(t.GeneralLedgerAccount)).ToArray();
                    }                  
                }
                catch(ValidationException)
                {
                    throw;
                }
                catch (UnknownVatRateException)
                {
                }
                catch(Exception ex)
                {
                    throw new Exception($"Failed to generate totals for {invoice?.ToString()}{Environment.NewLine}" + 
                        JsonConvert.SerializeObject(invoice, new JsonSerializerSettings {Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore}), ex);
                }
            }
        }

        /// <summary>
        /// When true, correction lines are kept out of the grouped totals and merged into matching
        /// totals afterwards.
        /// </summary>
        protected virtual bool AddCorrectionToTotals => false;

        /// <summary>
        /// Difference between the header amount and the summed totals. For example, Amount 125.00
        /// against totals 100.00 + 24.99 gives 0.01.
        /// </summary>
        protected virtual decimal GetCalculatedRounding(Invoice invoice, IEnumerable<TotalLine> totals)
        {
            return invoice.Amount - totals.Sum(l => l.VatAmount.GetValueOrDefault() + l.NetAmount.GetValueOrDefault());
        }

        /// <summary>
        /// When UseRoundingFromInvoice is set and the invoice has a Rounding value, that value,
        /// rounded to two decimals, wins. Otherwise the calculated difference is used only when its
        /// absolute value is below 1: 0.40 is returned, while 1.00 or -1.20 give null.
        /// </summary>
        protected virtual decimal? GetRounding(Invoice invoice, IEnumerable<TotalLine> totals)
        {
            if (UseRoundingFromInvoice && invoice.Rounding != null)
            {
                return RoundTotal(invoice.Rounding);
            }

            var calculatedRounding = GetCalculatedRounding(invoice, totals);

            if (Math.Abs(calculatedRounding) < 1)
            {
                return calculatedRounding;
            }

            return null;
        }

        /// <summary>
        /// Null stays null, and any other value goes through the decimal overload.
        /// </summary>
        protected virtual decimal? RoundTotal(decimal? totalAmount)
        {
            return totalAmount.HasValue ? RoundTotal(totalAmount.Value) : (decimal?)null;
        }

        /// <summary>
        /// Rounds half away from zero to two decimals, so 2.345 becomes 2.35 and -2.345 becomes
        /// -2.35, rather than banker's rounding.
        /// </summary>
        protected virtual decimal RoundTotal(decimal totalAmount)
        {
            return Math.Round(totalAmount, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Selects how grouped VAT is computed in GenerateTotalsForInvoices: summing the stored
        /// line VAT, or net times rate.
        /// </summary>
        protected virtual bool VatRoundingPerLine => false;

        /// <summary>
        /// On by default, so a Rounding column on the header takes precedence over the calculated
        /// difference.
        /// </summary>
        protected virtual bool UseRoundingFromInvoice => true;

        /// <summary>
        /// The first IFetchInvoiceLinesCommandExtender that returns a non-null answer decides.
        /// Otherwise the voucher type decides, through IsInvoiceOrUnspecified.
        /// </summary>
        protected virtual bool ShouldFetchLinesForVoucher(IVoucher voucher)
        {
            foreach (var extender in Extenders.OfType<IFetchInvoiceLinesCommandExtender>())
            {
                var result = extender.GetLinesForVoucher(voucher);

                if (result != null)
                {
                    return result.Value;
                }
            }

            return voucher.VoucherType.IsInvoiceOrUnspecified();
        }

        /// <summary>
        /// Processes the selected invoices in chunks of 50. Every invoice in a chunk gets its Lines
        /// replaced, with an empty array when no rows matched. Lines whose invoice number is not in
        /// the chunk are dropped. ValidationException is passed through unwrapped only when
        /// ThrowOriginalValidationExceptions is set.
        /// </summary>
        protected virtual void FetchInvoiceLinesForInvoices(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, IReadOnlyCollection<Invoice> invoices)
        {
            System.Data.IDbCommand command = null;

            try
            {
                foreach (var chunk in GetChunk(invoices.Where(ShouldFetchLinesForVoucher), 50))
                {
                    var bulk = chunk.ToArray();

                    if (Log.IsDebugEnabled) Log.Debug("Reading lines for invoice bulk " + chunk.ChunkIndex);

                    // Pre-seeded with an empty list per invoice, so invoices with no line rows
                    // still get an empty Lines array rather than keeping an old value.
                    var linesPerInvoice = bulk.ToDictionary(i => i, _ => new List<InvoiceLine>());

                    command = CreateSelectInvoiceLinesCommand(connection, transaction, bulk);

                    foreach (var extender in Extenders.OfType<IFetchInvoiceLinesCommandExtender>())
                    {
                        command = extender.GetFetchInvoiceLinesCommand(command, bulk);
                    }

                    // A null command after the extenders ends the whole method, not just this
                    // chunk, so no later chunk is queried either.
                    if (command == null)
                    {
                        if (Log.IsDebugEnabled) Log.Debug("Invoice Lines not implemented");

                        return;
                    }

                    InvoiceLineDebug("Reading invoice lines with command " + command.CommandText);

                    // The timeout is applied after the extenders, so it also covers a command they
                    // substituted.
                    if (Settings.CommandTimeout.HasValue)
                    {
                        command.CommandTimeout = Settings.CommandTimeout.Value;
                    }

                    using (var reader = CreateReader(command))
                    {
                        while (reader.Read())
                        {
                            // Each row becomes a line first, then the extenders may replace it or
                            // drop it by returning null.
                            var invoiceLine = GetInvoiceLine(reader);

                            foreach (var extender in Extenders.OfType<IGetInvoiceLineExtender>())
                            {
                                invoiceLine = extender.GetInvoiceLine(invoiceLine, reader);
                            }

                            if (invoiceLine != null)
                            {
                                InvoiceLineDebug("Read invoice line " + invoiceLine);

                                // Matching uses the line's InvoiceNumber column against
                                // NumberFormatted, and only within the current chunk.
                                var invoice = FindInvoiceByLine(reader, bulk);

                                if (invoice != null)
                                {                                    
                                    linesPerInvoice[invoice].Add(invoiceLine);

                                    InvoiceLineDebug("Added line to invoice " + invoice.NumberFormatted);
                                }
                                else
                                {
                                    InvoiceLineDebug("Found no invoice");
                                }
                            }
                            else
                            {
                                InvoiceLineDebug("Invoice line was null");
                            }
                        }
                    }

                    // Lines are attached after the reader is disposed, once the whole chunk has
                    // been read.
                    foreach (var pair in linesPerInvoice)
                    {
                        AddLinesToInvoice(pair.Value, pair.Key);
                        SetDepartmentCodeOnInvoiceBasedOnLines(pair.Key);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is ValidationException && ThrowOriginalValidationExceptions) throw;

                var text = "Failed to fetch invoice lines";
                if (command != null) text += " (" + command.CommandText + ")";

                throw new Exception(text, e);
            }
        }

        protected virtual void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
        {
            invoice.Lines = lines.ToArray();
        }

        /// <summary>
        /// Acts only when the invoice has no department code and has lines. It tries
        /// TrySingleNotNullOrWhiteSpace over all lines' department codes, and when that yields
        /// null, again over the lines with a non-zero Amount.
        /// </summary>
        public void SetDepartmentCodeOnInvoiceBasedOnLines(Invoice invoice)
        {
            if (string.IsNullOrEmpty(invoice.DepartmentCode) && !invoice.Lines.IsNullOrEmpty())
            {
                invoice.DepartmentCode = invoice.Lines.TrySingleNotNullOrWhiteSpace(l => l.DepartmentCode) 
                                         ?? invoice.Lines.Where(l => l.Amount != 0).TrySingleNotNullOrWhiteSpace(l => l.DepartmentCode);
            }
        }

        /// <summary>
        /// Casts the integer column straight to the enum, without checking that the value is
        /// defined. A null value gives Sales.
        /// </summary>
        protected virtual InvoiceLineType TryGetInvoiceLineType(System.Data.IDataReader reader)
        {
            var lineTypeCode = reader.ReadIntNullable("InvoiceLineType");

            if (lineTypeCode.HasValue)
            {
                return (InvoiceLineType)lineTypeCode;
            }

            return InvoiceLineType.Sales;
        }

        /// <summary>
        /// Maps columns by name into an InvoiceLine. Extra columns become properties only when
        /// present, with dates written in the "s" pattern and decimals in the invariant culture, so
        /// the decimal separator is a dot.
        /// </summary>
        protected virtual InvoiceLine GetInvoiceLine(System.Data.IDataReader reader)
        {
            var invoiceLine = new InvoiceLine
            {
                SourceEntryId = reader.ReadString("SourceEntryId"),
                Text = reader.ReadString("Text"),
                Amount = reader.ReadDecimal("Amount"),                                        
                NetAmount = reader.ReadDecimal("NetAmount"),
                VatAmount = reader.ReadDecimal("VatAmount"),
                NetUnitPrice = reader.ReadDecimal("NetUnitPrice"),
                DiscountPercentage = reader.ReadDecimal("DiscountPercentage"),
                VatPercentage = reader.ReadDecimal("VatPercentage"),
                ProductNumber = reader.ReadString("ProductNumber"),
                SupplierProductNumber = reader.ReadString("SupplierProductNumber"),
                Quantity = reader.ReadDecimal("Quantity"),
                UnitCode = reader.ReadString("UnitCode"),
                Date = ReadDate(reader, "Date"),
                SalesAccount = reader.ReadString("SalesAccount"),
                TotalCostPrice = reader.ReadDecimal("TotalCostPrice"),
                ProductCategoryName = reader.ReadString("ProductCategoryName"),
                ProductCategoryNumber = reader.ReadString("ProductCategoryNumber"),
                ProjectCode = reader.ReadString("ProjectCode"),
                Project = reader.ReadString("Project"),
                DepartmentCode = reader.ReadString("DepartmentCode"),
                Department = reader.ReadString("Department"),
                DefaultUnitPrice = reader.ReadDecimal("DefaultUnitPrice"),
                EndDate = ReadDate(reader, "EndDate")
            };

            var properties = new List<InvoiceLineProperty>();

            properties.AddIfNotNull("OrderNumber", reader.ReadString("OrderNumber"));
            properties.AddIfNotNull("OrderDate", ReadDate(reader, "OrderDate")?.ToInvariantCultureString("s"));
            properties.AddIfNotNull("Line.DebtorReference", reader.ReadString("DebtorReference"));
            properties.AddIfNotNull("Line.UnitCostPrice", reader.ReadDecimal("UnitCostPrice")?.ToInvariantCultureString());                                            
            properties.AddIfNotNull("Line.CostDebitAccount", reader.ReadString("CostDebitAccount"));
            properties.AddIfNotNull("Line.CostCreditAccount", reader.ReadString("CostCreditAccount"));
            properties.AddIfNotNull("LineNumberSort", reader.ReadString("LineNumberSort"));
            properties.AddIfNotNull("SerialNumber", reader.ReadString("SerialNumber"));
            // The line query's BatchNumber column is stored under the
            // ShipmentLine.ProductBatchNumber key.
            properties.AddIfNotNull("ShipmentLine.ProductBatchNumber", reader.ReadString("BatchNumber"));

            invoiceLine.Properties = properties.ToArray();
            return invoiceLine;
        }

        /// <summary>
        /// A line with an empty InvoiceNumber matches nothing and is logged, not treated as an
        /// error.
        /// </summary>
        protected virtual Invoice FindInvoiceByLine(System.Data.IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
        {
            var number = invoiceLineReader.ReadString("InvoiceNumber");
            if (string.IsNullOrEmpty(number))
            {
                InvoiceLineDebug("Missing invoice number for invoice line");

                return null;
            }

            return FindInvoiceByNumber(number, invoices);
        }

        /// <summary>
        /// Candidates are sorted by Amount, largest first, before matching. When two invoices in
        /// the chunk share a NumberFormatted, for example 100 and -100, lines go to the one with
        /// the larger amount.
        /// </summary>
        protected virtual Invoice FindInvoiceByNumber(string number, IEnumerable<Invoice> invoices)
        {
            var invoice = invoices.OrderByDescending(i => i.Amount).FirstOrDefault(i => i.NumberFormatted == number);

            if (Log.IsDebugEnabled)
            {
                if (invoice == null) InvoiceLineDebug("Found no invoice with number " + number);
                else InvoiceLineDebug("Reading lines for invoice " + number);
            }

            return invoice;
        }

        /// <summary>
        /// Virtual, so subclasses can redirect or silence the line-matching trace messages.
        /// </summary>
        protected virtual void InvoiceLineDebug(string message)
        {
            if (Log.IsDebugEnabled) Log.Debug(message);
        }

        /// <summary>
        /// With UseChunks, it splits the source through the Chunk extension at the given size.
        /// Otherwise it wraps the whole source as a single chunk with index 0.
        /// </summary>
        protected virtual IEnumerable<ChunkReadOnlyCollection<T>> GetChunk<T>(IEnumerable<T> source, long? chunkSize)
        {
            return UseChunks ? source.Chunk(chunkSize).Select(c => new ChunkReadOnlyCollection<T>(c)) : new[] { new ChunkReadOnlyCollection<T>(source.ToReadOnlyCollection(), 0L) };
        }

        /// <summary>
        /// Works chunk by chunk, 100 invoices each by default, through
        /// GetFetchLedgerTransactionsChunk. Each invoice in a chunk gets LedgerTransactions
        /// replaced, possibly with an empty array. A null command ends the method for all chunks.
        /// Errors are wrapped twice: once with the chunk number and voucher ranges, then with the
        /// generic message.
        /// </summary>
        protected void FetchLedgerTransactions(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, IEnumerable<Invoice> vouchers)
        {
            System.Data.IDbCommand command = null;

            try
            {
                // Materialized so the error text can report the total number of chunks.
                var chunks = GetFetchLedgerTransactionsChunk(vouchers).ToReadOnlyCollection();
                foreach (var chunk in chunks)
                {
                    try
                    {
                        var ledgerTransactionsPerVoucher = chunk.ToDictionary(p => p, _ => new List<LedgerTransaction>());

                        command = GetSelectLedgerTransactionsCommand(connection, transaction, chunk);
                        if (command == null) return;

                        using (var reader = CreateReader(command))
                        {
                            while (reader.Read())
                            {
                                // Returns null only when both number columns are empty. A number
                                // that matches no invoice in the chunk throws in
                                // FindVoucherByNumber and fails the whole chunk, unlike unmatched
                                // lines, which are skipped.
                                var invoice = FindVoucherByLedgerTransaction(reader, chunk);

                                if (invoice != null)
                                {
                                    try
                                    {
                                        // GetLedgerTransactions is lazy. AddRange enumerates it at
                                        // once, while the reader is still on this row, so its
                                        // column reads come from the right record.
                                        ledgerTransactionsPerVoucher[invoice].AddRange(GetLedgerTransactions(reader, invoice));
                                    }
                                    catch (Exception e)
                                    {
                                        throw new Exception("Failed to get ledger transactions for " + invoice.GetName(), e);
                                    }
                                }
                            }
                        }

                        foreach (var pair in ledgerTransactionsPerVoucher)
                        {
                            AddLedgerTransactions(pair.Value, pair.Key);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Checked at both the chunk level and the method level, so with the flag
                        // set a ValidationException passes through both catches unchanged.
                        if (ex is ValidationException && ThrowOriginalValidationExceptions) throw;

                        var text = $@"Failed to fetch ledger transactions chunk {chunk.ChunkNumber} of {chunks.Count}. 
                                                Voucher numbers in chunk: 
                                                {chunk.GetRanges().AsRanges().Select(r => r.GetFormattedRange()).Implode(", ")}";
                        if (StringExtensions.IsNotNullOrEmpty(command?.CommandText))
                        {
                            text += Environment.NewLine + "Command text: " + command.CommandText;                                                                   
                        }

                        throw new Exception(text, ex);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is ValidationException && ThrowOriginalValidationExceptions) throw;

                var text = "Failed to fetch ledger transactions";
                if (command != null) text += " (" + command.CommandText + ")";

                throw new Exception(text, e);
            }
        }

#pragma warning disable IDE0060 // Ta bort oanvänd parameter

        /// <summary>
        /// Override to change how invoices are grouped per ledger query; the default is chunks of
        /// 100.
        /// </summary>
        protected virtual IEnumerable<ChunkReadOnlyCollection<Invoice>> GetFetchLedgerTransactionsChunk(IEnumerable<Invoice> vouchers)
        {
            return GetChunk(vouchers, 100);
        }

        /// <summary>
        /// Unlike the invoice command, a null result here is allowed and means no ledger
        /// transactions. The timeout is therefore set only on a non-null command.
        /// </summary>
        public System.Data.IDbCommand GetSelectLedgerTransactionsCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, IReadOnlyCollection<Invoice> bulk)
        {
            var command = CreateSelectLedgerTransactionsCommand(connection, transaction, bulk);

            foreach (var extender in Extenders.OfType<IFetchLedgerTransactionsCommandExtender>())
            {
                command = extender.GetFetchLedgerTransactionsCommand(connection, transaction, command, bulk);
            }

            if (command != null)
            {
                if (Settings.CommandTimeout.HasValue)
                {
                    command.CommandTimeout = Settings.CommandTimeout.Value;
                }
            }

            return command;
        }

#pragma warning restore IDE0060 // Ta bort oanvänd parameter

        protected virtual Invoice FindVoucherByLedgerTransaction(System.Data.IDataReader reader, IReadOnlyCollection<Invoice> bulk)
        {
            // BatchNumber is preferred, and VoucherNumber is used through GetValueOrDefault as the
            // fallback.
            var number = reader.ReadString("BatchNumber").GetValueOrDefault(reader.ReadString("VoucherNumber"));

            if (string.IsNullOrEmpty(number)) return null;

            return FindVoucherByNumber(number, bulk);
        }

        /// <summary>
        /// Default of null: invoice ledger transactions are not read unless a subclass or an
        /// extender supplies a command.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectLedgerTransactionsCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, IEnumerable<Invoice> bulk)
        {
            return null;
        }

        /// <summary>
        /// Single execution point for the invoice, line, ledger and debtor readers. ReadPayments
        /// calls ExecuteReader directly, so an override here does not affect payment header reads.
        /// </summary>
        protected virtual System.Data.IDataReader CreateReader(System.Data.IDbCommand command)
        {
            return command.ExecuteReader();
        }

        /// <summary>
        /// Strips leading zeros, so "000123" becomes "123". All-zero, empty or missing values give
        /// null.
        /// </summary>
        protected virtual string GetInvoiceNumber(System.Data.IDataReader reader)
        {
            var invoiceNumber = (reader.ReadString("InvoiceNumber") ?? "").TrimStart('0');

            if (string.IsNullOrEmpty(invoiceNumber)) invoiceNumber = null;

            return invoiceNumber;
        }

        /// <summary>
        /// The VoucherNumber column is returned as is, with leading zeros kept. Only when it is
        /// null does the zero-stripped invoice number stand in.
        /// </summary>
        protected virtual string GetVoucherNumber(System.Data.IDataReader reader)
        {
            return (reader.ReadString("VoucherNumber") ?? GetInvoiceNumber(reader));
        }

        /// <summary>
        /// Null when the value is empty or made only of zeros. For example, "000" becomes null,
        /// while "007" is returned unchanged with its zeros.
        /// </summary>
        protected virtual string ReadSalesPerson(System.Data.IDataReader reader)
        {
            var salesPerson = reader.ReadString("SalesPerson");

            if (string.IsNullOrEmpty((salesPerson ?? "").TrimStart('0')))
            {
                return null;
            }

            return salesPerson;
        }

        /// <summary>
        /// Builds an invoice from the current row. The voucher number must parse to a number, or
        /// the read fails with a wrapped message. Optional columns go into properties, the voucher
        /// type is resolved, and invoice and voucher numbers are reconciled. OnInvoiceRead may then
        /// add to the property list before it is assigned.
        /// </summary>
        protected virtual Invoice GetInvoice(System.Data.IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoiceNumber = GetInvoiceNumber(reader);
            var voucherNumber = GetVoucherNumber(reader);

            long number;
            try
            {
                number = voucherNumber.GetNumber( throwExceptionOnParseFailure:true);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to read invoice because the voucher number '" + voucherNumber + "' is not convertible to a number", e);
            }

            // A missing InvoiceDate becomes today's date. Amounts pass through the virtual
            // getters, which round to two decimals.
            var invoice = new Invoice
                {
                    Debtor = debtor,                    
                    Number = number,
                    NumberFormatted = voucherNumber,
                    InvoiceNumber = invoiceNumber,
                    SourceEntryId = reader.ReadString("SourceEntryId"),
                    Date = ReadDate(reader, "InvoiceDate").GetValueOrDefault(DateTime.Today),
                    DateDue = ReadDate(reader, "DueDate"),                    
                    DeliveryDate = ReadDate(reader, "DeliveryDate"),
                    Currency = reader.ReadString("CurrencyCode"),
                    DebtorReference = reader.ReadString("Reference"),
                    Remainder = reader.ReadDecimal("Remainder"),
                    Amount = GetVoucherAmount(reader),
                    VatAmount = GetVoucherVatAmount(reader),
                    NetAmount = GetVoucherNetAmount(reader),
                    Rounding = GetVoucherRoundingAmount(reader),                   
                    Kid = reader.ReadString("KID"),
                    Text = reader.ReadString("Text"),
                    SalesPerson = ReadSalesPerson(reader),
                    Department = reader.ReadString("Department"),
                    DepartmentCode = reader.ReadString("DepartmentCode"),
                    LanguageCode = reader.ReadString("LanguageCode"),
                    CreditInvoiceNumber = reader.ReadString("CreditInvoiceNumber"),
                    CashInvoice = reader.ReadBoolean("CashInvoice"),
                    NoMonitoring = reader.ReadBoolean("NoMonitoring"),
                    DeliveryAddress = GetDeliveryAddress(reader),
                    VoucherTypeCode = reader.ReadString("VoucherTypeCode"),
                    Project = reader.ReadString("Project"),
                    ProjectCode = reader.ReadString("ProjectCode"),
                    PaymentMethodCode = reader.ReadString("PaymentMethodCode"),
                    PaymentMethod = reader.ReadString("PaymentMethod"),
                    CreditorBankAccountNumber = reader.ReadString("CreditorBankAccountNumber"),
                    SynchronizationReference = reader.ReadString("SynchronizationReference"),
                    OrderNumber = reader.ReadString("OrderNumber"),
                };                    

            var properties = new List<InvoiceProperty>();
            var creditorInfo = GetCreditorInfo(reader);

            // Creditor data is serialized only when there is a name or a number, so rows without
            // creditor columns add no property.
            if (!string.IsNullOrEmpty(creditorInfo.Name) || !string.IsNullOrEmpty(creditorInfo.Number))
            {
                properties.Add("CreditorInfoJson",JsonConvert.SerializeObject(creditorInfo, JsonSettings));
            }
            properties.AddIfNotNull("NumberOfReminders", reader.ReadString("NumberOfReminders"));
            properties.AddIfNotNull("ReminderDate", ReadDate(reader, "ReminderDate").ToInvariantCultureString("s"));
            properties.AddIfNotNull("CurrencyRate", reader.ReadDecimal("CurrencyRate").ToInvariantCultureString());
            properties.AddIfNotNull("SalesPersonName", reader.ReadString("SalesPersonName"));
            properties.AddIfNotNull("OurReference", reader.ReadString("OurReference"));
            properties.AddIfNotNull("PurchaseOrderNumber", reader.ReadString("PurchaseOrderNumber"));
            properties.AddIfNotNull("ReferenceNumber", reader.ReadString("ReferenceNumber"));
            properties.AddIfNotNull("FormattedNumber", reader.ReadString("FormattedNumber"));
            properties.AddIfNotNull("InternalNotes", reader.ReadString("InternalNotes"));                
            properties.AddIfNotNull("CarVehicleIdentificationNumber", reader.ReadString("CarVehicleIdentificationNumber"));

            // Resolved after the invoice exists, because the fallback type depends on the sign of
            // Amount.
            invoice.VoucherType = GetVoucherType(reader, invoice);

            // For invoices whose two numbers differ, an empty InvoiceNumber is filled from the
            // voucher number. An InvoiceNumber that parses to a non-zero number instead replaces
            // both NumberFormatted and Number; for example, voucher "5001" with invoice "123"
            // becomes number 123.
            if(invoice.VoucherType.IsInvoice() && invoice.NumberFormatted != invoice.InvoiceNumber)
            {
                if(invoice.InvoiceNumber.IsNullOrEmpty())
                {
                    invoice.InvoiceNumber = invoice.NumberFormatted;
                }
                else if(invoice.InvoiceNumber.GetNumber() != 0)
                {
                    invoice.NumberFormatted = invoice.InvoiceNumber;
                    invoice.Number = invoice.InvoiceNumber.GetNumber();
                }
            }
                                
            try
            {
                // OnInvoiceRead receives the still-mutable property list, so anything it adds is
                // included in the ToArray below.
                OnInvoiceRead(reader, invoice, properties, range);
            }
            catch (Exception e)
            {
                if (e is ValidationException && ThrowOriginalValidationExceptions) throw;

                throw new Exception("Failed while reading " + invoice, e);
            }

            invoice.Properties = properties.ToArray();

            return invoice;
        }

        /// <summary>
        /// The voucher amount getters all round through RoundTotal. Only Amount turns a null into
        /// 0, because Invoice.Amount is not nullable.
        /// </summary>
        protected virtual decimal? GetVoucherRoundingAmount(System.Data.IDataReader reader)
        {
            return RoundTotal(reader.ReadDecimal("Rounding"));
        }

        protected virtual decimal? GetVoucherNetAmount(System.Data.IDataReader reader)
        {
            return RoundTotal(reader.ReadDecimal("NetAmount"));
        }

        protected virtual decimal? GetVoucherVatAmount(System.Data.IDataReader reader)
        {
            return RoundTotal(reader.ReadDecimal("VatAmount"));
        }

        protected virtual decimal GetVoucherAmount(System.Data.IDataReader reader)
        {
            return RoundTotal(reader.ReadDecimal("Amount")) ?? 0;
        }

        /// <summary>
        /// Empty hook, called once per invoice row with the reader still on that row.
        /// </summary>
        protected virtual void OnInvoiceRead(System.Data.IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
        }

        /// <summary>
        /// Empty hook, called once per debtor row from GetDebtorVoucher.
        /// </summary>
        protected virtual void OnDebtorRead(System.Data.IDataReader reader, Invoice debtorInvoice, List<InvoiceProperty> properties, Range range)
        {
        }

        /// <summary>
        /// Splits on commas and semicolons and ignores blanks, so "1, 2;;3" gives [1, 2, 3] and
        /// null gives an empty array.
        /// </summary>
        protected int[] ParseVoucherTypes(string voucherTypes)
        {
            return (voucherTypes ?? "").Split( ',',';').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).Select(s => s.ToInt32()).ToArray();
        }

        /// <summary>
        /// An explicit VoucherType column is cast to the enum. Otherwise a negative Amount means
        /// CreditInvoice, and zero or positive means Invoice.
        /// </summary>
        protected virtual VoucherType GetVoucherType(System.Data.IDataReader reader, Invoice invoice)
        {
            var voucherTypeInt = reader.ReadIntNullable("VoucherType");

            if (voucherTypeInt.HasValue)
            {
                return (VoucherType) voucherTypeInt.Value;
            }
            
            return invoice.Amount < 0 ? VoucherType.CreditInvoice : VoucherType.Invoice;
        }

        /// <summary>
        /// Always returns an object, even when every column is missing. Address2 combines the
        /// Address2 and Address3 columns through Append.
        /// </summary>
        protected virtual CreditorInfo GetCreditorInfo(System.Data.IDataReader reader)
        {
            var creditorInfo = new CreditorInfo
            {
                Name = reader.ReadString("CreditorName"),
                Number = reader.ReadString("CreditorNumber"),
                Email = reader.ReadString("CreditorEmail"),
                OrganisationNumber = reader.ReadString("CreditorOrganisationNumber"),
                BankAccount = new BankAccount
                {
                    AccountNumber = reader.ReadString("CreditorBankAccountNumber"),
                    Iban = reader.ReadString("CreditorBankAccountIban"),
                    Bank = reader.ReadString("CreditorBankName"),
                    Bic = reader.ReadString("CreditorBankAccountBic"),
                    Owner = reader.ReadString("CreditorBankAccountOwner")
                },
                Address = new Address
                {
                    Address1 = reader.ReadString("CreditorAddress1"),
                    Address2 = reader.ReadString("CreditorAddress2").Append(reader.ReadString("CreditorAddress3")),
                    ZipCode = reader.ReadString("CreditorZipCode"),
                    City = reader.ReadString("CreditorCity"),
                    Country = reader.ReadString("CreditorCountry"),
                    CountryCode = reader.ReadString("CreditorCountryCode")
                },
                DefaultCurrencyCode = reader.ReadString("CreditorCurrencyCode"),
                Phone = reader.ReadString("CreditorPhone"),
            };

            return creditorInfo;
        }

        /// <summary>
        /// Returns null as soon as the number is required and empty, before the address, properties
        /// and extenders, so IGetDebtorExtender never sees those rows. IsPrivatePerson is stored as
        /// "True" or "False" in the invariant culture, and GLN only when it has content. Each
        /// extender may replace the debtor.
        /// </summary>
        protected virtual Debtor GetDebtor(System.Data.IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            var debtor = new Debtor
            {
                Name = reader.ReadString("Name"),
                Number = reader.ReadString("CustomerNumber"),
                Phone = reader.ReadString("Phone"),
                PrivatePhone = reader.ReadString("PrivatePhone"),
                CellPhone = reader.ReadString("CellPhone"),
                Email = reader.ReadString("Email"),
                NoMonitoring = reader.ReadBoolean("NoDebtorMonitoring"),
                OrganisationNumber = reader.ReadString("OrganisationNumber"),
                PersonNumber = reader.ReadString("PersonNumber"),
                CustomerGroup = reader.ReadString("CustomerGroup"),
                DebtorReference = reader.ReadString("DebtorReference")
            };

            if (!allowEmptyNumber && string.IsNullOrEmpty(debtor.Number)) return null;

            if (includeAddress)
            {
                debtor.Address = GetAddress(reader);
            }

            var debtorProperties = new List<DebtorProperty>();

            {
                var value = reader.ReadBoolean("IsPrivatePerson");
                if (value.HasValue)
                {
                    debtorProperties.Add(new DebtorProperty { Key = "Debtor.IsPrivatePerson", Value = value.Value.ToString(CultureInfo.InvariantCulture) });
                }
            }

            {
                var value = reader.ReadString("GLN");

                if (!string.IsNullOrEmpty(value))
                {
                    debtorProperties.Add(new DebtorProperty { Key = "Debtor.GLN", Value = value });
                }
            }

            debtor.Properties = debtorProperties.ToArray();

            foreach (IGetDebtorExtender extender in Extenders.OfType<IGetDebtorExtender>())
            {
                debtor = extender.GetDebtor(debtor, reader, includeAddress, allowEmptyNumber);
            }

            return debtor;
        }

        /// <summary>
        /// Null street, zip and city values become empty strings. Trailing spaces and commas are
        /// trimmed, so "Main St 1, " becomes "Main St 1". Name, CountryCode and Country may stay
        /// null.
        /// </summary>
        protected virtual Address GetAddress(System.Data.IDataReader reader)
        {
            var address = new Address
            {
                Name = reader.ReadString("AddressName"),
                Address1 = reader.ReadString("Address1") ?? string.Empty,
                Address2 = reader.ReadString("Address2").Append(reader.ReadString("Address3")) ?? string.Empty,
                ZipCode = reader.ReadString("ZipCode") ?? string.Empty,
                City = reader.ReadString("City") ?? string.Empty,
                CountryCode = reader.ReadString("CountryCode"),
                Country = reader.ReadString("Country")
            };

            address.Address1 = address.Address1.TrimEnd(' ', ',');
            address.Address2 = address.Address2.TrimEnd(' ', ',');

            return address;
        }

        /// <summary>
        /// Same rules as GetAddress, but Name also defaults to an empty string. Every invoice
        /// therefore gets a non-null DeliveryAddress.
        /// </summary>
        protected virtual Address GetDeliveryAddress(System.Data.IDataReader reader)
        {
            var address = new Address
            {
                Name = reader.ReadString("DeliveryName") ?? string.Empty,
                Address1 = reader.ReadString("DeliveryAddress1") ?? string.Empty,
                Address2 = reader.ReadString("DeliveryAddress2").Append(reader.ReadString("DeliveryAddress3")) ?? string.Empty,
                ZipCode = reader.ReadString("DeliveryZipCode") ?? string.Empty,
                City = reader.ReadString("DeliveryCity") ?? string.Empty,
                CountryCode = reader.ReadString("DeliveryCountryCode"),
                Country = reader.ReadString("DeliveryCountry")
            };

            address.Address1 = address.Address1.TrimEnd(' ', ',');
            address.Address2 = address.Address2.TrimEnd(' ', ',');

            return address;
        }

        /// <summary>
        /// The payment number must parse, otherwise GetNumber throws. Amount is negated, so a
        /// source value of 500 becomes -500, and a null Amount becomes 0.
        /// </summary>
        protected virtual Invoice GetPayment(System.Data.IDataReader reader, Debtor debtor)
        {
            var number = GetPaymentNumber(reader);

            var invoice = new Invoice
            {
                Debtor = debtor,
                Number = number.GetNumber(throwExceptionOnParseFailure: true),
                NumberFormatted = number,
                Date = GetPaymentDate(reader),
                Kid = reader.ReadString("KID"),
                Text = reader.ReadString("Text"),
                Currency = reader.ReadString("CurrencyCode"),
                BankAccountNumber = reader.ReadString("AccountNumber"),
                Amount = -reader.ReadDecimal("Amount") ?? 0,
                InvoiceNumber = reader.ReadString("InvoiceNumber"),
                VoucherType = VoucherType.Payment,
                VoucherTypeCode = reader.ReadString("VoucherTypeCode"),
                SourceEntryId = reader.ReadString("SourceEntryId"),
                PaymentMethod = reader.ReadString("PaymentMethod"),
                PaymentMethodCode = reader.ReadString("PaymentMethodCode"),
                CashInvoice = reader.ReadBoolean("CashInvoice"),
                SynchronizationReference = reader.ReadString("SynchronizationReference")
            };

            return invoice;
        }

        /// <summary>
        /// A missing PaymentDate falls back to today, which then still has to pass the StartDate
        /// filter in ReadPayments.
        /// </summary>
        protected virtual DateTime GetPaymentDate(System.Data.IDataReader reader)
        {
            return ReadDate(reader, "PaymentDate") ?? DateTime.Today;
        }

        protected virtual string GetPaymentNumber(System.Data.IDataRecord reader)
        {
            return reader.ReadString("PaymentNumber");
        }

        public System.Data.IDbConnection CreateConnection()
        {
            if (OverrideConnection != null) return OverrideConnection;

            return CreateDatabaseConnection();
        }

        /// <summary>
        /// The default builds a SqlClient connection and throws when no connection string is set.
        /// Other methods test for ODBC, Npgsql and Firebird connections, which come from overrides
        /// of this method.
        /// </summary>
        public virtual System.Data.IDbConnection CreateDatabaseConnection()
        {
            if (string.IsNullOrEmpty(Settings.ConnectionString))
                throw new Exception("ConnectionString must be specified");

            return new System.Data.SqlClient.SqlConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// Opens only a closed connection, so an already-open OverrideConnection is used as it is.
        /// Failures are wrapped with the connection string, passwords masked.
        /// </summary>
        public virtual void OpenConnection(System.Data.IDbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException("connection");

            try
            {
                if (connection.State == System.Data.ConnectionState.Closed)
                {
                    connection.Open();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to connect to database (" + HidePassword(connection.ConnectionString) + ")", e);
            }
        }

        /// <summary>
        /// Keys in DbConnectionStringBuilder are matched case-insensitively, so "PWD" is masked
        /// too. If the string cannot be parsed, this returns null instead of throwing, so the error
        /// message shows empty parentheses.
        /// </summary>
        private static string HidePassword(string connectionString)
        {
            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };

                foreach (var key in new[] { "Password", "Pwd" })
                {
                    if (builder.ContainsKey(key)) builder[key] = "*****";
                }

                return builder.ConnectionString;
            }
            catch
            {
                return null;
            }
        }

        #region Lines
        /// <summary>
        /// Default of null: lines are skipped unless a subclass or an
        /// IFetchInvoiceLinesCommandExtender supplies a command.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectInvoiceLinesCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, Invoice[] invoices)
        {
            return null;
        }
        #endregion

        #region Payments

        /// <summary>
        /// Must be overridden before any payment fetch; GetSelectPaymentsCommand calls it first.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectPaymentsCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, Range range)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// With StringDateFormat set, the column is first parsed as text using that exact format in
        /// the invariant culture. If that parse fails or gives a date not after the cutoff, the raw
        /// value is cast to DateTime instead. DBNull, failed casts and dates not after the cutoff
        /// all give null.
        /// </summary>
        protected virtual DateTime? ReadDate(System.Data.IDataReader reader, string name)
        {
            var dateFormat = StringDateFormat;

            if (!string.IsNullOrEmpty(dateFormat))
            {
                if (DateTime.TryParseExact(reader.ReadString(name), dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var stringDate))
                {
                    if (stringDate > _minDate) return stringDate;
                }
            }

            try
            {
                var value = reader[name];

                if (value == DBNull.Value) return null;

                var dateValue = (DateTime?)value;

                return dateValue.HasValue && dateValue.Value > _minDate ? dateValue : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null by default, so ReadDate reads typed date columns directly.
        /// </summary>
        protected virtual string StringDateFormat => null;

        /// <summary>
        /// Kept as static pass-throughs to the record extension methods of the same names.
        /// </summary>
        [Obsolete("Use SqlExtensions")]
        public static string ReadString(System.Data.IDataRecord record, string name)
        {
            return record.ReadString(name);
        }

        [Obsolete("Use SqlExtensions")]
        public static string ReadString(System.Data.IDataRecord record, int index)
        {
            return record.ReadString(index);
        }

        [Obsolete("Use SqlExtensions")]
        public static int ReadInt(System.Data.IDataRecord record, string name)
        {
            return record.ReadInt(name);
        }

        [Obsolete("Use SqlExtensions")]
        public static int ReadInt(System.Data.IDataRecord record, int index)
        {
            return record.ReadInt(index);
        }

        [Obsolete("Use SqlExtensions")]
        public static decimal? ReadDecimal(System.Data.IDataRecord record, string name)
        {
            return record.ReadDecimal(name);
        }

        [Obsolete("Use SqlExtensions")]
        public static decimal? ReadDecimal(System.Data.IDataRecord record, int index)
        {
            return record.ReadDecimal(index);
        }

        [Obsolete("Use SqlExtensions")]
        public static bool? ReadBoolean(System.Data.IDataRecord record, string name)
        {
            return record.ReadBoolean(name);
        }

        #region IPaymentRangeExporter

        /// <summary>
        /// Uses the same pre-range row-cap check as invoices, but returns payments in fetch order
        /// without sorting.
        /// </summary>
        public virtual IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            var payments = new List<IVoucher>();

            foreach (var r in ranges)
            {
                if (payments.Count >= Settings.MaximumRows.GetValueOrDefault(10000000)) break;

                payments.AddRange(FetchAllPaymentBulks(r));
            }            
            
            return payments;
        }

        protected virtual IEnumerable<IVoucher> FetchPaymentRange(Range range)
        {
            return FetchWcfPaymentRange(range);
        }

        /// <summary>
        /// The inner overload commits the transaction itself, so no commit appears here.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchWcfPaymentRange(Range range)
        {
            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                using (var transaction = BeginTransaction(connection))
                {
                    return FetchWcfPaymentRange(range, connection, transaction);
                }
            }
        }

        /// <summary>
        /// The command is built outside the try, so a failure to build it propagates without the
        /// "Failed to read payments" wrapper. Payments and their ledger transactions are read, the
        /// transaction is committed, and only then do IPostProcessPaymentsExtender instances run,
        /// on the materialized array.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchWcfPaymentRange(Range range, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            var command = GetSelectPaymentsCommand(connection, transaction, range);

            try
            {
                var payments = ReadPayments(command, range).ToArray();

                FetchLedgerTransactionsForPayments(connection, transaction, payments);                

                CommitTransaction(transaction);

                foreach (IPostProcessPaymentsExtender extender in Extenders.OfType<IPostProcessPaymentsExtender>())
                {
                    payments = extender.PostProcessPayments(payments);
                }

                return payments;
            }
            catch (Exception e)
            {
                if (e is ValidationException && ThrowOriginalValidationExceptions) throw;

                var text = "Failed to read payments";
                if (command != null) text += " (" + command.CommandText + ")";

                throw new Exception(text, e);
            }
        }

        /// <summary>
        /// Unlike the invoice path, there is no null check here: a null command from the extenders
        /// fails when the timeout is set or when it executes.
        /// </summary>
        public System.Data.IDbCommand GetSelectPaymentsCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, Range range)
        {
            var command = CreateSelectPaymentsCommand(connection, transaction, range);

            foreach (var extender in Extenders.OfType<IFetchPaymentsCommandExtender>())
            {
                command = extender.GetPaymentsCommand(connection, transaction, command, range);
            }

            if (Settings.CommandTimeout.HasValue)
            {
                command.CommandTimeout = Settings.CommandTimeout.Value;
            }

            return command;
        }

        /// <summary>
        /// A lazy iterator: the reader stays open until the caller finishes enumerating, which
        /// ToArray in FetchWcfPaymentRange forces before ledger reads start. A payment is kept only
        /// when it is dated on or after StartDate and lies in range.
        /// </summary>
        protected virtual IEnumerable<Invoice> ReadPayments(System.Data.IDbCommand command, Range range)
        {
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var debtor = GetDebtor(reader, includeAddress: true, allowEmptyNumber: false);
                    var payment = GetPayment(reader, debtor);

                    if (payment != null && payment.Date >= (Settings.StartDate ?? DateTime.MinValue) && range.InRange(payment) )
                        yield return payment;
                }
            }
        }

        /// <summary>
        /// Splits payments by index into groups of 100 (250 payments give groups 0, 1 and 2 of 100,
        /// 100 and 50), regardless of UseChunks. A null command returns at once for every group.
        /// Each payment in a group gets LedgerTransactions replaced.
        /// </summary>
        protected virtual void FetchLedgerTransactionsForPayments(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, Invoice[] payments)
        {
            System.Data.IDbCommand command = null;

            try
            {                
                foreach(var bulk in payments.Select((p, i) => new { Payment = p, Index = i }).GroupBy(p => p.Index / 100))
                {
                    if (Log.IsDebugEnabled) Log.Debug("Reading ledger transactions for payment bulk " + bulk.Key);

                    var bulkPayments = bulk.Select(p => p.Payment).ToArray();

                    var ledgerTransactionsPerPayment = bulkPayments.ToDictionary(p => p, _ => new List<LedgerTransaction>());

                    command = CreateSelectPaymentLedgerTransactionsCommand(connection, transaction, bulkPayments);

                    if (command == null)
                    {
                        if (Log.IsDebugEnabled) Log.Debug("Payment ledger transactions not implemented");

                        return;
                    }

                    if (Log.IsDebugEnabled) Log.Debug("Reading ledger transactions with command " + command.CommandText);

                    if (Settings.CommandTimeout.HasValue)
                    {
                        command.CommandTimeout = Settings.CommandTimeout.Value;
                    }

                    using (var reader = CreateReader(command))
                    {
                        while (reader.Read())
                        {
                            var payment = FindPaymentByLedgerTransaction(reader, bulkPayments);

                            if (payment != null)
                            {
                                try
                                {
                                    ledgerTransactionsPerPayment[payment].AddRange(GetLedgerTransactions(reader, payment));
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Failed to get ledger transactions for " + payment.GetName(), e);
                                }
                            }
                        }
                    }

                    foreach (var pair in ledgerTransactionsPerPayment)
                    {
                        AddLedgerTransactions(pair.Value, pair.Key);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is ValidationException && ThrowOriginalValidationExceptions) throw;

                var text = "Failed to fetch ledger transactions for payments";
                if (command != null) text += " (" + command.CommandText + ")";

                throw new Exception(text, e);
            }
        }

        /// <summary>
        /// Overwrites any existing ledger transactions on the voucher with the collected list.
        /// </summary>
        protected virtual void AddLedgerTransactions(IList<LedgerTransaction> ledgerTransactions, Invoice voucher)
        {
            voucher.LedgerTransactions = ledgerTransactions.ToArray();
        }

        /// <summary>
        /// Matches ledger rows to payments through the PaymentNumber column; an empty value skips
        /// the row.
        /// </summary>
        protected virtual Invoice FindPaymentByLedgerTransaction(System.Data.IDataReader ledgerTransactionReader, IReadOnlyCollection<Invoice> payments)
        {
            var number = ledgerTransactionReader.ReadString("PaymentNumber");

            if (string.IsNullOrEmpty(number)) return null;

            return FindVoucherByNumber(number, payments);
        }

        /// <summary>
        /// Exact match on NumberFormatted. A number that matches nothing throws, failing the
        /// surrounding chunk or bulk.
        /// </summary>
        protected virtual Invoice FindVoucherByNumber(string number, IEnumerable<Invoice> vouchers)
        {
            return vouchers.FirstOrDefault(i => i.NumberFormatted == number) ?? throw new Exception("Found no voucher with number " + number + "'");
        }

        /// <summary>
        /// An iterator that yields a single transaction for the current row, so it must be
        /// enumerated while the reader is still on that row. The ledger type comes from three flag
        /// columns. If two flags are set, the XOR test is false and an exception names all three
        /// values.
        /// </summary>
        [return: NotNull]
        protected virtual IEnumerable<LedgerTransaction> GetLedgerTransactions(System.Data.IDataReader reader, Invoice voucher)
        {
            var isSalesRecord = reader.ReadBoolean("IsSalesRecord") ?? false;
            var isDebtorRecord = reader.ReadBoolean("IsDebtorRecord") ?? false;
            var isSupplierRecord = reader.ReadBoolean("IsSupplierRecord") ?? false;

            if (isSalesRecord || isDebtorRecord || isSupplierRecord)
            {
                if (!(isSalesRecord ^ isDebtorRecord ^ isSupplierRecord)) throw new Exception($"Failed to determine ledger type. IsSales = {isSalesRecord}, IsDebtor = {isDebtorRecord}, IsSupplier = {isSupplierRecord}");
            }

            // Precedence is Sales, then Debtor, then Supplier, and Unknown when no flag is set.
            var ledgerType = isSalesRecord ? LedgerType.Sales : (isDebtorRecord ? LedgerType.Debtor : (isSupplierRecord ? LedgerType.Supplier : LedgerType.Unknown));

            var supplierNumber = reader.ReadString("SupplierNumber");
            var customerNumber = reader.ReadString("CustomerNumber");

            Debtor debtor = null;

            // Debtor and supplier rows build a party from the same row, with allowEmptyNumber
            // true, and then set its Number to CustomerNumber or SupplierNumber. Other rows leave
            // Debtor null.
            if (isDebtorRecord && customerNumber.IsNotNullOrEmpty())
            {
                debtor = customerNumber.IsNotNullOrEmpty() ? GetDebtor(reader, includeAddress: true, allowEmptyNumber: true) : voucher.Debtor;
                    debtor.Number = customerNumber;
            }
            else if (isSupplierRecord && supplierNumber.IsNotNullOrEmpty())
            {
                debtor = GetDebtor(reader, includeAddress: true, allowEmptyNumber: true);
                debtor.Number = supplierNumber;
            }

            // An empty Text falls back to the voucher's text, and a missing Date falls back to
            // today.
            var ledgerTransaction = new LedgerTransaction
            {
                AccountNumber = reader.ReadString("AccountNumber"),
                Credit = reader.ReadDecimal("Credit") ?? 0,
                Debit = reader.ReadDecimal("Debit") ?? 0,
                AmountClass = AmountClass.Amount,
                Currency = reader.ReadString("CurrencyCode"),
                Date = ReadDate(reader, "Date") ?? DateTime.Today,
                DateDue = ReadDate(reader, "DueDate"),
                InvoiceNumber = reader.ReadString("InvoiceNumber"),
                LedgerType = ledgerType,
                Text = reader.ReadString("Text").GetValueOrDefault(voucher.Text),
                VoucherTypeCode = reader.ReadString("VoucherTypeCode"),
                VoucherNumber = reader.ReadString("VoucherNumber"),
                TaxCode = reader.ReadString("TaxCode"),
                Debtor = debtor,
                DepartmentCode = reader.ReadString("DepartmentCode"),
                Kid = reader.ReadString("KID"),
                ProjectCode = reader.ReadString("ProjectCode"),
                ProjectName = reader.ReadString("ProjectName")
            };

            ledgerTransaction.Properties = new List<LedgerTransactionProperty>().AddIfNotNullOrEmpty("SupplierBankAccountNumber", reader.ReadString("SupplierBankAccountNumber"))
                                                                                    .AddIfNotNull("CurrencyRate", reader.ReadDecimal("CurrencyRate").ToInvariantCultureString())
                                                                                    .AddIfNotNullOrEmpty("PaymentMethodCode", reader.ReadString("PaymentMethodCode"))
                                                                                    .AddIfNotNullOrEmpty("PaymentMethodName", reader.ReadString("PaymentMethodName")).ToArray();

            // When both Credit and Debit are zero, the signed DebitAmount column decides. A
            // positive value becomes Debit; anything else becomes Credit, negated, so -75 gives
            // Credit 75.
            if (ledgerTransaction.Credit == decimal.Zero && ledgerTransaction.Debit == decimal.Zero)
            {
                var debitAmount = reader.ReadDecimal("DebitAmount") ?? 0;

                if (debitAmount > 0)
                {
                    ledgerTransaction.Debit = debitAmount;
                }
                else
                {
                    ledgerTransaction.Credit = -(debitAmount);
                }
            }

            yield return ledgerTransaction;

        }

        /// <summary>
        /// Default of null: payment ledger transactions are skipped unless overridden.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectPaymentLedgerTransactionsCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, Invoice[] bulk)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Every read path uses ReadCommitted. An override may return null, which CommitTransaction
        /// tolerates.
        /// </summary>
        public virtual System.Data.IDbTransaction BeginTransaction(System.Data.IDbConnection connection)
        {
            return connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
        }

        public virtual void CommitTransaction(System.Data.IDbTransaction transaction)
        {
            if (transaction == null)
                return;

            transaction.Commit();
        }

        #region ExecuteSqlCommand

        /// <summary>
        /// An empty CommandText throws before the try, so it is not captured into the response. Any
        /// later failure is stored as text in response.Exception unless it is a ValidationException
        /// and ThrowOriginalValidationExceptions is set.
        /// </summary>
        public DatabaseQueryResultInfo ExecuteSqlCommand(ExecuteSqlCommand command)
        {
            if (string.IsNullOrEmpty(command.CommandText))
                throw new Exception("CommandText must be specified");

            Log.Debug($"Executing SQL command '{command.CommandText}'");

            var response = new DatabaseQueryResultInfo
            {
                DatabaseQueryResultId = command.DatabaseQueryResultId,
                Query = command.CommandText
            };

            try
            {
                using (var connection = CreateConnection())
                {
                    OpenConnection(connection);
                    using (var transaction = BeginTransaction(connection))
                    {
                        if (connection is DbConnection dbConnection)
                        {
                            response.ServerInstance = dbConnection.DataSource;
                        }

                        // Switches the database before anything is read, so response.Database
                        // reports the database the query actually runs in.
                        if (!string.IsNullOrEmpty(command.Database))
                        {
                            connection.ChangeDatabase(command.Database);
                        }

                        response.Database = connection.Database;

                        var dbCommand = connection.CreateCommand();
                        dbCommand.Transaction = transaction;
                        if (Settings.CommandTimeout != null) dbCommand.CommandTimeout = Settings.CommandTimeout.Value;

                        dbCommand.CommandText = command.CommandText;
                        // The text is split on semicolons into trimmed, non-empty parts. If every
                        // part starts with "UPDATE ", "INSERT " or "EXEC " (ignoring case), each
                        // runs separately as a non-query. Otherwise the whole original text runs
                        // as one reader query. "UPDATE a; INSERT b" therefore runs twice, while
                        // "UPDATE a; SELECT b" runs once as a reader.
                        var splittedQueries = dbCommand.CommandText.Split(";").Select(p => p.Trim()).Where(p => !p.IsNullOrEmpty()).ToReadOnlyCollection();
                        if (splittedQueries.All(p => p.StartsWith("UPDATE ", StringComparison.InvariantCultureIgnoreCase)
                                                     || p.StartsWith("INSERT ", StringComparison.InvariantCultureIgnoreCase)
                                                     || p.StartsWith("EXEC ", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            foreach (var query in splittedQueries)
                            {
                                try
                                {
                                    dbCommand.CommandText = query;
                                    dbCommand.ExecuteNonQuery();
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Failed to execute the following query: " + query, e);
                                }
                            }
                        }
                        else
                        {
                            // The first row holds the column names, and the row cap counts that
                            // header row. With the default cap of 10,000, at most 9,999 data rows
                            // are returned.
                            var result = new List<string[]>();
                            using (var reader = dbCommand.ExecuteReader())
                            {
                                result.Add(GetColumnNames(reader).ToArray());
                                while (result.Count < Settings.MaximumRows.GetValueOrDefault(10000) && reader.Read())
                                {
                                    var row = new List<string>();
                                    for (var i = 0; i < reader.FieldCount; ++i)
                                    {
                                        // Binary values are shown as their size in brackets
                                        // through BytesToString, not as content. DBNull turns into
                                        // an empty string through ToString.
                                        var bytes = reader[i] as byte[];
                                        if (bytes != null) row.Add("[" + ((long)bytes.Length).BytesToString() + "]"); else row.Add(reader[i].ToString());
                                    }
                                    result.Add(row.ToArray());
                                }
                            }

                            response.Result = result.ToArray();
                        }

                        // Committed even for select queries, so any statement with side effects
                        // run through the reader path also persists.
                        CommitTransaction(transaction);
                    }

                    connection.Close();
                }
            }
            catch (Exception e)
            {
                if(e is ValidationException && ThrowOriginalValidationExceptions) throw;

                response.Exception = e.ToString();
            }

            return response;
        }

        /// <summary>
        /// Column names come from the ColumnName field of the reader's schema table. A provider
        /// that returns no schema table makes this throw.
        /// </summary>
        protected virtual IEnumerable<string> GetColumnNames(System.Data.IDataReader sqlReader)
        {
            var schemaTable = sqlReader.GetSchemaTable();

            if (schemaTable == null) throw new Exception("Failed to get schema table (was null)");

            return schemaTable.Rows.Cast<System.Data.DataRow>().Select(column => column["ColumnName"].ToString()).ToArray();
        }

        #endregion

        #region GetDatabaseServerInformation

        /// <summary>
        /// Any failure is captured as text in response.Exception, so callers get a partial result
        /// instead of an exception.
        /// </summary>
        public virtual DatabaseServer GetDatabaseServerInformation(string databaseQuery)
        {
            var response = new DatabaseServer();

            try
            {
                using (var connection = CreateConnection())
                {
                    OpenConnection(connection);

                    if (connection is DbConnection dbConnection)
                    {
                        response.InstanceName = dbConnection.DataSource;
                    }

                    response.DefaultDatabase = GetDatabaseName(connection);                    

                    var databases = FetchDatabases(connection, databaseQuery);

                    if (databases != null)
                    {
                        response.Databases = databases.ToArray();
                    }

                    connection.Close();
                }
            }
            catch (Exception e)
            {
                if (e is ValidationException && ThrowOriginalValidationExceptions) throw;

                response.Exception = e.ToString();
            }

            return response;
        }  
        
        /// <summary>
        /// Returns null for ODBC connections; other connections report their Database property.
        /// </summary>
        protected virtual string GetDatabaseName(System.Data.IDbConnection connection)
        {
            if (connection is OdbcConnection) return null;

            return connection.Database;
        }

        /// <summary>
        /// Firebird has no database list, so the file named by the Database key of
        /// Settings.ConnectionString is reported, with its creation time when the file exists
        /// locally. Any error there gives null. Other providers run a select inside a transaction;
        /// a null command gives null, and results are sorted by Name.
        /// </summary>
        protected virtual IEnumerable<Database> FetchDatabases(System.Data.IDbConnection connection, string databaseQuery)
        {

            if (connection is FirebirdSql.Data.FirebirdClient.FbConnection)
            {
                try
                {
                    // Firebird doesn't have databases as Sql server. One db = one database file. So we "fetch" the dabase based on the Database parameter in the connection string
                    var connectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = Settings.ConnectionString };
                    var fileName = connectionStringBuilder.ContainsKey("Database") ? connectionStringBuilder["Database"].ToString() : "Unknown";
                    DateTime? created = null;
                    if (File.Exists(fileName))
                    {
                        created = File.GetCreationTime(fileName);
                    }
                    return new[] {new Database {Created = created, Name = fileName}};
                }
                catch
                {
                    return null;
                }
            }

            using (var transaction = BeginTransaction(connection))
            {
                var command = CreateSelectDatabasesCommand(connection, transaction, databaseQuery);

                try
                {
                    if (command != null)
                    {
                        var databases = new List<Database>();
                        using (var reader = command.ExecuteReader())
                        {                            
                            while (reader.Read())
                            {
                                databases.Add(new Database
                                {
                                    Created = ReadDate(reader, "Created"),
                                    Name = reader.ReadString("Name"),
                                    Status = reader.ReadString("Status")
                                });
                            }
                        }

                        CommitTransaction(transaction);

                        return databases.OrderBy(d => d.Name);
                    }                    
                }
                finally
                {                    
                    if (command != null) command.Dispose();
                }
            }

            return null;
        }

        /// <summary>
        /// A caller-supplied query wins. Otherwise there are built-in queries for Npgsql and
        /// SqlClient, and null is returned for Firebird and any other provider, meaning no listing.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectDatabasesCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, string query)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            if (!string.IsNullOrEmpty(query))
            {
                command.CommandText = query;
            }
            else if (connection is Npgsql.NpgsqlConnection) // postgres
            {
                command.CommandText = "SELECT datname AS Name FROM pg_database WHERE datistemplate = false";
            }
            else if (connection is FirebirdSql.Data.FirebirdClient.FbConnection)
            {
                return null;
            }
            else if (connection is System.Data.SqlClient.SqlConnection)
            {
                command.CommandText = "SELECT create_date Created, Name, state_desc Status FROM [master].[sys].[databases]";
            }
            else
            {
                return null;
            }

            return command;
        }

        #endregion

        #region GetDatabaseObjectInformation

        /// <summary>
        /// Not wrapped in a try, so connection, database-switch and schema errors propagate to the
        /// caller.
        /// </summary>
        public virtual DatabaseObjectInformation GetDatabaseObjectInformation(GetDatabaseObjectInformationCommand command)
        {
            if (command == null) throw new ArgumentNullException("command");

            if (Log.IsDebugEnabled) Log.Debug("GetObjectDatabaseObjectInformation, id=" + command.DatabaseObjectInformationId + ", database=" + command.Database);

            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                if (!string.IsNullOrEmpty(command.Database))
                {
                    connection.ChangeDatabase(command.Database);
                }

                var info = new DatabaseObjectInformation
                {
                    Database = connection.Database,
                    DatabaseObjectInformationId = command.DatabaseObjectInformationId
                };

                if (connection is DbConnection dbConnection)
                {
                    info.Instance = dbConnection.DataSource;
                }

                FetchDatabaseObjects(info, connection);

                return info;
            }
        }

        /// <summary>
        /// SqlClient and Npgsql use catalog queries for tables and views, then fetch columns per
        /// object. CreateSelectViewsCommand returns null for Npgsql, so Views stays unset there.
        /// Other DbConnection types use GetSchema("tables"); names starting with "MSys" are left
        /// out and creation dates are parsed only when possible.
        /// </summary>
        protected virtual void FetchDatabaseObjects(DatabaseObjectInformation info, System.Data.IDbConnection connection)
        {
            if (info == null) throw new ArgumentNullException("info");

            if (connection is System.Data.SqlClient.SqlConnection || connection is Npgsql.NpgsqlConnection)
            {
                using (var transaction = BeginTransaction(connection))
                {
                    #region Tables

                    using (var command = CreateSelectTablesCommand(connection, transaction))
                    {
                        if (command != null)
                        {
                            try
                            {
                                info.Tables = GetDatabaseObjects(transaction, command).OrderBy(o => o.Schema).ThenBy(o => o.Name).ToArray();
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Failed to get database tables (" + command.CommandText + ")", e);
                            }
                        }
                    }

                    #endregion

                    #region Views

                    using (var command = CreateSelectViewsCommand(connection, transaction))
                    {
                        if (command != null)
                        {
                            try
                            {
                                info.Views = GetDatabaseObjects(transaction, command).OrderBy(o => o.Schema).ThenBy(o => o.Name).ToArray();
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Failed to get database views (" + command.CommandText + ")", e);
                            }
                        }
                    }

                    #endregion
                }
            }
            else if (connection is DbConnection dbConnection)
            {
                var tables = dbConnection.GetSchema("tables");
                var tableList = new List<DatabaseObject>();

                foreach (System.Data.DataRow row in tables.Rows)
                {
                    var table = new DatabaseObject
                    {
                        Name = row["TABLE_NAME"].ToString(),
                        Schema = row["TABLE_SCHEMA"].ToString()
                    };
                    try
                    {
                        table.Created = DateTime.Parse(row["DATE_CREATED"].ToString());
                    }
                    catch
                    {
                        // ignored
                    }

                    if(!table.Name.StartsWith("MSys"))
                    {
                        tableList.Add(table);
                    }
                }

                info.Tables = tableList.ToArray();
            }
        }

        /// <summary>
        /// All objects are read and the reader is closed first. Only then do the per-object column
        /// queries run, each opening its own reader on the same transaction.
        /// </summary>
        protected virtual IEnumerable<DatabaseObject> GetDatabaseObjects(System.Data.IDbTransaction transaction, System.Data.IDbCommand command)
        {
            var databaseObjects = new List<DatabaseObject>();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    databaseObjects.Add(new DatabaseObject
                    {
                        Name = reader.ReadString("Name"),
                        Schema = reader.ReadString("Schema"),
                        Created = ReadDate(reader, "Created")
                    });
                }
            }

            foreach (var databaseObject in databaseObjects)
            {
                databaseObject.Columns = FetchDatabaseColumns(transaction, databaseObject.Schema, databaseObject.Name).OrderBy(p => p.Name).ToArray();
            }

            return databaseObjects;
        }

        /// <summary>
        /// Builds a provider-specific table query: Npgsql, Firebird, and a SQL Server catalog query
        /// for any other connection, limited to 10,000 tables and ordered by schema and name.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectTablesCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            if (connection is Npgsql.NpgsqlConnection)
            {
                command.CommandText = "SELECT table_schema AS [Schema], table_name AS [Name] FROM information_schema.tables ORDER BY table_schema, table_name";
            }
            else if (connection is FirebirdSql.Data.FirebirdClient.FbConnection)
            {
                command.CommandText = "SELECT a.RDB$RELATION_NAME As [Name] FROM RDB$RELATIONS a WHERE rdb$view_blr is null AND (rdb$system_flag is null OR rdb$system_flag = 0);";
            }
            else
            {
                command.CommandText = "SELECT top 10000 s.Name AS [Schema], t.Name AS [Name], t.create_date AS [Created] FROM sys.Tables t INNER JOIN sys.Schemas s ON s.schema_id = t.schema_id ORDER BY s.Name, t.Name";
            }

            return command;
        }

        /// <summary>
        /// Only SqlClient and Firebird get a view query; any other provider gets null, and views
        /// are skipped.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectViewsCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            var commandText = "";

            if (connection is System.Data.SqlClient.SqlConnection)
            {
                commandText = "SELECT top 10000 s.Name AS [Schema], t.Name AS [Name], t.create_date AS [Created] FROM sys.views t INNER JOIN sys.Schemas s ON s.schema_id = t.schema_id ORDER BY s.Name, t.Name";
            }
            else if (connection is FirebirdSql.Data.FirebirdClient.FbConnection)
            {
                commandText = "SELECT a.RDB$RELATION_NAME As [Name] FROM RDB$RELATIONS a WHERE rdb$view_blr is not null AND (rdb$system_flag is null OR rdb$system_flag = 0)";
            }
            else
            {
                return null;
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// GetDatabaseColumns is a lazy iterator, so ToArray must run inside the using block;
        /// otherwise the command would be disposed before the reader executes.
        /// </summary>
        protected virtual IEnumerable<DatabaseColumn> FetchDatabaseColumns(System.Data.IDbTransaction transaction, string objectOwner, string tableName)
        {
            using (var command = CreateSelectColumnsCommand(transaction, objectOwner, tableName))
            {
                return GetDatabaseColumns(transaction, command).OrderBy(p => p.Name).ToArray();
            }
        }

        /// <summary>
        /// Yields one column per row while the reader is open; the caller must enumerate it before
        /// disposing the command.
        /// </summary>
        protected virtual IEnumerable<DatabaseColumn> GetDatabaseColumns(System.Data.IDbTransaction transaction, System.Data.IDbCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    yield return new DatabaseColumn
                    {
                        Name = reader.ReadString("Name"),
                        DataType = reader.ReadString("DataType"),
                        Nullable = reader.ReadBoolean("Nullable")
                    };
                }
            }
        }

        /// <summary>
        /// Queries SQL Server catalog views. The object name is passed as a parameter formed as
        /// owner dot table, so "dbo" and "Orders" give "dbo.Orders".
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectColumnsCommand(System.Data.IDbTransaction transaction, string objectOwner, string tableName)
        {
            var command = transaction.Connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "SELECT c.Name Name, t.Name DataType, c.is_nullable Nullable FROM sys.columns c INNER JOIN sys.types t ON c.system_type_id = t.system_type_id WHERE object_id = OBJECT_ID(@objectName) ";

            var parameter = command.CreateParameter();
            parameter.ParameterName = "@objectName";
            parameter.Value = objectOwner + "." + tableName;
            command.Parameters.Add(parameter);

            return command;
        }

        #endregion

        /// <summary>
        /// Book transactions. Not implemented.
        /// </summary>
        public virtual void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
        {
            throw new NotImplementedException();
        }


        #region Vouchers

        /// <summary>
        /// All vouchers are inserted in one transaction, committed only after every insert
        /// succeeds. If any insert throws, the transaction is disposed without a commit.
        /// </summary>
        public virtual BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers)
        {
            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                using (var transaction = BeginTransaction(connection))
                {
                    var result = DeliverVouchers(vouchers, connection, transaction);

                    CommitTransaction(transaction);

                    return result;
                }
            }
        }

        /// <summary>
        /// Each voucher gets its own command, run in order. The first failure goes through
        /// HandleDeliverVouchersException and stops the loop. The default returns a null result.
        /// </summary>
        protected virtual BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            foreach (var voucher in vouchers)
            {
                var command = CreateInsertVoucherCommand(voucher, connection, transaction);

                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw HandleDeliverVouchersException(ex, command);
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the failing command's text to the message; with no command, the original exception
        /// is returned as it is.
        /// </summary>
        protected virtual Exception HandleDeliverVouchersException(Exception ex, System.Data.IDbCommand command)
        {
            return command == null ? ex : new Exception("Failed to deliver vouchers with the following queries" + Environment.NewLine + command.CommandText, ex);
        }

        /// <summary>
        /// Must be overridden before DeliverVouchers can run; the parameter holds a single voucher.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateInsertVoucherCommand(IVoucher vouchers, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IDebtorRangeExporter

        /// <summary>
        /// Splits ranges with the debtor-specific flag and passes modifiedSince through to every
        /// bulk. The row cap is checked before each range, and the result is ordered by
        /// NumberFormatted as a string.
        /// </summary>
        public IEnumerable<IVoucher> FetchDebtorRanges(List<Range> ranges, DateTime? modifiedSince)
        {
            var debtors = new List<IVoucher>();

            foreach (var r in ranges)
            {
                if (debtors.Count >= Settings.MaximumRows.GetValueOrDefault(10000000)) break;

                debtors.AddRange(FetchAllBulks(r, range => FetchWcfDebtors(range, modifiedSince), RequiresFirstAndLastWithSameDigitsForDebtors));
            }

            return debtors.OrderBy(i => i.NumberFormatted);
        }

        /// <summary>
        /// One connection and transaction per bulk, committed after the debtors have been
        /// materialized.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchWcfDebtors(Range range, DateTime? modifiedSince)
        {
            Invoice[] debtors;

            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                using (var transaction = BeginTransaction(connection))
                {
                    debtors = FetchWcfDebtors(range, modifiedSince, connection, transaction);

                    CommitTransaction(transaction);
                }
            }

            return debtors;
        }

        /// <summary>
        /// Extenders are told about the connection first, the command must be non-null, and the
        /// timeout is applied. The debtors are materialized inside the try, so failures while
        /// reading rows are wrapped with the range and the command text.
        /// </summary>
        protected virtual Invoice[] FetchWcfDebtors(Range range, DateTime? modifiedSince,  System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            Invoice[] debtors;
            System.Data.IDbCommand command = null;

            try
            {
                foreach (var extender in Extenders.OfType<IDbConnectedExtender>())
                {
                    extender.OnConnected(connection, transaction);
                }

                command = CreateSelectDebtorsCommand(connection, transaction, range, modifiedSince);
                
                if (command == null) throw new Exception("Failed to get select debtors command (was null)");

                if (Settings.CommandTimeout.HasValue)
                {
                    command.CommandTimeout = Settings.CommandTimeout.Value;
                }

                debtors = ReadDebtors(command, range).ToArray();
            }
            catch (Exception e)
            {
                if (e is ValidationException && ThrowOriginalValidationExceptions) throw;

                var text = "Failed to fetch debtors";

                if (range.From.HasValue || range.To.HasValue) text += " in range " + range;
                if (command != null) text += " (" + command.CommandText + ")";

                throw new Exception(text, e);
            }

            return debtors;
        }

        /// <summary>
        /// Must be overridden for debtor export; it receives modifiedSince so the query can filter
        /// on it.
        /// </summary>
        protected virtual System.Data.IDbCommand CreateSelectDebtorsCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, Range range, DateTime? modifiedSince)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A lazy iterator over the reader. Rows without a customer number are skipped, the debtor
        /// number is checked against the range through InRange(number, true), and each match
        /// becomes a voucher through GetDebtorVoucher.
        /// </summary>
        protected virtual IEnumerable<Invoice> ReadDebtors(System.Data.IDbCommand command, Range range)
        {
            using (var reader = CreateReader(command))
            {                
                for(var i = 0;reader.Read() && i <= Settings.MaximumRows.GetValueOrDefault(10000000);i++)
                {
                    if (Log.IsDebugEnabled) Log.Debug("Reading debtor " + reader.ReadString("CustomerNumber"));

                    var debtor = GetDebtor(reader, includeAddress: true, allowEmptyNumber: false);

                    if (debtor != null && range.InRange(debtor.Number, true))
                    {
                        var voucher = GetDebtorVoucher(debtor, reader, range);

                        if (voucher != null) yield return voucher;
                    }
                }
            }
        }

#pragma warning disable IDE0060 // Ta bort oanvänd parameter
        /// <summary>
        /// Wraps a debtor in a voucher of type Debtor. The date prefers DebtorDateCreated, then
        /// DebtorDateModified, then now. The modified date is added as a Debtor.DateModified
        /// property unless one already exists. The debtor number must parse to a number, otherwise
        /// this throws.
        /// </summary>
        protected virtual Invoice GetDebtorVoucher(Debtor debtor, System.Data.IDataReader reader, Range range)
        {
            var properties = new List<InvoiceProperty>();

            var customerCreatedDate = ReadDate(reader, "DebtorDateCreated");
            var customerModifiedDate = ReadDate(reader, "DebtorDateModified");

            if(customerModifiedDate != null && !debtor.Properties.ContainsKey("Debtor.DateModified"))
            {
                debtor.Properties = debtor.Properties.AddOrCreate("Debtor.DateModified", customerModifiedDate == null ? null : customerModifiedDate.Value.ToString(CultureInfo.InvariantCulture));
            }

            var debtorVoucher = new Invoice
            {
                VoucherType = VoucherType.Debtor,
                Debtor = debtor,
                Number = debtor.Number.GetNumber(throwExceptionOnParseFailure: true),
                NumberFormatted = debtor.Number,
                Date = customerCreatedDate ?? customerModifiedDate ?? DateTime.Now,
                DepartmentCode = reader.ReadString("DepartmentCode"),
                Department = reader.ReadString("Department"),
                SourceEntryId = reader.ReadString("SourceEntryId")
            };            

            try
            {
                // OnDebtorRead fills the property list, which is assigned to the voucher after the
                // hook returns.
                OnDebtorRead(reader, debtorVoucher, properties, range);
            }
            catch (Exception e)
            {
                if (e is ValidationException && ThrowOriginalValidationExceptions) throw;

                throw new Exception("Failed while reading debtor " + debtorVoucher, e);
            }

            debtorVoucher.Properties = properties.ToArray();

            return debtorVoucher;
        }
#pragma warning restore IDE0060 // Ta bort oanvänd parameter

        #endregion
    }
}
