/*
 * Reads hotel invoices, their lines and payments from a MySQL database for one hotel at a time, by
 * overriding hooks of the SQL base class. For each invoice header, GetInvoice stores an
 * InvoiceType in _invoices, keyed by the formatted number. FetchInvoiceLinesForInvoices later
 * reads that map to split invoices into a room batch and a finished batch. It sets InvoiceLineMode
 * before each batch, and CreateSelectInvoiceLinesCommand, GetInvoiceLine and AddLinesToInvoice all
 * branch on that mode, so headers must be read before lines. When NextEhfInvoiceId is set,
 * FetchInvoiceRanges switches to FetchEhfInvoices. That method rewrites Settings.HotelNumber for
 * each hotel, and every query here filters on that value.
 */
namespace Galsarix.Ics.Client.Sql
{
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;
    using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
    using TotalLine = Galsarix.Ics.ServiceContracts.TotalLine;
    using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
    using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

    using MySql.Data.MySqlClient;

    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// Hotel-booking source for the SQL client: SQL text, row mapping and VAT/room line handling on
    /// top of SqlImplementationBase.
    /// </summary>
    public class EasynetbookingImplementation : SqlImplementationBase<EasynetbookingSettings>
    {
        /// <summary>
        /// Used only in GetPayment, to turn a payment's ledger account into ledger transactions.
        /// </summary>
        private readonly PaymentLedgerTransactionsGenerator _paymentLedgerTransactionsGenerator;

        /// <summary>
        /// Per-invoice type and room data, keyed by NumberFormatted. Filled by GetInvoice and read
        /// by FetchInvoiceLinesForInvoices and AddLinesToInvoice, whose indexers throw for a number
        /// GetInvoice never saw. A later read of the same number replaces the entry.
        /// </summary>
        private readonly Dictionary<string, EasynetbookingInvoice> _invoices = new Dictionary<string, EasynetbookingInvoice>();

        /// <summary>
        /// GetInvoice rejects any invoice dated before this; on or after it, VAT totals come from
        /// the account info columns.
        /// </summary>
        private readonly DateTime _useAccountInformationFrom = new DateTime(2014, 12, 11);

        private readonly DateTime _useInvoiceLinesBeforeDate = new DateTime(2014, 8, 8);

        public EasynetbookingImplementation(EasynetbookingSettings settings, PaymentLedgerTransactionsGenerator paymentLedgerTransactionsGenerator)
            : base(settings)
        {
            _paymentLedgerTransactionsGenerator = paymentLedgerTransactionsGenerator;
        }

        /// <summary>
        /// Shared state between the line-fetch hooks. It is set just before each
        /// base.FetchInvoiceLinesForInvoices call. Being an enum, it starts as RoomInvoice, the
        /// member with value 0, until first set.
        /// </summary>
        private InvoiceType InvoiceLineMode { get; set; }

        /// <summary>
        /// Uses the MySQL provider because the queries below use MySQL syntax (IF, REGEXP, CONCAT,
        /// LIMIT).
        /// </summary>
        public override IDbConnection CreateDatabaseConnection()
        {
            return new MySqlConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// With NextEhfInvoiceId set, the requested ranges are ignored and invoices are chosen by
        /// the EHF table instead. Open-only export is refused because that path always fetches with
        /// exportOpenOnly false.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            if (Settings.NextEhfInvoiceId.HasValue)
            {
                if (exportOpenOnly)
                {
                    throw new NotSupportedException("exportOpenOnly should not be set when NextEhfInvoiceId is set");
                }

                return FetchEhfInvoices();
            }

            return base.FetchInvoiceRanges(ranges, exportOpenOnly);
        }

        /// <summary>
        /// Collects every EHF row from NextEhfInvoiceId onward, then fetches the matching invoices
        /// hotel by hotel. Each invoice is tagged with creditor JSON and its EHF row id. All reads
        /// share one transaction, which is committed only after every hotel has been fetched.
        /// </summary>
        public IEnumerable<IVoucher> FetchEhfInvoices()
        {
            var result = new List<IVoucher>();
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var transaction = BeginTransaction(connection))
                {
                    var command = connection.CreateCommand();
                    // Checked again here because the method is public and can be called without
                    // going through FetchInvoiceRanges.
                    if (!Settings.NextEhfInvoiceId.HasValue)
                    {
                        throw new Exception("NextEhfInvoiceId must be set");
                    }

                    if (Settings.NextEhfInvoiceId.Value <= 0)
                    {
                        throw new Exception("NextEhfInvoiceId must be a value above 0");
                    }

                    // The id is an int, so appending it produces a plain numeric literal. The join
                    // brings the issuing hotel's own creditor details onto each EHF row.
                    command.CommandText = @"SELECT ehf.faktura_ehf_id Id, 
                        ehf.hotellnr HotelNumber, 
                        ehf.fakturanr InvoiceNumber, 
                        ehf.kundenr CustomerNumber, 
                        ehf.sendt_tid SentTime, 
                        ehf.sendtav SentByUser, 
                        ehf.kunde_orgnr_ehf OrganisationNumber, 
                        h.hotellnr CreditorNumber, 
                        h.hotellnavn CreditorName, 
                        h.adresse CreditorAddress1, 
                        h.postnr CreditorZipCode, 
                        h.poststed CreditorCity, 
                        h.land CreditorCountry, 
                        h.telefonnr CreditorPhone, 
                        h.orgnr CreditorOrganisationNumber, 
                        h.bankgiro CreditorBankAccountNumber, 
                        h.hotellemail CreditorEmail, 
                        h.iban CreditorBankIban, 
                        h.swift CreditorBankBic FROM FAKTURA_EHF AS ehf INNER JOIN HOTELL AS h ON h.hotellnr = ehf.hotellnr WHERE ehf.faktura_ehf_id >= " + Settings.NextEhfInvoiceId.Value;

                    // Each Hotel has its own creditor info, so we can't group invoices to the same creditor
                    var infoForInvoices = new Dictionary<string, EhfInvoiceInfo>();

                    // Wraps any read failure with the full query text so the failing SQL shows up
                    // in the error.
                    try
                    {
                        using (var reader = CreateReader(command))
                        {
                            while (reader.Read())
                            {
                                var info = new EhfInvoiceInfo
                                    {
                                        Id = reader.ReadInt("Id"),
                                        InvoiceNumber = reader.ReadInt("InvoiceNumber"),
                                        HotelNumber = reader.ReadInt("HotelNumber"),
                                        SentTime = ReadDate(reader, "SentTime"),
                                        SentByUser = reader.ReadString("SentByUser"),
                                        OrganisationNumber = reader.ReadString("OrganisationNumber"),
                                        CreditorInfo = GetCreditorInfo(reader)
                                    };
                                // Keyed by hotel and invoice number, so two EHF rows for the same
                                // invoice collapse into one, and the last row read wins. For
                                // example, hotel 3 invoice 10 becomes key "3-10".
                                infoForInvoices[info.HotelNumber + "-" + info.InvoiceNumber] = info;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to read data using the following query" + Environment.NewLine + command.CommandText, ex);
                    }

                    // Each hotel is fetched separately because the invoice queries filter on a
                    // single Settings.HotelNumber.
                    foreach (var hotelGroup in infoForInvoices.Values.GroupBy(i => i.HotelNumber))
                    {
                        // Every entry in the group comes from the same hotel number, so the first
                        // entry's creditor data is used for the whole group.
                        var creditorInfo = hotelGroup.First().CreditorInfo;
                        // This must be set before FetchWcfInvoices, since every invoice and line
                        // query reads it. It is left at the last hotel's number when the method
                        // returns.
                        Settings.HotelNumber = hotelGroup.Key;
                        foreach (var range in hotelGroup.Select(g => g.InvoiceNumber).GetRanges())
                        {
                            foreach (var invoice in FetchWcfInvoices(range, exportOpenOnly: false))
                            {
                                // The keying above leaves at most one entry per invoice number
                                // within a hotel, so Single fails only when a fetched invoice has
                                // no EHF row.
                                var ehfInfo = hotelGroup.Single(i => i.InvoiceNumber == invoice.Number);
                                // The organisation number from the EHF row overrides the debtor's
                                // only when the row has one.
                                if (!string.IsNullOrEmpty(ehfInfo.OrganisationNumber))
                                {
                                    invoice.Debtor.OrganisationNumber = ehfInfo.OrganisationNumber;
                                }

                                // Creditor data travels as serialized JSON in a property, and the
                                // EHF row id is formatted with the invariant culture.
                                invoice.Properties = invoice.Properties
                                                            .AddOrCreate("CreditorInfoJson", JsonConvert.SerializeObject(creditorInfo, JsonSettings))
                                                            .AddOrCreate("EasyNetBookingEhfInvoiceId", ehfInfo.Id.ToString(CultureInfo.InvariantCulture));
                                result.Add(invoice);
                            }
                        }
                    }

                    transaction.Commit();
                }
            }

            return result;
        }

        /// <summary>
        /// ToArray materialises the invoices so guest names are added to the same objects that are
        /// returned.
        /// </summary>
        protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
        {
            var invoices = base.ReadInvoices(command, range, exportOpenOnly).ToArray();
            GetGuestNamesForInvoices(command.Connection, invoices);
            return invoices;
        }

        /// <summary>
        /// Appends a note listing guest names to each invoice that has any, querying on the invoice
        /// command's own connection.
        /// </summary>
        private void GetGuestNamesForInvoices(IDbConnection connection, Invoice[] invoices)
        {
            var names = new Dictionary<string, HashSet<string>>(invoices.Length);
            // Batches of 100 keep each IN list bounded; for example, 250 invoices give three
            // queries of 100, 100 and 50.
            foreach (var group in invoices.Chunk(100))
            {
                using (var command = connection.CreateCommand())
                {
                    // Excludes names equal to '?' and orders by name. Invoice numbers are passed
                    // as parameters built by AddInListParameters.
                    command.CommandText = @"SELECT a.navn, b.fakturanr FROM BEBOER a, RESERVASJON b WHERE a.hotellnr = " + Settings.HotelNumber + @" AND a.hotellnr = b.hotellnr AND a.referansenr = b.referansenr AND b.fakturanr IN (" + AddInListParameters(command, group.Select(c => c.NumberFormatted)) + @") AND a.navn <> '?' ORDER BY a.navn";
                    try
                    {
                        using (var reader = CreateReader(command))
                        {
                            while (reader.Read())
                            {
                                var invoiceNumber = reader.ReadString("fakturanr");
                                var name = reader.ReadString("navn");
                                // The HashSet drops repeats, so a guest listed on several
                                // reservations of the same invoice appears once.
                                if (!names.ContainsKey(invoiceNumber))
                                {
                                    names[invoiceNumber] = new HashSet<string>();
                                }

                                names[invoiceNumber].Add(name);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to read guest names using the following command" + Environment.NewLine + command.CommandText, ex);
                    }
                }
            }

            // Single throws if two invoices in the batch share a formatted number.
            foreach (var item in names)
            {
                var invoice = invoices.Single(i => i.NumberFormatted == item.Key);
                // For example, guests "A" and "B" give the note "Faktura for: A, B".
                var nameNote = "Faktura for: " + string.Join(", ", item.Value);
                invoice.Text = invoice.Text.Append(nameNote, separator: null);
            }
        }

        private static string AddInListParameters(IDbCommand command, IEnumerable<string> values)
        {
            var parameterNames = new List<string>();
            foreach (var value in values)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@invoiceNumber" + parameterNames.Count;
                parameter.Value = (object)value ?? DBNull.Value;
                command.Parameters.Add(parameter);
                parameterNames.Add(parameter.ParameterName);
            }

            return parameterNames.Any() ? string.Join(",", parameterNames) : "''";
        }

        /// <summary>
        /// Extends the base header mapping with company naming, the printed PDF, the status-based
        /// invoice type, room data and VAT totals. It also records the type in _invoices for the
        /// later line fetch.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            // A company name becomes the debtor name, and the person's name moves into
            // DebtorReference if that is empty. For example, Name "A B", Company "X" and no
            // reference give reference "A B" and debtor "X".
            var company = reader.ReadString("Company");
            if (!string.IsNullOrEmpty(company))
            {
                if (invoice.DebtorReference.IsNullOrEmpty())
                {
                    invoice.DebtorReference = invoice.Debtor.Name;
                }

                invoice.Debtor.Name = company;
            }

            GetPrintedDocument(invoice, reader);

            InvoiceType invoiceType;
            // "OK_NY" maps to Finished and "ROMFAKTURA" to RoomInvoice. A purely numeric status,
            // which the query also exposes as CreditInvoiceNumber, and "Deleted" both map to
            // NoLines. Any other status stops the whole read.
            var status = reader.ReadString("Status");
            if (status == "OK_NY")
            {
                invoiceType = InvoiceType.Finished;
            }
            else if (status == "ROMFAKTURA")
            {
                invoiceType = InvoiceType.RoomInvoice;
            }
            else if (status.IsNumber())
            {
                invoiceType = InvoiceType.NoLines;
            }
            else if (status == "Deleted")
            {
                invoiceType = InvoiceType.NoLines;
            }
            else
            {
                throw new Exception("Unknown invoice status '" + status + "' for invoice " + invoice.NumberFormatted);
            }

            var easynetbookingInvoice = new EasynetbookingInvoice { Type = invoiceType };
            // Room data is read only for room invoices whose joined VARER row exists. A room
            // invoice without one keeps RoomVatRate null, so AddLinesToInvoice will throw for it.
            if (invoiceType == InvoiceType.RoomInvoice && !string.IsNullOrEmpty(reader.ReadString("RoomId")))
            {
                var arrival = ReadDate(reader, "RoomArrival");
                if (!arrival.HasValue)
                {
                    throw new Exception("RoomArrival not set for invoice " + invoice.NumberFormatted);
                }

                easynetbookingInvoice.RoomArrival = arrival.Value;
                easynetbookingInvoice.RoomDeparture = ReadDate(reader, "RoomDeparture");
                easynetbookingInvoice.RoomType = reader.ReadString("RoomType");
                easynetbookingInvoice.RoomPrice = reader.ReadDecimal("RoomPrice");
                easynetbookingInvoice.RoomVatRate = reader.ReadDecimal("RoomVatRate");
                easynetbookingInvoice.RoomSalesAccount = reader.ReadString("RoomSalesAccount");
            }

            _invoices[invoice.NumberFormatted] = easynetbookingInvoice;

            // Totals come from the semicolon-separated account info. Net is then the gross amount
            // minus total VAT; for example, Amount 1250 with VAT 250 gives Net 1000.
            if (invoice.Date >= _useAccountInformationFrom)
            {
                GetVatAccountInfo(invoice, reader);
                if (invoice.Totals != null)
                {
                    invoice.NetAmount = invoice.Amount - invoice.Totals.Sum(t => t.VatAmount);
                    invoice.VatAmount = invoice.Totals.Sum(t => t.VatAmount);
                }
            }
            else
            {
                throw new NotSupportedException("Reading invoices from before " + _useAccountInformationFrom.ToShortDateString() + " is no longer supported.");
            }

            return invoice;
        }

        /// <summary>
        /// Line amounts are VAT-inclusive, and the rate column is already divided by 100. For
        /// example, amount 1120 at rate 0.12 gives net 1000 and VAT 120. A null amount gives net 0
        /// and a null VAT amount.
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);
            var vatRate = reader.ReadDecimal("VatRate");
            if (!vatRate.HasValue)
            {
                throw new Exception("VAT rate not specified");
            }

            var netAmount = invoiceLine.Amount.GetValueOrDefault() / (1 + vatRate.Value);
            invoiceLine.NetAmount = netAmount;
            invoiceLine.VatAmount = invoiceLine.Amount - netAmount;

            // Room-batch lines keep their purchase text. Finished-batch room rows have a NULL Text
            // in the union query, so their text is built from room type and dates.
            switch (InvoiceLineMode)
            {
                case InvoiceType.RoomInvoice:
                    break;
                case InvoiceType.Finished:
                    if (string.IsNullOrEmpty(invoiceLine.Text))
                    {
                        var arrival = ReadDate(reader, "Arrival");
                        var departure = ReadDate(reader, "Departure");
                        var roomType = reader.ReadString("RoomType");
                        invoiceLine.Text = GetRoomText(roomType, arrival, departure);
                    }

                    break;
                default:
                    throw new Exception("Unexpected InvoiceType " + InvoiceLineMode);
            }

            return invoiceLine;
        }

        /// <summary>
        /// Builds text such as "DBL (arrival-departure)" with dates in the current culture's short
        /// format. Only a departure gives "(-departure)", and no dates gives just the type, or ""
        /// when that is empty too.
        /// </summary>
        private static string GetRoomText(string type, DateTime? arrival, DateTime? departure)
        {
            var result = "";
            if (!string.IsNullOrEmpty(type))
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += " ";
                }

                result += type;
            }

            if (arrival.HasValue || departure.HasValue)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += " ";
                }

                result += "(";
                if (arrival.HasValue)
                {
                    result += arrival.Value.ToShortDateString();
                }

                if (departure.HasValue)
                {
                    result += "-" + departure.Value.ToShortDateString();
                }

                result += ")";
            }
            return result;
        }

        /// <summary>
        /// For room invoices, adds a synthetic line for the room price itself, because the
        /// room-batch query returns only purchase rows.
        /// </summary>
        protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
        {
            if (InvoiceLineMode == InvoiceType.RoomInvoice)
            {
                var easynetbookingInvoice = _invoices[invoice.NumberFormatted];

                if (!easynetbookingInvoice.RoomVatRate.HasValue)
                {
                    throw new Exception("RoomVatRate not set for invoice " + invoice.NumberFormatted);
                }

                // Same VAT-inclusive split as GetInvoiceLine; for example, price 1000 at rate 0.12
                // gives net 892.857... and VAT 107.142...
                var roomNetAmount = easynetbookingInvoice.RoomPrice.GetValueOrDefault() / (1 + easynetbookingInvoice.RoomVatRate.Value);
                lines.Add(
                    new InvoiceLine
                        {
                            Amount = easynetbookingInvoice.RoomPrice,
                            NetAmount = roomNetAmount,
                            VatAmount = easynetbookingInvoice.RoomPrice - roomNetAmount,
                            Text = GetRoomText(easynetbookingInvoice.RoomType, easynetbookingInvoice.RoomArrival, easynetbookingInvoice.RoomDeparture),
                            Date = easynetbookingInvoice.RoomArrival,
                            SalesAccount = easynetbookingInvoice.RoomSalesAccount
                        });
            }

            // The invoice's net and VAT totals are replaced by the rounded sums of its lines,
            // including the synthetic room line.
            if (InvoiceLineMode != InvoiceType.NoLines)
            {
                invoice.NetAmount = RoundTotal(lines.Sum(l => l.NetAmount));
                invoice.VatAmount = RoundTotal(lines.Sum(l => l.VatAmount));
                if (invoice.Date < _useInvoiceLinesBeforeDate)
                {
                    invoice.Amount = RoundTotal(lines.Sum(l => l.Amount.GetValueOrDefault()));
                }
            }
            base.AddLinesToInvoice(lines, invoice);
        }

        /// <summary>
        /// Fills a missing country code from the country name. A lookup failure is swallowed and
        /// leaves the code empty rather than failing the invoice.
        /// </summary>
        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            var debtor = base.GetDebtor(reader, includeAddress, allowEmptyNumber);
            if (includeAddress && debtor != null && string.IsNullOrEmpty(debtor.Address.CountryCode) && !string.IsNullOrEmpty(debtor.Address.Country))
            {
                try
                {
                    debtor.Address.CountryCode = CountryCodes.GetCountryCode(debtor.Address.Country);
                }
                catch
                {
                }
            }

            return debtor;
        }

        /// <summary>
        /// Builds the header query for one invoice-number range of the current hotel, joining the
        /// customer and room (VARER) rows.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var transactionConnection = transaction.Connection;

            const string commandTemplate =
                @"select {0}f.fakturabelop AS Amount, 
f.fakturamva_grunnlag AS NetInfo, 
f.fakturamva AS VatInfo, 
f.fakturamva_grunnlag_konto AS NetAccountInfo, f.fakturamva_konto AS VatAccountInfo, 
f.fakturaurl AS PdfUrl, 
f.fakturanr AS InvoiceNumber, 
f.fakturadato AS InvoiceDate, 
f.betalingsfrist AS DueDate, 
IF(f.kontantfaktura='yes', 1, 0) AS CashInvoice, 
f.fakturamelding AS Text, 
f.kidnr AS Kid, 
IF(f.status REGEXP '^[0-9]+$', f.status, NULL) AS CreditInvoiceNumber, 
f.status, 
f.kundenr AS CustomerNumber, 
f.deres_ref AS Reference, 
CONCAT(k.fornavn, ' ', k.etternavn) AS Name, 
k.firma AS Company, 
k.adresse AS Address1, 
k.postnr AS ZipCode, 
k.poststed AS City, 
k.land AS Country, 
k.landskode AS CountryCode, 
k.telefonnr AS Phone, 
k.mailadresse AS Email, 
k.mobile AS CellPhone, 
k.kunde_orgnr AS OrganisationNumber, 
'NOK' AS CurrencyCode, 
'NO' AS LanguageCode, 
v.varernr AS RoomId, 
v.ankomst RoomArrival, 
v.avreise RoomDeparture, 
v.romtype RoomType, 
v.totalrompris RoomPrice, 
v.varerMVA/100 RoomVatRate, 
v.salgskonto RoomSalesAccount 
from FAKTURA AS f left join KUNDE AS k on f.kundenr = k.kundenr AND k.hotellnr = f.hotellnr left join VARER v on v.hotellnr = f.hotellnr AND v.fakturanr = f.fakturanr 
";
            // The {0} slot receives the Remainder column only for open-only export; otherwise it
            // is removed.
            var commandText = string.Format(commandTemplate, exportOpenOnly ? "f.restbelop AS Remainder, " : "");

            commandText += " where f.hotellnr = " + Settings.HotelNumber;
            if (exportOpenOnly)
            {
                commandText += " and f.restbelop <> 0";
            }

            // The filter is wrapped in parentheses so that an OR inside it cannot widen the
            // preceding conditions.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ") ";
            }

            if (range.From.HasValue)
            {
                commandText += " and f.fakturanr >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                commandText += " and f.fakturanr <= " + range.To.Value;
            }

            // The start date is written as yyyy/MM/dd with the invariant culture so the literal
            // does not depend on the machine locale.
            if (Settings.StartDate.HasValue)
            {
                commandText += string.Format(" AND f.fakturadato >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            commandText += @" order by f.fakturanr";

            // LIMIT follows ORDER BY, so the rows kept are the lowest invoice numbers in the
            // range.
            if (Settings.MaximumRows.HasValue)
            {
                commandText += " limit " + Settings.MaximumRows.Value;
            }

            // Any {0} or {1} left in the text, such as in SqlFilter, becomes the connection's
            // database name or ObjectOwner.
            command.CommandText = string.Format(commandText, transactionConnection.Database, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// Only room and finished invoices get lines, and NoLines invoices are skipped. The mode
        /// must be set before each base call because the command builder and line mapper read it.
        /// </summary>
        protected override void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction, IReadOnlyCollection<Invoice> invoices)
        {
            var roomInvoices = invoices.Where(i => _invoices[i.NumberFormatted].Type == InvoiceType.RoomInvoice).ToArray();
            if (roomInvoices.Any())
            {
                InvoiceLineMode = InvoiceType.RoomInvoice;
                base.FetchInvoiceLinesForInvoices(connection, transaction, roomInvoices);
            }

            var finishedInvoices = invoices.Where(i => _invoices[i.NumberFormatted].Type == InvoiceType.Finished).ToArray();
            if (finishedInvoices.Any())
            {
                InvoiceLineMode = InvoiceType.Finished;
                base.FetchInvoiceLinesForInvoices(connection, transaction, finishedInvoices);
            }
        }

        /// <summary>
        /// Returns the line query for the current mode, or null for NoLines.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var transactionConnection = transaction.Connection;

            string commandText;

            switch (InvoiceLineMode)
            {
                case InvoiceType.RoomInvoice:
                    // Purchase rows reach the invoice through the VARER item they were bought on;
                    // the room price line is added separately in AddLinesToInvoice.
                    commandText = @"SELECT v.fakturanr AS InvoiceNumber, p.varenavn AS Text, p.kjopsdato AS Date, p.pris AS Amount, p.itemMVA/100 AS VatRate, p.salgskonto SalesAccount from MINIBARKJOP p INNER JOIN VARER v ON v.hotellnr = p.hotellnr AND v.varernr = p.varernr " + "where p.hotellnr = " + Settings.HotelNumber + " AND v.fakturanr IN (" + AddInListParameters(command, invoices.Select(i => i.NumberFormatted)) + ")";
                    break;
                case InvoiceType.Finished:
                    // Unions room rows (Type 1, Id "V" plus item number) with purchase rows (Type
                    // 2, Id "M" plus purchase number, fakturanr forced to 0). Both are tied to the
                    // invoice through the reservation reference. The l.fakturanr = '0' condition
                    // keeps every purchase row but only those room rows not themselves invoiced.
                    commandText = @"SELECT l.*, r.fakturanr AS InvoiceNumber FROM (
                        SELECT 1 AS Type, 
                        CONCAT('V', CAST(varernr AS char(10))) AS Id, 
                        referansenr, 
                        fakturanr, 
                        NULL AS Date, 
                        ankomst AS Arrival, 
                        avreise AS Departure, 
                        romtype AS RoomType, 
                        totalrompris AS Amount, 
                        varerMVA/100 AS VatRate, 
                        salgskonto AS SalesAccount, 
                        NULL AS Text
                        FROM VARER 
                        WHERE hotellnr = " + Settings.HotelNumber
                                + @" UNION
                        SELECT 2 AS Type,
                        CONCAT('M', CAST(varekjopnr AS char(10))) AS Id, 
                        referansenr, 
                        0 AS fakturanr, 
                        kjopsdato AS Date, 
                        NULL AS Arrival, 
                        NULL AS Departure, 
                        NULL AS RoomType, 
                        pris AS Amount, 
                        itemMVA/100 AS VatRate, 
                        salgskonto AS SalesAccount,
                        m.varenavn Text
                        FROM MINIBARKJOP m
                        WHERE m.hotellnr = " + Settings.HotelNumber + @"
                        ) l 
                        INNER JOIN RESERVASJON r ON r.hotellnr = " + Settings.HotelNumber + @" AND r.fakturanr IN (" + AddInListParameters(command, invoices.Select(i => i.NumberFormatted)) + @") 
                        AND r.referansenr = l.referansenr AND l.fakturanr = '0'";
                    break;
                case InvoiceType.NoLines:
                    return null;
                default:
                    throw new Exception("Unexcepted InvoiceType " + InvoiceLineMode);
            }

            // Same placeholder substitution as the header query.
            command.CommandText = string.Format(commandText, transactionConnection.Database, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// Builds the payment query for one payment-number range of the current hotel, with
        /// customer details joined.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var transactionConnection = transaction.Connection;
            // The sync reference uses galsarix_ref when it is non-empty, and otherwise a composed
            // value; for example, hotel 3, payment 42 gives "ICS-ENB-hotel-3-payment-42". Text,
            // PaymentMethod and PaymentMethodCode all come from the same column.
            var commandText =
                @"select (CASE WHEN b.galsarix_ref is not null and b.galsarix_ref <> '' THEN b.galsarix_ref ELSE CONCAT('ICS-ENB-hotel-', cast(b.hotellnr as char(255)), '-payment-', cast(b.innbetalingsnr as char(255))) END) AS SynchronizationReference, 
b.innbetalingsnr PaymentNumber, 
b.fakturanr InvoiceNumber, 
b.referansenr BookingReferenceNumber, 
b.innbetalingsdato PaymentDate, 
b.betalingsmetode_ny Text, 
b.betalingsmetode_ny PaymentMethod, 
b.betalingsmetode_ny PaymentMethodCode, 
'NOK' AS CurrencyCode, 
b.innbetalingsbelop Amount, 
b.konto AS LedgerAccount, 
k.kundenr AS CustomerNumber, 
CONCAT(k.fornavn, ' ', k.etternavn) AS Name, 
k.firma AS Company, 
k.adresse AS Address1, 
k.postnr AS ZipCode, 
k.poststed AS City, 
k.land AS Country, 
k.landskode AS CountryCode, 
k.telefonnr AS Phone, 
k.mailadresse AS Email, 
k.mobile AS CellPhone, 
k.kunde_orgnr AS OrganisationNumber
from INNBETALING b left join KUNDE AS k on b.kundenr = k.kundenr AND k.hotellnr = " + Settings.HotelNumber + @"
where b.hotellnr = " + Settings.HotelNumber;
            // Unless enabled in settings, payments with invoice number 0, meaning no linked
            // invoice, are left out.
            if (!Settings.GetPaymentsWithoutInvoiceNumber)
            {
                commandText += " and b.fakturanr <> 0";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ") ";
            }

            if (range.From.HasValue)
            {
                commandText += " and b.innbetalingsnr >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                commandText += " and b.innbetalingsnr <= " + range.To.Value;
            }

            if (Settings.StartDate.HasValue)
            {
                commandText += string.Format(" AND b.innbetalingsdato >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            commandText += " order by b.innbetalingsnr";

            command.CommandText = string.Format(commandText, transactionConnection.Database, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// Extends the base payment mapping with company naming and a descriptive text, and
        /// attaches ledger transactions when an account is given.
        /// </summary>
        protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            var wcfInvoice = base.GetPayment(reader, debtor);
            var company = reader.ReadString("Company");
            if (!string.IsNullOrEmpty(company))
            {
                wcfInvoice.Debtor.Name = company;
            }

            wcfInvoice.Text += " fra " + wcfInvoice.Debtor.Number + " " + wcfInvoice.Debtor.Name;

            // An invoice number of null, empty or only zeros ("000") is treated as none and
            // cleared. The booking reference is then appended instead, if it is not all zeros too.
            if (string.IsNullOrEmpty((wcfInvoice.InvoiceNumber ?? "").TrimStart('0')))
            {
                wcfInvoice.InvoiceNumber = null;
                var referenceNumber = reader.ReadString("BookingReferenceNumber");
                if (!string.IsNullOrEmpty((referenceNumber ?? "").TrimStart('0')))
                {
                    wcfInvoice.Text += ", ref " + referenceNumber;
                }
            }
            else
            {
                wcfInvoice.Text += ", faktura " + wcfInvoice.InvoiceNumber;
            }

            // Ledger transactions are generated only when the payment row names a ledger account.
            var ledgerAccount = reader.ReadString("LedgerAccount");
            if (!string.IsNullOrEmpty(ledgerAccount))
            {
                wcfInvoice.LedgerTransactions = _paymentLedgerTransactionsGenerator.Generate(wcfInvoice, ledgerAccount)
                    .Select(l => l.AsWcfLedgerTransaction())
                    .ToArray();
            }

            return wcfInvoice;
        }

        /// <summary>
        /// An empty database query returns null instead of calling the base.
        /// </summary>
        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (string.IsNullOrEmpty(databaseQuery))
            {
                return null;
            }

            return base.FetchDatabases(connection, databaseQuery);
        }

        /// <summary>
        /// Attaches the invoice PDF from its URL when printed invoices are enabled and the invoice
        /// has no Remainder. A download failure stops the read, with the invoice and URL in the
        /// error.
        /// </summary>
        private void GetPrintedDocument(Invoice invoice, IDataRecord reader)
        {
            if (Settings.GetPrintedInvoices && !invoice.Remainder.HasValue)
            {
                var pdfUrl = reader.ReadString("PdfUrl");
                if (!string.IsNullOrEmpty(pdfUrl))
                {
                    try
                    {
                        invoice.PrintedInvoice = new Attachment
                            {
                                ContentType = "application/pdf",
                                Name = invoice.NumberFormatted + ".pdf",
                                File = GetPrintedDocument(pdfUrl)
                            };
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to get printed invoice for " + invoice + " from " + pdfUrl, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the whole response body into memory synchronously.
        /// </summary>
        private static byte[] GetPrintedDocument(string url)
        {
            using (var client = new WebClient())
            {
                return client.DownloadData(url);
            }
        }

        /// <summary>
        /// Parses "account:amount" pairs separated by ';', matching VAT and net parts by position
        /// and taking the account from the VAT part. For example, VAT "A:250;B:60" with net
        /// "A:1000;B:500" gives two totals. A missing net part at any position throws and is
        /// wrapped below.
        /// </summary>
        private static void GetVatAccountInfo(Invoice invoice, IDataRecord reader)
        {
            var netAccountInfo = reader.ReadString("NetAccountInfo");
            var vatAccountInfo = reader.ReadString("VatAccountInfo");

            if (string.IsNullOrEmpty(vatAccountInfo))
            {
                throw new Exception("Missing VAT account info for invoice " + invoice.NumberFormatted);
            }

            if (string.IsNullOrEmpty(netAccountInfo))
            {
                throw new Exception("Missing Net account info for invoice " + invoice.NumberFormatted);
            }

            var totalLines = new List<TotalLine>();
            try
            {
                var vatParts = vatAccountInfo.Split(';');
                if (!vatParts.Any())
                {
                    throw new Exception("No VAT account entries");
                }

                var netParts = netAccountInfo.Split(';');
                if (!netParts.Any())
                {
                    throw new Exception("No Net account entries");
                }

                // Amounts are parsed with the invariant culture, so the stored values must use '.'
                // as the decimal point.
                foreach (var indexedPart in vatParts.Select((r, i) => new { Index = i, Value = r }))
                {
                    var vatPart = indexedPart.Value.Split(':');
                    if (vatPart.Length < 2)
                    {
                        throw new Exception("Invalid VAT rate info: " + vatAccountInfo);
                    }

                    var netPart = netParts[indexedPart.Index].Split(':');
                    if (netPart.Length < 2)
                    {
                        throw new Exception("Invalid Net rate info: " + netAccountInfo);
                    }

                    var glAccount = vatPart[0];
                    var netAmount = Convert.ToDecimal(netPart[1], CultureInfo.InvariantCulture);
                    var vatAmount = Convert.ToDecimal(vatPart[1], CultureInfo.InvariantCulture);

                    // The VAT class is looked up from the net and VAT amounts and the invoice
                    // date, with country "NO".
                    totalLines.Add(new TotalLine { NetAmount = netAmount, VatAmount = vatAmount, GeneralLedgerAccount = glAccount, VatClass = VatRateMapping.TryGetVatClass(netAmount, vatAmount, invoice.Date, "NO") });
                }

                // Any gap under 1 between the invoice amount and the summed totals becomes a
                // rounding line, even when it is 0. For example, 1250.4 against 1000 plus 250
                // gives rounding 0.4, while a gap of 1 or more adds nothing.
                var difference = invoice.Amount - totalLines.Sum(t => t.NetAmount.GetValueOrDefault() + t.VatAmount.GetValueOrDefault());
                if (Math.Abs(difference) < 1)
                {
                    totalLines.Add(new TotalLine { Rounding = difference });
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get account info for invoice " + invoice.NumberFormatted, ex);
            }

            // Totals are assigned only after every part has parsed, so a failure leaves the
            // invoice's Totals unchanged.
            invoice.Totals = totalLines.ToArray();
        }

        /// <summary>
        /// Per-invoice data kept between header and line reading: the invoice type plus room
        /// details for room invoices.
        /// </summary>
        private class EasynetbookingInvoice
        {
            public InvoiceType Type { get; set; }

            /// <summary>
            /// This is non-nullable and stays at its default unless room data was read.
            /// </summary>
            public DateTime RoomArrival { get; set; }

            public DateTime? RoomDeparture { get; set; }

            public string RoomType { get; set; }

            public decimal? RoomPrice { get; set; }

            public decimal? RoomVatRate { get; set; }

            public string RoomSalesAccount { get; set; }
        }

        /// <summary>
        /// One EHF row plus the issuing hotel's creditor details.
        /// </summary>
        private class EhfInvoiceInfo
        {
            public int Id { get; set; }

            public int HotelNumber { get; set; }

            public int InvoiceNumber { get; set; }

            public DateTime? SentTime { get; set; }

            public string SentByUser { get; set; }

            public string OrganisationNumber { get; set; }

            public CreditorInfo CreditorInfo { get; set; }
        }

        /// <summary>
        /// Chooses how an invoice's lines are fetched and built. RoomInvoice is listed first, so it
        /// is the enum's default value.
        /// </summary>
        private enum InvoiceType
        {
            RoomInvoice,
            Finished,
            NoLines
        }
    }
}
