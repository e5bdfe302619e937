/*
 * Adapts the SQL import base to a MySQL database, building query text from the tables faktjournal,
 * kunde, stathode, statlinje and reskontroposter, with settings fragments spliced in as they
 * stand. Invoices come from faktjournal for full exports, or from reskontroposter when exporting
 * open items or when UseTransactions is set. Each row read passes through GetInvoice or
 * GetPayment, which default the currency, may swap in the Amount2 column and reclassify the
 * voucher by the configured type lists. For open-only exports without ContraEntryTypes,
 * FetchInvoices creates _invoicesByContraEntryNumber before the base reads rows, GetInvoice fills
 * it, and the grouped vouchers are then matched to compute remainders before the dictionary is
 * cleared again.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.ServiceContracts;
    using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
    using Galsarix.Ics.Client.Files;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.Library.Translation;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using MySql.Data.MySqlClient;

    /// <summary>
    /// The type lists are parsed once at construction, so later changes to the settings' type
    /// strings are not seen by GetVoucherType.
    /// </summary>
    public class ZiriusImplementation : SqlImplementationBase<ZiriusSettings>
    {
        /// <summary>
        /// Non-null only while the open-only FetchInvoices path runs; keys are
        /// "ContraEntryNumber_DebtorNumber", so postings are grouped per contra entry and per
        /// debtor, e.g. contra entry 123 for debtor 10001 gives "123_10001".
        /// </summary>
        private Dictionary<string, List<Invoice>> _invoicesByContraEntryNumber;

        /// <summary>
        /// These three lists decide, in GetVoucherType, how a positive VoucherTypeCode is
        /// classified.
        /// </summary>
        private readonly int[] _invoiceTransactionTypes;
        private readonly int[] _paymentTransactionTypes;
        private readonly int[] _interestNoteTransactionTypes;

        public ZiriusImplementation(ZiriusSettings settings)
            : base(settings)
        {
            this._invoiceTransactionTypes = ParseVoucherTypes(this.Settings.InvoiceTransactionTypes);
            this._paymentTransactionTypes = ParseVoucherTypes(this.Settings.PaymentTransactionTypes);
            this._interestNoteTransactionTypes = ParseVoucherTypes(this.Settings.InterestNoteTransactionTypes);
        }
        public override IDbConnection CreateDatabaseConnection()
        {
            return new MySqlConnection(this.Settings.ConnectionString);
        }

        /// <summary>
        /// Amount2 is selected only by the reskontroposter queries, so FixAmount runs only for rows
        /// that carry it.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // FixCurrency runs first because FixAmount compares the invoice currency with NOK.
            FixCurrency(invoice);

            decimal? amount2 = reader.ReadDecimal("Amount2");
            if (amount2.HasValue)
            {
                FixAmount(invoice, reader, amount2.Value);
            }

            if (this._invoicesByContraEntryNumber != null)
            {
                List<Invoice> list;
                // A row without ContraEntryNumber gets a fresh Guid, so that invoice forms a group
                // of its own and is never matched against others.
                var contraEntryNumber = reader.ReadString("ContraEntryNumber").GetValueOrDefault(() => Guid.NewGuid().ToString()) + "_" + invoice.Debtor.Number;
                if (!this._invoicesByContraEntryNumber.TryGetValue(contraEntryNumber, out list))
                {
                    list = new List<Invoice>();
                    this._invoicesByContraEntryNumber.Add(contraEntryNumber, list);
                }
                list.Add(invoice);
            }
            return invoice;
        }

        /// <summary>
        /// OtherReference1 and OtherReference2 are selected only by the faktjournal query, from
        /// stathode.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            base.OnInvoiceRead(reader, invoice, properties, range);
            properties.AddIfNotNullOrWhiteSpace("Zirius.OtherReference1", reader.ReadString("OtherReference1"));
            properties.AddIfNotNullOrWhiteSpace("Zirius.OtherReference2", reader.ReadString("OtherReference2"));
        }

        /// <summary>
        /// Returns null when Settings.GetInvoiceLines is false; otherwise one query covers the
        /// whole batch, keyed by NumberFormatted.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (!this.Settings.GetInvoiceLines)
            {
                return null;
            }

            return connection.CreateCommand(transaction, GenerateGetInvoiceLinesQuery(invoices.Select(i => i.NumberFormatted)));
        }

        public static string GenerateGetInvoiceLinesQuery(IEnumerable<string> invoiceNumbers)
        {
            // Backslashes are doubled because MySQL treats them as escapes in string literals, and
            // quotes are doubled to stay inside the literal; e.g. 10'1 becomes '10''1' in the IN
            // list.
            var escapedInvoiceNumbers = invoiceNumbers.Select(n => n?.Replace("\\", "\\\\").Replace("'", "''"));
            // Line money columns are divided by h.VFAKTOR, and rows are ordered by invoice number
            // then line number, so each invoice's lines arrive together and in order; an empty
            // number list yields IN ('').
            return @"
SELECT
	f.FAKTURANR InvoiceNumber,
    l.VARENAVN Text,
    l.MVAPROSENT VatPercentage,
    (l.ENHETSPRIS/h.VFAKTOR) NetUnitPrice,
    l.RABATTPROSENT DiscountPercentage,
    (l.BELOP/h.VFAKTOR) NetAmount,
    (l.BELOPINKMVA/h.VFAKTOR) Amount,
    (l.BELOPMVA/h.VFAKTOR) VatAmount,
    l.AVDELINGID DepartmentCode,
    l.PROSJEKTID ProjectCode,
    l.ANTALLBESTILT Quantity,
    l.VAREID ProductNumber,
    l.ENHET UnitCode
FROM faktjournal f
INNER JOIN kunde k ON f.KUNDEID = k.KUNDEID
LEFT JOIN stathode h ON h.FAKTURANR = f.FAKTURANR
LEFT JOIN statlinje l ON l.JOURNALNR = f.JOURNALNR AND l.STATHODEID = h.STATHODEID
WHERE f.FAKTURANR >= 1
    AND l.STATLINJENR >= 0
    AND f.FAKTURANR IN ('" + string.Join("','", escapedInvoiceNumbers) + @"')
ORDER BY f.FAKTURANR, l.STATLINJENR";
        }

        /// <summary>
        /// The query argument is ignored; SHOW DATABASES is always sent.
        /// </summary>
        protected override IDbCommand CreateSelectDatabasesCommand(IDbConnection connection, IDbTransaction transaction, string query)
        {
            return base.CreateSelectDatabasesCommand(connection, transaction, "SHOW DATABASES");
        }

        /// <summary>
        /// Null or empty becomes NOK, a three-letter code is kept, and any other length (e.g.
        /// "NORK") is cleared to null.
        /// </summary>
        private static void FixCurrency(Invoice voucher)
        {
            if (string.IsNullOrEmpty(voucher.Currency))
            {
                voucher.Currency = "NOK";
            }
            else if (voucher.Currency.Length != 3)
            {
                voucher.Currency = null;
            }
        }

        /// <summary>
        /// Amount is replaced by amount2 when amount2 is exactly its negation (e.g. Amount 100,
        /// amount2 -100) or when the currency is NOK; the voucher type is then recomputed from the
        /// same row.
        /// </summary>
        private void FixAmount(Invoice invoice, IDataReader reader, decimal amount2)
        {
            if (amount2 == -invoice.Amount || invoice.Currency.IsNullOrDefault("NOK", StringComparison.InvariantCultureIgnoreCase))
            {
                invoice.Amount = amount2;
                invoice.VoucherType = GetVoucherType(reader, invoice);
            }
        }

        protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            Invoice invoice = base.GetPayment(reader, debtor);
            FixCurrency(invoice);
            // The payments query selects -t.BELOP as Amount2, so negating it again passes
            // FixAmount the raw t.BELOP; a missing Amount2 passes 0.
            FixAmount(invoice, reader, -reader.ReadDecimal("Amount2").GetValueOrDefault());
            return invoice;
        }

        /// <summary>
        /// Only a positive VoucherTypeCode is classified here; zero or below falls through to the
        /// base.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            int transactionType = reader.ReadInt("VoucherTypeCode");
            if (transactionType > 0)
            {
                string bookedInvoiceNumber = null;
                string synchronizationReference = null;
                // If the text starts with "Renter/purregebyr", IsIcsBookedVoucher is never called,
                // so this default InterestNote and the null references stay in place.
                VoucherType bookedVoucherType = VoucherType.InterestNote;
                if ((invoice.Text ?? "").StartsWith("Renter/purregebyr")
                    || LocalizationUtilities.IsIcsBookedVoucher(invoice.Text, out bookedInvoiceNumber, out synchronizationReference, out bookedVoucherType)
                    || _interestNoteTransactionTypes.Contains(transactionType))
                {
                    // The voucher's invoice number and synchronization reference are overwritten
                    // only when both were recognised in the text.
                    if (bookedInvoiceNumber != null && synchronizationReference != null)
                    {
                        invoice.SynchronizationReference = synchronizationReference;
                        invoice.InvoiceNumber = bookedInvoiceNumber;
                    }
                    // A code in the interest-note list wins over whatever type was recognised in
                    // the text.
                    if (_interestNoteTransactionTypes.Contains(transactionType))
                    {
                        return VoucherType.InterestNote;
                    }
                    return bookedVoucherType;
                }
                else if (_invoiceTransactionTypes.Contains(transactionType))
                {
                    return base.GetVoucherType(reader, invoice);
                }
                else if (_paymentTransactionTypes.Contains(transactionType))
                {
                    return VoucherType.Payment;
                }
                else
                {
                    // A positive code found in none of the three lists stops the import with an
                    // exception naming the code, voucher number and text.
                    throw new Exception("Unknown voucher type " + transactionType + " for voucher " + invoice.NumberFormatted + " " + invoice.Text);
                }
            }
            return base.GetVoucherType(reader, invoice);
        }

        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            // Printed documents are attached only to full exports with PrintedDocumentPathFormat
            // set.
            if (exportOpenOnly || string.IsNullOrEmpty(this.Settings.PrintedDocumentPathFormat))
            {
                return base.FetchInvoiceRanges(ranges, exportOpenOnly);
            }
            return FileInvoiceReader.GetPrintedDocuments(base.FetchInvoiceRanges(ranges, false), this.Settings.PrintedDocumentPathFormat);
        }

        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            // This path computes remainders in code only when ContraEntryTypes is empty; otherwise
            // the SQL supplies r.SALDO as Remainder.
            if (exportOpenOnly && string.IsNullOrEmpty(this.Settings.ContraEntryTypes))
            {
                // The dictionary must exist before the base reads rows, since GetInvoice fills it;
                // the ToList below forces every row to be read before matching starts.
                this._invoicesByContraEntryNumber = new Dictionary<string, List<Invoice>>();
                var invoices = base.FetchInvoices(range, true).Select(i =>
                {
                    var v = i.AsWcfVoucher(true, true);
                    // Each remainder starts at the full amount, and matching overwrites it through
                    // the callback.
                    v.Remainder = v.Amount;
                    return v;
                }).ToList();

                // Groups are the dictionary's lists, i.e. invoices sharing a contra entry and
                // debtor; the predicate accepts every voucher.
                CustomerLedgerMatchingUtility.MatchVouchersWithinMatchingGroup(invoices, this._invoicesByContraEntryNumber.Values, (voucher, remainder) => voucher.Remainder = remainder, voucher => true);
                // Cleared so later GetInvoice calls outside this path stop collecting.
                this._invoicesByContraEntryNumber = null;
                // Only vouchers left with a nonzero remainder are returned.
                return invoices.Where(l => l.GetRemainder() != 0);
            }
            if (this.Settings.UseTransactions)
            {
                // Transaction-based rows of a full export are wrapped in a Deduplicator.
                return new Deduplicator(base.FetchInvoices(range, exportOpenOnly));
            }
            return base.FetchInvoices(range, exportOpenOnly);
        }

        /// <summary>
        /// Runs lazily per invoice; when lines are fetched on a full export, the gap between the
        /// invoice amount and the sum of its line amounts decides whether totals are filled in.
        /// </summary>
        protected override IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
        {
            var invoices = base.FetchWcfInvoices(range, exportOpenOnly);
            foreach (var invoice in invoices)
            {
                if (this.Settings.GetInvoiceLines && !exportOpenOnly)
                {
                    // Example: amount 1000.40 with lines summing to 1000 gives diff 0.40; an
                    // invoice without lines gets diff equal to its own amount.
                    var diff = invoice.Amount - (invoice.Lines?.Sum(l => l.Amount) ?? 0);
                    if (Math.Abs(diff) <= 1)
                    {
                        // Rounding, NetAmount and VatAmount are set only where still null, and
                        // only when the gap is at most 1 either way.
                        invoice.Rounding = invoice.Rounding ?? diff;
                        invoice.NetAmount = invoice.NetAmount ?? RoundTotal(invoice.Lines?.Sum(l => l.NetAmount) ?? 0);
                        invoice.VatAmount = invoice.VatAmount ?? RoundTotal(invoice.Lines?.Sum(l => l.VatAmount) ?? 0);
                    }
                    // A project code is taken from the lines only when the invoice has none.
                    invoice.ProjectCode = invoice.ProjectCode ?? invoice.Lines?.Select(l => l.ProjectCode).TrySingleDistinct();
                }
                yield return invoice;
            }
        }
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            return CreateSelectInvoicesQuery(this.Settings, connection, transaction, exportOpenOnly, range);
        }
        /// <summary>
        /// Full exports read faktjournal joined with kunde and stathode; open-only exports or
        /// UseTransactions switch to the reskontroposter query.
        /// </summary>
        public static IDbCommand CreateSelectInvoicesQuery(
            ZiriusSettings settings,
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            if (exportOpenOnly || settings.UseTransactions)
            {
                return CreateSelectInvoicesFromTransactionsCommand(settings, connection, transaction, exportOpenOnly, range);
            }
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            // A transaction may be null on this path, in which case the database name comes from
            // the connection itself.
            var transactionConnection = transaction != null ? transaction.Connection : null;
            string text =
                @"select ";
            // Each configured criterion is spliced in as raw SQL and turned into a 1/0 flag
            // column.
            if (!String.IsNullOrEmpty(settings.NoDebtorMonitoringCriteria))
                text += "CASE WHEN (" + settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            if (!String.IsNullOrEmpty(settings.NoInvoiceMonitoringCriteria))
                text += "CASE WHEN (" + settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            if (!String.IsNullOrEmpty(settings.CashInvoiceCriteria))
                text += "CASE WHEN (" + settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";

            text += @"f.KUNDEID CustomerNumber, f.FAKTURANR InvoiceNumber, f.NAVN Name, f.ADRESSE1 Address1, f.ADRESSE2 Address2, f.ADRESSE2 Address3, f.POSTNRID ZipCode, f.POSTSTED City, f.VALUTAID CurrencyCode, k.TELEFON Phone, k.ORGNR OrganisationNumber, k.MOBIL CellPhone, k.EMAIL Email, k.LANDID CountryCode, f.FAKTURADATO InvoiceDate, f.FORFALLSDATO DueDate, f.VALUTABELOP Amount, f.SELGERID SalesPerson, f.KIDREFERANSE KID, f.KONTANTFAKTURA CashInvoice, h.ORDRENR OrderNumber, h.KUNDENSREF Reference, h.VAARESREF OurReference, h.ANNENREF1 OtherReference1, h.ANNENREF2 OtherReference2 ";
            text += " from faktjournal f inner join kunde k on f.KUNDEID = k.KUNDEID LEFT JOIN stathode h ON h.FAKTURANR = f.FAKTURANR ";

            // The always-true condition lets every optional filter below begin with "and".
            text += " where 1=1";

            if (!String.IsNullOrEmpty(settings.SqlFilter))
            {
                text += " and (" + settings.SqlFilter + ") ";
            }

            // Range bounds apply to the invoice number FAKTURANR.
            if (range.From.HasValue)
            {
                text += string.Format(" and f.FAKTURANR >= {0}", range.From.Value);
            }

            if (range.To.HasValue)
            {
                text += string.Format(" and f.FAKTURANR <= {0}", range.To.Value);
            }
            if (settings.StartDate != null)
            {
                // The invariant culture keeps "/" as the separator, since in a custom format it
                // would otherwise become the current culture's date separator.
                text += " and f.FAKTURADATO >= '" + settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'";
            }
            text += " order by f.FAKTURANR";
            // The text is passed through string.Format with the database name as {0} and
            // ObjectOwner as {1}, so any literal brace in a spliced setting must be doubled.
            cmd.CommandText = string.Format(text, transactionConnection?.Database ?? connection.Database, settings.ObjectOwner);
            return cmd;
        }

        /// <summary>
        /// Reads invoices from reskontroposter joined with kunde; for open-only exports, a grouped
        /// subquery adds each contra entry's balance.
        /// </summary>
        public static IDbCommand CreateSelectInvoicesFromTransactionsCommand(
            ZiriusSettings settings,
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            string text = "SELECT ";
            if (!string.IsNullOrEmpty(settings.NoDebtorMonitoringCriteria))
            {
                text += "CASE WHEN (" + settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }
            if (!string.IsNullOrEmpty(settings.NoInvoiceMonitoringCriteria))
            {
                text += "CASE WHEN (" + settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }
            if (!string.IsNullOrEmpty(settings.CashInvoiceCriteria))
            {
                text += "CASE WHEN (" + settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            }
            // Remainder is selected only for open-only exports with ContraEntryTypes; Amount is
            // VALUTABELOP and Amount2 is BELOP.
            text += "t.RESKONTRONR CustomerNumber, t.BILAGSNR VoucherNumber, t.REFERANSENR InvoiceNumber, t.MOTPOSTNR ContraEntryNumber, t.Tekst Text, t.ART VoucherTypeCode, k.NAVN Name, k.ADRESSE1 Address1, k.ADRESSE2 Address2, k.ADRESSE2 Address3, k.POSTNRID ZipCode, k.POSTSTED City, k.TELEFON Phone, k.ORGNR OrganisationNumber, k.MOBIL CellPhone, k.EMAIL Email, k.LANDID CountryCode, t.FORINGSDATO InvoiceDate, t.FORFALLSDATO DueDate, " + (exportOpenOnly && !String.IsNullOrEmpty(settings.ContraEntryTypes) ? @"r.SALDO Remainder, " : "") + @"t.VALUTABELOP Amount, t.BELOP Amount2, t.VALUTAKODE CurrencyCode, t.KID KID from reskontroposter t inner join kunde k on t.RESKONTRONR = k.KUNDEID ";
            if (exportOpenOnly)
            {
                // BELOP is summed per MOTPOSTNR and RESKONTRONR, optionally limited to
                // ContraEntryTypes and ContraEntriesSqlFilter, and left-joined on both columns.
                text += @" left join (select MOTPOSTNR, RESKONTRONR, SUM(BELOP) SALDO from reskontroposter where 1 = 1";
                if (!string.IsNullOrEmpty(settings.ContraEntryTypes))
                {
                    text += @" and art in (" + settings.ContraEntryTypes + ")";
                }
                if (!string.IsNullOrEmpty(settings.ContraEntriesSqlFilter))
                {
                    text += @" and (" + settings.ContraEntriesSqlFilter + ")";
                }
                text += @" group by MOTPOSTNR, RESKONTRONR) r on r.MOTPOSTNR = t.MOTPOSTNR AND r.RESKONTRONR = t.RESKONTRONR";
            }
            text += " where 1=1";
            // An open-only export restricts the types only when ContraEntryTypes is set. Types
            // fall back to 1 and 2.
            if (!exportOpenOnly || !String.IsNullOrEmpty(settings.ContraEntryTypes))
            {
                text += " AND t.ART in (" + settings.TransactionTypes.GetValueOrDefault("1,2") + ")";
            }
            if (exportOpenOnly)
            {
                // Rows without a matching group have a NULL balance, and NULL <> 0 is not true in
                // SQL, so they are dropped along with settled groups.
                text += " and r.SALDO <> 0";
            }

            if (!String.IsNullOrEmpty(settings.SqlFilter))
            {
                text += " and (" + settings.SqlFilter + ") ";
            }

            if (range.From.HasValue)
            {
                // Range bounds apply to REFERANSENR here, not to the voucher number.
                text += " and t.REFERANSENR >= " + range.From.Value.ToString();
            }

            if (range.To.HasValue)
            {
                text += " and t.REFERANSENR <= " + range.To.Value.ToString();
            }
            if (settings.StartDate != null)
            {
                text += string.Format(" and t.FORINGSDATO >= '{0}'", settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }
            text += " order by t.REFERANSENR";
            // The row limit applies only to full exports, so open-only results are never cut
            // short.
            if (!exportOpenOnly)
            {
                if (settings.MaximumRows != null)
                {
                    text += " limit " + settings.MaximumRows.Value.ToString();
                }
            }
            // Unlike the faktjournal query, the database name always comes from the connection
            // passed in.
            cmd.CommandText = string.Format(text, connection.Database, settings.ObjectOwner);
            return cmd;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            return CreateSelectPaymentsQuery(this.Settings, connection, transaction, range);
        }

        /// <summary>
        /// The transaction must be non-null here, because its Connection supplies the database
        /// name.
        /// </summary>
        public static IDbCommand CreateSelectPaymentsQuery(
            ZiriusSettings settings,
            IDbConnection connection,
            IDbTransaction transaction,
            Range range)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            var transactionConnection = transaction.Connection;
            // Both amounts are negated, and GetPayment negates Amount2 back before FixAmount.
            string text = @"select t.RESKONTRONR CustomerNumber, t.BILAGSNR PaymentNumber, t.REFERANSENR InvoiceNumber, t.Tekst Text, t.ART VoucherTypeCode, k.NAVN Name, k.ADRESSE1 Address1, k.ADRESSE2 Address2, k.ADRESSE2 Address3, k.POSTNRID ZipCode, k.POSTSTED City, k.TELEFON Phone, k.ORGNR OrganisationNumber, k.MOBIL CellPhone, k.EMAIL Email, k.LANDID CountryCode, t.FORINGSDATO PaymentDate, -t.VALUTABELOP Amount, -t.BELOP Amount2, t.VALUTAKODE CurrencyCode, t.KID KID from reskontroposter t inner join kunde k on t.RESKONTRONR = k.KUNDEID ";

            text += " where t.REFERANSENR > 0";

            // PaymentTransactionTypes is spliced in raw; the same setting is parsed into
            // _paymentTransactionTypes.
            text += " AND t.ART in (" + settings.PaymentTransactionTypes + ")";

            if (!String.IsNullOrEmpty(settings.SqlFilter))
            {
                text += " and (" + settings.SqlFilter + ") ";
            }

            // Range bounds apply to BILAGSNR, while rows are ordered by REFERANSENR.
            if (range.From.HasValue)
            {
                text += " and t.BILAGSNR >= " + range.From.Value.ToString();
            }

            if (range.To.HasValue)
            {
                text += " and t.BILAGSNR <= " + range.To.Value.ToString();
            }
            if (settings.StartDate != null)
            {
                text += string.Format(" and t.FORINGSDATO >= '{0}'", settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }
            text += " order by t.REFERANSENR";
            // Unlike the invoice query from reskontroposter, the limit here applies whenever
            // MaximumRows is set.
            if (settings.MaximumRows != null)
            {
                text += " limit " + settings.MaximumRows.Value.ToString();
            }
            cmd.CommandText = string.Format(text, transactionConnection.Database, settings.ObjectOwner);
            return cmd;
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // An empty query returns null without calling the base.
            if (string.IsNullOrEmpty(databaseQuery))
            {
                return null;
            }
            return base.FetchDatabases(connection, databaseQuery);
        }
    }

}
