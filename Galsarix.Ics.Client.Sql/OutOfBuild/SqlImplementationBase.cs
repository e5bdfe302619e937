/*
 * Reads invoices and payments from a SQL database through ADO.NET, attaches their lines and ledger
 * transactions, and builds VAT totals for invoices from the lines. The same class also runs ad hoc
 * queries, lists databases, tables, views and columns, and inserts vouchers. Invoice fetches flow
 * from the public range methods through FetchAllBulks, which can split a range by digit count,
 * into FetchWcfInvoices. That method opens a connection and a ReadCommitted transaction, builds
 * the command through the abstract CreateSelectInvoicesCommand and the extenders, reads rows, and
 * adds lines and ledger transactions before committing. Totals are computed afterwards in memory.
 * The Extenders array is the shared state: at each hook the objects implementing that hook's
 * interface are applied in array order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.FileFormats;
using System.Data.SqlClient;
using log4net;
using System.Data.Common;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;
using System.Text;
using System.Globalization;
using Galsarix.Ics.Library.Generics;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Generic base for SQL-backed clients; the SqlSettings constraint supplies ConnectionString,
    /// CommandTimeout, MaximumRows, StartDate and CultureName. CreateSelectInvoicesCommand is the
    /// only abstract member. The other command factories in this class return null (that feature is
    /// skipped) or throw NotImplementedException until a subclass overrides them.
    /// </summary>
    public abstract class SqlImplementationBase<TSystemSettings>
        : IInvoiceRangeFetcher<TSystemSettings>,
          IPaymentRangeFetcher<TSystemSettings>,
          IExecuteSqlCommands<TSystemSettings>,
          IExtendable,
          IBookTransactions<TSystemSettings>,
          IDeliverVouchers<TSystemSettings> where TSystemSettings : SqlSettings
    {
        /// <summary>
        /// Created from GetType(), so log entries carry the concrete subclass name rather than this
        /// base class.
        /// </summary>
        protected readonly ILog Log;
        /// <summary>
        /// Fifteen nines. It is the upper bound when a range has no To value, and the ceiling that
        /// VoucherNumberParseSafe clamps to.
        /// </summary>
        private const long MAX_NUMBER = 999999999999999L;

        /// <summary>
        /// Extenders starts as an empty array, so every OfType loop runs zero times until a caller
        /// assigns extenders.
        /// </summary>
        protected SqlImplementationBase(TSystemSettings settings)
        {
            Settings = settings;
            Extenders = new object[0];
            Log = LogManager.GetLogger(GetType());
        }

        #region Invoices

        /// <summary>
        /// Assigned only in the constructor; the setter is private.
        /// </summary>
        public TSystemSettings Settings { get; private set; }

        /// <summary>
        /// Each hook filters this array with OfType for its own interface. Where a hook returns a
        /// value, each matching extender receives the previous one's result, so the array order
        /// decides who has the last word.
        /// </summary>
        public object[] Extenders { get; set; }

        /// <summary>
        /// Passing true skips the invoice lines and ledger transactions, and skips the range check
        /// in ReadInvoices, so the rows rely on the SQL's own filtering.
        /// </summary>
        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            return FetchInvoiceRanges(ranges, true);
        }

        /// <summary>
        /// When true, FetchAllBulks splits each range so that both bounds of every sub-range have
        /// the same number of digits.
        /// </summary>
        protected virtual bool RequiresFirstAndLastWithSameDigits => false;

        private IEnumerable<IVoucher> FetchAllInvoiceBulks(Range r, Boolean exportOpenOnly)
        {
            // The lambda captures exportOpenOnly so that FetchAllBulks can treat invoices and
            // payments through one signature.
            return FetchAllBulks(r, (range) => FetchInvoices(range, exportOpenOnly));
        }

        private IEnumerable<IVoucher> FetchAllPaymentBulks(Range r)
        {
            return FetchAllBulks(r, FetchPaymentRange);
        }

        /// <summary>
        /// Worked example with splitting on: From 95, To 1200 gives digit counts 2 to 4 and the
        /// sub-ranges 95–99, 100–999 and 1000–1200, each fetched separately and concatenated in
        /// that order.
        /// </summary>
        private IEnumerable<IVoucher> FetchAllBulks(Range r, Func<Range, IEnumerable<IVoucher>> fetchBulk)
        {
            // Splitting is skipped when the subclass does not ask for it, or when the range is
            // open at both ends, so an unbounded range is fetched in one call.
            if (!RequiresFirstAndLastWithSameDigits || (!r.From.HasValue && !r.To.HasValue))
                return fetchBulk(r);

            var invoices = new List<IVoucher>();

            // A one-sided range is completed here: a missing From becomes 0, so the loop starts at
            // one digit; a missing To becomes MAX_NUMBER, so the loop runs up to fifteen digits.
            var from = r.From ?? 0;
            var to = r.To ?? MAX_NUMBER;

            for (var digits = from.ToString().Length; digits <= to.ToString().Length; digits++)
            {
                // The limits for a digit count d are built as strings: "1" followed by d−1 zeros,
                // and d nines. For d = 1 they are 1 and 9; for d = 3 they are 100 and 999.
                var lowerLimit = VoucherNumberParseSafe("1" + new String('0', digits - 1));
                var upperLimit = VoucherNumberParseSafe(new String('9', digits));

                // Clamping to the caller's bounds keeps the first and last sub-ranges inside the
                // requested range. NumberFormat is carried over unchanged.
                var range = new Range(Math.Max(lowerLimit, from), Math.Min(upperLimit, to), r.NumberFormat);

                invoices.AddRange(fetchBulk(range));
            }

            return invoices;
        }

        /// <summary>
        /// Clamps the parsed value into 0..MAX_NUMBER. A parse failure, such as text too long for
        /// Int64, is rethrown with the offending string in the message and the original exception
        /// as the inner exception.
        /// </summary>
        private static Int64 VoucherNumberParseSafe(String str)
        {
            try
            {
                var result = Int64.Parse(str);

                if (result > MAX_NUMBER)
                    return MAX_NUMBER;

                if (result < 0)
                    return 0;

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to parse '" + str + "' as Int64", ex);
            }
        }

        /// <summary>
        /// Public entry for a full fetch, including lines and ledger transactions, by passing false
        /// for exportOpenOnly.
        /// </summary>
        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            return FetchInvoiceRanges(ranges, false);
        }

        /// <summary>
        /// Walks the ranges in order and accumulates vouchers. The MaximumRows limit (default
        /// 10,000,000) is checked only before each range starts, so a single range can push the
        /// total past it.
        /// </summary>
        protected virtual IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, Boolean exportOpenOnly)
        {
            var result = new List<IVoucher>();

            foreach (var range in ranges)
            {
                if (result.Count >= (int)Settings.MaximumRows.GetValueOrDefault(10000000))
                    break;

                result.AddRange(FetchAllInvoiceBulks(range, exportOpenOnly));
            }

            // Sorting uses the string NumberFormatted, not the numeric value, so "10" comes before
            // "9". The ordering is deferred LINQ over the completed list.
            return result.OrderBy(i => i.NumberFormatted);
        }

        /// <summary>
        /// Hook between the bulk splitter and the connection-owning fetch. Subclasses can return
        /// vouchers from elsewhere here.
        /// </summary>
        protected virtual IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            return FetchWcfInvoices(range, exportOpenOnly);
        }

        /// <summary>
        /// Owns the connection and transaction for one range. The totals step runs after both are
        /// disposed, because it only works on the invoices already in memory.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
        {
            Invoice[] invoices;

            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                using (var transaction = BeginTransaction(connection))
                {
                    // If this call throws, CommitTransaction is never reached and the transaction
                    // is disposed uncommitted.
                    invoices = FetchWcfInvoices(range, exportOpenOnly, connection, transaction);

                    CommitTransaction(transaction);
                }
            }

            // The array is passed as an ICollection. Totals are filled in on the invoice objects
            // themselves.
            GenerateTotalsForInvoices(invoices);

            // Last hook before returning; by default it returns the invoices unchanged.
            return FetchedInvoices(invoices, range, exportOpenOnly);
        }

        /// <summary>
        /// Runs every database step for one range on the caller's connection and transaction. Any
        /// failure is rethrown with the range, when the range has a bound, and the last command
        /// text.
        /// </summary>
        protected virtual Invoice[] FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection, IDbTransaction transaction)
        {
            Invoice[] invoices;
            IDbCommand command = null;
            try
            {
                // Connected extenders run before the command is built, so they can prepare state
                // on the same connection and transaction that the select will use.
                foreach (var extender in Extenders.OfType<IDbConnectedExtender>())
                    extender.OnConnected(connection, transaction);

                command = CreateSelectInvoicesCommand(connection, transaction, exportOpenOnly, range);


                // Each command extender gets the command produced so far and may wrap or replace
                // it. A null result is caught by the check below.
                foreach (var extender in Extenders.OfType<IFetchInvoiceCommandExtender>())
                {
                    command = extender.GetFetchInvoiceCommand(connection, transaction, command, exportOpenOnly, range);
                }

                if (command == null)
                    throw new Exception("Failed to get select invoices command (was null)");

                // The timeout is applied after the extenders, so it also covers a command that an
                // extender replaced.
                if (Settings.CommandTimeout.HasValue)
                    command.CommandTimeout = Settings.CommandTimeout.Value;

                if (Log.IsDebugEnabled) Log.Debug("Reading invoices with sql command " + command.CommandText);

                // ToArray drains the lazy ReadInvoices iterator, which disposes its reader before
                // the line and ledger queries run more commands on the same connection.
                invoices = ReadInvoices(command, range, exportOpenOnly).ToArray();

                // Open-only fetches skip both follow-up queries, so those invoices keep whatever
                // Lines and LedgerTransactions GetInvoice and the extenders gave them.
                if (!exportOpenOnly)
                {
                    FetchInvoiceLinesForInvoices(connection, transaction, invoices);
                    FetchLedgerTransactions(connection, transaction, invoices);
                }

                // Filter extenders run after lines and ledger transactions are attached, so they
                // can decide using them. Each filter's output feeds the next.
                foreach (var extender in Extenders.OfType<IFilterInvoicesExtender>())
                {
                    invoices = extender.FilterInvoices(invoices, connection, transaction, range, exportOpenOnly).ToArray();
                }

                if (Log.IsDebugEnabled) Log.Debug("Finished reading invoices");
            }
            catch (Exception ex)
            {
                // The message is only extended with the range when the range has a bound, so
                // open-ended fetches log just the base text.
                var message = "Failed to fetch invoices";
                if (range.From != null || range.To != null)
                    message += " in range " + range;

                if (command != null)
                    message += " (" + command.CommandText + ")";

                throw new Exception(message, ex);
            }
            return invoices;
        }

        /// <summary>
        /// Post-processing hook that receives the invoices after the totals are built.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchedInvoices(IEnumerable<Invoice> invoices, Range range, Boolean exportOpenOnly)
        {
            return invoices;
        }


        /// <summary>
        /// Lazy iterator over the invoice select. For each row it builds the debtor, then the
        /// invoice, applies the invoice extenders, and applies three skip rules. The row counter
        /// counts every row read, skipped ones included, and reading stops once it passes
        /// MaximumRows.
        /// </summary>
        protected virtual IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
        {
            using (var reader = CreateReader(command))
            {
                var count = 0;
                while (reader.Read() && count++ <= Settings.MaximumRows.GetValueOrDefault(10000000))
                {
                    if (Log.IsDebugEnabled)
                        Log.Debug("Reading invoice " + reader.ReadString("InvoiceNumber"));

                    // GetDebtor returns null when CustomerNumber is empty. The invoice is still
                    // built, with a null Debtor.
                    var debtor = GetDebtor(reader, true, false);

                    var invoice = GetInvoice(reader, debtor, range);

                    // An extender returning null drops the row through the null check below. Later
                    // extenders are still called with that null.
                    foreach (var extender in Extenders.OfType<IGetInvoiceExtender>())
                        invoice = extender.GetInvoice(invoice, reader, debtor, range);

                    if (invoice == null)
                        continue;
                    var date = invoice.Date;

                    // With no StartDate the floor is DateTime.MinValue, so no invoice is dropped
                    // by date.
                    if (date < Settings.StartDate.GetValueOrDefault(DateTime.MinValue))
                        continue;

                    // Full fetches also check each invoice against the range in memory. Open-only
                    // fetches rely entirely on the command's own filtering.
                    if (!exportOpenOnly && !range.InRange(invoice))
                        continue;

                    yield return invoice;
                }
            }
        }


        #endregion


        #region Totals

        /// <summary>
        /// Builds TotalLine entries only for invoices with no Remainder, no existing Totals, a
        /// Lines array, and net and VAT on every line. Lines are grouped by VAT rate and sales
        /// account. Example with rate 0.25: lines net 100 and net 50 on one account give one total
        /// of net 150 and VAT 37.5 (150 × 0.25) when VAT is not rounded per line.
        /// </summary>
        protected virtual void GenerateTotalsForInvoices(ICollection<Invoice> invoices)
        {
            foreach (var totalLessInvoice in invoices.Where(i => !i.Remainder.HasValue &&
                                                                 i.Totals == null &&
                                                                 i.Lines != null &&
                                                                 i.Lines.All(l => l.VatAmount.HasValue && l.NetAmount.HasValue)))
            {
                var totals = new List<TotalLine>();

                // Correction lines are left out here only when AddCorrectionToTotals is on, and
                // zero-net lines are dropped. The rate is VatPercentage/100 when present.
                // Otherwise VatRateMapping.GetRoundedRate derives it from net, VAT, the line date
                // (today if missing) and a region code. That code is the text after the last '-'
                // in CultureName, e.g. "nb-NO" gives "NO", or else the current culture's region.
                foreach (var group in totalLessInvoice.Lines
                                                      .Where(l => !AddCorrectionToTotals || l.InvoiceLineType != InvoiceLineType.Correction)
                                                      .Where(l => (l.NetAmount.GetValueOrDefault(0) != 0))
                                                      .GroupBy(l => new { VatRate = l.VatPercentage / 100 ?? VatRateMapping.GetRoundedRate(l.NetAmount, l.VatAmount, l.Date.GetValueOrDefault(DateTime.Today), Settings.CultureName?.Split('-').LastOrDefault() ?? new RegionInfo(CultureInfo.CurrentCulture.LCID).TwoLetterISORegionName), l.SalesAccount })
                                                      .ToArray())
                {
                    var totalNet = @group.Sum(l => l.NetAmount.GetValueOrDefault());
                    // Per-line mode sums the VAT stored on the lines. The default recomputes VAT
                    // as group net × rate, so lines with VAT 12.49 and 12.51 still total 25 on net
                    // 100 at 0.25.
                    var totalVat = VatRoundingPerLine ? (@group.Sum(l => l.VatAmount.GetValueOrDefault())) : totalNet * @group.Key.VatRate;
                    totals.Add(new TotalLine { NetAmount = totalNet, VatAmount = totalVat, GeneralLedgerAccount = @group.Key.SalesAccount });
                }

                if (AddCorrectionToTotals)
                {
                    // Correction lines are folded into an existing total instead of forming their
                    // own group.
                    var correctionLines = totalLessInvoice.Lines.Where(l => l.InvoiceLineType == InvoiceLineType.Correction).ToArray();

                    // With no regular totals there is nothing to fold into, and the corrections
                    // are dropped from the totals.
                    if (totals.Any() && correctionLines.Any())
                    {
                        var netAmount = correctionLines.Sum(l => l.NetAmount.GetValueOrDefault());
                        var vatAmount = correctionLines.Sum(l => l.VatAmount.GetValueOrDefault());

                        // The correction's own effective rate. When its net is zero the rate is
                        // taken as 1, so the closest total is the one whose VAT/net ratio is
                        // nearest 1.
                        var correctionVatRate = netAmount != 0 ? vatAmount / netAmount : 1;

                        // Picks the nonzero-net total whose VAT/net ratio is closest to the
                        // correction rate. Descending order followed by Last gives the smallest
                        // distance. Example: totals at 0.25 and 0.15 with a correction of net −10,
                        // VAT −2.5 (rate 0.25) choose the 0.25 total.
                        var totalLine = totals.Where(t => t.NetAmount.GetValueOrDefault(0) != 0).OrderByDescending(t => Math.Abs(correctionVatRate - t.VatAmount.GetValueOrDefault() / t.NetAmount.GetValueOrDefault())).Last();

                        totalLine.NetAmount = totalLine.NetAmount.GetValueOrDefault() + netAmount;
                        totalLine.VatAmount = totalLine.VatAmount.GetValueOrDefault() + vatAmount;
                    }
                }

                // Rounding to cents happens only after corrections are merged, so the correction
                // amounts are summed unrounded.
                foreach (var totalLine in totals)
                {
                    totalLine.NetAmount = RoundTotal(totalLine.NetAmount);
                    totalLine.VatAmount = RoundTotal(totalLine.VatAmount);
                }

                // GetRounding returns null when neither the invoice supplies a rounding nor the
                // computed difference is under 1. In that case nothing is assigned and Totals
                // stays null for this invoice.
                var rounding = GetRounding(totalLessInvoice, totals);

                if (rounding != null)
                {
                    totals.Add(new TotalLine {Rounding = rounding.Value });
                    // The rounding is added as a line of its own, and the list is then filtered
                    // through HasAmounts before it becomes the invoice's totals.
                    totalLessInvoice.Totals = totals.Where(t => t.HasAmounts()).ToArray();
                }
            }
        }

        /// <summary>
        /// When true, correction lines are merged into the closest-rate total instead of being
        /// grouped like ordinary lines.
        /// </summary>
        protected virtual Boolean AddCorrectionToTotals => false;

        /// <summary>
        /// The difference between the invoice amount and the rounded totals. Example: amount 188.00
        /// against net 150.00 plus VAT 37.50 gives 0.50.
        /// </summary>
        protected virtual decimal GetCalculatedRounding(Invoice invoice, IEnumerable<TotalLine> totals)
        {
            return invoice.Amount - totals.Sum(l => l.VatAmount.GetValueOrDefault() + l.NetAmount.GetValueOrDefault());
        }

        /// <summary>
        /// The invoice's own Rounding wins when UseRoundingFromInvoice is on and the value is
        /// present, after being rounded to two decimals. Otherwise the computed difference is
        /// accepted only when its magnitude is under 1. Null tells the caller to leave Totals
        /// unset.
        /// </summary>
        protected virtual decimal? GetRounding(Invoice invoice, IEnumerable<TotalLine> totals)
        {
            decimal rounding;

            if (UseRoundingFromInvoice && invoice.Rounding != null)
                return RoundTotal(invoice.Rounding);

            rounding = GetCalculatedRounding(invoice, totals);

            if (Math.Abs(rounding) < 1)
                return rounding;

            return null;
        }

        /// <summary>
        /// Two decimals with midpoints away from zero: 2.345 becomes 2.35 and −2.345 becomes −2.35,
        /// where banker's rounding would give 2.34. Null stays null.
        /// </summary>
        protected virtual decimal? RoundTotal(decimal? totalAmount)
        {
            if (!totalAmount.HasValue)
                return null;

            return Math.Round(totalAmount.Value, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Chooses between summing line VAT (true) and recomputing VAT from group net and rate
        /// (false) in GenerateTotalsForInvoices.
        /// </summary>
        protected virtual bool VatRoundingPerLine => false;
        protected virtual bool UseRoundingFromInvoice { get { return true; } }

        #endregion


        #region Invoice Lines

        /// <summary>
        /// Loads lines only for vouchers whose type IsInvoiceOrUnspecified, in batches from
        /// Chunk(50), with one command per batch. A null command ends the whole method, and the
        /// default factory returns null, so the base class loads no lines.
        /// </summary>
        protected virtual void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            IDbCommand command = null;
            try
            {
                foreach (var inv in invoices.Where(i => i.VoucherType.IsInvoiceOrUnspecified()).Chunk(50))
                {
                    var vouchers = inv.ToArray();

                    if (Log.IsDebugEnabled) Log.Debug("Reading lines for invoice bulk " + inv.ChunkIndex);

                    // Every invoice in the batch gets an entry up front, so each one ends up with
                    // a Lines array even when no row matched it. Invoices without lines get an
                    // empty array, not null.
                    var invoiceLines = vouchers.ToDictionary(i => i, p => new List<InvoiceLine>());

                    command = CreateSelectInvoiceLinesCommand(connection, transaction, vouchers);

                    foreach (var extender in Extenders.OfType<IFetchInvoiceLinesCommandExtender>())
                    {
                        // Line-command extenders get the batch's vouchers and may replace the
                        // command. A null from them also triggers the early return below.
                        command = extender.GetFetchInvoiceLinesCommand(command, vouchers);
                    }

                    if (command == null)
                    {
                        if (Log.IsDebugEnabled) Log.Debug("Invoice Lines not implemented");
                        // Returning here leaves this batch and all later batches without Lines
                        // assigned. Batches already handled keep theirs.
                        return;
                    }

                    InvoiceLineDebug("Reading invoice lines with command " + command.CommandText);

                    if (Settings.CommandTimeout.HasValue)
                        command.CommandTimeout = Settings.CommandTimeout.Value;

                    using (var reader = CreateReader(command))
                    {
                        while (reader.Read())
                        {
                            // The line is built before its invoice is found, so extenders can edit
                            // or null it without knowing the owner. A null line is only logged.
                            var line = GetInvoiceLine(reader);

                            foreach (var extender in Extenders.OfType<IGetInvoiceLineExtender>())
                                line = extender.GetInvoiceLine(line, reader);

                            if (line != null)
                            {
                                InvoiceLineDebug("Read invoice line " + line);
                                // The owner is looked up only inside the current batch, so the
                                // line rows must carry an InvoiceNumber equal to one of these
                                // invoices' NumberFormatted.
                                var invoice = FindInvoiceByLine(reader, vouchers);
                                if (invoice != null)
                                {
                                    invoiceLines[invoice].Add(line);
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

                    // Lines are assigned after the reader is disposed, replacing any Lines the
                    // invoices had before.
                    foreach (var kv in invoiceLines)
                    {
                        AddLinesToInvoice(kv.Value, kv.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                var message = "Failed to fetch invoice lines";
                if (command != null)
                    message += " (" + command.CommandText + ")";

                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Replaces the invoice's Lines with a snapshot of the collected list. Overrides can merge
        /// or reorder lines instead.
        /// </summary>
        protected virtual void AddLinesToInvoice(IList<InvoiceLine> lines, Invoice invoice)
        {
            invoice.Lines = lines.ToArray();
        }

        /// <summary>
        /// Maps one line row by column name. The subclass's line query has to alias its columns to
        /// these names for the values to be read.
        /// </summary>
        protected virtual InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            return new InvoiceLine
            {
                Text = reader.ReadString("Text"),
                Amount = reader.ReadDecimal("Amount"),
                NetAmount = reader.ReadDecimal("NetAmount"),
                VatAmount = reader.ReadDecimal("VatAmount"),
                NetUnitPrice = reader.ReadDecimal("NetUnitPrice"),
                DiscountPercentage = reader.ReadDecimal("DiscountPercentage"),
                VatPercentage = reader.ReadDecimal("VatPercentage"),
                ProductNumber = reader.ReadString("ProductNumber"),
                Quantity = reader.ReadDecimal("Quantity"),
                UnitCode = reader.ReadString("UnitCode"),
                Date = ReadDate(reader, "Date"),
                SalesAccount = reader.ReadString("SalesAccount"),
                TotalCostPrice = reader.ReadDecimal("TotalCostPrice"),
                ProductCategoryName = reader.ReadString("ProductCategoryName"),
                ProductCategoryNumber = reader.ReadString("ProductCategoryNumber"),
                ProjectCode = reader.ReadString("ProjectCode"),
                Project = reader.ReadString("Project")
            };
        }

        /// <summary>
        /// Returns null, with a debug note, when the row has no InvoiceNumber. That line is then
        /// discarded.
        /// </summary>
        protected virtual Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
        {
            var invoiceNumber = invoiceLineReader.ReadString("InvoiceNumber");
            if (string.IsNullOrEmpty(invoiceNumber))
            {
                InvoiceLineDebug("Missing invoice number for invoice line");
                return null;
            }

            return FindInvoiceByNumber(invoiceNumber, invoices);
        }

        /// <summary>
        /// The match is an exact, case-sensitive string comparison with NumberFormatted. When
        /// several invoices in the batch share a number, the one with the largest Amount wins.
        /// Example: number 123 as an invoice of 500 and a credit note of −500 gives the line to the
        /// 500 invoice. The check is redundant with InvoiceLineDebug's own check but avoids
        /// building the message.
        /// </summary>
        protected virtual Invoice FindInvoiceByNumber(string number, IEnumerable<Invoice> invoices)
        {
            var invoice = invoices.OrderByDescending(i => i.Amount).FirstOrDefault(i => i.NumberFormatted == number);
            if (Log.IsDebugEnabled)
            {
                if (invoice == null) InvoiceLineDebug("Found no invoice with number '" + number + "'");
                else InvoiceLineDebug("Reading lines for invoice " + number);
            }
            return invoice;
        }

        /// <summary>
        /// Single switch point for line-level debug output, which subclasses can redirect or
        /// silence.
        /// </summary>
        protected virtual void InvoiceLineDebug(string message)
        {
            if (Log.IsDebugEnabled) Log.Debug(message);
        }

        #endregion


        #region Ledger Transactions

        /// <summary>
        /// Used for invoices, invoice lines, voucher ledger transactions and payment ledger
        /// transactions. ReadPayments and the metadata queries call ExecuteReader directly, so
        /// overriding this does not reach them.
        /// </summary>
        protected virtual IDataReader CreateReader(IDbCommand command)
        {
            return command.ExecuteReader();
        }

        /// <summary>
        /// Runs over all fetched vouchers, whatever their type, in batches from Chunk(100). The
        /// default command factory returns null, which exits on the first batch, so the base class
        /// attaches no ledger transactions to invoices.
        /// </summary>
        protected virtual void FetchLedgerTransactions(IDbConnection connection, IDbTransaction transaction, Invoice[] vouchers)
        {
            IDbCommand command = null;
            try
            {
                foreach (var bulk in vouchers.Chunk(100))
                {
                    var ledgers = bulk.ToDictionary(p => p, p => new List<LedgerTransaction>());

                    command = CreateSelectLedgerTransactionsCommand(connection, transaction, bulk);

                    if (command == null)
                        return;

                    if (Settings.CommandTimeout.HasValue)
                        command.CommandTimeout = Settings.CommandTimeout.Value;

                    using (var reader = CreateReader(command))
                    {
                        while (reader.Read())
                        {
                            // Rows are matched to vouchers through the BatchNumber column.
                            // Unmatched rows are dropped silently.
                            var voucher = FindVoucherByLedgerTransaction(reader, bulk);

                            if (voucher != null)
                            {
                                ledgers[voucher].AddRange(GetLedgerTransactions(reader, voucher));
                            }
                        }
                    }

                    // Every voucher in the batch is assigned an array, empty when nothing matched.
                    foreach (var voucher in ledgers)
                        AddLedgerTransactions(voucher.Value, voucher.Key);
                }
            }
            catch (Exception ex)
            {
                var message = "Failed to fetch ledger transactions";
                if (command != null)
                    message += " (" + command.CommandText + ")";

                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Reads the BatchNumber column and hands it to FindVoucherByNumber. An empty value yields
        /// null.
        /// </summary>
        protected virtual Invoice FindVoucherByLedgerTransaction(IDataReader reader, IEnumerable<Invoice> bulk)
        {
            var paymentNumber = reader.ReadString("BatchNumber");
            if (string.IsNullOrEmpty(paymentNumber))
                return null;

            return FindVoucherByNumber(paymentNumber, bulk);
        }

        /// <summary>
        /// Null disables ledger transactions for invoices until a subclass supplies a query.
        /// </summary>
        protected virtual IDbCommand CreateSelectLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, IEnumerable<Invoice> bulk)
        {
            return null;
        }

        #endregion


        #region Connection

        /// <summary>
        /// Returns a new, unopened SqlConnection for each call. Every caller in this class opens it
        /// with OpenConnection and disposes it.
        /// </summary>
        protected virtual IDbConnection CreateConnection()
        {
            var connection = new SqlConnection(Settings.ConnectionString);
            return connection;
        }

        /// <summary>
        /// Opens only a closed connection, so an override may hand back an already open one. A
        /// failure to open is rethrown with the connection string in the message.
        /// </summary>
        protected virtual void OpenConnection(IDbConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to connect to database (" + connection.ConnectionString + ")", ex);
            }
        }

        #endregion

        /// <summary>
        /// Each of these obsolete static helpers forwards its arguments to the SqlExtensions method
        /// of the same name and returns its result.
        /// </summary>
        [Obsolete("Use SqlExtensions")]
        public static string ReadString(IDataRecord record, string name)
        {
            return SqlExtensions.ReadString(record, name);
        }

        [Obsolete("Use SqlExtensions")]
        public static string ReadString(IDataRecord record, int index)
        {
            return SqlExtensions.ReadString(record, index);
        }

        [Obsolete("Use SqlExtensions")]
        public static int ReadInt(IDataRecord record, string name)
        {
            return SqlExtensions.ReadInt(record, name);
        }

        [Obsolete("Use SqlExtensions")]
        public static int ReadInt(IDataRecord record, int index)
        {
            return SqlExtensions.ReadInt(record, index);
        }

        [Obsolete("Use SqlExtensions")]
        public static decimal? ReadDecimal(IDataRecord record, string name)
        {
            return SqlExtensions.ReadDecimal(record, name);
        }

        [Obsolete("Use SqlExtensions")]
        public static decimal? ReadDecimal(IDataRecord record, int index)
        {
            return SqlExtensions.ReadDecimal(record, index);
        }

        [Obsolete("Use SqlExtensions")]
        public static bool? ReadBoolean(IDataRecord record, string name)
        {
            return SqlExtensions.ReadBoolean(record, name);
        }

        /// <summary>
        /// The one query every subclass must supply. It receives the open-only flag and the range,
        /// and its result may still be replaced by IFetchInvoiceCommandExtender objects.
        /// </summary>
        protected abstract IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, Boolean exportOpenOnly, Range range);

        #region Payments

        /// <summary>
        /// Same per-range loop and MaximumRows check as the invoice fetch, but the result is not
        /// sorted and there is no open-only variant.
        /// </summary>
        public virtual IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            var result = new List<IVoucher>();

            foreach (var range in ranges)
            {
                if (result.Count >= (int)Settings.MaximumRows.GetValueOrDefault(10000000))
                    break;

                result.AddRange(FetchAllPaymentBulks(range));
            }

            return result;
        }

        /// <summary>
        /// Hook between the bulk splitter and the connection-owning payment fetch.
        /// </summary>
        protected virtual IEnumerable<IVoucher> FetchPaymentRange(Range range)
        {
            return FetchWcfPaymentRange(range);
        }

        /// <summary>
        /// Opens the connection and transaction. The commit happens inside the inner overload, not
        /// here.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchWcfPaymentRange(Range range)
        {
            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                using (var transaction = BeginTransaction(connection))
                {
                    // The inner overload returns an array that is already filled, so returning
                    // from inside both using blocks is safe for the caller.
                    return FetchWcfPaymentRange(range, connection, transaction);
                }
            }
        }

        /// <summary>
        /// The command is not null-checked. With the default CreateSelectPaymentsCommand,
        /// NotImplementedException is thrown here, before the try, and reaches the caller without
        /// the wrapper message.
        /// </summary>
        protected virtual IEnumerable<Invoice> FetchWcfPaymentRange(Range range, IDbConnection connection, IDbTransaction transaction)
        {
            var command = CreateSelectPaymentsCommand(connection, transaction, range);

            if (Settings.CommandTimeout.HasValue)
                command.CommandTimeout = Settings.CommandTimeout.Value;

            try
            {
                // ToArray drains the reader before the ledger query runs on the same connection.
                var payments = ReadPayments(command).ToArray();
                FetchLedgerTransactionsForPayments(connection, transaction, payments);
                // The commit is inside the try, so a failed commit is reported with the payment
                // command text.
                CommitTransaction(transaction);
                return payments;
            }
            catch (Exception ex)
            {
                var message = "Failed to read payments";

                if (command != null)
                    message += " (" + command.CommandText + ")";

                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Unlike ReadInvoices, this applies no row cap, StartDate, range check or extenders, and
        /// it calls ExecuteReader directly rather than CreateReader. Only a null from GetPayment
        /// skips a row.
        /// </summary>
        private IEnumerable<Invoice> ReadPayments(IDbCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var debtor = GetDebtor(reader, true, false);
                    var payment = GetPayment(reader, debtor);
                    if (payment == null)
                        continue;

                    yield return payment;
                }
            }
        }

        /// <summary>
        /// Groups payments into batches of 100 by index: positions 0–99 form key 0 and 100–199 form
        /// key 1, the key being only used in the debug log. A null command from the default factory
        /// ends the method, so the base class attaches no payment ledger transactions.
        /// </summary>
        protected virtual void FetchLedgerTransactionsForPayments(IDbConnection connection, IDbTransaction transaction, Invoice[] payments)
        {
            IDbCommand command = null;
            try
            {
                var bulks = payments.Select((p, i) => new { Payment = p, Index = i }).GroupBy(p => p.Index / 100);

                foreach (var bulk in bulks)
                {
                    if (Log.IsDebugEnabled) Log.Debug("Reading ledger transactions for payment bulk " + bulk.Key);

                    var paymentList = bulk.Select(p => p.Payment).ToArray();

                    var ledgers = paymentList.ToDictionary(p => p, p => new List<LedgerTransaction>());

                    command = CreateSelectPaymentLedgerTransactionsCommand(connection, transaction, paymentList);

                    if (command == null)
                    {
                        if (Log.IsDebugEnabled) Log.Debug("Payment ledger transactions not implemented");
                        return;
                    }

                    if (Log.IsDebugEnabled) Log.Debug("Reading ledger transactions with command " + command.CommandText);

                    if (Settings.CommandTimeout.HasValue)
                        command.CommandTimeout = Settings.CommandTimeout.Value;

                    using (var reader = CreateReader(command))
                    {
                        while (reader.Read())
                        {
                            // Rows are matched through the PaymentNumber column. Unmatched rows
                            // are ignored.
                            var voucher = FindPaymentByLedgerTransaction(reader, paymentList);

                            if (voucher != null)
                            {
                                ledgers[voucher].AddRange(GetLedgerTransactions(reader, voucher));
                            }
                        }
                    }

                    foreach (var voucher in ledgers)
                        AddLedgerTransactions(voucher.Value, voucher.Key);
                }
            }
            catch (Exception ex)
            {
                var message = "Failed to fetch ledger transactions for payments";
                if (command != null)
                    message += " (" + command.CommandText + ")";

                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Replaces the voucher's LedgerTransactions with a snapshot of the collected list.
        /// </summary>
        protected virtual void AddLedgerTransactions(IList<LedgerTransaction> ledgerTransactions, Invoice voucher)
        {
            voucher.LedgerTransactions = ledgerTransactions.ToArray();
        }

        /// <summary>
        /// Empty or missing PaymentNumber yields null, so that row is skipped.
        /// </summary>
        protected virtual Invoice FindPaymentByLedgerTransaction(IDataReader ledgerTransactionReader, IEnumerable<Invoice> payments)
        {
            var paymentNumber = ledgerTransactionReader.ReadString("PaymentNumber");
            if (string.IsNullOrEmpty(paymentNumber))
                return null;

            return FindVoucherByNumber(paymentNumber, payments);
        }

        /// <summary>
        /// Exact, case-sensitive match on NumberFormatted that returns the first voucher found.
        /// Unlike FindInvoiceByNumber, there is no preference by amount when numbers repeat.
        /// </summary>
        protected virtual Invoice FindVoucherByNumber(string number, IEnumerable<Invoice> vouchers)
        {
            Invoice invoice = vouchers.FirstOrDefault(i => i.NumberFormatted == number);

            if (Log.IsDebugEnabled)
            {
                if (invoice == null)
                    Log.Debug("Found no voucher with number '" + number + "'");
                else
                    Log.Debug("Reading ledger transactions for voucher " + number);
            }

            return invoice;
        }

        /// <summary>
        /// Produces one transaction per row as a one-element lazy sequence, which the callers
        /// expand with AddRange. IsSalesRecord takes precedence over IsDebtorRecord, and a missing
        /// flag counts as false, so a row with neither becomes General.
        /// </summary>
        protected virtual IEnumerable<LedgerTransaction> GetLedgerTransactions(IDataReader reader, Invoice voucher)
        {
            var isSales = reader.ReadBoolean("IsSalesRecord") ?? false;
            var isDebtor = reader.ReadBoolean("IsDebtorRecord") ?? false;

            var ledgerType = isSales ? LedgerType.Invoice : isDebtor ? LedgerType.Debtor : LedgerType.General;

            Debtor ledgerDebtor = null;

            // Only debtor-type entries get a debtor. A row's own CustomerNumber is used when
            // present; otherwise the voucher's debtor is reused. The emptiness check matters
            // because GetDebtor would return null for an empty number.
            if (isDebtor)
            {
                if (!String.IsNullOrEmpty(reader.ReadString("CustomerNumber")))
                {
                    ledgerDebtor = GetDebtor(reader, true, false);
                }
                else
                {
                    ledgerDebtor = voucher.Debtor;
                }
            }

            // Debit and Credit default to zero and the date defaults to today when the columns are
            // null. The text falls back to the voucher's Text through GetValueOrDefault.
            var ledger =
                new LedgerTransaction
                {
                    AccountNumber = reader.ReadString("AccountNumber"),
                    Credit = reader.ReadDecimal("Credit") ?? 0,
                    Debit = reader.ReadDecimal("Debit") ?? 0,
                    AmountClass = 0,
                    Currency = reader.ReadString("CurrencyCode"),
                    Date = ReadDate(reader, "Date").GetValueOrDefault(DateTime.Today),
                    DateDue = ReadDate(reader, "DueDate"),
                    InvoiceNumber = reader.ReadString("InvoiceNumber"),
                    LedgerType = ledgerType,
                    Text = reader.ReadString("Text").GetValueOrDefault(voucher.Text),
                    VoucherTypeCode = reader.ReadString("VoucherTypeCode"),
                    VoucherNumber = reader.ReadString("VoucherNumber"),
                    TaxCode = reader.ReadString("TaxCode"),
                    Debtor = ledgerDebtor
                };

            // When neither Debit nor Credit is given, a signed DebitAmount column is split.
            // Example: 250 becomes Debit 250, and −250 becomes Credit 250. Zero or null leaves
            // both at zero.
            if (ledger.Credit == 0 && ledger.Debit == 0)
            {
                var amount = reader.ReadDecimal("DebitAmount").GetValueOrDefault(0);
                if (amount > 0)
                {
                    ledger.Debit = amount;
                }
                else
                {
                    ledger.Credit = -amount;
                }
            }

            yield return ledger;
        }

        /// <summary>
        /// Null disables ledger transactions for payments until a subclass supplies a query.
        /// </summary>
        protected virtual IDbCommand CreateSelectPaymentLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] bulk)
        {
            return null;
        }

        #endregion


        #region Debtor

        /// <summary>
        /// Every caller in this class passes includeAddress true and allowEmptyNumber false. The
        /// empty-number check runs before the address is read, so a row without CustomerNumber
        /// yields null and no address work is done.
        /// </summary>
        protected virtual Debtor GetDebtor(IDataReader reader, bool includeAddress, Boolean allowEmptyNumber)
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
                CustomerGroup = reader.ReadString("CustomerGroup")
            };

            if (!allowEmptyNumber && string.IsNullOrEmpty(debtor.Number))
                return null;

            if (includeAddress)
            {
                debtor.Address = GetAddress(reader);
            }

            return debtor;
        }

        /// <summary>
        /// Address3 is appended to Address2 through the Append extension, and null parts become
        /// empty strings before trimming. Trailing spaces and commas are stripped, so "abc, "
        /// becomes "abc". Country fields are left as read, possibly null.
        /// </summary>
        protected virtual Address GetAddress(IDataReader reader)
        {
            var address = new Address
            {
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
        /// Same shaping as GetAddress, applied to the Delivery-prefixed columns.
        /// </summary>
        protected virtual Address GetDeliveryAddress(IDataReader reader)
        {
            var address = new Address
            {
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

        #endregion


        #region Invoice

        /// <summary>
        /// Leading zeros are removed: "000123" becomes "123". A value that is all zeros, empty or
        /// missing becomes null.
        /// </summary>
        protected virtual string GetInvoiceNumber(IDataReader reader, Debtor debtor, Range range)
        {
            var result = (reader.ReadString("InvoiceNumber") ?? "").TrimStart('0');

            if (String.IsNullOrEmpty(result))
                result = null;

            return result;
        }

        /// <summary>
        /// VoucherNumber is used exactly as read, with no zero trimming. It falls back to the
        /// trimmed invoice number only when the column is null.
        /// </summary>
        protected virtual string GetVoucherNumber(IDataReader reader, Debtor debtor, Range range)
        {
            return reader.ReadString("VoucherNumber") ?? GetInvoiceNumber(reader, debtor, range);
        }

        /// <summary>
        /// Builds the invoice from the voucher number first. For invoice-type vouchers, when the
        /// two numbers differ, a present invoice number replaces NumberFormatted and Number.
        /// Example: VoucherNumber "V77" with InvoiceNumber "1001" ends as "1001", while an empty
        /// invoice number is filled from the voucher number instead.
        /// </summary>
        protected virtual Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            string invoiceNumber = GetInvoiceNumber(reader, debtor, range);
            string voucherNumber = GetVoucherNumber(reader, debtor, range);
            var invoice = new Invoice
            {
                Debtor = debtor,
                Number = voucherNumber.GetNumber(),
                NumberFormatted = voucherNumber,
                InvoiceNumber = invoiceNumber,
                SourceEntryId = reader.ReadString("SourceEntryId"),
                Date = ReadDate(reader, "InvoiceDate").GetValueOrDefault(DateTime.Today),
                DateDue = ReadDate(reader, "DueDate"),
                DeliveryDate = ReadDate(reader, "DeliveryDate"),
                Currency = reader.ReadString("CurrencyCode"),
                DebtorReference = reader.ReadString("Reference"),
                Remainder = reader.ReadDecimal("Remainder"),
                Amount = reader.ReadDecimal("Amount").GetValueOrDefault(),
                VatAmount = reader.ReadDecimal("VatAmount"),
                NetAmount = reader.ReadDecimal("NetAmount"),
                Rounding = reader.ReadDecimal("Rounding"),
                Kid = reader.ReadString("KID"),
                Text = reader.ReadString("Text"),
                SalesPerson = reader.ReadString("SalesPerson"),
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
                CreditorBankAccountNumber = reader.ReadString("CreditorBankAccountNumber")
            };

            // A sales person made only of zeros, or empty, is cleared. Non-empty values keep their
            // leading zeros, e.g. "0012" stays "0012".
            if (String.IsNullOrEmpty((invoice.SalesPerson ?? "").TrimStart('0')))
                invoice.SalesPerson = null;

            // Properties are collected in a list so that OnInvoiceRead can still add to it before
            // the list is frozen into an array.
            var properties = new List<InvoiceProperty>();

            var orderNumber = reader.ReadString("OrderNumber");
            if (!String.IsNullOrEmpty(orderNumber))
                properties.Add("OrderNumber", orderNumber);

            var salesPersonName = reader.ReadString("SalesPersonName");
            if (String.IsNullOrEmpty(salesPersonName) == false)
                properties.Add("SalesPersonName", salesPersonName);

            // The voucher type is resolved after Amount is set, because the default rule depends
            // on it. It must also come before the number reconciliation below, which only applies
            // to invoices.
            invoice.VoucherType = GetVoucherType(reader, invoice);

            if (invoice.VoucherType.IsInvoice() && invoice.NumberFormatted != invoice.InvoiceNumber)
            {
                if (invoice.InvoiceNumber.IsNullOrEmpty())
                {
                    invoice.InvoiceNumber = invoice.NumberFormatted;
                }
                else
                {
                    invoice.NumberFormatted = invoice.InvoiceNumber;
                    invoice.Number = invoice.InvoiceNumber.GetNumber();
                }
            }

            // Failures in the subclass hook are wrapped with the invoice's ToString text.
            try
            {
                OnInvoiceRead(reader, invoice, properties, range);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed while reading " + invoice, ex);
            }

            invoice.Properties = properties.ToArray();

            return invoice;
        }

        /// <summary>
        /// Per-row hook for subclasses to read extra columns into the invoice or its properties.
        /// The default does nothing.
        /// </summary>
        protected virtual void OnInvoiceRead(IDataReader reader, Invoice invoice, IList<InvoiceProperty> properties, Range range)
        {
            return;
        }

        /// <summary>
        /// Splits on commas and semicolons, trims, drops empty parts and converts the rest with
        /// ToInt32. Example: "1, 2;;3" gives [1, 2, 3], and null gives an empty array.
        /// </summary>
        protected int[] ParseVoucherTypes(String voucherTypes)
        {
            return (voucherTypes ?? "").Split(new[] { ',', ';' }).Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).Select(s => s.ToInt32()).ToArray();
        }

        /// <summary>
        /// Negative amounts are credit notes; zero and positive amounts are invoices.
        /// </summary>
        protected virtual VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            return invoice.Amount < 0 ? VoucherType.CreditNote : VoucherType.Invoice;
        }

        #endregion


        /// <summary>
        /// Maps Creditor-prefixed columns into creditor, bank and address objects. Unlike
        /// GetAddress, the address fields here are neither defaulted to empty nor trimmed.
        /// </summary>
        protected virtual CreditorInfo GetCreditorInfo(IDataReader reader)
        {
            return new CreditorInfo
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
                    Address2 = reader.ReadString("CreditorAddress2"),
                    ZipCode = reader.ReadString("CreditorZipCode"),
                    City = reader.ReadString("CreditorCity"),
                    Country = reader.ReadString("CreditorCountry"),
                    CountryCode = reader.ReadString("CreditorCountryCode")
                }
            };
        }

        #region Payment

        /// <summary>
        /// The amount's sign is flipped: a column value of 500 becomes −500, and null becomes 0.
        /// Every row is typed as a payment whatever its VoucherTypeCode. Unlike GetInvoice, the
        /// payment number is used as read, with no zero trimming.
        /// </summary>
        protected virtual Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            var paymentNumber = reader.ReadString("PaymentNumber");

            return new Invoice
            {
                Debtor = debtor,
                Number = paymentNumber.GetNumber(),
                NumberFormatted = paymentNumber,
                Date = ReadDate(reader, "PaymentDate").GetValueOrDefault(DateTime.Today),
                Kid = reader.ReadString("KID"),
                Text = reader.ReadString("Text"),
                Currency = reader.ReadString("CurrencyCode"),
                BankAccountNumber = reader.ReadString("AccountNumber"),
                Amount = -reader.ReadDecimal("Amount").GetValueOrDefault(),
                InvoiceNumber = reader.ReadString("InvoiceNumber"),
                VoucherType = VoucherType.Payment,
                VoucherTypeCode = reader.ReadString("VoucherTypeCode"),
                SourceEntryId = reader.ReadString("SourceEntryId"),
                PaymentMethod = reader.ReadString("PaymentMethod"),
                PaymentMethodCode = reader.ReadString("PaymentMethodCode"),
                CashInvoice = reader.ReadBoolean("CashInvoice")
            };
        }

        /// <summary>
        /// Throws by default, so payment fetching needs a subclass override.
        /// </summary>
        protected virtual IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Every transaction started by this class goes through here with ReadCommitted isolation.
        /// </summary>
        protected virtual IDbTransaction BeginTransaction(IDbConnection connection)
        {
            return connection.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// A null transaction is tolerated, so an override of BeginTransaction may return null.
        /// </summary>
        protected virtual void CommitTransaction(IDbTransaction transaction)
        {
            if (transaction != null)
                transaction.Commit();
        }

        /// <summary>
        /// Tries a formatted string parse first, then the raw column value. Any parsed or raw date
        /// must be strictly later than _minDate to count. DBNull, non-DateTime values, dates at or
        /// before _minDate, and any exception while reading, such as a missing column, all give
        /// null.
        /// </summary>
        protected virtual DateTime? ReadDate(IDataReader reader, string name)
        {
            var format = StringDateFormat;
            DateTime date;
            // The exact parse uses the invariant culture. If it fails or gives a date too early,
            // the raw value is tried instead of giving up.
            if (!string.IsNullOrEmpty(format) &&
                DateTime.TryParseExact(reader.ReadString(name), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) &&
                date > _minDate)
                return date;

            try
            {
                var value = reader[name];
                if (value == DBNull.Value) 
                    return null;
                
                // The as-cast yields null for anything that is not a DateTime, such as a string
                // column, so those fall through to null.
                var nullable = value as DateTime?;
                if (nullable != null && nullable.Value > _minDate) 
                    return nullable;
            
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null turns off the string parse in ReadDate, leaving only the typed column value.
        /// </summary>
        protected virtual string StringDateFormat => null;

        /// <summary>
        /// Floor for ReadDate. Values equal to it are rejected as well, because the comparison is
        /// strict.
        /// </summary>
        readonly DateTime _minDate = new DateTime(1970, 01, 01);

        /// <summary>
        /// Null disables invoice line loading until a subclass supplies a query.
        /// </summary>
        protected virtual IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection,
                                                                     IDbTransaction transaction,
                                                                     Invoice[] invoices)
        {
            return null;
        }

        /// <summary>
        /// Runs the given text on a fresh connection with no transaction, and returns everything as
        /// strings. The first row holds the column names when the schema has any, followed by one
        /// string array per data row. Any failure is stored as text in result.Exception instead of
        /// being thrown, so fields set before the failure stay filled.
        /// </summary>
        public DatabaseQueryResultInfo ExecuteSqlCommand(ExecuteSqlCommand command)
        {
            Log.Debug("Executing SQL command '" + command.CommandText + "'");

            var result = new DatabaseQueryResultInfo { DatabaseQueryResultId = command.DatabaseQueryResultId, Query = command.CommandText };

            try
            {
                using (var connection = CreateConnection())
                {
                    OpenConnection(connection);

                    // The server name is available only for DbConnection-based connections and is
                    // otherwise left unset.
                    if (connection is DbConnection)
                        result.ServerInstance = ((DbConnection)connection).DataSource;

                    // The database switch happens before the name is recorded, so result.Database
                    // reflects the requested database.
                    if (!string.IsNullOrEmpty(command.Database))
                        connection.ChangeDatabase(command.Database);

                    result.Database = connection.Database;

                    var cmd = connection.CreateCommand();
                    if (Settings.CommandTimeout.HasValue)
                        cmd.CommandTimeout = Settings.CommandTimeout.Value;

                    cmd.CommandText = command.CommandText;

                    var rows = new List<string[]>();

                    using (var reader = cmd.ExecuteReader())
                    {
                        // A null schema table is turned into an exception, which ends up in
                        // result.Exception like any other failure.
                        var schema = reader.GetSchemaTable();

                        if (schema == null)
                        {
                            throw new Exception("Failed to get schema table (was null)");
                        }

                        var columns = schema.Rows;
                        if (columns.Count > 0)
                        {
                            rows.Add((from column in columns.Cast<DataRow>()
                                     select column["ColumnName"].ToString()).ToArray());
                        }

                        while (reader.Read())
                        {
                            var row = new List<string>();
                            for (var i = 0; i < reader.FieldCount; i++)
                            {
                                // Binary values are decoded as text with Encoding.Default. Other
                                // values use ToString, which gives an empty string for DBNull.
                                var value = reader[i];
                                if (value is byte[])
                                    row.Add(Encoding.Default.GetString((byte[])value));
                                else
                                    row.Add(reader[i].ToString());
                            }
                            rows.Add(row.ToArray());
                        }
                    }

                    result.Result = rows.ToArray();

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                result.Exception = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as ExecuteSqlCommand: failures are captured in
        /// result.Exception, not thrown. Databases stays unset when FetchDatabases returns null.
        /// </summary>
        public virtual DatabaseServer GetDatabaseServerInformation(string databaseQuery)
        {
            var result = new DatabaseServer();

            try
            {
                using (var connection = CreateConnection())
                {
                    OpenConnection(connection);

                    if (connection is DbConnection)
                        result.InstanceName = ((DbConnection)connection).DataSource;

                    result.DefaultDatabase = GetDatabaseName(connection);

                    var databases = FetchDatabases(connection, databaseQuery);
                    if (databases != null)
                        result.Databases = databases.ToArray();

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                result.Exception = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Overridable source for the reported default database, by default the connection's
        /// current database.
        /// </summary>
        protected virtual string GetDatabaseName(IDbConnection connection)
        {
            return connection.Database;
        }

        /// <summary>
        /// An empty query counts as no query. Databases are listed when a query is given or the
        /// connection is a SqlConnection, and the list is sorted by name. Other connections without
        /// a query get null.
        /// </summary>
        protected virtual IEnumerable<Galsarix.Ics.ServiceContracts.Database> FetchDatabases(IDbConnection connection, String databaseQuery)
        {
            if (String.IsNullOrEmpty(databaseQuery))
                databaseQuery = null;

            if ((databaseQuery != null) ||
                connection is SqlConnection)
            {
                var databases = new List<Galsarix.Ics.ServiceContracts.Database>();
                // The transaction is disposed without a commit, which is enough for a read-only
                // listing.
                using (var transaction = BeginTransaction(connection))
                using (var command = CreateSelectDatabasesCommand(connection, transaction, databaseQuery))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        databases.Add(new Galsarix.Ics.ServiceContracts.Database
                        {
                            Created = ReadDate(reader, "Created"),
                            Name = reader.ReadString("Name"),
                            Status = reader.ReadString("Status")
                        });
                    }
                }
                return databases.OrderBy(d => d.Name);
            }
            return null;
        }

        /// <summary>
        /// With no custom query it reads create_date, name and state_desc from SQL Server's
        /// sys.databases, aliased to the Created, Name and Status columns that FetchDatabases
        /// reads.
        /// </summary>
        protected virtual IDbCommand CreateSelectDatabasesCommand(IDbConnection connection, IDbTransaction transaction, string query)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = query ?? "SELECT create_date Created, Name, state_desc Status FROM [master].[sys].[databases]";
            return command;
        }

        /// <summary>
        /// A null command is rejected. Unlike the two methods above, failures here propagate to the
        /// caller.
        /// </summary>
        public virtual DatabaseObjectInformation GetDatabaseObjectInformation(GetDatabaseObjectInformationCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            if (Log.IsDebugEnabled)
                Log.Debug("GetObjectDatabaseObjectInformation, id=" + command.DatabaseObjectInformationId + ", database=" + command.Database);

            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                // The database switch comes before the result is built, so Database reports the
                // switched-to database.
                if (!String.IsNullOrEmpty(command.Database))
                    connection.ChangeDatabase(command.Database);

                var result = new DatabaseObjectInformation
                {
                    Database = connection.Database,
                    DatabaseObjectInformationId = command.DatabaseObjectInformationId
                };

                if (connection is DbConnection)
                    result.Instance = ((DbConnection)connection).DataSource;

                FetchDatabaseObjects(result, connection);

                return result;
            }
        }

        /// <summary>
        /// SQL Server connections get tables and views with their columns, each through its own
        /// query, in one uncommitted transaction. Other DbConnection types fall back to
        /// GetSchema("tables"), which fills tables only, with no views or columns. Any other
        /// connection fills nothing.
        /// </summary>
        protected virtual void FetchDatabaseObjects(DatabaseObjectInformation info, IDbConnection connection)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            if (connection is SqlConnection)
            {
                using (var transaction = BeginTransaction(connection))
                {
                    using (var command = CreateSelectTablesCommand(connection, transaction))
                    {
                        try
                        {
                            info.Tables =
                                GetDatabaseObjects(transaction, command).OrderBy(o => o.Schema).ThenBy(o => o.Name).ToArray();
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(
                                "Failed to get database tables (" + command.CommandText + ")", ex);
                        }
                    }

                    using (var command = CreateSelectViewsCommand(connection, transaction))
                    {
                        try
                        {
                            info.Views =
                                GetDatabaseObjects(transaction, command).OrderBy(o => o.Schema).ThenBy(o => o.Name).ToArray();
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(
                                "Failed to get database views (" + command.CommandText + ")", ex);
                        }
                    }
                }
            }
            else if (connection is DbConnection)
            {
                // Uses the provider's generic schema collection, reading the TABLE_NAME,
                // TABLE_SCHEMA and DATE_CREATED columns.
                var dt = ((DbConnection)connection).GetSchema("tables");

                var tables = new List<DatabaseObject>();

                foreach (DataRow row in dt.Rows)
                {
                    var table = new DatabaseObject
                    {
                        Name = row["TABLE_NAME"].ToString(),
                        Schema = row["TABLE_SCHEMA"].ToString()
                    };

                    // Created is best effort: values that do not parse leave it unset, and the
                    // exception is discarded.
                    try
                    {
                        table.Created = DateTime.Parse(row["DATE_CREATED"].ToString());
                    }
                    catch
                    {
                    }

                    // Tables whose names begin with "MSys" are left out of the list.
                    if (!table.Name.StartsWith("MSys"))
                        tables.Add(table);
                }

                info.Tables = tables.ToArray();
            }
        }

        /// <summary>
        /// Reads every object row into a list first, so the reader is closed before the per-table
        /// column queries run on the same connection. This issues one extra query per table or
        /// view.
        /// </summary>
        protected virtual IEnumerable<DatabaseObject> GetDatabaseObjects(IDbTransaction transaction, IDbCommand command)
        {
            var tables = new List<DatabaseObject>();

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    tables.Add(new DatabaseObject
                    {
                        Name = reader.ReadString("Name"),
                        Schema = reader.ReadString("Schema"),
                        Created = ReadDate(reader, "Created")
                    });
                }
            }

            foreach (var table in tables)
            {
                table.Columns =
                    FetchDatabaseColumns(transaction, table.Schema, table.Name)
                        .OrderBy(o => o.Name)
                        .ToArray();
            }

            return tables;
        }

        /// <summary>
        /// Lists at most 10000 user tables with their schema names, aliased to the Schema, Name and
        /// Created columns that GetDatabaseObjects reads.
        /// </summary>
        protected virtual IDbCommand CreateSelectTablesCommand(IDbConnection connection,
                                                                      IDbTransaction transaction)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "SELECT top 10000 s.Name AS [Schema], t.Name AS [Name], t.create_date AS [Created] FROM sys.Tables t INNER JOIN sys.Schemas s ON s.schema_id = t.schema_id ORDER BY s.Name, t.Name";
            return command;
        }

        /// <summary>
        /// Same shape as the tables query, but over sys.views.
        /// </summary>
        protected virtual IDbCommand CreateSelectViewsCommand(IDbConnection connection,
                                                                     IDbTransaction transaction)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "SELECT top 10000 s.Name AS [Schema], t.Name AS [Name], t.create_date AS [Created] FROM sys.views t INNER JOIN sys.Schemas s ON s.schema_id = t.schema_id ORDER BY s.Name, t.Name";
            return command;
        }

        /// <summary>
        /// ToArray drains the lazy GetDatabaseColumns iterator while the command is still inside
        /// its using block.
        /// </summary>
        protected virtual IEnumerable<DatabaseColumn> FetchDatabaseColumns(IDbTransaction transaction, String objectOwner, String tableName)
        {
            using (var command = CreateSelectColumnsCommand(transaction, objectOwner, tableName))
            {
                return GetDatabaseColumns(transaction, command).OrderBy(o => o.Name).ToArray();
            }
        }

        /// <summary>
        /// Lazy iterator: the reader opens on first enumeration and closes when enumeration ends.
        /// </summary>
        protected virtual IEnumerable<DatabaseColumn> GetDatabaseColumns(IDbTransaction transaction, IDbCommand command)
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
        /// The object is identified by a "schema.table" parameter resolved with OBJECT_ID, so the
        /// names travel as a parameter value rather than as SQL text.
        /// </summary>
        protected virtual IDbCommand CreateSelectColumnsCommand(IDbTransaction transaction, String objectOwner, string tableName)
        {
            var command = transaction.Connection.CreateCommand();

            command.Transaction = transaction;

            var parameter = command.CreateParameter();
            parameter.ParameterName = "@objectName";
            parameter.Value = objectOwner + "." + tableName;
            command.Parameters.Add(parameter);

            command.CommandText = "SELECT c.Name Name, t.Name DataType, c.is_nullable Nullable FROM sys.columns c INNER JOIN sys.types t ON c.system_type_id = t.system_type_id WHERE object_id = OBJECT_ID(@objectName) ";
            return command;
        }

        /// <summary>
        /// Not implemented in the base class; a subclass must override it to book transactions.
        /// </summary>
        public virtual void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All inserts share one connection and transaction, committed only after every voucher has
        /// been written. An exception from any insert skips the commit.
        /// </summary>
        public virtual BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers)
        {
            BookPaymentsResult result;

            using (var connection = CreateConnection())
            {
                OpenConnection(connection);

                using (var transaction = BeginTransaction(connection))
                {
                    result = DeliverVouchers(vouchers, connection, transaction);

                    CommitTransaction(transaction);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates and executes one insert command per voucher in order. A failure is rethrown with
        /// the command text and stops the remaining vouchers. The base version returns null as its
        /// result.
        /// </summary>
        protected virtual BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
        {
            foreach (var voucher in vouchers)
            {
                IDbCommand command = CreateInsertVoucherCommand(voucher, connection, transaction);

                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to execute query" + Environment.NewLine + command.CommandText, ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Throws by default, so DeliverVouchers needs a subclass that builds the insert command.
        /// </summary>
        protected virtual IDbCommand CreateInsertVoucherCommand(IVoucher vouchers, IDbConnection connection, IDbTransaction transaction)
        {
            throw new NotImplementedException();
        }
    }
}
