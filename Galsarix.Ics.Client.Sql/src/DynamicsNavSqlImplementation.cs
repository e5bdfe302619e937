/*
 * Reads invoices, credit notes, payments and invoice lines from a Dynamics NAV SQL database by
 * supplying the base SQL implementation with commands built by a query builder. The builder is
 * resolved lazily on the first WCF invoice or payment fetch. For invoices, the KID configuration
 * is then read whenever the current thread has no KID setup yet. Outside transaction mode,
 * invoices and credit notes are fetched in two passes, and invoice lines likewise. A thread-static
 * flag tells the query builder and the row reader which kind each pass is handling. Each row read
 * then gets its sign, voucher type, KID, printed PDF and reminder-term properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Galsarix.Ics;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;

namespace Galsarix.Ics.Client.Sql
{
    public class DynamicsNavSqlImplementation : SqlImplementationBase<DynamicsNavSqlSettings>
    {
        /// <summary>
        /// Set by FetchInvoices before each base fetch and read by GetInvoice, GetPrintedDocument
        /// and CreateSelectInvoicesCommand. It is thread-static, so the mode is per thread and
        /// shared by every instance on that thread.
        /// </summary>
        [ThreadStatic]
        private static bool _creditNoteMode;

        /// <summary>
        /// Chosen by FetchInvoiceLinesForInvoices for each of its two passes and handed to
        /// BuildInvoiceLineSql.
        /// </summary>
        [ThreadStatic]
        private static bool _linesCreditNoteMode;

        /// <summary>
        /// KID scheme number read from the database. It stays null until a configuration query
        /// returns a row, and GenerateKid treats null the same as 3.
        /// </summary>
        [ThreadStatic]
        private static int? _kidSetup;

        /// <summary>
        /// Number of customer-number positions used when building a KID; filled together with
        /// _kidSetup.
        /// </summary>
        [ThreadStatic]
        private static int? _kidCustomerLength;

        /// <summary>
        /// Number of invoice-number positions used when building a KID; filled together with
        /// _kidSetup.
        /// </summary>
        [ThreadStatic]
        private static int? _kidInvoiceLength;

        /// <summary>
        /// Created on first use by the WCF fetch methods, because Configure needs a live connection
        /// and transaction.
        /// </summary>
        private IDynamicsNavSqlQueryBuilder _queryBuilder;
        /// <summary>
        /// True only when StartDate is set and falls within the last 90 days. Then range fetches
        /// run one unbounded query and filter in memory.
        /// </summary>
        private readonly bool _disableRanges;


        public DynamicsNavSqlImplementation(DynamicsNavSqlSettings settings)
            : base(settings)
        {
            // Example: a StartDate 30 days ago gives true, while one 120 days ago, or no
            // StartDate, gives false.
            _disableRanges = Settings.StartDate.HasValue && Settings.StartDate.Value > DateTime.Now.AddDays(-90);
        }

        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            // Open-only exports still pass the ranges to SQL; only full exports take the single
            // empty Range plus in-memory InRange filter.
            if (_disableRanges && !exportOpenOnly)
            {
                return
                    base.FetchInvoiceRanges(new List<Range> { new Range() }, false).Where(
                        i => ranges.Any(r => r.InRange(i)));
            }
            return base.FetchInvoiceRanges(ranges, exportOpenOnly);
        }

        public override IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            if (_disableRanges)
            {
                // Unlike invoices, payments switch to in-memory filtering whenever ranges are
                // disabled.
                return base.FetchPaymentRanges(new List<Range> { new Range() }).Where(i => ranges.Any(r => r.InRange(i)));
            }
            return base.FetchPaymentRanges(ranges);
        }

        protected override IReadOnlyCollection<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection,
            IDbTransaction transaction)
        {
            if (_queryBuilder == null)
            {
                _queryBuilder = GetQueryBuilder(connection, transaction);
            }
            // Must follow the builder resolution above, since ReadKidConfiguration throws without
            // a query builder.
            if (_kidSetup == null)
            {
                ReadKidConfiguration(connection, transaction);
            }
            return base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
        }

        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            var invoiceList = new List<IVoucher>();
            if (Settings.UseTransactions)
            {
                // In transaction mode one query returns both kinds, and the results pass through
                // Deduplicator. For open-only exports, rows whose amount is exactly zero are
                // dropped.
                var invoices = new Deduplicator(base.FetchInvoices(range, exportOpenOnly));
                if (exportOpenOnly)
                {
                    invoiceList.AddRange(invoices.Where(i => i.Amount != decimal.Zero));
                }
                else
                {
                    invoiceList.AddRange(invoices);
                }
            }
            else
            {
                // The flag is set before each base call because both the SQL text and the per-row
                // handling in GetInvoice depend on it.
                if (Settings.GetInvoices)
                {
                    _creditNoteMode = false;
                    invoiceList.AddRange(base.FetchInvoices(range, exportOpenOnly));
                }
                if (Settings.GetCreditNotes)
                {
                    _creditNoteMode = true;
                    invoiceList.AddRange(base.FetchInvoices(range, exportOpenOnly));
                }
            }
            // The merged list is sorted by Number, so credit notes end up interleaved with
            // invoices rather than appended after them.
            return invoiceList.OrderBy(i => i.Number);
        }

        protected override IEnumerable<Invoice> FetchWcfPaymentRange(Range range, IDbConnection connection,
            IDbTransaction transaction)
        {
            if (_queryBuilder == null)
            {
                _queryBuilder = GetQueryBuilder(connection, transaction);
            }
            return base.FetchWcfPaymentRange(range, connection, transaction);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            if (Settings.UseTransactions)
            {
                // A DocumentType of 1 marks a credit note; any other value keeps the voucher type
                // set by the base reader.
                var documentType = reader.ReadInt("DocumentType");
                if (documentType == 1) //Credit note
                {
                    invoice.VoucherType = VoucherType.Credit;
                }
            }
            else
            {
                if (_creditNoteMode)
                {
                    // Negating the absolute value forces a negative sign whatever the stored sign:
                    // 250 and -250 both become -250, and the same applies to net and VAT amounts
                    // when present.
                    invoice.Amount = -(Math.Abs(invoice.Amount));
                    if (invoice.NetAmount.HasValue)
                        invoice.NetAmount = -(Math.Abs(invoice.NetAmount.Value));
                    if (invoice.VatAmount.HasValue)
                        invoice.VatAmount = -(Math.Abs(invoice.VatAmount.Value));
                    invoice.VoucherType = VoucherType.CreditNote;
                }
                else
                {
                    invoice.VoucherType = VoucherType.Invoice;
                }
            }
            // Only plain invoices get a KID; credit notes and transaction-mode credits are left
            // without one.
            if (invoice.VoucherType == VoucherType.Invoice)
            {
                invoice.Kid = GetKid(reader);
            }
            if (Settings.GetPrintedDocuments && invoice.VoucherType.IsInvoice())
            {
                invoice.PrintedInvoice = GetPrintedDocument(reader, invoice);
            }
            return invoice;
        }

        private static Attachment GetPrintedDocument(IDataRecord reader, INumberedFormatted invoice)
        {
            // The folder comes from a column of the current row, so it can differ per row. A null
            // or empty path yields no attachment.
            var printedFolder = ReadString(reader, "PrintedDocumentsPath");
            if (string.IsNullOrEmpty(printedFolder))
            {
                return null;
            }
            // Example: with _creditNoteMode set and NumberFormatted "10023", the file looked up is
            // Kreditnota10023.pdf in that folder.
            var filename = (_creditNoteMode ? "Kreditnota" : "Faktura") + invoice.NumberFormatted + ".pdf";
            var fullPath = Path.Combine(printedFolder, filename);
            // A missing file gives null rather than an error, so the invoice is still returned
            // without a printed copy.
            if (File.Exists(fullPath))
            {
                return new Attachment {ContentType = "application/pdf", Name = filename, File = File.ReadAllBytes(fullPath)};
            }
            return null;
        }

        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice,
            List<InvoiceProperty> properties,
            Range range)
        {
            // Each reminder-term column is copied into the invoice properties only when it is
            // non-empty, under a fixed DynamicsNav.ReminderTerms key.
            var reminderTermsCode = ReadString(reader, "ReminderTermsCode");
            if (!string.IsNullOrEmpty(reminderTermsCode))
            {
                properties.Add("DynamicsNav.ReminderTerms.Code", reminderTermsCode);
            }

            var reminderTermsDescription = ReadString(reader, "ReminderTermsDescription");
            if (!string.IsNullOrEmpty(reminderTermsDescription))
            {
                properties.Add("DynamicsNav.ReminderTerms.Description", reminderTermsDescription);
            }

            var reminderTermsMaxNumberOfReminders = ReadString(reader, "ReminderTermsMaxNumberOfReminders");
            if (!string.IsNullOrEmpty(reminderTermsMaxNumberOfReminders))
            {
                properties.Add("DynamicsNav.ReminderTerms.MaxNumberOfReminders", reminderTermsMaxNumberOfReminders);
            }
        }

        public string GetKid(IDataReader reader)
        {
            var customerNumber = ReadString(reader, "CustomerNumber");
            var invoiceNumber = ReadString(reader, "InvoiceNumber");
            // A KID is built only when both lengths have been read and they are not both zero.
            // Before configuration, or with lengths 0 and 0, the result is null.
            if (_kidCustomerLength.HasValue && _kidInvoiceLength.HasValue && (_kidCustomerLength.Value+_kidInvoiceLength.Value != 0))
            {
                return GenerateKid(customerNumber, _kidCustomerLength.Value, invoiceNumber, _kidInvoiceLength.Value, _kidSetup);
            }
            return null;
        }

        /// <summary>
        /// The setup number picks the KID layout. Null and 3 use customer then invoice number, 1
        /// uses the invoice number only, and 2 uses invoice then customer. Setup 0 gives no KID, 4
        /// uses a template, and 5 or any other value throws.
        /// </summary>
        private static string GenerateKid(string customerNumber, int customerLength, string invoiceNumber, int invoiceLength, int? setup)
        {
            if (setup == null || setup.Value == 3)
            {
                // A non-numeric customer number gives no KID instead of a malformed one; setup 2
                // applies the same check.
                if (!customerNumber.IsNumber())
                {
                    return null;
                }
                return Kid.GenerateStandardKid(customerNumber, customerLength, invoiceNumber, invoiceLength);
            } 
            if (setup.Value == 0) 
            {
                return null;
            }
            if (setup.Value == 1)
            {
                return Kid.GenerateStandardKid(invoiceNumber, invoiceLength, null, 0);
            }
            if (setup.Value == 2)
            {
                if(!customerNumber.IsNumber())
                {
                    return null;
                }
                return Kid.GenerateStandardKid(invoiceNumber, invoiceLength, customerNumber, customerLength);
            }
            if (setup.Value == 4)
            {
                // The template is built from the invoice length alone, so an invoiceLength of 7
                // gives "1{I:7}{M10}", with the invoice number passed as the value.
                return Kid.GenerateStandardKid("1{I:" + invoiceLength + "}{M10}", null, invoiceNumber, null);
            }
            if (setup.Value == 5)
            {
                throw new NotImplementedException("KID setup 5 (bilagsnr+bilagstype) is not implemented");
            }
            throw new NotImplementedException("KID setup " + setup.Value + " unknown");
        }

        protected virtual void ReadKidConfiguration(IDbConnection connection, IDbTransaction transaction)
        {
            if (_queryBuilder == null)
            {
                throw new InvalidOperationException("QueryBuilder must be resolved before using this");
            }

            try
            {
                // Candidate queries are tried in order, and a failing one is swallowed so the next
                // is tried. The first that returns a row sets all three values and stops. If none
                // returns a row, the values stay null and the next WCF invoice fetch on this
                // thread tries again.
                foreach (var query in _queryBuilder.BuildKidConfigurationSqlQueries(connection.Database))
                {
                    try
                    {
                        var selectCommand = CreateSelectKidConfigurationCommand(connection, transaction, query);
                        using (var reader = CreateReader(selectCommand))
                        {
                            if (reader.Read())
                            {
                                _kidCustomerLength = ReadInt(reader, "KidCustomerLength");
                                _kidInvoiceLength = ReadInt(reader, "KidInvoiceLength");
                                _kidSetup = ReadInt(reader, "KidSetup");
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // We expect many of these statements to fail, as the wrong query for this database type might potentially not be executable, at least success with one is enough
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-query handler are wrapped here, such as building
                // the candidate list.
                throw new Exception("Failed to configure connection", ex);
            }
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction,
            bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");
            if (_queryBuilder == null)
            {
                throw new InvalidOperationException("Query builder has not been initialized");
            }
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            if (Settings.UseTransactions)
            {
                // Transaction mode uses one query for both kinds, while the other mode passes the
                // current credit-note flag so the builder targets invoices or credit notes.
                command.CommandText = _queryBuilder.BuildTransactionsSql(exportOpenOnly, range, connection.Database);
            }
            else
            {
                command.CommandText = _queryBuilder.BuildInvoiceSql(exportOpenOnly, range, connection.Database, _creditNoteMode);
            }
            return command;
        }

        protected virtual IDbCommand CreateSelectKidConfigurationCommand(IDbConnection connection, IDbTransaction transaction, string query)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = query;
            return command;
        }

        private IDynamicsNavSqlQueryBuilder GetQueryBuilder(IDbConnection connection, IDbTransaction transaction)
        {
            // The first extender that implements IResolveTheQueryBuilder supplies the builder;
            // otherwise the English builder is made from Settings. Configure is called in both
            // cases.
            var resolver = Extenders.OfType<IResolveTheQueryBuilder>().FirstOrDefault();
            IDynamicsNavSqlQueryBuilder queryBuilder = resolver != null ? resolver.ResolveBuilder() : new DynamicsNavEnglishSqlQueryBuilder(Settings);
            queryBuilder.Configure(connection, transaction);
            return queryBuilder;
        }

        protected override bool RequiresFirstAndLastWithSameDigits
        {
            // False exactly when _disableRanges is set, the same condition under which range
            // fetches use one unbounded query and in-memory filtering.
            get { return !_disableRanges; }
        }

        protected override void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction,
            IReadOnlyCollection<Invoice> invoices)
        {
            // Credit notes are fetched with the flag on, then invoices with it off. Vouchers of
            // any other type, such as transaction-mode credits, get no lines from this method.
            _linesCreditNoteMode = true;
            base.FetchInvoiceLinesForInvoices(connection, transaction, invoices.Where(i => i.VoucherType == VoucherType.CreditNote).ToArray());
            _linesCreditNoteMode = false;
            base.FetchInvoiceLinesForInvoices(connection, transaction, invoices.Where(i => i.VoucherType == VoucherType.Invoice).ToArray());
            // After loading, every invoice whose line total has the opposite sign to its header
            // has all its line amounts negated.
            foreach (var invoice in invoices.Where(InvertInvoiceLineAmounts))
            {
                foreach (var line in invoice.Lines)
                {
                    if (line.Amount != null) line.Amount = -(line.Amount);
                    if (line.NetAmount != null) line.NetAmount = -(line.NetAmount);
                    if (line.VatAmount != null) line.VatAmount = -(line.VatAmount.Value);
                }
            }
        }

        /// <summary>
        /// Returns true only when the header amount and the line total have strictly opposite
        /// signs. For example, a header of -250 with lines summing to 250 gives true, and any zero
        /// on either side gives false.
        /// </summary>
        protected bool InvertInvoiceLineAmounts(Invoice invoice)
        {
            if (invoice?.Lines == null)
            {
                return false;
            }
            var invoiceSum = invoice.Amount;
            // Lines with a null amount count as zero in the total.
            var lineSum = invoice.Lines.Sum(l => l.Amount.GetValueOrDefault());
            return (invoiceSum > 0 && lineSum < 0) || (invoiceSum < 0 && lineSum > 0);
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection,
            IDbTransaction transaction, Invoice[] invoices)
        {
            // Returns no command when lines are not wanted, and also when the builder produces
            // empty SQL for this batch.
            if (!Settings.GetInvoiceLines)
            {
                return null;
            }
            // Lines are selected by the formatted invoice numbers of the batch, together with the
            // current lines credit-note flag.
            var sql = _queryBuilder.BuildInvoiceLineSql(connection.Database, invoices.Select(i => i.NumberFormatted), _linesCreditNoteMode);
            if (sql.IsNullOrEmpty())
            {
                return null;
            }
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction,
            Range range)
        {
            if (_queryBuilder == null)
            {
                throw new InvalidOperationException("QueryBuilder has not been initialized");
            }
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = _queryBuilder.BuildPaymentsSql(range, connection.Database);
            return command;
        }

        /// <summary>
        /// Lets an extender supply its own query builder in place of the default English one.
        /// </summary>
        public interface IResolveTheQueryBuilder
        {
            IDynamicsNavSqlQueryBuilder ResolveBuilder();
        }
    }
}
