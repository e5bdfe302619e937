/*
 * Reads invoices, credit notes and cash-settlement payments from a SQL database for export, by
 * overriding hooks of SqlImplementationBase and building SQL text from the settings. Invoice
 * headers come either from a configured view or from a UNION of the FakturaHode and KreditHode
 * tables. As rows are read, GetInvoice adds fee, freight and VAT-base amounts into the Invoices
 * dictionary, and GenerateTotalsForInvoices and AddLinesToInvoice later look them up by formatted
 * number, so a batch must be read before its totals and lines are built. Payment ledger
 * transactions are fetched in two passes, and the shared _mode field tells the command factory and
 * the row mapper which pass is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql {
    public class MultiCaseImplementation : SqlImplementationBase<Galsarix.Ics.ServiceContracts.MultiCaseSettings> {
        /// <summary>
        /// Per-number accumulators keyed by NumberFormatted. ReadInvoices clears this at the start
        /// of every call, so it only holds the current batch. The indexer lookups in
        /// GenerateTotalsForInvoices and AddLinesToInvoice throw KeyNotFoundException for any
        /// invoice that was not read in that batch.
        /// </summary>
        protected readonly Dictionary<string, MultiCaseInvoice> Invoices;
        /// <summary>
        /// Starts as Ukjent, the first enum member, until FetchLedgerTransactionsForPayments sets
        /// it. In Ukjent, CreateSelectPaymentLedgerTransactionsCommand throws and
        /// GetLedgerTransactions yields nothing.
        /// </summary>
        private Mode _mode;

        /// <summary>
        /// Maps creditor id to creditor name. GetInvoice fills it only when no CreditorNumber is
        /// configured, and a repeated id overwrites its name. Nothing in this class clears it, so
        /// ids build up across fetches on the same instance.
        /// </summary>
        private readonly Dictionary<int, string> _creditors = new Dictionary<int, string>();

        public MultiCaseImplementation(Galsarix.Ics.ServiceContracts.MultiCaseSettings settings)
            : base(settings) {
            Invoices = new Dictionary<string, MultiCaseInvoice>();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, for
        /// example O'Neil becomes O''Neil. A null input returns null, which the string
        /// concatenations below turn into an empty literal ''.
        /// </summary>
        private static string EscapeSqlString(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the base fetch first, then checks _creditors as GetInvoice has filled it by that
        /// point. Printed documents are attached only for full exports that have a path format set.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly) {
            IEnumerable<IVoucher> invoiceRanges = base.FetchInvoiceRanges(ranges, exportOpenOnly);

            if (_creditors.Count > 1) {
                // The message lists each collected creditor as "id name" on its own line, so the
                // user can pick one for CreditorNumber.
                throw new Exception("More than one creditor was detected. Specify CreditorNumber for one of them. " + Environment.NewLine + string.Join(Environment.NewLine, _creditors.Select(c => c.Key + " " + c.Value)));
            }

            if (exportOpenOnly || string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat))
                return invoiceRanges;

            return FileInvoiceReader.GetPrintedDocuments(invoiceRanges, Settings.PrintedDocumentPathFormat);
        }

        protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly) {
            // Clearing here ties the accumulators to this batch, because GetInvoice adds into
            // existing entries instead of replacing them.
            Invoices.Clear();
            // Rows are grouped by formatted number and calendar date, and each group becomes one
            // voucher. ToList runs the whole pipeline before returning, so the per-row work is
            // finished when the caller gets the list.
            return base.ReadInvoices(command, range, exportOpenOnly)
                .GroupBy(i => new {i.NumberFormatted, i.Date.Date})
                .Select(g => {
                    // All fields not summed below come from the group's first row.
                    var invoice = g.First().AsWcfVoucher(includeTotals: true, skipRounding: true); ;
                    // Merges repeated rows. For example, two rows for number 100 on the same day
                    // with Amount 200 and 50 give one voucher with Amount 250, and the latest due
                    // date is kept.
                    if (g.Count() > 1) {
                        invoice.Amount = g.Sum(i => i.Amount);
                        invoice.NetAmount = g.Sum(i => i.NetAmount);
                        invoice.VatAmount = g.Sum(i => i.VatAmount);
                        invoice.Rounding = g.Sum(i => i.Rounding);
                        invoice.DateDue = g.Max(i => i.DateDue);
                    }
                    return invoice;
                })
				.ToList();
        }

        /// <summary>
        /// Derives the net amount from the header, where a missing VAT or rounding counts as 0. For
        /// example, Amount 1250, VAT 250 and Rounding 0.40 give NetAmount 999.60.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range) {
            Invoice invoice = base.GetInvoice(reader, debtor, range);

            invoice.NetAmount = invoice.Amount - invoice.VatAmount.GetValueOrDefault() - invoice.Rounding.GetValueOrDefault();

            // Null columns read as 0, so a row without fee or freight adds nothing to the
            // accumulator.
            decimal vatApplicableAmount = ReadDecimal(reader, "VatApplicableAmount").GetValueOrDefault();
            decimal invoiceFee = ReadDecimal(reader, "InvoiceFee").GetValueOrDefault();
            decimal invoiceFeeVat = ReadDecimal(reader, "InvoiceFeeVat").GetValueOrDefault();
            decimal freightCost = ReadDecimal(reader, "FreightCost").GetValueOrDefault();
            decimal freightCostVat = ReadDecimal(reader, "FreightCostVat").GetValueOrDefault();

            MultiCaseInvoice currentInvoice;
            // Every row with the same formatted number adds into one shared accumulator. This is
            // why ReadInvoices clears the dictionary before each batch.
            if (Invoices.ContainsKey(invoice.NumberFormatted)) {
                currentInvoice = Invoices[invoice.NumberFormatted];
            } else {
                currentInvoice = new MultiCaseInvoice(invoice.NumberFormatted);
                Invoices[invoice.NumberFormatted] = currentInvoice;
            }
            currentInvoice.VatApplicableAmount += vatApplicableAmount;
            currentInvoice.InvoiceFee += invoiceFee;
            currentInvoice.InvoiceFeeVat += invoiceFeeVat;
            currentInvoice.FreightCost += freightCost;
            currentInvoice.FreightCostVat += freightCostVat;

            // CreditorName is read only when no creditor is configured. This matches the tables
            // query, which selects that column only in the same case.
            if (Settings.CreditorNumber.IsNullOrEmpty())
                _creditors[ReadInt(reader, "CreditorId")] = ReadString(reader, "CreditorName");
            return invoice;
        }

        /// <summary>
        /// Builds totals for invoices the base left without any. There are two lines: a VAT-bearing
        /// line, whose net is the accumulated VAT base and whose VAT is the invoice VAT, and a
        /// VAT-free line for the remaining net. For example, net 999.60, VAT base 800 and VAT 200
        /// give lines (800, 200) and (199.60, 0).
        /// </summary>
        protected override void GenerateTotalsForInvoices(ICollection<Invoice> invoices) {
            base.GenerateTotalsForInvoices(invoices);

            foreach (Invoice invoice in invoices.Where(i => i.Totals == null)) {
                MultiCaseInvoice currentInvoice = Invoices[invoice.NumberFormatted];

                var totals = new List<TotalLine> {
                    new TotalLine {
                        NetAmount = RoundTotal(currentInvoice.VatApplicableAmount),
                        VatAmount = RoundTotal(invoice.VatAmount)
                    },
                    new TotalLine {
                        VatAmount = 0,
                        NetAmount = RoundTotal(invoice.NetAmount - currentInvoice.VatApplicableAmount)
                    }
                };

                // Totals are set only when GetRounding returns a value. Otherwise the invoice
                // keeps Totals null.
                decimal? rounding = GetRounding(invoice, totals);
                if (rounding != null) {
                    totals.Add(new TotalLine { Rounding = rounding });
                    // Adds a rounding line, then drops any line with no amounts. A zero VAT-free
                    // line therefore disappears.
                    invoice.Totals = totals.Where(t => t.HasAmounts()).ToArray();
                }
            }
        }

        /// <summary>
        /// Accepts the calculated rounding only when its absolute value is under 50. For example,
        /// 0.40 is returned, while 75 or -50 give null, and GenerateTotalsForInvoices then sets no
        /// totals.
        /// </summary>
        protected override decimal? GetRounding(Invoice invoice, IEnumerable<TotalLine> totals) {
            decimal rounding = GetCalculatedRounding(invoice, totals);

            if (Math.Abs(rounding) < 50)
                return rounding;

            return null;
        }

        protected override bool UseRoundingFromInvoice {
            get { return false; }
        }

        protected override bool VatRoundingPerLine {
            get { return true; }
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range) {
            // A configured ViewName switches header reading from the built-in table join to that
            // view.
            if (string.IsNullOrEmpty(Settings.ViewName)) {
                return CreateSelectInvoicesFromTablesCommand(connection, transaction, exportOpenOnly, range);
            }

            return CreateSelectInvoicesFromViewCommand(connection, transaction, exportOpenOnly, range);
        }

        /// <summary>
        /// Writes {0} and {1} as placeholders for the database and ObjectOwner, and fills them with
        /// a single String.Format at the end. Because of that, the settings concatenated before
        /// that call must not contain unpaired braces, which String.Format would treat as format
        /// items or reject with FormatException.
        /// </summary>
        private IDbCommand CreateSelectInvoicesFromViewCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range) {
            if (range == null) {
                throw new ArgumentNullException("range");
            }

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            string commandText =
                "SELECT i.InvoiceNumber, i.DueDate, i.InvoiceDate, i.KID, i.CustomerNumber, i.Name, i.Address1, i.Address2, i.Address3, i.ZipCode, i.City, i.Amount, i.VatAmount, i.Rounding, i.NetAmount VatApplicableAmount, i.Text, i.Reference, i.Closed, i.ClientNumber, i.AvsAdresseID CreditorId, i.AvsenderNavn CreditorName ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria)) {
                // CashInvoice is 1 when the configured SQL expression holds for the row, otherwise
                // 0.
                commandText += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice ";
            }

            // ViewName is placed inside brackets under the database and owner placeholders.
            commandText += "FROM [{0}].[{1}].[" + Settings.ViewName + "] i WHERE InvoiceNumber IS NOT NULL ";

            if (!string.IsNullOrEmpty(Settings.SqlFilter)) {
                commandText += " AND (" + Settings.SqlFilter + ") ";
            }

            // Range bounds are inlined as numbers and are inclusive at both ends.
            if (range.From.HasValue) {
                commandText += " AND InvoiceNumber >= " + range.From.Value;
            }
            if (range.To.HasValue) {
                commandText += " AND InvoiceNumber <= " + range.To.Value;
            }
            if (exportOpenOnly) {
                commandText += " AND Closed = 0";
            }
            if (!string.IsNullOrEmpty(Settings.ClientNumber)) {
                commandText += " AND ClientNumber = '" + EscapeSqlString(Settings.ClientNumber) + "'";
            }
            if (!string.IsNullOrEmpty(Settings.CreditorNumber)) {
                // Filters on the view's own AvsAdresseID column, because the CreditorId alias from
                // the SELECT list cannot be used in WHERE.
                commandText += " AND AvsAdresseID = '" + EscapeSqlString(Settings.CreditorNumber) + "'";
            }
            if (Settings.StartDate.HasValue) {
                // The invariant culture keeps the literal yyyy/MM/dd form, with slashes, whatever
                // the machine culture is.
                commandText += String.Format(" AND InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }
            commandText += " ORDER BY InvoiceNumber";
            // {0} becomes the connection's current database and {1} becomes ObjectOwner.
            commandText = String.Format(commandText, command.Connection.Database, Settings.ObjectOwner);
            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Builds a derived table named invoice that unions FakturaHode rows and KreditHode rows
        /// under common column names. The outer WHERE can then filter on aliases such as CreditorId
        /// and ClientNumber, and the Kunde and OkoAvdeling joins can use them too.
        /// </summary>
        private IDbCommand CreateSelectInvoicesFromTablesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range) {
            if (range == null) {
                throw new ArgumentNullException("range");
            }

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            string commandText =
                "SELECT invoice.*, dep.Avdnr DepartmentCode, dep.AvdelingTxt Department, c.ForetakNr OrganisationNumber, c.EmailAdr Email, c.HovedTlf1 Phone";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria)) {
                commandText += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice";
            }
            // FakturaHode rows get payment method texts through OrdreHode, BetBet and BetBetSpr
            // with SpraakID 1. KreditHode rows have a null due date, null fees and freight, and
            // Closed fixed at 1. CreditorName appears in both halves only when no CreditorNumber
            // is set, which keeps the union's column lists the same.
            commandText +=
                " FROM " +
                "(SELECT " +
                "i.ts DateCreated, " +
                "i.FakturertDato DateInvoiced, " +
                "i.FakturaNr InvoiceNumber, " +
                "i.ForfallsDato DueDate, " +
                "i.FakturertDato InvoiceDate, " +
                "i.KIDnr KID, " +
                "i.F_Kundenr CustomerNumber, " +
                "i.F_Kundenavn Name, " +
                "i.F_Adr1 Address1, " +
                "i.F_Adr2 Address2, " +
                "i.F_Postboks Address3, " +
                "i.F_Postnr ZipCode, " +
                "i.F_Poststed City, " +
                "i.FakturaBelop Amount, " +
                "i.MVABelop VatAmount, " +
                "i.Avrundet Rounding, " +
                "i.GrunnlagBelop VatApplicableAmount, " +
                "i.FaktGebyr InvoiceFee, " +
                "i.FaktGebyrMVA InvoiceFeeVat, " +
                "i.Frakt FreightCost, " +
                "i.FraktMVA FreightCostVat, " +
                "NULL Reference, " +
                "i.Betalt Closed, " +
                "i.Klientnr ClientNumber, " +
                "i.AvsAdresseID CreditorId, " +
                (Settings.CreditorNumber.IsNullOrEmpty() ? "i.AvsenderNavn CreditorName, " : "")+
                "bbs.BetBetBetegn PaymentMethod, " +
                "bbs.BetBetTxt PaymentMethodText, " +
                "i.LevMaate DeliveryMethod, " +
                "i.OkoAvdelingID DepartmentId " +
                "FROM [{0}].[{1}].FakturaHode i " +
                "LEFT OUTER JOIN [{0}].[{1}].OrdreHode o on i.OrdreHodeID = o.OrdreHodeID " +
                "LEFT OUTER JOIN [{0}].[{1}].BetBet bb on o.BetBetID = bb.BetBetID " +
                "LEFT OUTER JOIN [{0}].[{1}].BetBetSpr bbs on bb.BetBetID = bbs.BetBetID AND bbs.SpraakID = 1 " +
                "UNION ALL " +
                "SELECT " +
                "k.ts DateCreated, " +
                "k.KreditertDato DateInvoiced, " +
                "k.KreditNr InvoiceNumber, " +
                "NULL DueDate, " +
                "k.KreditertDato InvoiceDate, " +
                "k.KIDnr KID," +
                "k.Kundenr CustomerNumber, " +
                "k.Kundenavn Name, " +
                "k.P_Adr1 Address1, " +
                "k.P_Adr2 Address2, " +
                "k.Postboks Address3, " +
                "k.P_Postnr ZipCode, " +
                "k.P_Poststed City, " +
                "k.KreditBelop Amount, " +
                "k.KreditBelopMVA VatAmount, " +
                "k.Avrundet Rounding, " +
                "k.GrunnlagBelop VatApplicableAmount, " +
                "NULL InvoiceFee, " +
                "NULL InvoiceFeeVat, " +
                "NULL FreightCost, " +
                "NULL FreightCostVat, " +
                "k.RefPerson Reference, " +
                "1 Closed, " +
                "k.Klientnr ClientNumber, " +
                "k.AvsAdresseID CreditorId, " +
                (Settings.CreditorNumber.IsNullOrEmpty() ? "k.AvsenderNavn CreditorName, " : "") +
                "NULL PaymentMethod, " +
                "NULL PaymentMethodText, " +
                "NULL DeliveryMethod, " +
                "k.OkoAvdelingID DepartmentId " +
                "FROM [{0}].[{1}].KreditHode k) AS invoice " +
                "LEFT OUTER JOIN [{0}].[{1}].[Kunde] c ON c.KundeNr = invoice.CustomerNumber AND c.AvsAdresseID = invoice.CreditorId " +
                "LEFT OUTER JOIN [{0}].[{1}].[OkoAvdeling] dep ON dep.OkoAvdelingId = invoice.DepartmentId WHERE InvoiceNumber IS NOT NULL ";

            // SqlFilter applies to the outer query, so it must use the derived column names, not
            // the raw table columns.
            if (!string.IsNullOrEmpty(Settings.SqlFilter)) {
                commandText += " AND (" + Settings.SqlFilter + ") ";
            }


            if (range.From.HasValue) {
                commandText += " AND InvoiceNumber >= " + range.From.Value;
            }
            if (range.To.HasValue) {
                commandText += " AND InvoiceNumber <= " + range.To.Value;
            }
            if (exportOpenOnly) {
                // KreditHode rows always carry Closed 1, so an open-only export contains only
                // FakturaHode rows.
                commandText += " AND Closed = 0";
            }
            if (!string.IsNullOrEmpty(Settings.ClientNumber)) {
                commandText += " AND ClientNumber = '" + EscapeSqlString(Settings.ClientNumber) + "'";
            }
            if (!string.IsNullOrEmpty(Settings.CreditorNumber)) {
                commandText += " AND CreditorId = '" + EscapeSqlString(Settings.CreditorNumber) + "'";
            }
            if (Settings.StartDate.HasValue) {
                commandText += String.Format(" AND InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }
            commandText += " ORDER BY InvoiceNumber";
            // Formats the whole text last, so the placeholders repeated in every join are filled
            // in one pass.
            commandText = String.Format(commandText, command.Connection.Database, Settings.ObjectOwner);

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Replaces the base text with Description1, plus Description2 in parentheses when present.
        /// For example, "Widget" and "Blue" give "Widget (Blue)", and a null Description1 with
        /// "Blue" gives " (Blue)".
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader) {
            InvoiceLine line = base.GetInvoiceLine(reader);

            line.Text = ReadString(reader, "Description1");
            string description2 = ReadString(reader, "Description2");

            if (!string.IsNullOrEmpty(description2)) {
                line.Text = line.Text + " (" + description2 + ")";
            }
            return line;
        }

        /// <summary>
        /// Adds synthetic lines for freight and the invoice fee from the amounts accumulated in
        /// GetInvoice, then hands the list to the base. Each line is added only when its net or VAT
        /// is nonzero, and its Amount is net plus VAT. For example, freight 100 with VAT 25 gives a
        /// line of 125.
        /// </summary>
        protected override void AddLinesToInvoice(IList<InvoiceLine> lines, Invoice invoice) {
            MultiCaseInvoice currentInvoice = Invoices[invoice.NumberFormatted];
            if (currentInvoice.FreightCost != decimal.Zero ||
                currentInvoice.FreightCostVat != decimal.Zero)
                lines.Add(new InvoiceLine {
                    NetAmount = currentInvoice.FreightCost,
                    VatAmount = currentInvoice.FreightCostVat,
                    Amount = currentInvoice.FreightCost + currentInvoice.FreightCostVat,
                    ProductNumber = "FRAKT",
                    Text = "Frakt",
					SalesAccount = Settings.FreightAccountNumber
                });

            if (currentInvoice.InvoiceFee != decimal.Zero ||
                currentInvoice.InvoiceFeeVat != decimal.Zero) 
                lines.Add(new InvoiceLine {
                    NetAmount = currentInvoice.InvoiceFee,
                    VatAmount = currentInvoice.InvoiceFeeVat,
                    Amount = currentInvoice.InvoiceFee + currentInvoice.InvoiceFeeVat,
                    ProductNumber = "FAKTURAGEBYR",
                    Text = "Fakturagebyr",
					SalesAccount = Settings.InvoiceFeeAccountNumber
                });
            base.AddLinesToInvoice(lines, invoice);
        }

        /// <summary>
        /// Returns null in view mode, before the null check, so a null array passes there.
        /// Otherwise it unions FakturaLinje and KreditLinje rows with their header numbers,
        /// computes Amount as line price plus line VAT, and takes product descriptions in the
        /// customer's language.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices) {
            if (!String.IsNullOrEmpty(Settings.ViewName)) {
                return null;
            }

            if (invoices == null) {
                throw new ArgumentNullException("invoices");
            }

            // Only the {0} owner placeholder is used here. Unlike the header queries, the table
            // names are not prefixed with a database name.
            string commandText = string.Format(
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
                    WHERE 1 = 1", Settings.ObjectOwner);
            if (!String.IsNullOrEmpty(Settings.ClientNumber)) {
                commandText += " AND ClientNumber = '" + EscapeSqlString(Settings.ClientNumber) + "'";
            }
            if (!String.IsNullOrEmpty(Settings.CreditorNumber)) {
                commandText += " AND CreditorId = '" + EscapeSqlString(Settings.CreditorNumber) + "'";
            }
            // The IN list holds the escaped formatted numbers. An empty array gives IN (''), which
            // the <> '' condition rejects, so no lines come back.
            commandText += String.Format(" AND InvoiceNumber <> '' AND InvoiceNumber IS NOT NULL AND InvoiceNumber IN ('{0}')",
                string.Join("','", invoices.Select(i => EscapeSqlString(i.NumberFormatted)).ToArray()));
            commandText += " ORDER BY InvoiceNumber";

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Selects cash settlements (KasseOppgjor) for shops whose Butikk row belongs to the
        /// configured creditor. It uses inclusive id bounds from the range and an optional
        /// SqlFilter that refers to the k and bu aliases.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range) {
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            string commandText =
@"Select 
k.KasseOppgjorID PaymentNumber, 
k.OppgDato PaymentDate,
'Kasseoppgjør' Text
From KasseOppgjor k
INNER JOIN Butikk bu ON bu.ButikkID = k.ButikkID
where bu.AvsAdresseID = '" + EscapeSqlString(Settings.CreditorNumber) + "'";

            if (range.From != null) {
                commandText += string.Format(" and k.KasseOppgjorID >= {0}", range.From.Value);
            }
            if (range.To != null) {
                commandText += string.Format(" and k.KasseOppgjorID <= {0}", range.To.Value);
            }
            if (!String.IsNullOrEmpty(Settings.SqlFilter)) {
                commandText += " and (" + Settings.SqlFilter + ")";
            }

            commandText += " ORDER BY k.KasseOppgjorID";

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Maps one row to ledger transactions according to _mode. In Kasseoppgjør mode it yields a
        /// balanced pair: a debit to the row's DebitAccountNumber and a credit to the fixed account
        /// "1910". In Ordrebetaling mode it yields customer-side and account-side lines. In Ukjent
        /// mode it yields nothing. A missing date falls back to today.
        /// </summary>
        protected override IEnumerable<LedgerTransaction> GetLedgerTransactions(IDataReader reader, Invoice voucher) {
            decimal amount = ReadDecimal(reader, "Amount").GetValueOrDefault();
            DateTime date = ReadDate(reader, "Date").GetValueOrDefault(DateTime.Today);
            string text = ReadString(reader, "Text");
            string paymentNumber = ReadString(reader,"PaymentNumber");
            if (_mode == Mode.Kasseoppgjør) {
                yield return new LedgerTransaction() {
                    AccountNumber = ReadString(reader, "DebitAccountNumber"),
                    Date = date,
                    Debit = amount,
                    LedgerType = LedgerType.FinancialDebit,
                    Text = text,
                    AmountClass = AmountClass.Control,
					VoucherType = VoucherType.VoucherPayment,
                    VatClass = VatClass.NoVat,
                    VoucherNumber = paymentNumber
                };
                yield return new LedgerTransaction() {
                    AccountNumber = "1910",
                    Date = date,
                    Credit = amount,
                    LedgerType = LedgerType.FinancialDebit,
                    Text = text,
                    AmountClass = AmountClass.Control,
                    VatClass = VatClass.NoVat,
                    VoucherType = VoucherType.VoucherPayment,
                    VoucherNumber = paymentNumber
                };
                yield break;
            }
            // MinusBelopIKasse equal to 1 flips the sides, so the customer is debited instead of
            // credited. For example, with amount 500, flag 0 and invoice 100, the customer is
            // credited 500 on invoice 100 and Konto is debited 500.
            if (_mode == Mode.Ordrebetaling) {
                string accountNumber = ReadString(reader, "DebtorNumber");
                bool debit = (ReadInt(reader, "MinusBelopIKasse") == 1);
                string invoice = ReadString(reader, "InvoiceNumber");
                string creditNote = ReadString(reader, "CreditNoteNumber");
                string konto = ReadString(reader, "Konto");

                // When a payment references both an invoice and a credit note, it yields two
                // opposite customer lines, one per document, and no account line. The query
                // reports Konto 0 when the payment type has no account, and the check throws for
                // any Konto that IsNullOrDefault rejects against "0".
                if (!string.IsNullOrEmpty(invoice) && !string.IsNullOrEmpty(creditNote)) {
                    if (!konto.IsNullOrDefault("0", StringComparison.Ordinal)) {
                        throw new Exception("Something is wrong in the logic. Please verify. OrdreBetalingId: " +
                                            ReadInt(reader, "OrdreBetalingId"));
                    }
                    yield return new LedgerTransaction() {
                        LedgerType = LedgerType.CustomerDebit,
                        AccountNumber = accountNumber,
                        AmountClass = AmountClass.Control,
                        Credit = debit ? 0 : amount,
                        Debit = debit ? amount : 0,
                        Date = date,
                        InvoiceNumber = invoice,
                        Text = text,
                        VoucherType = VoucherType.VoucherPayment,
                        VatClass = VatClass.NoVat,
                        VoucherNumber = paymentNumber
                    };
                    yield return new LedgerTransaction() {
                        LedgerType = LedgerType.CustomerDebit,
                        AccountNumber = accountNumber,
                        AmountClass = AmountClass.Control,
                        Credit = debit ? amount : 0,
                        Debit = debit ? 0 : amount,
                        Date = date,
                        InvoiceNumber = creditNote,
                        Text = text,
                        VoucherType = VoucherType.VoucherPayment,
                        VatClass = VatClass.NoVat,
                        VoucherNumber = paymentNumber
                    };
                    yield break;
                }

                // With at most one document, the customer line is followed by an equal and
                // opposite line on the payment type's account.
                var transaction = new LedgerTransaction() {
                    LedgerType = LedgerType.CustomerDebit,
                    AccountNumber = accountNumber,
                    AmountClass = AmountClass.Control,
                    Credit = debit ? 0 : amount,
                    Debit = debit ? amount : 0,
                    Date = date,
                    InvoiceNumber = invoice.GetValueOrDefault(creditNote),
                    Text = text,
                    VoucherType = VoucherType.VoucherPayment,
                    VatClass = VatClass.NoVat,
                    VoucherNumber = paymentNumber
                };

                yield return transaction;

                yield return new LedgerTransaction() {
                    LedgerType = LedgerType.FinancialDebit,
                    AccountNumber = konto,
                    AmountClass = AmountClass.Control,
                    Credit = debit ? amount : 0,
                    Debit = debit ? 0 : amount,
                    Date = date,
                    InvoiceNumber = invoice ?? creditNote,
                    Text = text,
                    VoucherType = VoucherType.VoucherPayment,
                    VatClass = VatClass.NoVat,
                    VoucherNumber = paymentNumber
                };
            }
        }

        /// <summary>
        /// After the base fetch, each payment's Amount becomes the sum of the contra amounts of its
        /// CustomerDebit lines. The Kasseoppgjør lines are FinancialDebit, so they do not count.
        /// </summary>
        protected override IEnumerable<Invoice> FetchWcfPaymentRange(Range ranges) {
            List<Invoice> voucherRange = base.FetchWcfPaymentRange(ranges).ToList();

            foreach (var invoice in voucherRange) {
                invoice.Amount = invoice.LedgerTransactions.Where(l=>l.LedgerType == Library.LedgerType.CustomerDebit).Sum(l => l.GetContraAmount());
            }
            return voucherRange;
        }

        /// <summary>
        /// Selects which payment query and row mapping the next base fetch uses. Ukjent is the
        /// default value.
        /// </summary>
        enum Mode {
            Ukjent,
            Kasseoppgjør,
            Ordrebetaling
        }

        /// <summary>
        /// Runs the base fetch twice over the same payments, first for individual order payments
        /// and then for settlement totals. Each pass depends on _mode being read synchronously by
        /// CreateSelectPaymentLedgerTransactionsCommand and GetLedgerTransactions. _mode stays
        /// Kasseoppgjør afterwards, and AddLedgerTransactions merges the second pass into the
        /// first.
        /// </summary>
        protected override void FetchLedgerTransactionsForPayments(IDbConnection connection, IDbTransaction transaction, Invoice[] payments) {
            _mode = Mode.Ordrebetaling;
            base.FetchLedgerTransactionsForPayments(connection, transaction, payments);

            _mode = Mode.Kasseoppgjør;
            base.FetchLedgerTransactionsForPayments(connection, transaction, payments);
        }

        protected override IDbCommand CreateSelectPaymentLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] bulk) {
            if (_mode == Mode.Kasseoppgjør)
                return CreateSelectKasseoppgjørCommand(connection, transaction, bulk);
            if (_mode == Mode.Ordrebetaling)
                return CreateSelectOrdrebetalingerCommand(connection, transaction, bulk);
            throw new InvalidOperationException("Mode " + _mode + " unknown");
        }

        /// <summary>
        /// A payment that already has transactions from the first pass gets the new ones appended
        /// with Union. Union drops items that LedgerTransaction's equality treats as duplicates. A
        /// payment without transactions goes to the base.
        /// </summary>
        protected override void AddLedgerTransactions(IList<LedgerTransaction> ledgerTransactions, Invoice payment) {
            if (payment.LedgerTransactions != null && payment.LedgerTransactions.Any()) {
                payment.LedgerTransactions = payment.LedgerTransactions.Union(ledgerTransactions).ToArray();
                return;
            }
            base.AddLedgerTransactions(ledgerTransactions, payment);
        }

        /// <summary>
        /// Produces one row per settlement and card issuer, with payment amounts summed. The debit
        /// account comes from Konto, falling back to 1911 when the card type has none. Settlement
        /// ids from bulk are inlined unquoted into the IN list.
        /// </summary>
        protected IDbCommand CreateSelectKasseoppgjørCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] bulk) {
            if (string.IsNullOrEmpty(Settings.CreditorNumber)) {
                throw new Exception("CreditorNumber must be specified");
            }
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = @"Select 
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
bu.AvsAdresseID = '" + EscapeSqlString(Settings.CreditorNumber) + @"' AND b.KasseOppgjorID IN (" + String.Join(",", bulk.Select(p => p.Number)) + ")";

            // GROUP BY repeats every non-aggregated column in the SELECT list, so each settlement
            // and issuer combination still gives exactly one row.
            command.CommandText += @" 
GROUP BY b.KasseOppgjorID, 
b.IssuerId,
ko.OppgDato,
ko.ComputerName,
kt.KortTypeButikkTxt,
ko.KasseOppgjorNr, 
k.Kontonr";

            return command;
        }

        /// <summary>
        /// Produces one row per OrdreBetaling in the given settlements for the configured creditor.
        /// The debtor is taken from the invoice header, else the credit header, else the order's
        /// customer. Konto is 0 when the payment type has no account. The text adds the card type
        /// in parentheses when there is one and " - Manuelt" when BankManuell is 1.
        /// </summary>
        protected IDbCommand CreateSelectOrdrebetalingerCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] bulk) {
            if (bulk == null) {
                throw new ArgumentNullException("bulk");
            }
            if (string.IsNullOrEmpty(Settings.CreditorNumber)) {
                throw new Exception("CreditorNumber must be specified");
            }
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = @"Select 
b.KasseOppgjorID PaymentNumber,
b.OrdreBetalingId, 
bb.BetButikkTxt + ISNULL(' (' + kt.KortTypeButikkTxt + ')', '') + (CASE WHEN b.BankManuell = 1 THEN ' - Manuelt' ELSE '' END) Text,
b.ts Date,
ISNULL(ISNULL(fh.F_Kundenr, kh.Kundenr),ok.Kundenr) DebtorNumber,
fh.FakturaNr AS InvoiceNumber, 
kh.KreditNr AS CreditNoteNumber, 
MinusBelopIKasse,
b.Belop Amount, 
ISNULL(k1.KontoNr, 0) Konto 
From OrdreBetaling b
INNER JOIN Butikk bu ON bu.ButikkId = b.ButikkId
Left Outer Join FakturaHode fh on fh.FakturaHodeId = b.FakturaHodeId
Left Outer Join KreditHode kh on kh.KreditHodeId = b.KreditHodeId
Left Outer Join OrdreHode oh ON oh.OrdreHodeId = b.OrdreHodeId
Left Outer Join Kunde ok ON ok.KundeId = oh.F_KundeId
Left Outer Join KortTypeButikk kt on b.IssuerId = kt.IssuerNr
Left Outer Join BetButikk bb on bb.BetButikkId = b.BetButikkId
Left Outer Join Konto k1 on k1.KontoId = bb.KontoID
where b.KasseOppgjorID IN (" + String.Join( ",", bulk.Select( p => p.Number ) ) + ") \r\nand bu.AvsAdresseId='" + EscapeSqlString(Settings.CreditorNumber) + "'";
            return command;
        }

        /// <summary>
        /// Accumulator for one formatted number. Its amounts start at zero and change only through
        /// the additions in GetInvoice.
        /// </summary>
        protected class MultiCaseInvoice {
            public MultiCaseInvoice(string number) {
                Number = number;
            }

            public string Number { get; private set; }

            public decimal VatApplicableAmount { get; set; }

            public decimal InvoiceFee { get; set; }

            public decimal InvoiceFeeVat { get; set; }

            public decimal FreightCost { get; set; }

            public decimal FreightCostVat { get; set; }
        }
    }
}
