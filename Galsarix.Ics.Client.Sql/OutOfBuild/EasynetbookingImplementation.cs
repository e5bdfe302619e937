/*
 * Reads invoices, invoice lines, payments and EHF invoice batches from a MySQL booking database by
 * overriding the hooks of SqlImplementationBase. For each header row, GetInvoice sorts the invoice
 * by its Status column and stores that type, plus any room data, in _invoices under
 * NumberFormatted. FetchInvoiceLinesForInvoices then splits the batch by that type and sets
 * InvoiceLineMode before each base call. CreateSelectInvoiceLinesCommand, GetInvoiceLine and
 * AddLinesToInvoice all branch on that mode, so they depend on GetInvoice having recorded every
 * invoice first. The EHF path sets Settings.HotelNumber for each hotel before fetching invoices,
 * and every query built here filters on that value. Payments are read through their own query, and
 * ledger transactions are added when a ledger account is present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Generics;
using Galsarix.Ics.ServiceContracts;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using CreditorInfo = Galsarix.Ics.ServiceContracts.CreditorInfo;
using Invoice = Galsarix.Ics.ServiceContracts.Invoice;
using Range = Galsarix.Ics.ServiceContracts.Range;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Keeps per-export state in instance fields (_invoices, InvoiceLineMode) and in the shared
    /// Settings object, which the EHF path changes.
    /// </summary>
    public class EasynetbookingImplementation : SqlImplementationBase<EasynetbookingSettings>
    {
        /// <summary>
        /// Used only by GetPayment to turn a payment and its ledger account into ledger
        /// transactions.
        /// </summary>
        private readonly PaymentLedgerTransactionsGenerator _paymentLedgerTransactionsGenerator;
        private readonly CountryCodes _countryCodes = new CountryCodes();
        /// <summary>
        /// Keyed by Invoice.NumberFormatted and filled by GetInvoice. FetchInvoiceLinesForInvoices
        /// and AddLinesToInvoice look entries up by indexer, which throws for an invoice GetInvoice
        /// never saw. Nothing in this class clears it, so entries pile up over the instance's
        /// lifetime and a repeated number overwrites the older entry.
        /// </summary>
        private readonly Dictionary<string, EasynetbookingInvoice> _invoices = new Dictionary<string, EasynetbookingInvoice>();
        /// <summary>
        /// Invoices dated on or after this cutoff get their totals from the per-account columns
        /// (GetVatAccountInfo), whatever their type.
        /// </summary>
        private readonly DateTime _useAccountInformationFrom = new DateTime(2014, 12, 11);
        /// <summary>
        /// For invoices dated before this cutoff, AddLinesToInvoice replaces the header Amount with
        /// the sum of the line amounts.
        /// </summary>
        private readonly DateTime _useInvoiceLinesBeforeDate = new DateTime(2014, 8, 8);

        public EasynetbookingImplementation(EasynetbookingSettings settings, PaymentLedgerTransactionsGenerator paymentLedgerTransactionsGenerator)
            : base(settings)
        {
            _paymentLedgerTransactionsGenerator = paymentLedgerTransactionsGenerator;
        }

        /// <summary>
        /// Serves two roles: the type of each invoice, taken from its Status column, and the
        /// current line-fetching mode held in InvoiceLineMode.
        /// </summary>
        private enum InvoiceType : int
        {
            /// <summary>
            /// Status "ROMFAKTURA". Lines are minibar purchases plus one room line built from the
            /// header row.
            /// </summary>
            RoomInvoice,
            /// <summary>
            /// Status "OK_NY". Lines come from the union query over room items and minibar
            /// purchases.
            /// </summary>
            Finished,
            /// <summary>
            /// Credit invoices (numeric status) and "Deleted" rows. No lines are fetched, and
            /// totals come only from header columns.
            /// </summary>
            NoLines
        }

        /// <summary>
        /// Set by FetchInvoiceLinesForInvoices just before each base call and read by the line
        /// hooks. Until it is first set it holds RoomInvoice, the zero value of the enum.
        /// </summary>
        private InvoiceType InvoiceLineMode { get; set; }

        /// <summary>
        /// Per-invoice data taken from the header row. The room fields are filled only for
        /// RoomInvoice rows that have a RoomId, and otherwise keep their defaults.
        /// </summary>
        private class EasynetbookingInvoice
        {
            public InvoiceType Type { get; set; }
            public DateTime RoomArrival { get; set; }
            public DateTime? RoomDeparture { get; set; }
            public string RoomType { get; set; }
            public decimal? RoomPrice { get; set; }
            public decimal? RoomVatRate { get; set; }
            public string RoomSalesAccount { get; set; }
        }

        protected override IDbConnection CreateConnection()
        {
            return new MySqlConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// A configured NextEhfInvoiceId switches the export to the EHF path and ignores the
        /// requested ranges. Open-only export cannot be combined with that path.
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
        /// One FAKTURA_EHF row joined with its HOTELL row, carrying the creditor details used for
        /// every invoice of that hotel.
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
        /// Reads every EHF row from NextEhfInvoiceId upward, groups the rows by hotel, and fetches
        /// each hotel's invoices through FetchWcfInvoices. Each invoice is then enriched with the
        /// EHF organisation number, the creditor details as JSON and the EHF id. All reads run
        /// inside one transaction, which is committed only after every hotel has been processed.
        /// </summary>
        public IEnumerable<IVoucher> FetchEhfInvoices()
        {
            var list = new List<IVoucher>();

            using (var connection = CreateConnection())
            {
                connection.Open();

                using (var transaction = BeginTransaction(connection))
                {
                    var sb = connection.CreateCommand();

                    // These checks are repeated because this public method can be called without
                    // going through FetchInvoiceRanges.
                    if (!Settings.NextEhfInvoiceId.HasValue)
                        throw new Exception("NextEhfInvoiceId must be set");
                    if (Settings.NextEhfInvoiceId.Value <= 0)
                        throw new Exception("NextEhfInvoiceId must be a value above 0");

                    // The id filter is inclusive, so the row whose id equals NextEhfInvoiceId is
                    // returned too. Hotel columns are aliased with a Creditor prefix so that
                    // GetCreditorInfo can read them from the same row.
                    sb.CommandText =
                        "SELECT ehf.faktura_ehf_id Id, ehf.hotellnr HotelNumber, ehf.fakturanr InvoiceNumber, ehf.kundenr CustomerNumber, ehf.sendt_tid SentTime, ehf.sendtav SentByUser, ehf.kunde_orgnr_ehf OrganisationNumber, " +
                        "h.hotellnr CreditorNumber, h.hotellnavn CreditorName, h.adresse CreditorAddress1, h.postnr CreditorZipCode, h.poststed CreditorCity, h.land CreditorCountry, h.telefonnr CreditorPhone, h.orgnr CreditorOrganisationNumber, h.bankgiro CreditorBankAccountNumber, h.hotellemail CreditorEmail, h.iban CreditorBankIban, h.swift CreditorBankBic " +
                        "FROM FAKTURA_EHF AS ehf " +
                        "INNER JOIN HOTELL AS h ON h.hotellnr = ehf.hotellnr " +
                        "WHERE ehf.faktura_ehf_id >= " + Settings.NextEhfInvoiceId.Value;

                    // Keyed as "hotel-invoice", for example "3-1005". If one pair appears in
                    // several EHF rows, only the last row read is kept.
                    var ehfInvoices = new Dictionary<string, EhfInvoiceInfo>();
                        
                    try
                    {
                        using (var reader = CreateReader(sb))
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

                                ehfInvoices[info.HotelNumber + "-" + info.InvoiceNumber] = info;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Wraps any read or mapping failure together with the full query text so
                        // the failing SQL can be seen.
                        throw new Exception("Failed to read data using the following query" + Environment.NewLine + sb.CommandText, ex);
                    }

                    // Each hotel is handled separately because the invoice queries filter on one
                    // hotel number at a time.
                    foreach (var hotelGrouping in ehfInvoices.Values.GroupBy(i => i.HotelNumber))
                    {
                        // All rows in a group come from the same joined HOTELL row, so the first
                        // row's creditor info stands for the whole group.
                        CreditorInfo creditorInfo = hotelGrouping.First().CreditorInfo;

                        // Changes the shared settings object so the queries built by this class
                        // filter on this hotel. After the loop it still holds the last hotel's
                        // number.
                        Settings.HotelNumber = hotelGrouping.Key;

                        // The group's invoice numbers are turned into ranges, and each range is
                        // passed to FetchWcfInvoices with exportOpenOnly false.
                        var ranges = hotelGrouping.Select(g => g.InvoiceNumber).GetRanges();

                        foreach (var range in ranges)
                        {
                            foreach (var invoice in FetchWcfInvoices(range, false))
                            {
                                // Single throws if a fetched invoice number has no matching EHF
                                // row in this hotel group. Duplicates cannot occur, because the
                                // dictionary already merged them.
                                var ehfInfo = hotelGrouping.Single(i => i.InvoiceNumber == invoice.Number);

                                // The organisation number stored with the EHF row replaces the
                                // debtor's value only when it is non-empty.
                                if (!string.IsNullOrEmpty(ehfInfo.OrganisationNumber))
                                    invoice.Debtor.OrganisationNumber = ehfInfo.OrganisationNumber;

                                // The EHF id is written with the invariant culture so it appears
                                // as plain digits, for example "42".
                                invoice.Properties = invoice.Properties
                                    .AddOrCreate("CreditorInfoJson", JsonConvert.SerializeObject(creditorInfo))
                                    .AddOrCreate("EasyNetBookingEhfInvoiceId", ehfInfo.Id.ToString(CultureInfo.InvariantCulture));

                                list.Add(invoice);
                            }
                        }
                    }

                    transaction.Commit();
                }
            }

            return list;
        }

        /// <summary>
        /// ToArray makes sure the guest-name lookup changes the same invoice objects that are
        /// returned, instead of re-running a lazy sequence.
        /// </summary>
        protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
        {
            var invoices = base.ReadInvoices(command, range, exportOpenOnly).ToArray();

            GetGuestNamesForInvoices(command.Connection, invoices);

            return invoices;
        }

        private static string AddInParameters(IDbCommand command, IEnumerable<string> values)
        {
            var names = new List<string>();

            foreach (var value in values)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + command.Parameters.Count.ToString(CultureInfo.InvariantCulture);
                // A null value is sent as DBNull so the provider receives a SQL NULL.
                parameter.Value = (object)value ?? DBNull.Value;
                command.Parameters.Add(parameter);
                names.Add(parameter.ParameterName);
            }

            return names.Count == 0 ? "''" : string.Join(",", names);
        }

        /// <summary>
        /// Looks up guest names for each invoice through the reservations joined to it. Each
        /// invoice with at least one name gets "Faktura for: " plus the comma-joined distinct names
        /// appended to its Text. Invoices without guests are left unchanged.
        /// </summary>
        private void GetGuestNamesForInvoices(IDbConnection connection, Invoice[] invoices)
        {
            var dictionary = new Dictionary<string, HashSet<string>>(invoices.Length);

            // Queries in batches of 100 invoices so each IN list, and so each command's parameter
            // count, stays bounded.
            foreach (var chunk in invoices.Chunk(100))
            {
                using (var command = connection.CreateCommand())
                {
                    // Names equal to '?' are excluded. Ordering by name makes each appended list
                    // alphabetical, because HashSet keeps insertion order when nothing is removed.
                    command.CommandText =
                        "SELECT a.navn, b.fakturanr " +
                        "FROM BEBOER a, RESERVASJON b " +
                        "WHERE a.hotellnr = " + Settings.HotelNumber + " " +
                            "AND a.hotellnr = b.hotellnr " +
                            "AND a.referansenr = b.referansenr " +
                            "AND b.fakturanr IN (" + AddInParameters(command, chunk.Select(c => c.NumberFormatted)) + ") " +
                            "AND a.navn <> '?' " +
                        "ORDER BY a.navn"; // order by name for easier debugging

                    try
                    {
                        using (var reader = CreateReader(command))
                        {
                            while (reader.Read())
                            {
                                var invoiceNumber = ReadString(reader, "fakturanr");
                                var name = ReadString(reader, "navn");

                                // A HashSet drops a guest name that is listed twice for the same
                                // invoice.
                                if (!dictionary.ContainsKey(invoiceNumber))
                                    dictionary[invoiceNumber] = new HashSet<string>();

                                dictionary[invoiceNumber].Add(name);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to read guest names using the following command" + Environment.NewLine + command.CommandText, ex);
                    }
                }
            }

            foreach (var kvp in dictionary)
            {
                // Matches on the formatted number that was sent as the IN parameter. Single throws
                // if two invoices in the batch share a formatted number.
                var invoice = invoices.Single(i => i.NumberFormatted == kvp.Key);

                var textToAppend = "Faktura for: " + string.Join(", ", kvp.Value);

                invoice.Text = invoice.Text.Append(textToAppend);
            }
        }

        /// <summary>
        /// Reads one invoice header row and adds company naming, the optional PDF, the invoice
        /// type, the room data, and totals parsed from the VAT columns.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            // When a company is set, the company becomes the debtor name and the person's name
            // moves to DebtorReference. Without a company, the person's name stays as the debtor
            // name.
            var company = ReadString(reader, "Company");
            
            // Easynetbooking has no debtor references, so we populate the debtor reference field from the name field
            if (!string.IsNullOrEmpty(company))
            {
                invoice.DebtorReference = invoice.Debtor.Name;
                invoice.Debtor.Name = company;
            }

            GetPrintedDocument(invoice, reader);

            InvoiceType invoiceType;
            // Maps Status to a type: "OK_NY" gives Finished, "ROMFAKTURA" gives RoomInvoice, an
            // all-digit value or "Deleted" gives NoLines, and any other value stops the export
            // with an exception.
            var status = ReadString(reader, "Status");
            
            if (status == "OK_NY")
            {
                invoiceType = InvoiceType.Finished;
            }
            else if (status == "ROMFAKTURA")
            {
                invoiceType = InvoiceType.RoomInvoice;
            }
            else if (status.IsNumber()) // Credit invoice
            {
                invoiceType = InvoiceType.NoLines;
            }
            else if (status == "Deleted") // Shouldn't happen, but historical data contains them so rather ignore than fail
            {
                invoiceType = InvoiceType.NoLines;
            }
            else
            {
                throw new Exception("Unknown invoice status '" + status + "' for invoice " + invoice.NumberFormatted);
            }

            var ebInvoice = new EasynetbookingInvoice
            {
                Type = invoiceType
            };

            // The left-joined VARER columns are empty when an invoice has no room item.
            // RoomArrival is required once a RoomId exists, because it becomes the date of the
            // synthetic room line.
            if (invoiceType == InvoiceType.RoomInvoice && !string.IsNullOrEmpty(ReadString(reader, "RoomId")))
            {
                var roomArrival = ReadDate(reader, "RoomArrival");
                if (!roomArrival.HasValue)
                    throw new Exception("RoomArrival not set for invoice " + invoice.NumberFormatted);
                ebInvoice.RoomArrival = roomArrival.Value;
                ebInvoice.RoomDeparture = ReadDate(reader, "RoomDeparture");
                ebInvoice.RoomType = ReadString(reader, "RoomType");
                ebInvoice.RoomPrice = ReadDecimal(reader, "RoomPrice");
                ebInvoice.RoomVatRate = ReadDecimal(reader, "RoomVatRate");
                ebInvoice.RoomSalesAccount = ReadString(reader, "RoomSalesAccount");
            }

            // Stored for every type, including NoLines, so FetchInvoiceLinesForInvoices can look
            // up every invoice in the batch.
            _invoices[invoice.NumberFormatted] = ebInvoice;

            // From the account-info cutoff, every type takes its totals from the account columns.
            // Before it, only NoLines invoices parse the per-rate columns. RoomInvoice and
            // Finished totals are then derived from their lines in AddLinesToInvoice.
            if (invoice.Date >= _useAccountInformationFrom)
            {
                GetVatAccountInfo(invoice, reader);

                if (invoice.Totals != null)
                {
                    // Net is the gross amount minus the summed VAT. For example, Amount 1250 with
                    // VAT totals 200 and 50 gives NetAmount 1000 and VatAmount 250.
                    invoice.NetAmount = invoice.Amount - invoice.Totals.Sum(t => t.VatAmount);
                    invoice.VatAmount = invoice.Totals.Sum(t => t.VatAmount);
                }
            }
            else if (invoiceType == InvoiceType.NoLines)
            {
                GetVatInfo(invoice, reader);

                if (invoice.Totals != null)
                {
                    invoice.NetAmount = invoice.Amount - invoice.Totals.Sum(t => t.VatAmount);
                    invoice.VatAmount = invoice.Totals.Sum(t => t.VatAmount);
                }
            }

            return invoice;
        }

        /// <summary>
        /// Prices are VAT-inclusive, so the net amount is the gross amount divided by (1 +
        /// VatRate). For example, 125 at a rate of 0.25 gives net 100 and VAT 25. A missing Amount
        /// gives net 0 and, through nullable arithmetic, a null VatAmount. A missing VatRate stops
        /// the export.
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);

            var vatRate = ReadDecimal(reader, "VatRate");

            if (vatRate == null)
                throw new Exception("VAT rate not specified");

            // prices are including VAT
            var netAmount = invoiceLine.Amount.GetValueOrDefault() / (1m + vatRate.Value);

            invoiceLine.NetAmount = netAmount;
            invoiceLine.VatAmount = invoiceLine.Amount - netAmount;

            // RoomInvoice lines keep the text the base read. Finished lines with empty text get a
            // room description. Any other mode throws.
            switch (InvoiceLineMode)
            {
                case InvoiceType.RoomInvoice:
                    {
                        break;
                    }

                case InvoiceType.Finished:
                    {
                        // Room rows from the union query have a NULL Text, so they receive the
                        // room type and stay dates. Minibar rows keep their item name.
                        if (string.IsNullOrEmpty(invoiceLine.Text))
                        {
                            var arrival = ReadDate(reader, "Arrival");
                            var departure = ReadDate(reader, "Departure");
                            var type = ReadString(reader, "RoomType");

                            invoiceLine.Text = GetRoomText(type, arrival, departure);
                        }
                        break;
                    }

                default:
                    throw new Exception("Unexpected InvoiceType " + InvoiceLineMode);
            }

            return invoiceLine;
        }

        /// <summary>
        /// Builds a text of the form "type (arrival-departure)", leaving out whichever parts are
        /// missing. Only a departure gives "type (-date)", and nothing at all gives an empty
        /// string. Dates use ToShortDateString, so their format follows the current culture.
        /// </summary>
        private static string GetRoomText(string type, DateTime? arrival, DateTime? departure)
        {
            var text = "";

            if (!string.IsNullOrEmpty(type))
            {
                if (!string.IsNullOrEmpty(text)) text += " ";
                text += type;
            }

            if (arrival != null || departure != null)
            {
                if (!string.IsNullOrEmpty(text)) text += " ";
                text += "(";
                if (arrival != null)
                    text += arrival.Value.ToShortDateString();
                if (departure != null)
                    text += "-" + departure.Value.ToShortDateString();
                text += ")";
            }

            return text;
        }

        /// <summary>
        /// For RoomInvoice mode, first adds a synthetic room line built from the header data stored
        /// in _invoices. Then, unless the mode is NoLines, it replaces the header net and VAT with
        /// the sums over the lines before handing the lines to the base.
        /// </summary>
        protected override void AddLinesToInvoice(IList<InvoiceLine> lines, Invoice invoice)
        {
            if (InvoiceLineMode == InvoiceType.RoomInvoice)
            {
                var ehfInvoice = _invoices[invoice.NumberFormatted];

                // The room line cannot be split into net and VAT without a rate, so a missing
                // RoomVatRate stops the export.
                if (ehfInvoice.RoomVatRate == null)
                    throw new Exception("RoomVatRate not set for invoice " + invoice.NumberFormatted);

                // For example, RoomPrice 1250 at a rate of 0.25 gives net 1000 and VAT 250. A null
                // price gives net 0 and a line with null Amount and VatAmount.
                var netAmount = (ehfInvoice.RoomPrice ?? 0) / (1m + ehfInvoice.RoomVatRate.Value); 

                lines.Add(new InvoiceLine
                {
                    Amount = ehfInvoice.RoomPrice,
                    NetAmount = netAmount,
                    VatAmount = ehfInvoice.RoomPrice - netAmount,
                    Text = GetRoomText(ehfInvoice.RoomType, ehfInvoice.RoomArrival, ehfInvoice.RoomDeparture),
                    Date = ehfInvoice.RoomArrival,
                    SalesAccount = ehfInvoice.RoomSalesAccount
                });
            }

            // NetAmount will be sum of lines for credit invoices
            if (InvoiceLineMode != InvoiceType.NoLines)
            {
                // These line sums overwrite any totals set by GetInvoice, so the header VAT
                // columns only matter for invoices without lines.
                invoice.NetAmount = lines.Sum(l => l.NetAmount);
                invoice.VatAmount = lines.Sum(l => l.VatAmount);
                
                if (invoice.Date < _useInvoiceLinesBeforeDate)
                {
                    // Only for invoices before the line cutoff is the gross Amount also rebuilt
                    // from the lines, with missing line amounts counted as 0.
                    invoice.Amount = lines.Sum(l => l.Amount ?? 0);
                }
            }

            base.AddLinesToInvoice(lines, invoice);
        }

        /// <summary>
        /// When the address has a country name but no country code, tries to derive the code
        /// through CountryCodes. Any lookup failure is swallowed and the code is left empty.
        /// </summary>
        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            var debtor = base.GetDebtor(reader, includeAddress, allowEmptyNumber);

            if (includeAddress && debtor != null && string.IsNullOrEmpty(debtor.Address.CountryCode) &&
                !string.IsNullOrEmpty(debtor.Address.Country))
            {
                try
                {
                    debtor.Address.CountryCode = _countryCodes.GetCountryCode(debtor.Address.Country);
                }
                catch
                {
                }
            }

            return debtor;
        }

        /// <summary>
        /// Builds the invoice header query for one hotel and one invoice-number range. The column
        /// aliases must match the names read by GetInvoice, GetDebtor, GetPrintedDocument and the
        /// VAT parsers.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection,
            IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            IDbConnection conn = transaction.Connection;

            var sb = "select ";

            if (exportOpenOnly)
            {
                // The Remainder column exists only in open-only queries.
                sb += "f.restbelop AS Remainder, ";
            }

            // CreditInvoiceNumber carries the status only when it is all digits, the same test
            // GetInvoice uses for credit invoices. The VARER join supplies the room columns, and
            // VAT percentages are divided by 100 to become rates.
            sb += "f.fakturabelop AS Amount, " +
                "f.fakturamva_grunnlag AS NetInfo, " +
                "f.fakturamva AS VatInfo, " +
                "f.fakturamva_grunnlag_konto AS NetAccountInfo, " +
                "f.fakturamva_konto AS VatAccountInfo, " +
                "f.fakturaurl AS PdfUrl, " +
                "f.fakturanr AS InvoiceNumber, " +
                "f.fakturadato AS InvoiceDate, " +
                "f.betalingsfrist AS DueDate, " +
                "IF(f.kontantfaktura='yes', 1, 0) AS CashInvoice, " +
                "f.fakturamelding AS Text, " +
                "f.kidnr AS Kid, " +
                "IF(f.status REGEXP '^[0-9]+$', f.status, NULL) AS CreditInvoiceNumber, " +
                "f.status, " +
                "f.kundenr AS CustomerNumber, " +
                "f.deres_ref AS Reference, " +
                "CONCAT(k.fornavn, ' ', k.etternavn) AS Name, " +
                "k.firma AS Company, " +
                "k.adresse AS Address1, " +
                "k.postnr AS ZipCode, " +
                "k.poststed AS City, " +
                "k.land AS Country, " +
                "k.landskode AS CountryCode, " +
                "k.telefonnr AS Phone, " +
                "k.mailadresse AS Email, " +
                "k.mobile AS CellPhone, " +
                "k.kunde_orgnr AS OrganisationNumber, " +
                "'NOK' AS CurrencyCode, " +
                "'NO' AS LanguageCode, " +
                "v.varernr AS RoomId, " +
                "v.ankomst RoomArrival, " +
                "v.avreise RoomDeparture, " +
                "v.romtype RoomType, " +
                "v.totalrompris RoomPrice, " +
                "v.varerMVA/100 RoomVatRate, " +
                "v.salgskonto RoomSalesAccount " +
                "from FAKTURA AS f left join KUNDE AS k on f.kundenr = k.kundenr AND k.hotellnr = f.hotellnr left join VARER v on v.hotellnr = f.hotellnr AND v.fakturanr = f.fakturanr ";

            // Settings.HotelNumber may have been set by FetchEhfInvoices just before this runs.
            sb += " where f.hotellnr = " + Settings.HotelNumber;

            if (exportOpenOnly)
            {
                sb += " and f.restbelop <> 0";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                // The configured filter is inserted as written inside parentheses, so it must use
                // the table aliases f and k, or v for room items.
                sb += " and (" + Settings.SqlFilter + ") ";
            }

            if (range.From != null)
            {
                sb += " and f.fakturanr >= " + range.From.Value;
            }

            if (range.To != null)
            {
                sb += " and f.fakturanr <= " + range.To.Value;
            }

            if (Settings.StartDate != null)
            {
                // StartDate is written with the invariant culture as yyyy/MM/dd, so the date
                // literal does not depend on the machine's culture.
                sb += string.Format(" AND f.fakturadato >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            sb += " order by f.fakturanr";

            if (Settings.MaximumRows != null)
                sb += " limit " + Settings.MaximumRows.Value;

            // String.Format fills {0} with the database name and {1} with ObjectOwner. Any other
            // brace in the text, including one inside SqlFilter, makes Format throw a
            // FormatException.
            command.CommandText = String.Format(sb, conn.Database, Settings.ObjectOwner);

            return command;
        }

        /// <summary>
        /// Fetches lines in up to two passes, room invoices first and then finished invoices. It
        /// sets InvoiceLineMode before each base call so the line hooks build the matching query
        /// and lines. NoLines invoices are never passed on. Every invoice must already be in
        /// _invoices, or the lookup throws.
        /// </summary>
        protected override void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            var roomInvoices = invoices.Where(i => _invoices[i.NumberFormatted].Type == InvoiceType.RoomInvoice).ToArray();

            if (roomInvoices.Any())
            {
                InvoiceLineMode = InvoiceType.RoomInvoice;
                base.FetchInvoiceLinesForInvoices(connection, transaction, roomInvoices);
            }

            var pageableInvoices = invoices.Where(i => _invoices[i.NumberFormatted].Type == InvoiceType.Finished).ToArray();

            if (pageableInvoices.Any())
            {
                InvoiceLineMode = InvoiceType.Finished;
                base.FetchInvoiceLinesForInvoices(connection, transaction, pageableInvoices);
            }
        }

        /// <summary>
        /// Chooses the line query by InvoiceLineMode. The IN parameters are added to this same
        /// command, so the returned command carries them.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection,
            IDbTransaction transaction, Invoice[] invoices)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            IDbConnection conn = transaction.Connection;
            string sb;

            switch (InvoiceLineMode)
            {
                case InvoiceType.RoomInvoice:
                    {
                        // Room mode returns minibar purchases tied to the invoice through their
                        // room item. The room line itself is added later in AddLinesToInvoice.
                        sb = "SELECT v.fakturanr AS InvoiceNumber, p.varenavn AS Text, p.kjopsdato AS Date, p.pris AS Amount, p.itemMVA/100 AS VatRate, p.salgskonto SalesAccount from MINIBARKJOP p " +
                            "INNER JOIN VARER v ON v.hotellnr = p.hotellnr " +
                            "AND v.varernr = p.varernr " +
                            " where p.hotellnr = " + Settings.HotelNumber +
                            " AND v.fakturanr IN (" + AddInParameters(command, invoices.Select(i => i.NumberFormatted)) + ")";
                        break;
                    }

                case InvoiceType.Finished:
                    {
                        // Finished mode unions room items (Type 1, Id prefixed 'V') with minibar
                        // purchases (Type 2, Id prefixed 'M', fakturanr forced to 0). These are
                        // joined to the requested invoices through the reservation reference. The
                        // final l.fakturanr = '0' keeps every minibar purchase but only room items
                        // not billed on their own invoice. InvoiceNumber comes from the
                        // reservation.
                        sb = @"SELECT l.*, r.fakturanr AS InvoiceNumber FROM (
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
                        WHERE hotellnr = " + Settings.HotelNumber + @"
                        UNION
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
                        INNER JOIN RESERVASJON r ON r.hotellnr = " + Settings.HotelNumber + @"
                        AND r.fakturanr IN (" + AddInParameters(command, invoices.Select(i => i.NumberFormatted)) + @") 
                        AND r.referansenr = l.referansenr 
                        AND l.fakturanr = '0'";

                        break;
                    }

                case InvoiceType.NoLines:
                    // NoLines invoices get no line query at all.
                    return null;

                default:
                    throw new Exception("Unexcepted InvoiceType " + InvoiceLineMode);
            }

            command.CommandText = String.Format(sb, conn.Database, Settings.ObjectOwner);

            return command;
        }

        /// <summary>
        /// Builds the payment query for one hotel and one payment-number range, with customer
        /// columns aliased as GetDebtor expects.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction,
            Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            IDbConnection conn = transaction.Connection;
            string sb =
                "select b.innbetalingsnr PaymentNumber, b.fakturanr InvoiceNumber, b.referansenr ReferenceNumber, b.innbetalingsdato PaymentDate, b.betalingsmetode_ny Text, 'NOK' AS CurrencyCode, b.innbetalingsbelop Amount, " +
                "b.konto AS LedgerAccount, k.kundenr AS CustomerNumber, CONCAT(k.fornavn, ' ', k.etternavn) AS Name, k.firma AS Company, k.adresse AS Address1, k.postnr AS ZipCode, " +
                "k.poststed AS City, k.land AS Country, k.landskode AS CountryCode, k.telefonnr AS Phone, k.mailadresse AS Email, k.mobile AS CellPhone, k.kunde_orgnr AS OrganisationNumber " +
                "from INNBETALING b left join KUNDE AS k on b.kundenr = k.kundenr AND k.hotellnr = " + Settings.HotelNumber +
                " where b.hotellnr = " + Settings.HotelNumber;

            if (!Settings.GetPaymentsWithoutInvoiceNumber)
            {
                // Payments with invoice number 0 are excluded unless the settings ask for payments
                // without an invoice.
                sb += " and b.fakturanr <> 0";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                // The same filter text is used here as for invoices, but in this query the payment
                // table alias is b.
                sb += " and (" + Settings.SqlFilter + ") ";
            }

            if (range.From != null)
            {
                sb += " and b.innbetalingsnr >= " + range.From.Value;
            }

            if (range.To != null)
            {
                sb += " and b.innbetalingsnr <= " + range.To.Value;
            }

            if (Settings.StartDate != null)
            {
                sb += string.Format(" AND b.innbetalingsdato >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            sb += " order by b.innbetalingsnr";

            command.CommandText = String.Format(sb, conn.Database, Settings.ObjectOwner);

            return command;
        }

        /// <summary>
        /// Adjusts a payment read by the base: a missing invoice number becomes null and the
        /// reference is added to the text. A company name takes over the debtor name, and ledger
        /// transactions are added when the row names a ledger account.
        /// </summary>
        protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            var payment = base.GetPayment(reader, debtor);

            // Empty, null or all-zero invoice numbers such as "000" count as no invoice.
            if (string.IsNullOrEmpty((payment.InvoiceNumber ?? "").TrimStart('0')))
            {
                payment.InvoiceNumber = null;

                // We have no details of the beeing paid for stored in our system (such as which invoice this affects), so add reference as text to the payment record
                // This is based on the assumption that the Refrence is assigned by our customer to a given invoice or set of invoices prior to payment.
                var reference = ReadString(reader, "ReferenceNumber");
                // The reference is appended only if it has a non-zero digit. For example, text
                // "Card" with reference "0042" becomes "Card, 0042", while "000" is skipped.
                if (!string.IsNullOrEmpty((reference ?? "").TrimStart('0')))
                {
                    payment.Text = payment.Text + ", " + reference;
                }
            }

            var company = ReadString(reader, "Company");

            // Unlike invoices, the person's name is not kept anywhere else when a company replaces
            // it.
            if (!string.IsNullOrEmpty(company))
                payment.Debtor.Name = company;

            var ledgerAccount = ReadString(reader, "LedgerAccount");

            if (!string.IsNullOrEmpty(ledgerAccount))
            {
                // The generated transactions are converted to the service-contract form and stored
                // as an array on the payment.
                payment.LedgerTransactions = _paymentLedgerTransactionsGenerator
                    .Generate(payment, ledgerAccount)
                    .Select(l => l.AsWcfLedgerTransaction())
                    .ToArray();
            }

            return payment;
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // An empty database query gives null instead of calling the base.
            if (string.IsNullOrEmpty(databaseQuery))
                return null;

            return base.FetchDatabases(connection, databaseQuery);
        }

        /// <summary>
        /// Downloads the invoice PDF only when GetPrintedInvoices is enabled, the invoice has no
        /// Remainder, and the row has a URL. A download failure is rethrown with the invoice and
        /// the URL.
        /// </summary>
        private void GetPrintedDocument(Invoice invoice, IDataRecord reader)
        {
            if (Settings.GetPrintedInvoices)
            {
                if (invoice.Remainder == null)
                {
                    var url = ReadString(reader, "PdfUrl");

                    if (!string.IsNullOrEmpty(url))
                    {
                        try
                        {
                            invoice.PrintedInvoice = new Attachment
                            {
                                ContentType = "application/pdf",
                                Name = invoice.NumberFormatted + ".pdf",
                                File = GetPrintedDocument(url)
                            };
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Failed to get printed invoice for " + invoice + " from " + url, ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the whole document into memory synchronously with WebClient.
        /// </summary>
        private static byte[] GetPrintedDocument(string url)
        {
            using (var wc = new WebClient())
            {
                return wc.DownloadData(url);
            }
        }

        /// <summary>
        /// Parses the per-account VAT and net columns into TotalLines. Both columns are
        /// ';'-separated lists of "account:amount" pairs, matched by position. The account comes
        /// from the VAT entry, and only the amount of each net entry is used. For example, VAT
        /// "2700:250" with net "3000:1000" gives one line: account 2700, net 1000, VAT 250.
        /// </summary>
        private static void GetVatAccountInfo(Invoice invoice, IDataRecord reader)
        {
            var net = ReadString(reader, "NetAccountInfo");
            var vat = ReadString(reader, "VatAccountInfo");

            if (string.IsNullOrEmpty(vat))
                throw new Exception("Missing VAT account info for invoice " + invoice.NumberFormatted);

            if (string.IsNullOrEmpty(net))
                throw new Exception("Missing Net account info for invoice " + invoice.NumberFormatted);

            var totalLines = new List<TotalLine>();

            try
            {
                var vatInfos = vat.Split(';');

                if (!vatInfos.Any())
                    throw new Exception("No VAT account entries");

                var netInfos = net.Split(';');

                if (!netInfos.Any())
                    throw new Exception("No Net account entries");

                var indexed = vatInfos.Select((r, i) => new {Value = r, Index = i});
                foreach (var i in indexed)
                {
                    var parts = i.Value.Split(':');

                    if (parts.Length < 2)
                        throw new Exception("Invalid VAT rate info: " + vat);

                    // A net list shorter than the VAT list throws IndexOutOfRangeException, which
                    // the catch wraps. Extra net entries are ignored.
                    var netParts = netInfos[i.Index].Split(':');

                    if (netParts.Length < 2)
                        throw new Exception("Invalid Net rate info: " + net);

                    var generalLedgerAccount = parts[0];
                    // Amounts are parsed with the invariant culture, so a dot is the decimal
                    // separator.
                    var netAmount = Convert.ToDecimal(netParts[1], CultureInfo.InvariantCulture);
                    var vatAmount = Convert.ToDecimal(parts[1], CultureInfo.InvariantCulture);

                    totalLines.Add(new TotalLine
                    {
                        NetAmount = netAmount,
                        VatAmount = vatAmount,
                        GeneralLedgerAccount = generalLedgerAccount
                    });
                }

                // easynetbooking currently has some data that didn't get decimals right
                decimal rounding = invoice.Amount - totalLines.Sum(t => t.NetAmount.GetValueOrDefault() + t.VatAmount.GetValueOrDefault());
                // A difference of less than 1 between Amount and the parsed totals is added as a
                // rounding line. For example, Amount 1250.40 against totals of 1250 adds Rounding
                // 0.40. A difference of 1 or more adds no line and is left as it is.
                if (Math.Abs(rounding) < 1)
                {
                    totalLines.Add(new TotalLine
                    {
                        Rounding = rounding
                    });
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get account info for invoice " + invoice.NumberFormatted, ex);
            }

            invoice.Totals = totalLines.ToArray();
        }

        /// <summary>
        /// Works like GetVatAccountInfo, but uses the per-rate NetInfo and VatInfo columns and sets
        /// no ledger account. Only the amount after the first ':' of each entry is used. Errors
        /// report the invoice number and the raw VAT text.
        /// </summary>
        private static void GetVatInfo(Invoice invoice, IDataRecord reader)
        {
            var net = ReadString(reader, "NetInfo");
            var vat = ReadString(reader, "VatInfo");

            if (string.IsNullOrEmpty(vat))
                throw new Exception("Missing VAT info for invoice " + invoice.NumberFormatted);

            if (string.IsNullOrEmpty(net))
                throw new Exception("Missing Net info for invoice " + invoice.NumberFormatted);

            var totalLines = new List<TotalLine>();

            try
            {
                var vatInfos = vat.Split(';');

                if (!vatInfos.Any())
                    throw new Exception("No VAT info entries");

                var netInfos = net.Split(';');

                if (!netInfos.Any())
                    throw new Exception("No Net info entries");
                
                var indexed = vatInfos.Select((r, i) => new { Value = r, Index = i });
                
                foreach (var i in indexed)
                {
                    var parts = i.Value.Split(':');

                    if (parts.Length < 2)
                        throw new Exception("Invalid VAT rate info: " + vat);

                    // Pairs entries by position, so the net list must have at least as many
                    // entries as the VAT list.
                    var netParts = netInfos[i.Index].Split(':');
                    if (netParts.Length < 2)
                        throw new Exception("Invalid Net rate info: " + net);

                    var netAmount = Convert.ToDecimal(netParts[1], CultureInfo.InvariantCulture);
                    var vatAmount = Convert.ToDecimal(parts[1], CultureInfo.InvariantCulture);

                    totalLines.Add(new TotalLine
                    {
                        NetAmount = netAmount,
                        VatAmount = vatAmount
                    });
                }

                // easynetbooking currently has some data that didn't get decimals right
                decimal rounding = invoice.Amount - totalLines.Sum(t => t.NetAmount.GetValueOrDefault() + t.VatAmount.GetValueOrDefault());
                // Uses the same rule as the account path: a difference under 1 becomes a rounding
                // line, and a larger one is left as it is.
                if (Math.Abs(rounding) < 1)
                {
                    totalLines.Add(new TotalLine
                    {
                        Rounding = rounding
                    });
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get VAT info for invoice " + invoice.Number + ", value was '" + vat + "'", ex);
            }

            invoice.Totals = totalLines.ToArray();
        }
    }

}
