/*
 * Reads invoices, credit notes, bundles of ledger lines, shipments, debtors and payments from a
 * SQL Server database by building T-SQL text from the settings, and writes open entries and debtor
 * balances back to it. The GetBundleLines, GetShipments and ViewName settings choose which reading
 * path runs, and most overrides return early or switch queries on those same flags. During a plain
 * invoice read, ReadInvoices merges rows per number and GetInvoice adds fee, freight and
 * VAT-applicable sums into the Invoices dictionary. GenerateTotalsForInvoices and
 * AddLinesToInvoice look those sums up later, so they depend on the rows having been read first.
 * Payment reading runs the base fetch once or twice, and the _mode field tells the command builder
 * and the transaction generator which query shape is in use. Writes and bundle reads are wrapped
 * in DoMulticaseImport, which sets an import-running flag before the work and clears it after.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using LedgerTransaction = Galsarix.Ics.ServiceContracts.LedgerTransaction;
using TotalLine = Galsarix.Ics.ServiceContracts.TotalLine;
using Galsarix.Ics.Client.Files;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// State lives across calls: Invoices and _creditors fill while rows are read, _isConfigured
    /// makes the web-transaction check run once, and _mode switches the payment queries, so two
    /// reads on one instance share and overwrite that state.
    /// </summary>
    public class MultiCaseImplementation : SqlImplementationBase<MultiCaseSettings>
    {
        /// <summary>
        /// Invoices is created only here and is readonly; ReadInvoices empties it with Clear rather
        /// than replacing it.
        /// </summary>
        public MultiCaseImplementation(MultiCaseSettings settings) : base(settings)
        {
            Invoices = new Dictionary<string, MultiCaseInvoice>();
        }

        /// <summary>
        /// Post-processes the base result: it refuses mixed creditors, converts currency amounts
        /// only on the plain table path, and swaps in printed documents when a path format is set.
        /// The currency step is an iterator, so its conversion runs only when the caller enumerates
        /// the result.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            // The creditor check below reads _creditors, which GetInvoice fills as rows are read;
            // it only sees the entries recorded by the time this call returns.
            IEnumerable<IVoucher> invoices = base.FetchInvoiceRanges(ranges, exportOpenOnly);

            // _creditors only gains entries when Settings.CreditorNumber is empty (see
            // GetInvoice), so with a configured creditor this check never fires; with two or more
            // CreditorIds seen, the message lists each as "id name" on its own line.
            if (_creditors.Count > 1)
                throw new Exception("More than one creditor was detected. Specify CreditorNumber for one of them. " + Environment.NewLine +
                                        string.Join(Environment.NewLine, from c in _creditors select c.Key.ToString() + " " + c.Value));

            // Ta ikke med valutabeløp dersom vi representerer en bunt, genererer frakt eller viser via et view
            if (Settings.GetBundleLines == false && Settings.GetShipments == false && Settings.ViewName.IsNullOrEmpty())
                invoices = ConvertCurrencyAmounts(invoices);

            // Printed documents are looked up only for full exports; with exportOpenOnly true, or
            // with no PrintedDocumentPathFormat, the vouchers are returned as they are.
            if (exportOpenOnly == false && (string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat) == false))
                return FileInvoiceReader.GetPrintedDocuments(invoices, Settings.PrintedDocumentPathFormat);
            return invoices;
        }

        /// <summary>
        /// Runs the one-time configuration on the caller's connection and transaction before
        /// delegating, so _webTransactionStatusCodeFilter is already set when a table invoice query
        /// is built during the base call.
        /// </summary>
        protected override IReadOnlyCollection<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection, IDbTransaction transaction)
        {
            Configure(connection, transaction);
            return base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
        }

        /// <summary>
        /// Lazily rescales amounts into the creditor's default currency by multiplying by the
        /// inverse of CurrencyRate. Vouchers that lack a rate, a creditor default currency or a
        /// currency of their own, or that already use the default currency, pass through unchanged.
        /// </summary>
        private IEnumerable<IVoucher> ConvertCurrencyAmounts(IEnumerable<IVoucher> vouchers)
        {
            foreach (var v in vouchers)
            {
                // Parsed with the invariant culture, so a stored "10.5" reads as 10.5 whatever the
                // machine culture; a missing property gives null and skips the conversion.
                var currencyRate = v.Properties.TryGet("CurrencyRate").ToDecimalNullable(CultureInfo.InvariantCulture);
                // CreditorInfoJson is deserialized for each voucher; when the property is absent
                // the null-conditional leaves creditorInfo null, which the condition below treats
                // as having no default currency.
                var creditorInfo = v.Properties.TryGet("CreditorInfoJson")?.DeserializeJson<CreditorInfo>();

                // Only a voucher currency that differs from the default currency by EqualText
                // triggers the conversion; a voucher already in the default currency is yielded as
                // read.
                if (currencyRate.HasValue && creditorInfo?.DefaultCurrencyCode.IsNotNullOrEmpty() == true && v.Currency.IsNotNullOrEmpty() && v.Currency.EqualText(creditorInfo.DefaultCurrencyCode) == false)
                {
                    // Example: CurrencyRate 10.5 gives a multiplier of about 0.0952, so an Amount
                    // of 1050 becomes about 100. A rate of 0 makes the decimal division throw
                    // DivideByZeroException and stops the enumeration.
                    var multiplier = 1 / currencyRate.Value;

                    var voucher = v.AsVoucher();
                    voucher.Amount = voucher.Amount * multiplier;
                    voucher.NetAmount = voucher.NetAmount * multiplier;
                    // Any nullable amount that is null stays null, because multiplying a null
                    // decimal? yields null.
                    voucher.Rounding = voucher.Rounding * multiplier;
                    voucher.VatAmount = voucher.VatAmount * multiplier;
                    voucher.Remainder = voucher.Remainder * multiplier;

                    // Lines are scaled with the same multiplier; a voucher without a line list
                    // only has its header converted.
                    if (voucher.Lines != null)
                    {
                        foreach (var l in voucher.Lines)
                        {
                            l.Amount = l.Amount * multiplier;
                            l.NetAmount = l.NetAmount * multiplier;
                            l.VatAmount = l.VatAmount * multiplier;
                        }
                    }

                    // The converted object is yielded in place of the original, and continue skips
                    // the pass-through yield below.
                    yield return voucher;
                    continue;
                }
                yield return v;
            }
        }

        /// <summary>
        /// Merges rows that share a formatted number and calendar date into one invoice, because
        /// the same invoice can come back as several rows; bundle and shipment reads skip this
        /// merge.
        /// </summary>
        protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
        {
            // Hvis vi har valgt å få med bunt- eller fraktlinjer, bruk super
            if (Settings.GetBundleLines || Settings.GetShipments)
                return base.ReadInvoices(command, range, exportOpenOnly);

            // Emptied before reading so GetInvoice starts the per-number fee, freight and
            // VAT-applicable sums from zero; without it, sums from an earlier read would be added
            // again.
            Invoices.Clear();
            // The query is deferred: GetInvoice runs for the rows only when the result is
            // enumerated, and GroupBy then reads the whole base sequence before yielding the first
            // group.
            return from i in base.ReadInvoices(command, range, exportOpenOnly)
                   group i by new { Number = i.NumberFormatted, Date = i.Date.Date } into g
                   select new Func<Invoice>(() =>
                   {
                       // The first row of the group supplies every field that the sums below do
                       // not overwrite, such as the debtor.
                       var invoice = g.First().AsWcfVoucher();
                       // Example: two rows for number 1001 on the same date, with Amount 100 and
                       // 50 and DateDue 10 and 20 March, give one invoice with Amount 150 and the
                       // later due date, 20 March; a single row is returned unchanged.
                       if (g.Count() > 1)
                       {
                           invoice.Amount = g.Sum(i => i.Amount);
                           invoice.NetAmount = g.Sum(i => i.NetAmount);
                           invoice.VatAmount = g.Sum(i => i.VatAmount);
                           invoice.Rounding = g.Sum(i => i.Rounding);
                           invoice.DateDue = g.Max(i => i.DateDue);
                       }
                       return invoice;
                   })();
        }


        /// <summary>
        /// Guarded by _isConfigured, so the web-transaction check runs once per instance, on the
        /// first FetchWcfInvoices call.
        /// </summary>
        private void Configure(IDbConnection connection, IDbTransaction transaction)
        {
            if (_isConfigured)
                return;

            ConfigureWebTransactionFilter(connection, transaction);

            // The flag is set even when the check returned early or swallowed an error, so a
            // failed check is not tried again on this instance.
            _isConfigured = true;
        }

        /// <summary>
        /// Sets _webTransactionStatusCodeFilter, which CreateSelectInvoicesFromTablesCommand
        /// inserts into the subquery that sums AmountProcessed per FakturaHodeID; while it is null
        /// it adds nothing, and all rows of Web30BBSTransDetalj are summed.
        /// </summary>
        private void ConfigureWebTransactionFilter(IDbConnection connection, IDbTransaction transaction)
        {
            // Hvis vi har valgt å få med bunt- eller fraktlinjer, stopp
            if (Settings.GetBundleLines || Settings.GetShipments)
                return;

            // Probes Web30BBSTransDetalj through the caller's transaction; when the query throws,
            // the empty catch below leaves the filter null.
            var query = "SELECT COUNT(*) FROM Web30BBSTransDetalj WHERE StatusCode = 1 OR 1 <> 2";
            var command = connection.CreateCommand(transaction, query);
            try
            {
                // A count is never below zero, so the filter becomes "WHERE StatusCode IN (1,2) "
                // whenever the query runs without error.
                if (command.ExecuteScalar().ToInt32() > -1)
                    _webTransactionStatusCodeFilter = "WHERE StatusCode IN (1,2) "; // Also export transactions that were partially processed (StatusCode = 2)
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Processes an IEnumerable &lt; <see cref="Invoice"/> &gt; and adds values from the <see cref="Invoice.LedgerTransactions"/> collection.
        /// </summary>
        /// <param name="vouchers">Read-only collection of <see cref="Invoice"/> instances.</param>
        /// <returns>IEnumerable &lt; <see cref="Invoice"/> &gt; where <see cref="Invoice"/> was extended with specific data from <see cref="Invoice.LedgerTransactions"/>.</returns>
        public IEnumerable<Invoice> ProcessBundles([NotNull] IEnumerable<Invoice> vouchers)
        {
            // ProcessBundles is an iterator, so this null check and all the work below run on the
            // first MoveNext, not when the method is called.
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // Each bundle voucher is changed in place and then yielded, so the caller receives the
            // same objects that were passed in.
            foreach (var voucher in vouchers)
            {
                // A voucher with null LedgerTransactions aborts the whole enumeration; an empty
                // collection passes and leaves type, amount and due date as they were read.
                if (voucher.LedgerTransactions == null)
                    throw new Exception("LedgerTransactions was null on " + voucher.GetName());

                // Velger først ut debetpostene fra LedgerTransaction-collection
                var debitLedgerTransaction = voucher.DebtorTransactions().ToReadOnlyCollection();
                // Velger deretter ut kreditpostene
                var creditLedgerTransaction = voucher.SupplierTransactions().ToReadOnlyCollection();
                // Velger ut salgspostene
                var generalLedgerTransaction = voucher.GeneralLedgerTransactions().Where(l => NorwegianAccountingStandards.AllSalesAccounts.Any(ac => ac.InRange(l.AccountNumber))).ToReadOnlyCollection();

                // Vi går kun videre dersom det finnes salgspostering i bunten.
                if (generalLedgerTransaction.Any())
                {
                    // Sett hvorvidt bunten var kontant, basert på om alle debitorlinjene var 0.
                    if (debitLedgerTransaction.Any())
                    {
                        // CashInvoice comes from GetAmount over the debtor lines: a result of 0
                        // marks the bundle as cash, and anything else marks it as not cash.
                        voucher.CashInvoice = debitLedgerTransaction.GetAmount() == 0M;
                        // Bestem VoucherType for bunten, ved å se hvorvidt sum for salgsposteringene er mindre enn 0. Hvis 0 eller null, anse som faktura.
                        voucher.VoucherType = generalLedgerTransaction.GetContraAmount() < 0 ? VoucherType.CreditNote : VoucherType.Invoice;
                        // Amount sums only the debtor lines on the side that matches the type:
                        // lines with Credit above 0 for a credit note, lines with Debit above 0
                        // otherwise, so a line on the opposite side of the same debtor account is
                        // not counted.
                        voucher.Amount = debitLedgerTransaction.Where(d => voucher.VoucherType == VoucherType.CreditNote ? d.Credit > 0M : d.Debit > 0M).GetAmount();
                        // Due dates are compared by date only, so lines due on the same day at
                        // different times still give one distinct value.
                        voucher.DateDue = debitLedgerTransaction.TrySelectSingleDistinct(l => l.DateDue.HasValue ? l.DateDue.Value.Date : (DateTime?)null);
                        voucher.Kid = debitLedgerTransaction.TrySelectSingleDistinct(l => l.Kid);
                    }
                    else
                    {
                        // Without debtor lines, a bundle with supplier lines becomes CreditMemo
                        // when GetAmount over the sales lines is above 0, and Voucher otherwise;
                        // with neither kind of line, VoucherType stays as read.
                        if (creditLedgerTransaction.Any())
                            voucher.VoucherType = generalLedgerTransaction.GetAmount() > 0M ? VoucherType.CreditMemo : VoucherType.Voucher;
                    }
                }

                // Department, project and payment method are filled from the lines only when the
                // header lacks them, so values already set on the header are kept.
                if (voucher.DepartmentCode.IsNullOrEmpty())
                    voucher.DepartmentCode = voucher.GeneralLedgerTransactions().TrySelectSingleDistinct(t => t.DepartmentCode);

                // Code and name are filled together and only when both are empty, so a header that
                // has just one of them keeps it and does not get the other.
                if (voucher.ProjectCode.IsNullOrEmpty() && voucher.Project.IsNullOrEmpty())
                {
                    voucher.ProjectCode = voucher.GeneralLedgerTransactions().TrySelectSingleDistinct(t => t.ProjectCode);
                    voucher.Project = voucher.GeneralLedgerTransactions().TrySelectSingleDistinct(t => t.ProjectName);
                }

                // Payment method values come from properties on the debtor lines, not from the
                // general ledger lines, and again only when both header fields are empty.
                if (voucher.PaymentMethodCode.IsNullOrEmpty() && voucher.PaymentMethod.IsNullOrEmpty())
                {
                    voucher.PaymentMethodCode = voucher.DebtorTransactions().TrySelectSingleDistinct(t => t.Properties.TryGet("PaymentMethodCode"));
                    voucher.PaymentMethod = voucher.DebtorTransactions().TrySelectSingleDistinct(t => t.Properties.TryGet("PaymentMethodName"));
                }

                // Gjør ledgertransaction.Debtor lik invoice.Debtor dersom noe mangler på den enkelte transaksjonen
                var debtor = voucher.LedgerTransactions?.Where(l => l.Debtor != null).TrySelectSingleDistinct(l => l.Debtor, new DebtorEqualityComparer<Debtor>());
                // The header Debtor is replaced by whatever was found on the lines, including a
                // null result.
                voucher.Debtor = debtor;
                // General ledger lines that lack a debtor get the shared one, so sales lines can
                // be traced to the bundle's debtor.
                if (debtor != null)
                    foreach (var transaction in voucher.LedgerTransactions.GeneralLedgerTransactions().Where(t => t.Debtor == null))
                        transaction.Debtor = debtor;

                // Sørger for at alle tranaksjoner er av samme valuta. Legger så valutaene på selve Invoice/Voucher-objektet
                voucher.Currency = voucher.LedgerTransactions.TrySelectSingleDistinct(l => l.Currency);

                // Legg til kursen som returverdi. Kursen må være 100% lik for hele bunten (og ikke avvike)
                voucher.Properties = voucher.Properties.AddOrCreateIfNotNullOrEmpty("CurrencyRate",
                    voucher.LedgerTransactions?.Select(l => l.Properties.TryGet("CurrencyRate").ToDecimalNullable(CultureInfo.InvariantCulture)).TrySingleDistinct().ToInvariantCultureString())
                    .AddOrCreateIfNotNullOrEmpty("Multicase.ProjectInfo1", voucher.LedgerTransactions.TrySelectSingleDistinct(l => l.Properties.TryGet("Multicase.ProjectInfo1")))
                    .AddOrCreateIfNotNullOrEmpty("Multicase.ProjectInfo2", voucher.LedgerTransactions.TrySelectSingleDistinct(l => l.Properties.TryGet("Multicase.ProjectInfo2")))
                    .AddOrCreateIfNotNullOrEmpty("Multicase.ProjectInfo3", voucher.LedgerTransactions.TrySelectSingleDistinct(l => l.Properties.TryGet("Multicase.ProjectInfo3")));
                
                // Yielded after all header fields are set; nothing is buffered, so each voucher is
                // finished before the next one is processed.
                yield return voucher;
            }
        }

        /// <summary>
        /// Adds per-number accumulation and creditor bookkeeping for plain invoice reads; bundle
        /// and shipment reads return the base invoice untouched.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            if (Settings.GetBundleLines || Settings.GetShipments)
                return invoice;

            // NetAmount is derived rather than read: Amount 1250.40 with VatAmount 250 and
            // Rounding 0.40 gives 1000, and a null VAT or rounding counts as 0.
            invoice.NetAmount = invoice.Amount - (invoice.VatAmount ?? 0) - (invoice.Rounding ?? 0);

            // Missing or NULL columns read as 0, so the sums below stay defined; the same holds
            // for the fee and freight columns.
            var vatApplicableAmount = reader.ReadDecimal("VatApplicableAmount") ?? 0;

            // Hent ut avgifter for å kunne display detaljer i fakturaen
            var invoiceFee = reader.ReadDecimal("InvoiceFee") ?? 0;
            var invoiceFeeVat = reader.ReadDecimal("InvoiceFeeVat") ?? 0;
            var freightCost = reader.ReadDecimal("FreightCost") ?? 0;
            var freightCostVat = reader.ReadDecimal("FreightCostVat") ?? 0;

            MultiCaseInvoice mcInvoice;
            // The key is the number alone, while ReadInvoices groups by number and date, so two
            // merged invoices that share a number on different dates share one accumulator.
            if (Invoices.ContainsKey(invoice.NumberFormatted))
            {
                mcInvoice = Invoices[invoice.NumberFormatted];
            }
            else
            {
                mcInvoice = new MultiCaseInvoice(invoice.NumberFormatted);
                Invoices[invoice.NumberFormatted] = mcInvoice;
            }
            // The values are added, not assigned: two rows with FreightCost 100 and 50 leave 150,
            // which AddLinesToInvoice later turns into a single freight line.
            mcInvoice.VatApplicableAmount += vatApplicableAmount;
            mcInvoice.InvoiceFee += invoiceFee;
            mcInvoice.InvoiceFeeVat += invoiceFeeVat;
            mcInvoice.FreightCost += freightCost;
            mcInvoice.FreightCostVat += freightCostVat;

            // CreditorId becomes the text of the CreditorNumber property and, when no creditor is
            // configured, the key in _creditors.
            var creditorId = reader.ReadInt("CreditorId");
            var creditorName = reader.ReadString("CreditorName");

            // Recorded only without a configured CreditorNumber, because with one the queries
            // already filter on it; FetchInvoiceRanges throws when two or more ids end up here.
            if (string.IsNullOrEmpty(Settings.CreditorNumber))
                _creditors[creditorId] = creditorName;

            // Both properties are added only when non-empty, and the id is written with the
            // invariant culture.
            invoice.Properties = invoice.Properties.AddOrCreateIfNotNullOrEmpty("CreditorName", creditorName)
                .AddOrCreateIfNotNullOrEmpty("CreditorNumber", creditorId.ToInvariantCultureString());

            return invoice;
        }

        /// <summary>
        /// Adds contact details for shipments only, and factoring markers on every read.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            base.OnInvoiceRead(reader, invoice, properties, range);

            // The contact columns exist only in the shipment query, so they are read only when
            // GetShipments is set.
            if (Settings.GetShipments)
            {
                properties.AddIfNotNullOrWhiteSpace("CustomerContactPersonName", reader.ReadString("CustomerContactPersonName"));
                properties.AddIfNotNullOrWhiteSpace("CustomerContactPersonEmail", reader.ReadString("CustomerContactPersonEmail"));
                properties.AddIfNotNullOrWhiteSpace("CustomerContactPersonId", reader.ReadString("CustomerContactPersonId"));
            }

            // A non-empty FactoringId marks the invoice as factoring and is also kept as
            // Multicase.FactoringId; an empty one adds neither property.
            var factoringSequenceNumber = reader.ReadString("FactoringId");
            if (factoringSequenceNumber.IsNotNullOrEmpty())
                properties.Add("Multicase.IsFactoring", bool.TrueString);

            properties.AddIfNotNullOrWhiteSpace("Multicase.FactoringId", factoringSequenceNumber);
        }

        /// <summary>
        /// Fills gaps in the debtor from extra columns and, on the view path, drops contact and
        /// organisation data.
        /// </summary>
        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            var debtor = base.GetDebtor(reader, includeAddress, allowEmptyNumber);
            if (debtor != null)
            {
                // OrdreKundeTelefon is used only when the debtor has no cell phone of its own.
                if (debtor.CellPhone.IsNullOrEmpty())
                    debtor.CellPhone = reader.ReadString("OrdreKundeTelefon");

                // With a view configured, organisation number, phone and email are cleared after
                // the base read, so none of them leave this method for a view row.
                if (string.IsNullOrEmpty(Settings.ViewName) == false)
                {
                    debtor.OrganisationNumber = null;
                    debtor.Phone = null;
                    debtor.Email = null;
                }
                // InvoiceEmail is stored under Debtor.Multicase.InvoiceEmail only when the column
                // has a value.
                debtor.AddToPropertiesIfNotNullOrEmpty("Debtor.Multicase.InvoiceEmail", reader.ReadString("InvoiceEmail"));
            }
            return debtor;
        }

        /// <summary>
        /// Runs action between two service calls that mark the import service first as running and
        /// then as idle, all on the caller's transaction. It refuses to start when
        /// TransferServiceIsRunning reports an active transfer.
        /// </summary>
        public void DoMulticaseImport(IDbConnection connection, IDbTransaction transaction, [NotNull] Action<IDbConnection, IDbTransaction> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            // Checked before the flag is set, so a second job that sees Overforer = 1 fails with
            // an exception and leaves the flag as it found it.
            if (TransferServiceIsRunning(connection, transaction))
            {
                throw new Exception("Another job is currently running");
            }

            // Both flag statements run on the same connection and transaction as action, so they
            // commit or roll back together with its work.
            var queryString = UpdateImportRunningQuery(Settings, true);
            ExecuteQuery(connection, transaction, queryString);
            action(connection, transaction);

            // Reached only when action returns normally; an exception from action propagates
            // before this reset is sent.
            queryString = UpdateImportRunningQuery(Settings, false);
            ExecuteQuery(connection, transaction, queryString);
        }

        /// <summary>
        /// Returns whether vOkoService reports Overforer = 1 for the configured ImportServiceId.
        /// </summary>
        public bool TransferServiceIsRunning(IDbConnection connection, IDbTransaction transaction)
        {
            // ImportServiceId selects the service row, so without it there is nothing to check and
            // the method throws.
            if (!Settings.ImportServiceId.HasValue)
            {
                throw new Exception("ImportServiceId must be specified. Use the vOkoService view to see available services.");
            }

            string queryString = $"SELECT serv.Overforer as IsTransferring FROM [{Settings.ObjectOwner}].vOkoService serv WHERE OkoServiceID = {Settings.ImportServiceId};";
            // Only the first row is used; First throws InvalidOperationException when the service
            // id has no row in the view.
            return ExecuteQuery(Settings, connection, transaction, queryString, (IDataReader reader) => reader.ReadInt("IsTransferring") == 1).First();
        }

        /// <summary>
        /// Writes debtor balances and open entries for the given vouchers inside DoMulticaseImport,
        /// sending them in batches of up to 500 statements.
        /// </summary>
        protected override BookPaymentsResult DeliverVouchers([NotNull] IEnumerable<IVoucher> vouchers, [NotNull] IDbConnection connection, [NotNull] IDbTransaction transaction)
        {
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (transaction == null)
                throw new ArgumentNullException(nameof(transaction));

            // Materialized once, because both query builders enumerate the vouchers.
            var vouchersCollection = vouchers.ToReadOnlyCollection();

            var queries = new List<string>();
            // Balance statements come before the open-entry inserts, so every OkoUtestBelop insert
            // and Oko_UpdateExportKunde call runs before the OkoKundeReskontro rows.
            queries.AddRange(DebtorBalanceQueryBuilder(Settings, vouchersCollection));
            queries.AddRange(InsertOpenEntriesQueryBuilder(Settings, vouchersCollection));
            // Each statement string is one element, so 1200 statements give three chunks of 500,
            // 500 and 200; each chunk is joined with newlines and sent as a single command text.
            var queryChunks = queries.Chunk(500).ToReadOnlyCollection();

            DoMulticaseImport(connection, transaction, (conn, tran) =>
            {
                foreach (var queryChunk in queryChunks)
                {
                    var queryString = string.Join(Environment.NewLine, queryChunk);
                    try
                    {
                        ExecuteQuery(conn, tran, queryString);
                    }
                    catch (Exception ex)
                    {
                        // The message names the failing chunk by its ChunkNumber and the total
                        // chunk count, and the inner exception from ExecuteQuery carries the full
                        // batch text.
                        throw new Exception("Failed to execute query chunk " + queryChunk.ChunkNumber + " of " + queryChunks.Count(), ex);
                    }
                }
            });
            // No BookPaymentsResult is built; callers receive null after a successful write.
            return null;
        }

        /// <summary>
        /// Builds one multi-row INSERT into OkoKundeReskontro for each chunk of 1000 vouchers,
        /// leaving out down payments, cash invoices and vouchers whose debtor number is not
        /// numeric. As an iterator, it checks its arguments only when enumeration starts.
        /// </summary>
        public static IEnumerable<string> InsertOpenEntriesQueryBuilder([NotNull] MultiCaseSettings settings, [NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // SQL Server accepts at most 1000 row value expressions in one INSERT ... VALUES,
            // which matches the chunk size used here.
            foreach (var chunk in vouchers.Where(i => i.VoucherType != VoucherType.DownPayment && i.CashInvoice != true && i.Debtor.Number.IsNumber()).Chunk(1000))
            {
                var voucherList = new StringBuilder();

                foreach (var i in chunk)
                {
                    if (i.Debtor?.Number == null)
                        throw new Exception("Debtor number must be specified");

                    voucherList.Append("(");
                    // The values follow the column list of the INSERT below, one per column;
                    // amounts use "0.00" with the invariant culture, so 1234.5 is written as
                    // 1234.50 with a dot.
                    voucherList.Append(i.Amount.ToString("0.00", CultureInfo.InvariantCulture) + ",");
                    // entryNo and invoiceNo both receive the escaped formatted number.
                    voucherList.Append("'" + Escape(i.NumberFormatted) + "',");
                    voucherList.Append("'" + Escape(i.NumberFormatted) + "',");
                    // Dates are written as quoted "yyyyMMdd" strings, and a missing due date
                    // becomes SQL NULL rather than an empty string.
                    voucherList.Append(i.DateDue != null ? $@"'{i.DateDue?.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}'," : "NULL,");
                    voucherList.Append($@"'{i.Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}',");
                    voucherList.Append("'',");
                    // GetRemainder fills restAmount here and restAmountValuta further down, while
                    // Amount fills both trAmount and trAmountValuta, so the currency columns
                    // repeat the base values.
                    voucherList.Append(i.GetRemainder().ToString("0.00", CultureInfo.InvariantCulture) + ",");  // restAmount
                    // The value for obs is the number of days from Date to DueDate, rounded up:
                    // Date 1 March 00:00 and DueDate 15 March 12:00 give 14.5, written as 15;
                    // without a due date the difference is 0.
                    voucherList.Append(Math.Ceiling((i.DateDue.GetValueOrDefault(i.Date) - i.Date).TotalDays).ToString("0") + ",");
                    // spesCode gets the debtor number after ToInt32, written inside quotes.
                    voucherList.Append($"'{i.Debtor.Number.ToInt32()}',"); // spesCode
                    voucherList.Append((i.Currency.IsNotNullOrEmpty() ? "'" + Escape(i.Currency) + "'" : "NULL") + ","); // curcCode
                    voucherList.Append("'',"); // codeCode
                    // The name is cut to 15 characters before it is escaped, so a doubled quote
                    // is never split.
                    voucherList.Append("'" + Escape(i.Debtor.Name.MaxLength(15)) + "',"); // nameName
                    // AntPurring takes the NumberOfReminders property, or 0 when its conversion
                    // yields null.
                    voucherList.Append((i.Properties.TryGet("NumberOfReminders").ToInt32Nullable() ?? 0) + ",");
                    // PurreDato is parsed with the invariant culture and becomes NULL when parsing
                    // yields no date.
                    var reminderDate = i.Properties.TryGet("ReminderDate").ParseDateNullable(CultureInfo.InvariantCulture);
                    voucherList.Append((reminderDate.HasValue ? "'" + reminderDate.Value.ToString("yyyyMMdd") + "'" : "NULL") + ",");
                    voucherList.Append(i.Amount.ToString("0.00", CultureInfo.InvariantCulture) + ",");
                    voucherList.Append(i.GetRemainder().ToString("0.00", CultureInfo.InvariantCulture) + ",");
                    voucherList.Append("0,");
                    // AvsAdresseID gets CreditorNumber only when IsNumber accepts it; otherwise,
                    // for example with an empty setting, NULL is written.
                    voucherList.Append(settings.CreditorNumber.IsNumber() ? settings.CreditorNumber : "NULL");
                    voucherList.AppendLine("),");
                }

                // ObjectOwner is inserted in brackets as the schema name, and the VALUES list is
                // the text built above.
                var queryString = $@"INSERT INTO [{settings.ObjectOwner}].OkoKundeReskontro 
                        (trAmount, entryNo, invoiceNo, dueDate, entryDate, textName, restAmount, obs, spesCode, curcCode, codeCode, nameName, AntPurring, PurreDato, trAmountValuta, restAmountValuta, BilagArt, AvsAdresseID)
                        VALUES {voucherList}";

                // Each row ends with "),", and a line break; trimming the whitespace and then the
                // final comma leaves valid SQL after the last row.
                yield return queryString.TrimEnd().TrimEnd(",");
            }
        }

        /// <summary>
        /// Removes control characters and doubles single quotes, so the text can sit between quotes
        /// in SQL: O'Neil becomes O''Neil. A null input returns null, which string concatenation
        /// turns into an empty quoted value, "''".
        /// </summary>
        private static string Escape(string str)
        {
            return str?.RemoveControlCharacters().Replace("'", "''");
        }

        /// <summary>
        /// Runs a statement that returns no rows on the given transaction and returns the
        /// affected-row count from ExecuteNonQuery.
        /// </summary>
        private static int ExecuteQuery([NotNull] IDbConnection connection, [NotNull] IDbTransaction transaction, [NotNull] string queryString, IReadOnlyCollection<SqlParameter> sqlParameters = null)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (transaction == null)
                throw new ArgumentNullException(nameof(transaction));
            if (queryString == null)
                throw new ArgumentNullException(nameof(queryString));

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = queryString;

            if (sqlParameters != null)
            {
                foreach (SqlParameter sqlParameter in sqlParameters)
                {
                    command.Parameters.Add(sqlParameter);
                }
            }

            try
            {
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the query text and, when parameters were given, the
                // parameters as JSON, and the original exception is kept as InnerException.
                throw new Exception($"Failed to execute the following query{Environment.NewLine}{queryString}" + (sqlParameters != null ? $"{Environment.NewLine}Parameters: {JsonConvert.SerializeObject(sqlParameters)}" : null), ex);
            }
        }

        /// <summary>
        /// Reads rows with onRead on the given transaction and collects them into a list, capped by
        /// MaximumRows or by 10000 when that setting is unset; settings is used only for this cap.
        /// </summary>
        private static IReadOnlyCollection<T> ExecuteQuery<T>([NotNull] MultiCaseSettings settings, [NotNull] IDbConnection connection, [NotNull] IDbTransaction transaction, [NotNull] string queryString, [NotNull] Func<IDataReader, T> onRead, IReadOnlyCollection<SqlParameter> sqlParameters = null)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (transaction == null)
                throw new ArgumentNullException(nameof(transaction));
            if (queryString == null)
                throw new ArgumentNullException(nameof(queryString));
            if (onRead == null)
                throw new ArgumentNullException(nameof(onRead));

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = queryString;

            if (sqlParameters != null)
            {
                foreach (SqlParameter sqlParameter in sqlParameters)
                {
                    command.Parameters.Add(sqlParameter);
                }
            }

            var items = new List<T>();
            using (var reader = command.ExecuteReader())
            {
                int rowCounter = 0;
                // The loop stops at the cap or when Read returns false, whichever comes first;
                // rows beyond the cap stay unread and are discarded when the reader is disposed.
                while (++rowCounter < (settings.MaximumRows ?? 10000))
                {
                    if (reader.Read() == false)
                    {
                        break;
                    }
                    items.Add(onRead(reader));
                }
            }

            return items;
        }

        /// <summary>
        /// Yields one statement pair for each numeric debtor number: an OkoUtestBelop insert with
        /// the outstanding sum, then Oko_UpdateExportKunde for that debtor.
        /// </summary>
        public static IEnumerable<string> DebtorBalanceQueryBuilder([NotNull] MultiCaseSettings settings, [NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // Grouping by debtor number makes every voucher of a debtor add to a single balance;
            // groups whose number fails IsNumber are skipped.
            foreach (var balance in from v in vouchers
                                    group v by v.Debtor.Number into d
                                    where d.Key.IsNumber()
                                    select d)
            {
                var number = balance.Key;
                // The balance sums GetRemainder over the non-cash vouchers, and a null CashInvoice
                // counts as not cash: remainders of 500 and 250 plus a cash invoice give 750.00.
                // The number is written unquoted, and ToInt32 converts it again for the
                // export-status call.
                yield return @"INSERT INTO [" + settings.ObjectOwner + @"].OkoUtestBelop (Kundenr, UtestBelop, AvsAdresseID)
                                    VALUES (
                                        " + number + @",
                                        " + balance.Where(i => !i.CashInvoice.GetValueOrDefault()).Sum(i => i.GetRemainder()).ToString("0.00", CultureInfo.InvariantCulture) + @",
                                        " + (settings.CreditorNumber.IsNumber() ? settings.CreditorNumber : "NULL") + @"
                                    );" + Environment.NewLine +
                             UpdateExportStatusForDebtor(number.ToInt32());
            }
        }

        /// <summary>
        /// After the base totals, builds a VAT-bearing and a VAT-free total line for each invoice
        /// the base left without Totals, splitting NetAmount by the accumulated
        /// VatApplicableAmount.
        /// </summary>
        protected override void GenerateTotalsForInvoices(IReadOnlyCollection<Invoice> invoices)
        {
            // Hvis vi har valgt å få med bunt- eller fraktlinjer, generer ikke totalsummer på vanlig måte
            if (Settings.GetBundleLines || Settings.GetShipments)
                return;

            // Generate totals like normal
            base.GenerateTotalsForInvoices(invoices);

            // Generate NetAmount and VatAmount for total lines from vat applicable amount
            foreach (var invoice in invoices.Where(i => i.Totals == null))
            {
                // Throws KeyNotFoundException when GetInvoice never saw this number, so this step
                // relies on the same instance having read the rows since the last Clear.
                var mcInvoice = Invoices[invoice.NumberFormatted];
                // Example: NetAmount 1000, VatApplicableAmount 800 and VatAmount 200 give one line
                // of 800 net with 200 VAT and one line of 200 net with no VAT.
                var totals = new List<TotalLine>
                {
                    new TotalLine
                    {
                        NetAmount = RoundTotal(mcInvoice.VatApplicableAmount),
                        VatAmount = RoundTotal(invoice.VatAmount)
                    },
                    new TotalLine
                    {
                        VatAmount = 0,
                        NetAmount = RoundTotal(invoice.NetAmount - mcInvoice.VatApplicableAmount)
                    }
                };

                // The totals are stored only when GetRounding returns a value; when it returns
                // null, Totals stays null for this invoice.
                var rounding = GetRounding(invoice, totals);
                if (rounding.HasValue)
                {
                    totals.Add(new TotalLine { Rounding = rounding });
                    // Lines for which HasAmounts is false are dropped before the array is stored.
                    invoice.Totals = totals.Where(t => t.HasAmounts()).ToArray();
                }
            }
        }

        /// <summary>
        /// Accepts the calculated rounding only when its absolute value is below 50: 0.40 or -12 is
        /// returned, while 50 or 75.30 gives null.
        /// </summary>
        protected override decimal? GetRounding(Invoice invoice, IEnumerable<TotalLine> totals)
        {
            var roundingAmount = GetCalculatedRounding(invoice, totals);
            if (Math.Abs(roundingAmount) < 50)
                return roundingAmount;
            return null;
        }

        protected override bool UseRoundingFromInvoice => false;

        protected override bool VatRoundingPerLine => true;

        /// <summary>
        /// Ledger lines are fetched only for bundles; returning null leaves the other paths without
        /// a ledger query.
        /// </summary>
        protected override IDbCommand CreateSelectLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, [NotNull] IEnumerable<Invoice> bulk)
        {
            if (!Settings.GetBundleLines)
                return null;

            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            // bulk is materialized once because the query builder enumerates it twice, and the
            // database name comes from the open connection.
            return connection.CreateCommand(transaction, CreateSelectLedgerTransactionsQuery(bulk.ToReadOnlyCollection(), connection.Database));
        }

        /// <summary>
        /// Selects the OkoBuntLinje lines of the given bundles, with debtor or supplier address
        /// data and project, factoring and payment method columns. IsSupplierRecord is 1 only when
        /// a supplier matched and its number differs from the customer number, and IsSalesRecord is
        /// 1 only when neither a customer nor a supplier matched.
        /// </summary>
        public string CreateSelectLedgerTransactionsQuery([NotNull] IReadOnlyCollection<Invoice> bulk, string database)
        {
            if (bulk == null)
                throw new ArgumentNullException(nameof(bulk));

            // Date comes from PosteringsDato when UsePostingDate is set, and from FakturaDato
            // otherwise. DebitAmount prefers BelopValuta unless it is 0 or currency handling is
            // off, and CurrencyRate is Kurs divided by ValutaEnhet, or NULL when ValutaEnhet is 0.
            var query = @"SELECT 
                l.OkoBuntLinjeID LineNumber,
	            l.Bilagsnummer VoucherNumber,
	            l.BilagsArt2 VoucherTypeCode,
	            l.FakturaNr InvoiceNumber,
	            " + (Settings.UsePostingDate ? "l.PosteringsDato" : "l.FakturaDato") + @" [Date],
	            l.ForfallsDato DueDate,
	            l.Konto AccountNumber,
	            l.NextMVAKode TaxCode,
	            l.KIDnr KID,
	            l.Avdnr DepartmentCode,
                " + (Settings.DisableCurrencyHandling ? "l.Belop" : "IIF(l.BelopValuta = 0, l.Belop, l.BelopValuta)") + @" DebitAmount, 
	            l.Tekst [Text],
                l.BestRef1, 
	            " + (Settings.DisableCurrencyHandling ? null : "l.ValutaBetegn CurrencyCode, ") + @"
                " + (Settings.DisableCurrencyHandling ? null : "(CASE WHEN l.ValutaEnhet <> 0 THEN l.Kurs/l.ValutaEnhet ELSE NULL END) CurrencyRate, ") + @"
                -- LEDGER TYPE --
                IIF(d.Kundenr IS NULL, 0, 1) IsDebtorRecord,
                IIF(s.Leverandornr IS NULL OR s.Leverandornr = d.Kundenr, 0, 1) IsSupplierRecord,
	            IIF(d.Kundenr IS NULL AND s.Leverandornr IS NULL, 1, 0) IsSalesRecord,
                -- DEBTOR: CUSTOMER / SUPPLIER --
                d.Kundenr CustomerNumber,
                s.Leverandornr SupplierNumber,
                (CASE WHEN d.Bedriftskunde = 1 THEN 0 ELSE (CASE WHEN d.Bedriftskunde = 0 THEN 1 ELSE NULL END) END) AS IsPrivatePerson, 
	            IIF(s.Leverandornavn IS NULL, d.Kundenavn, s.Leverandornavn)            [Name],
	            IIF(s.Foretaknr IS NULL, d.Foretaknr, s.Foretaknr)                      OrganisationNumber,
	            IIF(s.HovedTlf IS NULL, ISNULL(d.HovedTlf1, d.HovedTlf2), s.HovedTlf)   Phone,
	            IIF(s.P_Adr1 IS NULL, d.P_Adr1, s.P_Adr1)                               Address1,
	            IIF(s.P_Adr2 IS NULL, d.P_Adr2, s.P_Adr2)                               Address2,
	            IIF(s.Postboks IS NULL, d.Postboks, s.Postboks)                         Address3,
	            IIF(s.LandKode IS NULL, dl.LandKode2, s.LandKode)                       CountryCode,
	            IIF(s.Poststed IS NULL, ps.Poststed, s.Poststed)                        City,
	            IIF(s.Postnr IS NULL, ps.Postnr, s.Postnr)                               ZipCode,
                d.EmailAdr                                                              Email,
                vk.FakturaEmailAdr InvoiceEmail, 
                s.BankKtonr SupplierBankAccountNumber,
                l.KostnadSted_R3,
                l.KostnadSted_R4,
                l.KostnadSted_R5,
                l.KostnadSted_R6,
                l.KostnadSted_R7,
                l.KostnadSted_R8,
                l.KostnadSted_R9,
                l.KostnadSted_R10,
                l.KostnadSted_R11,
                l.KostnadSted_R12,
                i.FactoringID,
                oh.ExtRefNr ExternalReferenceNumber,
                wtr.TransactionReconRef,
                l.Nokkel AS ProjectCode, 
                proj.Prosjekt AS ProjectName,
                proj.Info1 AS ProjectInfo1, 
                proj.Info2 AS ProjectInfo2, 
                proj.Info3 AS ProjectInfo3,
                bbs.BetBetBetegn PaymentMethodCode,
                bbs.BetBetTxt PaymentMethodName

            FROM [" + database + "].[" + Settings.ObjectOwner + @"].OkoBuntLinje l 
            INNER JOIN [" + database + "].[" + Settings.ObjectOwner +
                       @"].vOkoBuntHode h ON h.OkoBuntHodeID = l.OkoBuntHodeID
            
            LEFT OUTER JOIN (SELECT OrdreHodeID, AvsAdresseID, FactoringID, FakturaNr AS InvoiceNumber, FakturaHodeID, NULL AS KreditHodeID FROM FakturaHode UNION SELECT NULL AS OrdreHodeID, AvsAdresseID, FactoringID, KreditNr AS InvoiceNumber, NULL AS FakturaHodeID, KreditHodeID FROM KreditHode) i ON i.AvsAdresseID = h.AvsAdresseId AND CAST(i.InvoiceNumber as nvarchar) = l.FakturaNr 
                AND NOT l.FakturaNr IN (SELECT FakturaNr FROM Samlefaktura) 
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].OrdreHode oh ON oh.OrdreHodeID = i.OrdreHodeID " +
                    @"LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].BetBet bb on oh.BetBetID = bb.BetBetID 
                        LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].BetBetSpr bbs on bb.BetBetID = bbs.BetBetID AND bbs.SpraakID = 1 
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner +
                       @"].Kunde d ON d.KundeID = l.KundeID OR (l.KundeID = 0 AND l.Konto = d.Kundenr) " + (Settings.CreditorNumber.IsNotNullOrEmpty() ? "AND d.AvsAdresseID IN (" + Settings.CreditorNumber + ")" : null) + @"
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].vOkoLeverand s ON s.Leverandornr = l.Konto AND (CAST(l.Bilagsnummer as nvarchar) <> CAST(l.FakturaNr as nvarchar) OR d.KundeID IS NULL) AND ISNULL(l.KundeID,0) = 0 " + (Settings.CreditorNumber.IsNotNullOrEmpty() ? "AND s.AvsAdresseID IN (" + Settings.CreditorNumber + ")" : null) + @"
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].Land dl ON dl.LandId = d.LandID
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].Poststed ps ON ps.PostID = d.P_PostID 
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].vOkoKunde vk ON vk.KundeID = d.KundeID 

            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].OkoProsjekt proj ON proj.Nokkel = l.Nokkel 

            OUTER APPLY (SELECT top 1 TransactionReconRef FROM [" + database + "].[" + Settings.ObjectOwner + @"].Web30BBSTransDetalj w WHERE (w.FakturaHodeID IS NOT NULL AND w.FakturaHodeId = i.FakturaHodeId) OR (w.KreditHodeId IS NOT NULL AND w.KreditHodeId = i.KreditHodeId)) AS wtr 
";
            // Lines are limited to the bundle ids taken from SourceEntryId and to the voucher
            // numbers in bulk; both lists are joined unquoted, so they have to be numeric.
            query += Environment.NewLine + @"WHERE l.OkoBuntHodeID IN (" +
                     bulk.Select(v => v.SourceEntryId.ToInt32()).Distinct().Implode(",") + @") AND l.Bilagsnummer IN (" +
                     bulk.Select(v => v.Number).Implode(",") + @") ";
            // A configured CreditorNumber filters on the bundle header here and also narrows the
            // customer and supplier joins above.
            if (Settings.CreditorNumber.IsNotNullOrEmpty())
                query += @"AND h.AvsAdresseId IN (" + Settings.CreditorNumber + @")";

            // LineSqlFilter is inserted as raw SQL inside parentheses and may refer to any alias
            // in this query, such as l or h.
            if (Settings.LineSqlFilter.IsNotNullOrEmpty())
                query += "AND (" + Settings.LineSqlFilter + ") ";

            // Ordering by voucher number and then line id keeps each voucher's lines together and
            // in source order.
            query += Environment.NewLine + "ORDER BY l.Bilagsnummer, l.OkoBuntLinjeID";
            return query;
        }

        /// <summary>
        /// Splits vouchers into chunks for ledger fetching without splitting a bundle: all vouchers
        /// that share a SourceEntryId go into the same chunk.
        /// </summary>
        protected override IEnumerable<ChunkReadOnlyCollection<Invoice>> GetFetchLedgerTransactionsChunk(IEnumerable<Invoice> vouchers)
        {
            var vouchersInCurrentChunk = new List<Invoice>();
            long chunkIndex = 0;

            foreach (var v in vouchers.GroupBy(v => v.SourceEntryId))
            {
                vouchersInCurrentChunk.AddRange(v);

                // A chunk is emitted once it holds more than 100 vouchers, so it can grow beyond
                // 100: groups of 60 and 50 give one chunk of 110.
                if (vouchersInCurrentChunk.Count > 100)
                {
                    yield return new ChunkReadOnlyCollection<Invoice>(vouchersInCurrentChunk, chunkIndex);
                    vouchersInCurrentChunk = new List<Invoice>();
                    chunkIndex++;
                }
            }

            // Any remaining vouchers become the last chunk, and an empty input yields no chunk at
            // all.
            if (vouchersInCurrentChunk.Any())
                yield return new ChunkReadOnlyCollection<Invoice>(vouchersInCurrentChunk, chunkIndex);
        }

        /// <summary>
        /// Without GetBundleLines the regular invoice fetch runs; with it, bundles are read and
        /// processed instead.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            if (!Settings.GetBundleLines)
                return FetchWcfInvoices(range, exportOpenOnly);
            return FetchBundles(range);
        }

        /// <summary>
        /// Reads bundles in one transaction wrapped by DoMulticaseImport, optionally marks them as
        /// exported, commits, and then hands the loaded vouchers to ProcessBundles.
        /// </summary>
        protected IEnumerable<Invoice> FetchBundles(Range range)
        {
            // Assigned inside the delegate; if the delegate never runs, an exception has already
            // left the method.
            IReadOnlyCollection<Invoice> allVouchers = null;
            using (var connection = CreateConnection())
            {
                OpenConnection(connection);
                using (var transaction = BeginTransaction(connection))
                {
                    // exportOpenOnly is passed as false because CreateSelectInvoicesCommand
                    // rejects it together with GetBundleLines.
                    DoMulticaseImport(connection, transaction, delegate (IDbConnection dbConnection, IDbTransaction dbTransaction)
                    {
                        allVouchers = FetchWcfInvoices(range, false, dbConnection, dbTransaction);

                        // Marker buntene som eksportert
                        if (Settings.MarkBundlesAsExported)
                            MarkBundlesAsExported(allVouchers, dbConnection, dbTransaction);
                    });
                    // The commit happens only after the import flag has been cleared, so the
                    // fetch, the marking and both flag changes are committed together.
                    CommitTransaction(transaction);
                }
            }
            // ProcessBundles is lazy, so the header fields are derived only when the caller
            // enumerates, after the connection has been disposed; it works only on the objects
            // already loaded.
            return ProcessBundles(allVouchers);
        }

        /// <summary>
        /// Calls Oko_UpdateBuntHode once per voucher with its bundle id, so vouchers from the same
        /// bundle send the same id repeatedly.
        /// </summary>
        private static void MarkBundlesAsExported(IReadOnlyCollection<Invoice> allVouchers, IDbConnection dbConnection, IDbTransaction dbTransaction)
        {
            foreach (var v in allVouchers)
            {
                // SourceEntryId is converted with ToInt32 and written unquoted into the exec
                // statement.
                var queryString = $"exec Oko_UpdateBuntHode {v.SourceEntryId.ToInt32()}, 1, 1";
                ExecuteQuery(dbConnection, dbTransaction, queryString);
            }
        }

        /// <summary>
        /// Chooses the invoice query: bundles take precedence over shipments, and otherwise a
        /// configured ViewName selects the view query instead of the table query.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The bundle and shipment queries have no Closed filter, so a request for open entries
            // only is rejected rather than silently ignored.
            if (Settings.GetBundleLines)
            {
                if (exportOpenOnly)
                    throw new Exception("exportOpenOnly can not be used with GetBundleLines");
                return connection.CreateCommand(transaction, CreateSelectBundlesQuery(range, connection.Database));
            }
            if (Settings.GetShipments)
            {
                if (exportOpenOnly)
                    throw new Exception("exportOpenOnly can not be used with GetShipments");
                return connection.CreateCommand(transaction, CreateSelectShipmentsQuery(range, connection.Database));
            }
            if (string.IsNullOrEmpty(Settings.ViewName))
                return CreateSelectInvoicesFromTablesCommand(connection, transaction, exportOpenOnly, range);
            return CreateSelectInvoicesFromViewCommand(connection, transaction, exportOpenOnly, range);
        }

        protected override IDbCommand CreateSelectDebtorsCommand(IDbConnection connection, IDbTransaction transaction, Range range, DateTime? modifiedSince)
        {
            return connection.CreateCommand(transaction, CreateSelectDebtorsQuery(range, connection.Database, modifiedSince));
        }

        /// <summary>
        /// Lists non-anonymised customers ordered by cts, optionally only those changed after
        /// modifiedSince, within a customer-number range and the configured creditors.
        /// </summary>
        public string CreateSelectDebtorsQuery([NotNull] Range range, string database, DateTime? modifiedSince)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            var query = @"SELECT ";
            // TOP applies after the ORDER BY on cts, so with MaximumRows set, the customers
            // changed earliest are the ones returned.
            if (Settings.MaximumRows.HasValue)
                query += $"TOP {Settings.MaximumRows.Value} ";
            query += @"
	            d.KundeID SourceEntryId, 
	            d.Kundenr CustomerNumber,
	            d.ts AS DebtorDateCreated,
	            d.cts AS DebtorDateModified, 
	            (CASE WHEN d.Bedriftskunde = 1 THEN 0 ELSE (CASE WHEN d.Bedriftskunde = 0 THEN 1 ELSE NULL END) END) AS IsPrivatePerson, 
	            d.Kundenavn [Name],
	            d.Foretaknr OrganisationNumber,
	            ISNULL(d.HovedTlf1, d.HovedTlf2) Phone,
	            d.P_Adr1 Address1,
	            d.P_Adr2 Address2,
	            d.Postboks Address3,
	            dl.LandKode2 CountryCode,
	            ps.Poststed City,
	            ps.Postnr ZipCode,
	            d.EmailAdr Email,
	            vk.FakturaEmailAdr InvoiceEmail  
            FROM [" + database + "].[" + Settings.ObjectOwner + @"].Kunde d
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].Land dl ON dl.LandId = d.LandID
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].Poststed ps ON ps.PostID = d.P_PostID 
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].vOkoKunde vk ON vk.KundeID = d.KundeID ";
            query += Environment.NewLine + "WHERE d.Anonymisert=0";
            // The comparison is strictly greater, so a customer changed exactly at modifiedSince
            // is not returned; the time is formatted to the second with the invariant culture.
            if (modifiedSince.HasValue)
                query += " AND d.cts > '" + modifiedSince.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            // The range bounds are inclusive and are written as plain numbers.
            if (range.From.HasValue)
                query += $" AND d.Kundenr >= {range.From.Value}";
            if (range.To.HasValue)
                query += $" AND d.Kundenr <= {range.To.Value}";
            if (Settings.CreditorNumber.IsNotNullOrEmpty())
                query += @" AND d.AvsAdresseId IN (" + Settings.CreditorNumber + ")";
            query += Environment.NewLine + " ORDER BY d.cts";

            return query;
        }

        /// <summary>
        /// Lists shipments as vouchers of type Shipment: one row per PakkSeddelHode, joined to its
        /// pick list, order and customer, with the contact person columns that OnInvoiceRead reads.
        /// </summary>
        public string CreateSelectShipmentsQuery([NotNull] Range range, [NotNull] string database)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            var query = @"SELECT ";
            if (Settings.MaximumRows.HasValue)
                query += $"TOP {Settings.MaximumRows.Value} ";
            // The VoucherType is written as its integer value, so the reader receives the enum
            // number as a column.
            query += $@"
            o.Ordrenr OrderNumber,
            plh.PlukkListeNr VoucherNumber,
            psh.PlukklisteHodeID SourceEntryId,
            o.AvsAdresseID CreditorNumber,
            o.RegDato [InvoiceDate],
            {(int) VoucherType.Shipment} AS VoucherType,
            k.Kundenr CustomerNumber, 
            k.Kundenavn Name, 
            k.ForetakNr OrganisationNumber, 
            k.EmailAdr Email,
            k.HovedTlf1 Phone,
            k.P_Adr1 Address1, 
            k.P_Adr2 Address2, 
            ps.Postnr ZipCode, 
            ps.Poststed City,
            kk.Fornavn + ' ' + kk.Etternavn AS CustomerContactPersonName,
            kk.EmailAdr CustomerContactPersonEmail, 
            kk.KndKontaktID AS CustomerContactPersonId 
            FROM [" + database + "].[" + Settings.ObjectOwner + @"].PakkSeddelHode psh
            INNER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].PlukklisteHode plh ON plh.PlukkListeHodeID = psh.PlukklisteHodeID
            INNER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].OrdreHode o ON o.OrdreHodeID = plh.OrdreHodeID
            INNER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].Kunde k ON k.KundeId = o.KundeID
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].Poststed ps ON ps.PostID = k.P_PostID 
            LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].KndKontakt kk ON kk.KndKontaktID = o.KndKontaktID
                WHERE 1=1";
            if (Settings.SqlFilter.IsNotNullOrEmpty())
                query += " AND (" + Settings.SqlFilter + ") ";
            if (range.From.HasValue)
                query += " AND plh.PlukkListeNr >= " + range.From.Value;
            if (range.To.HasValue)
                query += " AND plh.PlukkListeNr <= " + range.To.Value;
            if (Settings.CreditorNumber.IsNotNullOrEmpty())
                query += " AND o.AvsAdresseID IN (" + Settings.CreditorNumber + ")";
            // StartDate filters on the ts timestamp of PakkSeddelHode and is written as
            // "yyyy-MM-dd".
            if (Settings.StartDate.HasValue)
                query += $" AND psh.ts >= '{Settings.StartDate:yyyy-MM-dd}'";
            query += " \r\nORDER BY plh.PlukkListeNr";

            return query;
        }

        /// <summary>
        /// Builds the line query for the given shipment header ids, adding three joins and one
        /// selected column for each configured attribute id.
        /// </summary>
        public string CreateSelectShipmentLinesQuery([NotNull] string database, IEnumerable<long> shipmentIds)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            // Materialized because the ids are enumerated twice, once for the select list and once
            // for the joins, and both loops have to produce matching aliases.
            var attributes = GetShipmentLineAttributeIds().ToReadOnlyCollection();

            var query = "SELECT ";
            if (Settings.MaximumRows.HasValue)
                query += $"TOP {Settings.MaximumRows.Value} ";

            // Example: ShipmentLineAttributes "5, 7" adds the columns Attribute5 and Attribute7,
            // which GetInvoiceLine reads back under the same names.
            foreach (var attribute in attributes)
                query += Environment.NewLine + $"avs{attribute}.AttributtVerdiTxt AS Attribute{attribute}, ";

            // A line with serial numbers yields one row per serial number, each with Quantity 1,
            // instead of one row with the delivered quantity.
            query += $@"
            plh.PlukkListeNr InvoiceNumber,
            l.PlukkListeLinjeID SourceEntryId,
            p.Varenr ProductNumber, 
            pd.ProduktDesc1 Description1, 
            pd.ProduktDesc2 Description2, 
            (CASE WHEN sn.PlukkListeLinjeID IS NULL THEN l.AntLevert ELSE 1 END) Quantity,
            sn.SerieNr SerialNumber, 
            bn.Godsnummer GoodsNumber, 
            bn.BatchNr BatchNumber 
            FROM [{database}].[{Settings.ObjectOwner}].PlukkListeLinje l 
            INNER JOIN [{database}].[{Settings.ObjectOwner}].PlukklisteHode plh ON plh.PlukkListeHodeID = l.PlukklisteHodeID
            INNER JOIN [{database}].[{Settings.ObjectOwner}].OrdreHode o ON o.OrdreHodeID = plh.OrdreHodeID
            INNER JOIN [{database}].[{Settings.ObjectOwner}].Kunde k ON k.KundeId = o.KundeID
            INNER JOIN [{database}].[{Settings.ObjectOwner}].OrdreLinje ol ON ol.OrdreLinjeID = l.OrdreLinjeID
            INNER JOIN [{database}].[{Settings.ObjectOwner}].Produkt p ON p.ProduktID = ol.ProduktID
            LEFT OUTER JOIN [{database}].[{Settings.ObjectOwner}].ProduktDesc pd ON pd.ProduktID = ol.ProduktID AND pd.SpraakID = k.SpraakId
            LEFT OUTER JOIN [{database}].[{Settings.ObjectOwner}].vApiSerieNrAvgang sn ON sn.PlukkListeLinjeID = l.PlukkListeLinjeID
            LEFT OUTER JOIN [{database}].[{Settings.ObjectOwner}].vApiKonProduktBatchAvgang bn ON bn.PlukkListeLinjeID = l.PlukkListeLinjeID ";

            // Each attribute gets its own attr, av and avs aliases suffixed with its id, so
            // several attributes can be joined without clashing; values are taken for SpraakID 1.
            foreach (var attribute in attributes)
                query +=
                    $@"
LEFT JOIN [{database}].[{Settings.ObjectOwner}].vApiProductAttributeConnection attr{attribute} ON attr{attribute}.ProduktID = ol.ProduktID
LEFT JOIN [{database}].[{Settings.ObjectOwner}].AttributtVerdi av{attribute} ON av{attribute}.AttributtVerdiID = attr{attribute}.AttributtVerdiID AND av{attribute}.AttributtID = {attribute}
LEFT JOIN [{database}].[{Settings.ObjectOwner}].AttributtVerdiSpr avs{attribute} ON avs{attribute}.AttributtVerdiID = av{attribute}.AttributtVerdiID AND avs{attribute}.SpraakID=1
";
            // shipmentIds are the SourceEntryId values of the shipment vouchers, joined unquoted.
            query += "WHERE l.PlukklisteHodeID IN (" + shipmentIds.Implode(",") + ")";

            if (Settings.LineSqlFilter.IsNotNullOrEmpty())
                query += $" AND ({Settings.LineSqlFilter}) ";
            if (Settings.CreditorNumber.IsNotNullOrEmpty())
                query += " AND o.AvsAdresseID IN (" + Settings.CreditorNumber + ")";

            return query;
        }

        /// <summary>
        /// Parses ShipmentLineAttributes as comma-separated integers and skips blank entries; a
        /// null setting gives an empty sequence.
        /// </summary>
        [return: NotNull]
        IEnumerable<int> GetShipmentLineAttributeIds()
        {
            return (Settings.ShipmentLineAttributes?.Split(',').WhereNotNullOrWhiteSpace().Select(a => a.Trim().ToInt32())) ?? Array.Empty<int>();
        }

        /// <summary>
        /// Lists one row of type Bundle for each voucher number within each bundle header; the
        /// GROUP BY collapses the many OkoBuntLinje lines of a voucher into that row.
        /// </summary>
        public string CreateSelectBundlesQuery([NotNull] Range range, [NotNull] string database)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            var query = @"SELECT ";
            if (Settings.MaximumRows.HasValue)
                query += $"TOP {Settings.MaximumRows.Value} ";
            query += $@"
            l.Bilagsnummer VoucherNumber, 
            h.OkoBuntHodeID SourceEntryId,
            h.AvsAdresseID CreditorNumber,
            l.Fakturadato [InvoiceDate],
            {(int)VoucherType.Bundle} AS VoucherType
            FROM [{database}].[{Settings.ObjectOwner}].OkoBuntLinje l 
            INNER JOIN [{database}].[{Settings.ObjectOwner}].vOkoBuntHode h ON h.OkoBuntHodeID = l.OkoBuntHodeID
                WHERE h.OkoBuntHodeID IS NOT NULL ";
            if (Settings.SqlFilter.IsNotNullOrEmpty())
                query += " AND (" + Settings.SqlFilter + ") ";
            if (range.From.HasValue)
                query += " AND l.Bilagsnummer >= " + range.From.Value;
            if (range.To.HasValue)
                query += " AND l.Bilagsnummer <= " + range.To.Value;
            if (Settings.CreditorNumber.IsNotNullOrEmpty())
                query += " AND h.AvsAdresseID IN (" + Settings.CreditorNumber + ")";
            // Headers without a date pass the StartDate filter.
            if (Settings.StartDate.HasValue)
                query += $" AND (h.Dato IS NULL OR h.Dato >= '{Settings.StartDate:yyyyMMdd}')";
            query += " \r\nGROUP BY l.Bilagsnummer, h.OkoBuntHodeID, h.AvsAdresseID, l.Fakturadato\r\nORDER BY l.Bilagsnummer";

            return query;
        }

        /// <summary>
        /// Reads invoices from the configured view, taking its NetAmount as VatApplicableAmount
        /// and, optionally, a CashInvoice flag evaluated from CashInvoiceCriteria.
        /// </summary>
        IDbCommand CreateSelectInvoicesFromViewCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // Only rows with an invoice number are kept, and of those only rows with a
            // non-negative amount or StatusID 4.
            var query =
                "SELECT i.NetAmount VatApplicableAmount, i.AvsAdresseID CreditorId, i.AvsenderNavn CreditorName " +
                (Settings.CashInvoiceCriteria.IsNotNullOrEmpty() ? ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice " : null) +
                ", i.* FROM [{0}].[{1}].[" + Settings.ViewName + "] i WHERE InvoiceNumber IS NOT NULL AND (Amount >= 0 OR StatusID = 4)";
            if (Settings.SqlFilter.IsNotNullOrEmpty())
                query += " AND (" + Settings.SqlFilter + ") ";
            if (range.From.HasValue)
                query += " AND InvoiceNumber >= " + range.From.Value;
            if (range.To.HasValue)
                query += " AND InvoiceNumber <= " + range.To.Value;
            if (exportOpenOnly)
                query += " AND Closed = 0";
            if (Settings.CreditorNumber.IsNotNullOrEmpty())
                query += " AND AvsAdresseID IN (" + Settings.CreditorNumber + ")";
            if (Settings.StartDate.HasValue)
                query += $" AND (InvoiceDate IS NULL OR InvoiceDate >= '{Settings.StartDate.Value:yyyyMMdd}')";
            query += " ORDER BY InvoiceNumber";

            // The database and schema fill {0} and {1} only after all the filters are appended, so
            // the whole text, settings included, passes through string.Format and any braces in it
            // are read as format items.
            query = string.Format(query,
                                  command.Connection.Database,
                                  Settings.ObjectOwner);
            command.CommandText = query;
            return command;
        }

        /// <summary>
        /// Reads invoices and credit notes from FakturaHode and KreditHode through a UNION ALL
        /// subquery, then joins customer, department, country, currency and creditor data.
        /// </summary>
        IDbCommand CreateSelectInvoicesFromTablesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            var query = "SELECT avs.Kundenavn CreditorName, avs.ForetakNr CreditorOrganisationNumber, avs.EMail CreditorEmail, avs.BankKtonr CreditorBankAccountNumber, avs.HovedTlf1 CreditorPhone, avs.P_Adr1 CreditorAddress1, avs.P_Adr2 CreditorAddress2, avs.P_Adr3 CreditorAddress3, cps.Postnr CreditorZipCode, cps.Poststed CreditorCity, cl.LandTxt CreditorCountry, cl.LandKode2 CreditorCountryCode, invoice.*, v.ValutaBetegn CurrencyCode, (vh.Kurs/v.Enhet) CurrencyRate, cv.ValutaBetegn CreditorCurrencyCode, dep.Avdnr DepartmentCode, dep.AvdelingTxt Department, l.LandTxt Country, l.LandKode2 CountryCode, c.ForetakNr OrganisationNumber, c.EmailAdr Email, c.HovedTlf1 Phone";
            if (Settings.CashInvoiceCriteria.IsNotNullOrEmpty())
                query += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice";
			// Remainder is FakturaBelop minus the processed sum when that sum is nonzero, and NULL
			// otherwise: 1000 with 400 processed gives 600. Credit notes are limited to status 4
			// and carry Closed 1, and the due date from SamleFaktura takes precedence when
			// present.
			query += @" FROM (SELECT i.FakturaHodeId SourceEntryId, i.ts DateCreated, i.FakturaNr InvoiceNumber, ISNULL(sf.ForfallsDato, i.ForfallsDato) DueDate, i.FakturertDato InvoiceDate, i.KIDnr KID, i.F_Kundenr CustomerNumber, i.F_Kundenavn Name, i.F_Adr1 Address1, i.F_Adr2 Address2, i.F_Postboks Address3, i.F_Postnr ZipCode, i.F_Poststed City, i.FakturaBelop Amount, (CASE WHEN ISNULL(wtr.SumAmountProcessed,0) <> 0 THEN i.FakturaBelop - wtr.SumAmountProcessed ELSE NULL END) AS Remainder, i.MVABelop VatAmount, i.Avrundet Rounding, i.GrunnlagBelop VatApplicableAmount, i.FaktGebyr InvoiceFee, i.FaktGebyrMVA InvoiceFeeVat, i.Frakt FreightCost, i.FraktMVA FreightCostVat, o.RefPerson Reference, i.Betalt Closed, i.Klientnr ClientNumber, i.AvsAdresseID CreditorId, " + (string.IsNullOrEmpty(Settings.CreditorNumber) ? "i.AvsenderNavn CreditorName, " : null) + @"bbs.BetBetBetegn PaymentMethod, bbs.BetBetTxt PaymentMethodText, i.LevMaate DeliveryMethod, i.OkoAvdelingID DepartmentId, o.BestRef1 Text, i.OrdreNr OrderNumber, i.ValutaHistoryId, i.LandId CountryId, i.FactoringId FROM [" + connection.Database + "].[" + Settings.ObjectOwner + "].FakturaHode i LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].OrdreHode o on i.OrdreHodeID = o.OrdreHodeID LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].BetBet bb on o.BetBetID = bb.BetBetID LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].BetBetSpr bbs on bb.BetBetID = bbs.BetBetID AND bbs.SpraakID = 1 LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].SamleFaktura sf ON sf.F_KundeID = i.F_KundeID AND sf.FakturaNr = i.FakturaNr LEFT OUTER JOIN (SELECT SUM (AmountProcessed) AS SumAmountProcessed, FakturaHodeID FROM Web30BBSTransDetalj " + this._webTransactionStatusCodeFilter + " GROUP BY FakturaHodeID) wtr ON wtr.FakturaHodeID = i.FakturaHodeID UNION ALL SELECT k.KreditHodeId SourceEntryId, k.ts DateCreated, k.KreditNr InvoiceNumber, NULL DueDate, k.KreditertDato InvoiceDate, k.KIDnr KID,k.Kundenr CustomerNumber, k.Kundenavn Name, k.P_Adr1 Address1, k.P_Adr2 Address2, k.Postboks Address3, k.P_Postnr ZipCode, k.P_Poststed City, k.KreditBelop Amount, NULL AS Remainder, k.KreditBelopMVA VatAmount, k.Avrundet Rounding, k.GrunnlagBelop VatApplicableAmount, NULL InvoiceFee, NULL InvoiceFeeVat, NULL FreightCost, NULL FreightCostVat, k.RefPerson Reference, 1 Closed, k.Klientnr ClientNumber, k.AvsAdresseID CreditorId, " + (string.IsNullOrEmpty(Settings.CreditorNumber) ? "k.AvsenderNavn CreditorName, " : null) + @"NULL PaymentMethod, NULL PaymentMethodText, NULL DeliveryMethod, k.OkoAvdelingID DepartmentId,NULL Text, NULL OrderNumber, k.ValutaHistoryID, NULL CountryId, k.FactoringId FROM [" + connection.Database + "].[" + Settings.ObjectOwner + "].KreditHode k WHERE k.KreditStatusID = 4) AS invoice LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[Kunde] c ON c.KundeNr = invoice.CustomerNumber AND c.AvsAdresseID = invoice.CreditorId LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[OkoAvdeling] dep ON dep.OkoAvdelingId = invoice.DepartmentId LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[Land] l ON l.LandId = ISNULL(invoice.CountryId, c.LandID) LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[ValutaHistory] vh ON vh.ValutaHistoryId = invoice.ValutaHistoryId LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[Valuta] v ON v.ValutaId = vh.ValutaId LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[AvsAdresse] avs ON avs.AvsAdresseID = invoice.CreditorId LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].Poststed cps ON cps.PostID = avs.P_PostID LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].Land cl ON cl.LandId = cps.LandID LEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[Valuta] cv ON cv.ValutaId = avs.ValutaId WHERE InvoiceNumber IS NOT NULL ";
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
                query += " AND (" + Settings.SqlFilter + ") ";
            if (range.From.HasValue)
                query += " AND InvoiceNumber >= " + range.From.Value;
            if (range.To.HasValue)
                query += " AND InvoiceNumber <= " + range.To.Value;
            // Every credit note row in this query carries Closed 1, so this filter leaves only
            // open invoices.
            if (exportOpenOnly)
                query += " AND Closed = 0";
            // CreditorNumber is inserted raw, so it can hold a single id or a comma-separated
            // list.
            if (!string.IsNullOrEmpty(Settings.CreditorNumber))
                query += " AND CreditorId IN (" + Settings.CreditorNumber + ")";
            if (Settings.StartDate.HasValue)
                query += $" AND (InvoiceDate IS NULL OR InvoiceDate >= '{Settings.StartDate.Value:yyyyMMdd}')";
            query += " ORDER BY InvoiceNumber";
            return connection.CreateCommand(transaction, query);
        }

        /// <summary>
        /// Builds the line text as Description1 followed by Description2 in parentheses: "Bolt" and
        /// "M8" give "Bolt (M8)"; an empty Description2 leaves only the first part.
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var line = base.GetInvoiceLine(reader);
            // The text from the base reader is replaced, so Description1 sets it even when that
            // column is null.
            line.Text = reader.ReadString("Description1");
            var description = reader.ReadString("Description2");
            if (!string.IsNullOrEmpty(description))
                line.Text += " (" + description + ")";

            // Shipment lines also get one property per configured attribute and one for the goods
            // number.
            if (Settings.GetShipments)
            {
                var attributes = GetShipmentLineAttributeIds();
                foreach (var attrNumber in attributes)
                    line.Properties = line.Properties.AddOrCreate($"Multicase.ShipmentLineAttribute{attrNumber}", reader.ReadString($"Attribute{attrNumber}"));
                line.Properties = line.Properties.AddOrCreate("Multicase.ShipmentGoodsNumber", reader.ReadString("GoodsNumber"));
            }
            return line;
        }

        /// <summary>
        /// For plain invoices, adds freight and invoice-fee lines from the accumulated
        /// MultiCaseInvoice before the base adds the lines.
        /// </summary>
        protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
        {
            // Hvis vi har valgt å få med buntlinjer, ikke legg til
            if (Settings.GetBundleLines)
                return;

            if (Settings.GetShipments == false)
            {
                // Looked up by formatted number; an invoice that GetInvoice never saw throws
                // KeyNotFoundException.
                var mcInvoice = Invoices[invoice.NumberFormatted];
                // A line is added when either the cost or its VAT is nonzero, and Amount is their
                // sum, so freight of 100 with VAT of 25 gives a line of 125 on
                // FreightAccountNumber.
                if (mcInvoice.FreightCost != 0M || mcInvoice.FreightCostVat != 0M)
                    lines.Add(new InvoiceLine { NetAmount = mcInvoice.FreightCost, VatAmount = mcInvoice.FreightCostVat, Amount = mcInvoice.FreightCost + mcInvoice.FreightCostVat, ProductNumber = "FRAKT", Text = "Frakt", SalesAccount = Settings.FreightAccountNumber });
                if (mcInvoice.InvoiceFee != 0M || mcInvoice.InvoiceFeeVat != 0M)
                    lines.Add(new InvoiceLine { NetAmount = mcInvoice.InvoiceFee, VatAmount = mcInvoice.InvoiceFeeVat, Amount = mcInvoice.InvoiceFee + mcInvoice.InvoiceFeeVat, ProductNumber = "FAKTURAGEBYR", Text = "Fakturagebyr", SalesAccount = Settings.InvoiceFeeAccountNumber });
            }

            base.AddLinesToInvoice(lines, invoice);
        }

        /// <summary>
        /// Shipments always fetch their lines; for every other read the base decides.
        /// </summary>
        protected override bool ShouldFetchLinesForVoucher(IVoucher voucher)
        {
            if (Settings.GetShipments)
                return true;
            return base.ShouldFetchLinesForVoucher(voucher);
        }

        /// <summary>
        /// Returns the shipment line query, or null for view and bundle reads, or else a union of
        /// invoice and credit note lines filtered to the given numbers.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (Settings.GetShipments)
                return connection.CreateCommand(transaction, CreateSelectShipmentLinesQuery(connection.Database, invoices.Select(i => i.SourceEntryId.ToInt64())));
            if (string.IsNullOrEmpty(Settings.ViewName) == false)
                return null;
            if (Settings.GetBundleLines)
                return null;
            if (invoices == null)
                throw new ArgumentNullException(nameof(invoices));
            // {0} holds only the schema, and these tables are not prefixed by a database name, so
            // they resolve in the connection's current database.
            var query = string.Format(
                @"SELECT line.*, 
                    p.Varenr ProductNumber, 
                    pd.ProduktDesc1 Description1, 
                    pd.ProduktDesc2 Description2 
                    FROM 
                        (SELECT
                        f.FakturaNr InvoiceNumber, 
                        f.Kundenr CustomerNumber, 
                        fl.ProduktId, 
                        fl.Antall Quantity, 
                        fl.LinjePrisMVA VatAmount, 
                        fl.LinjePris NetAmount,
                        (fl.LinjePrisMVA + fl.LinjePris) Amount,
                        f.AvsAdresseID CreditorId,
                        f.Klientnr ClientNumber 
                        FROM [{0}].[FakturaLinje] fl
                        INNER JOIN [{0}].[FakturaHode] f ON f.FakturaHodeID = fl.FakturaHodeID

                        UNION ALL SELECT 
                        k.KreditNr InvoiceNumber, 
                        k.Kundenr CustomerNumber, 
                        kl.ProduktId, 
                        kl.Antall Quantity, 
                        kl.LinjePrisMVA VatAmount, 
                        kl.LinjePris NetAmount,
                        (kl.LinjePrisMVA + kl.LinjePris) Amount,
                        k.AvsAdresseID CreditorId,
                        k.Klientnr ClientNumber 
                        FROM [{0}].[KreditLinje] kl
                        INNER JOIN [{0}].[KreditHode] k ON k.KreditHodeID = kl.KreditHodeID) AS line

                    LEFT OUTER JOIN [{0}].[Kunde] c ON c.KundeNr = line.CustomerNumber AND c.AvsAdresseID = line.CreditorId
                    LEFT OUTER JOIN [{0}].[Produkt] p ON p.ProduktID = line.ProduktId
                    LEFT OUTER JOIN [{0}].[ProduktDesc] pd ON pd.ProduktID = p.ProduktId AND pd.SpraakID = c.SpraakId
                    WHERE 1 = 1",
                Settings.ObjectOwner);
            if (Settings.LineSqlFilter.IsNotNullOrEmpty())
                query += " AND (" + Settings.LineSqlFilter + ")";
            if (Settings.CreditorNumber.IsNotNullOrEmpty())
                query += " AND CreditorId IN (" + Settings.CreditorNumber + ")";
            // Numbers are quoted with single quotes doubled, so 12'3 becomes '12''3', and the list
            // matches the InvoiceNumber column of both invoices and credit notes.
            query += $" AND InvoiceNumber <> '' AND InvoiceNumber IS NOT NULL AND InvoiceNumber IN ('{string.Join("','", invoices.Select(i => i.NumberFormatted?.Replace("'", "''")).ToArray())}')";
            query += " ORDER BY InvoiceNumber";
            var queryCommand = connection.CreateCommand();
            queryCommand.Transaction = transaction;
            queryCommand.CommandText = query;
            return queryCommand;
        }

        /// <summary>
        /// Lists KasseOppgjor records as payments for the stores whose AvsAdresseID is in
        /// CreditorNumber, each with the text "Kasseoppgjør".
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var query = @"Select 
k.KasseOppgjorID PaymentNumber, 
k.OppgDato PaymentDate,
'Kasseoppgjør' Text
From KasseOppgjor k
INNER JOIN Butikk bu ON bu.ButikkID = k.ButikkID
where bu.AvsAdresseID IN (" + Settings.CreditorNumber + @")";
            // Range bounds apply inclusively to KasseOppgjorID, and StartDate applies to OppgDato
            // in "yyyyMMdd" form.
            if (range.From.HasValue)
                query += $" and k.KasseOppgjorID >= {range.From.Value}";
            if (range.To.HasValue)
                query += $" and k.KasseOppgjorID <= {range.To.Value}";
            if (Settings.StartDate.HasValue)
                query += $" and k.OppgDato >='{Settings.StartDate.Value:yyyyMMdd}'";
            query += " ORDER BY k.KasseOppgjorID";
            command.CommandText = query;
            return command;
        }

        /// <summary>
        /// Bundle reads take their ledger lines from the bundle query; every other read generates
        /// them from payment rows according to _mode.
        /// </summary>
        protected override IEnumerable<LedgerTransaction> GetLedgerTransactions(IDataReader reader, Invoice voucher)
        {
            return Settings.GetBundleLines ? GetBundleLineLedgerTransactions(reader, voucher) : GeneratePaymentLedgerTransactions(reader);
        }

        /// <summary>
        /// Adds KostnadSted, factoring, reference and project properties from the current row to
        /// each transaction the base builds from it, then copies a single BestRef1 to the voucher.
        /// </summary>
        private IEnumerable<LedgerTransaction> GetBundleLineLedgerTransactions(IDataReader reader, Invoice voucher)
        {
            // Materialized so the transactions can be walked twice: once in this loop and once for
            // the BestRef1 lookup after it.
            var ledgerTransactions = base.GetLedgerTransactions(reader, voucher).ToReadOnlyCollection();
            foreach (var l in ledgerTransactions)
            {
                // Existing properties are copied into a new list, and a null set starts empty; the
                // result replaces l.Properties below.
                IList<LedgerTransactionProperty> properties = l.Properties?.ToList() ?? new List<LedgerTransactionProperty>();
                // Covers ten columns, KostnadSted_R3 through KostnadSted_R12, each stored under a
                // "Multicase." prefix when not empty.
                for (var i = 3; i <= 12; i++)
                {
                    var propertyName = $"KostnadSted_R{i}";
                    properties = properties.AddIfNotNullOrEmpty($"Multicase.{propertyName}", reader.ReadString(propertyName));
                }
                // IsFactoring is written as the invariant text of a boolean, so a line without a
                // FactoringId gets "False" rather than no property.
                var factoringSequenceNumber = reader.ReadString("FactoringId");
                properties = properties.AddIfNotNullOrEmpty("Multicase.IsFactoring", (factoringSequenceNumber.IsNotNullOrEmpty()).ToInvariantCultureString());
                properties = properties.AddIfNotNullOrEmpty("Multicase.FactoringId", factoringSequenceNumber);
                var externalReferenceNumber = reader.ReadString("ExternalReferenceNumber");
                properties = properties.AddIfNotNullOrEmpty("Multicase.ExternalReferenceNumber", externalReferenceNumber);
                var transactionReconRef = reader.ReadString("TransactionReconRef");
                properties = properties.AddIfNotNullOrEmpty("Multicase.Web30BBSTransDetalj.TransactionReconRef", transactionReconRef);

                // The project info values pass through IfNotNullOrDefault with "(Ingen)" before
                // they are added.
                properties = properties.AddIfNotNullOrEmpty("Multicase.BestRef1", reader.ReadString("BestRef1"))
                    .AddIfNotNullOrEmpty("Multicase.ProjectInfo1", reader.ReadString("ProjectInfo1").IfNotNullOrDefault("(Ingen)"))
                    .AddIfNotNullOrEmpty("Multicase.ProjectInfo2", reader.ReadString("ProjectInfo2").IfNotNullOrDefault("(Ingen)"))
                    .AddIfNotNullOrEmpty("Multicase.ProjectInfo3", reader.ReadString("ProjectInfo3").IfNotNullOrDefault("(Ingen)"));

                l.Properties = properties.ToArray();

                yield return l;
            }

            // This runs only after the caller has enumerated every transaction, because the method
            // is an iterator; stopping early leaves the voucher's BestRef1 unset.
            var externalOrderNumber = ledgerTransactions.TrySingleNotNullOrWhiteSpace(l => l.Properties.TryGet("Multicase.BestRef1"));
            voucher.Properties = voucher.Properties.AddOrCreateIfNotNullOrEmpty("Multicase.BestRef1", externalOrderNumber);
        }

        /// <summary>
        /// Turns one payment row into a balanced pair of ledger transactions shaped by _mode; any
        /// other mode yields nothing.
        /// </summary>
        private IEnumerable<LedgerTransaction> GeneratePaymentLedgerTransactions(IDataReader reader)
        {
            var amount = (reader.ReadDecimal("Amount") ?? 0);
            // A missing Date falls back to today's date.
            var date = ReadDate(reader, "Date") ?? DateTime.Today;
            var text = reader.ReadString("Text");
            var paymentNumber = reader.ReadString("PaymentNumber");
            var departmentCode = reader.ReadString("DepartmentCode");

            // Kasseoppgjør rows come from the grouped card settlement query: the debit side uses
            // DebitAccountNumber, which the query defaults to 1911, and the credit side uses the
            // fixed account 1910.
            if (_mode == Mode.Kasseoppgjør)
            {
                yield return new LedgerTransaction
                                 {
                                     AccountNumber = reader.ReadString("DebitAccountNumber"),
                                     Date = date,
                                     Debit = amount,
                                     LedgerType = LedgerType.General,
                                     Text = text,
                                     AmountClass = AmountClass.Ordinary,
                                     VoucherType = VoucherType.Payment,
                                     VatClass = VatClass.None,
                                     VoucherNumber = paymentNumber,
                                     DepartmentCode = departmentCode
                                 };
                yield return new LedgerTransaction
                                 {
                                     AccountNumber = "1910",
                                     Date = date,
                                     Credit = amount,
                                     LedgerType = LedgerType.General,
                                     Text = text,
                                     AmountClass = AmountClass.Ordinary,
                                     VatClass = VatClass.None,
                                     VoucherType = VoucherType.Payment,
                                     VoucherNumber = paymentNumber,
                                     DepartmentCode = departmentCode
                                 };
            }
            else if (_mode == Mode.Ordrebetaling)
            {
                // DebtorNumber already falls back in the query from the invoice to the credit note
                // to the order customer.
                var debtorNumber = reader.ReadString("DebtorNumber");
                // MinusBelopIKasse equal to 1 swaps debit and credit in every transaction below.
                var minusBelopIKasse = reader.ReadInt("MinusBelopIKasse") == 1;
                var invoiceNumber = reader.ReadString("InvoiceNumber");
                var creditNoteNumber = reader.ReadString("CreditNoteNumber");
                var accountNumber = reader.ReadString("Konto");
                // When a row names both an invoice and a credit note and Konto holds its default
                // "0", the payment is booked as two opposite debtor lines, one per document, with
                // no general ledger line.
                if (!string.IsNullOrEmpty(invoiceNumber) && !string.IsNullOrEmpty(creditNoteNumber) && accountNumber.IsNullOrDefault("0", StringComparison.Ordinal))
                {
                    // Example: an amount of 500 without MinusBelopIKasse credits the invoice by
                    // 500 and debits the credit note by 500 on the same debtor account.
                    yield return new LedgerTransaction
                    {
                        LedgerType = LedgerType.Debtor,
                        AccountNumber = debtorNumber,
                        AmountClass = AmountClass.Ordinary,
                        Credit = minusBelopIKasse ? 0M : amount,
                        Debit = minusBelopIKasse ? amount : 0M,
                        Date = date,
                        InvoiceNumber = invoiceNumber,
                        Text = text,
                        VoucherType = VoucherType.Payment,
                        VatClass = VatClass.None,
                        VoucherNumber = paymentNumber,
                        DepartmentCode = departmentCode
                    };
                    yield return new LedgerTransaction
                    {
                        LedgerType = LedgerType.Debtor,
                        AccountNumber = debtorNumber,
                        AmountClass = AmountClass.Ordinary,
                        Debit = minusBelopIKasse ? 0M : amount,
                        Credit = minusBelopIKasse ? amount : 0M,
                        Date = date,
                        InvoiceNumber = creditNoteNumber,
                        Text = text,
                        VatClass = VatClass.None,
                        VoucherType = VoucherType.Payment,
                        VoucherNumber = paymentNumber,
                        DepartmentCode = departmentCode
                    };
                }
                else
                {
                    // Otherwise one debtor line and one general line on Konto form the pair: an
                    // amount of 500 credits the debtor and debits Konto by 500, reversed when
                    // MinusBelopIKasse is set.
                    yield return new LedgerTransaction
                    {
                        LedgerType = LedgerType.Debtor,
                        AccountNumber = debtorNumber,
                        AmountClass = AmountClass.Ordinary,
                        Credit = minusBelopIKasse ? 0M : amount,
                        Debit = minusBelopIKasse ? amount : 0M,
                        Date = date,
                        InvoiceNumber = invoiceNumber.GetValueOrDefault(creditNoteNumber),
                        Text = text,
                        VoucherType = VoucherType.Payment,
                        VatClass = VatClass.None,
                        VoucherNumber = paymentNumber,
                        DepartmentCode = departmentCode
                    };
                    yield return new LedgerTransaction
                    {
                        LedgerType = LedgerType.General,
                        AccountNumber = accountNumber,
                        AmountClass = AmountClass.Ordinary,
                        Debit = minusBelopIKasse ? 0M : amount,
                        Credit = minusBelopIKasse ? amount : 0M,
                        Date = date,
                        InvoiceNumber = invoiceNumber ?? creditNoteNumber,
                        Text = text,
                        VoucherType = VoucherType.Payment,
                        VatClass = VatClass.None,
                        VoucherNumber = paymentNumber,
                        DepartmentCode = departmentCode
                    };
                }
            }
        }

        /// <summary>
        /// Sets each payment's Amount from its debtor transactions using GetContraAmount, replacing
        /// whatever the base read put there.
        /// </summary>
        protected override IEnumerable<Invoice> FetchWcfPaymentRange(Range ranges)
        {
            var payments = base.FetchWcfPaymentRange(ranges).ToList();
            foreach (var p in payments)
                p.Amount = p.LedgerTransactions.Where(l => l.LedgerType == LedgerType.Debtor).Sum(l => l.GetContraAmount());
            return payments;
        }

        /// <summary>
        /// Runs the base ledger fetch once in Ordrebetaling mode and, when GetCashSettlements is
        /// set, again in Kasseoppgjør mode; _mode has to be set before each call because the
        /// command builder and the transaction generator both read it.
        /// </summary>
        protected override void FetchLedgerTransactionsForPayments(IDbConnection connection, IDbTransaction transaction, Invoice[] payments)
        {
            _mode = Mode.Ordrebetaling;
            base.FetchLedgerTransactionsForPayments(connection, transaction, payments);
            if (Settings.GetCashSettlements)
            {
                // The second pass appends to the transactions of the first through
                // AddLedgerTransactions, and _mode keeps the last value used.
                _mode = Mode.Kasseoppgjør;
                base.FetchLedgerTransactionsForPayments(connection, transaction, payments);
            }
        }

        /// <summary>
        /// Mode Ukjent, the initial value, reaches the default case and throws, so this method
        /// works only when called from within FetchLedgerTransactionsForPayments.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] bulk)
        {
            switch (_mode)
            {
                case Mode.Kasseoppgjør:
                    return CreateSelectKasseoppgjørCommand(connection, transaction, bulk);
                case Mode.Ordrebetaling:
                    return CreateSelectOrdrebetalingerCommand(connection, transaction, bulk);
                default:
                    throw new InvalidOperationException("Mode " + _mode + " unknown");
            }
        }

        protected override void AddLedgerTransactions(IList<LedgerTransaction> ledgerTransactions, Invoice voucher)
        {
            // The first pass assigns through the base; later passes concatenate, so both kinds of
            // transactions end up on the same payment.
            if (voucher.LedgerTransactions == null || !voucher.LedgerTransactions.Any())
                base.AddLedgerTransactions(ledgerTransactions, voucher);
            else
                voucher.LedgerTransactions = voucher.LedgerTransactions.Concat(ledgerTransactions).ToArray();
        }

        /// <summary>
        /// An accumulator for one formatted number, filled by GetInvoice across all rows with that
        /// number and read by GenerateTotalsForInvoices and AddLinesToInvoice.
        /// </summary>
        protected class MultiCaseInvoice
        {
            public MultiCaseInvoice(string number)
            {
                Number = number;
            }

            public string Number { get; private set; }

            public decimal VatApplicableAmount { get; set; }

            public decimal InvoiceFee { get; set; }

            public decimal InvoiceFeeVat { get; set; }

            public decimal FreightCost { get; set; }


            public decimal FreightCostVat { get; set; }

        }

        #region Kasseoppgjør logikk

        /// <summary>
        /// Sums OrdreBetaling amounts per settlement and card type for the settlements in bulk,
        /// with text built from the settlement number, card type and computer name.
        /// </summary>
        protected IDbCommand CreateSelectKasseoppgjørCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] bulk)
        {
            // An empty CreditorNumber stops here with an exception before any SQL is built.
            if (string.IsNullOrEmpty(Settings.CreditorNumber))
                throw new Exception("CreditorNumber must be specified");
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // A card type without a linked account debits 1911 through ISNULL, and the bulk
            // numbers are joined unquoted.
            var query = @"Select 
b.KasseOppgjorID PaymentNumber,
'Kasseoppgjør ' + CAST(ko.KasseOppgjorNr as nvarchar) + ', ' + kt.KortTypeButikkTxt + ', ' + ko.ComputerName Text,
ko.OppgDato Date,
SUM(b.Belop) Amount,
ISNULL(k.Kontonr, 1911) AS DebitAccountNumber
From OrdreBetaling b
INNER JOIN Butikk bu ON bu.ButikkID = b.ButikkID
Inner Join KortTypeButikk kt on b.IssuerId = kt.IssuerNr
Left Outer Join Konto k ON k.kontoid = kt.kontoid
Inner Join KasseOppgjor ko on ko.KasseOppgjorID = b.KasseOppgjorID
WHERE
bu.AvsAdresseID IN (" + Settings.CreditorNumber + @") AND b.KasseOppgjorID IN (" + string.Join(",", bulk.Select(p => p.Number)) + ")";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                query += " AND (" + Settings.SqlFilter + ")";

            query += @" 
GROUP BY b.KasseOppgjorID, 
b.IssuerId,
ko.OppgDato,
ko.ComputerName,
kt.KortTypeButikkTxt,
ko.KasseOppgjorNr, 
k.Kontonr";

            command.CommandText = query;
            return command;
        }

        #endregion

        #region Ordrebetalinger logikk

        /// <summary>
        /// Lists individual OrdreBetaling rows for the settlements in bulk, with debtor, invoice
        /// and credit note numbers, the account of the payment type and the department.
        /// </summary>
        protected IDbCommand CreateSelectOrdrebetalingerCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] bulk)
        {
            if (bulk == null)
                throw new ArgumentNullException(nameof(bulk));
            if (string.IsNullOrEmpty(Settings.CreditorNumber))
                throw new Exception("CreditorNumber must be specified");
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // Konto defaults to 0 when the payment type has no account, and
            // GeneratePaymentLedgerTransactions uses that to recognise rows settling an invoice
            // against a credit note.
            var query = @"SELECT 
b.KasseOppgjorID PaymentNumber,
b.OrdreBetalingId, 
bb.BetButikkTxt + ISNULL(' (' + kt.KortTypeButikkTxt + ')', '') + (CASE WHEN b.BankManuell = 1 THEN ' - Manuelt' ELSE '' END) Text,
b.ts Date,
ISNULL(ISNULL(fh.F_Kundenr, kh.Kundenr),ok.Kundenr) DebtorNumber,
fh.FakturaNr AS InvoiceNumber, 
kh.KreditNr AS CreditNoteNumber, 
MinusBelopIKasse,
b.Belop Amount, 
ISNULL(k1.KontoNr, 0) Konto,
dep.Avdnr DepartmentCode, 
dep.AvdelingTxt Department 
From OrdreBetaling b
INNER JOIN Butikk bu ON bu.ButikkId = b.ButikkId
Left Outer Join FakturaHode fh on fh.FakturaHodeId = b.FakturaHodeId
Left Outer Join KreditHode kh on kh.KreditHodeId = b.KreditHodeId
Left Outer Join OrdreHode oh ON oh.OrdreHodeId = b.OrdreHodeId
Left Outer Join Kunde ok ON ok.KundeId = oh.F_KundeId
Left Outer Join KortTypeButikk kt on b.IssuerId = kt.IssuerNr
Left Outer Join BetButikk bb on bb.BetButikkId = b.BetButikkId
Left Outer Join Konto k1 on k1.KontoId = bb.KontoID
Left Outer Join [OkoAvdeling] dep ON dep.OkoAvdelingId = oh.OkoAvdelingID
where b.KasseOppgjorID IN (" + string.Join(",", bulk.Select(p => p.Number)) + @") 
and bu.AvsAdresseId IN (" + Settings.CreditorNumber + ")";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                query += " AND (" + Settings.SqlFilter + ")";

            command.CommandText = query;
            return command;
        }

        #endregion

        #region Export til Multicase Importjobb

        /// <summary>
        /// Builds the exec that sets the import-running flag, passing 1 or 0, then CreditorNumber
        /// (or NULL when IsNumber rejects it), then ImportServiceId.
        /// </summary>
        public static string UpdateImportRunningQuery([NotNull] MultiCaseSettings settings, bool importRunning)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (settings.ImportServiceId == null)
                throw new Exception("ImportServiceId must have a value. ServiceIDs can be found in the view 'vOkoService'.");
            return $"exec Oko_UpdateImportRunning {(importRunning ? 1 : 0)}, {(settings.CreditorNumber.IsNumber() ? settings.CreditorNumber : "NULL")}, {settings.ImportServiceId.Value}";
        }

        /// <summary>
        /// Appended after each debtor balance insert, with the number written unquoted.
        /// </summary>
        public static string UpdateExportStatusForDebtor(int debtorNumber)
        {
            return $"exec Oko_UpdateExportKunde {debtorNumber}";
        }

        #endregion


        /// <summary>
        /// Keyed by formatted invoice number; cleared in ReadInvoices and filled in GetInvoice.
        /// </summary>
        protected readonly Dictionary<string, MultiCaseInvoice> Invoices;
        /// <summary>
        /// Null until ConfigureWebTransactionFilter succeeds, and inserted as-is before the GROUP
        /// BY in the table invoice query.
        /// </summary>
        private string _webTransactionStatusCodeFilter;
        /// <summary>
        /// Maps CreditorId to name for each creditor seen while no CreditorNumber is configured; it
        /// is never cleared, so entries accumulate across reads on one instance.
        /// </summary>
        readonly Dictionary<int, string> _creditors = new Dictionary<int, string>();
        /// <summary>
        /// Set after the first Configure call.
        /// </summary>
        bool _isConfigured;

        /// <summary>
        /// Read by CreateSelectPaymentLedgerTransactionsCommand and
        /// GeneratePaymentLedgerTransactions; it starts as Ukjent.
        /// </summary>
        Mode _mode;

        enum Mode
        {
            /// <summary>
            /// As the first member, Ukjent is the default value of _mode.
            /// </summary>
            Ukjent,
            Kasseoppgjør,
            Ordrebetaling
        }
    }
}
