/*
 * Reads invoices, invoice lines and payments from an order database on SQL Server, and books
 * interest-note vouchers back into it as payment rows. GetInvoice stores each invoice's work
 * amount and VAT rate in _invoices. AddLinesToInvoice reads that entry later to add a work line,
 * so an invoice must be read before its lines are added. DeliverVouchers drops vouchers already
 * found in payment texts, checks that every invoice number exists and fills _orderIds, which
 * CreateInsertVoucherCommand requires before it can build an insert. Each invoice query text that
 * is built is kept so it can be reported when an invoice number is not found.
 */
namespace Galsarix.Ics.Client.Sql
{
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.Library.Translation;
    using Galsarix.Ics.ServiceContracts;
    using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
    using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
    using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public class FutureImplementation : SqlImplementationBase<FutureSettings>
    {
        #region Private Fields

        /// <summary>
        /// Keyed by Invoice.NumberFormatted. Filled in GetInvoice and read in AddLinesToInvoice,
        /// where a missing key throws. It is never cleared, so reading the same number again
        /// overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<string, FutureInvoice> _invoices;
        /// <summary>
        /// Only ever appended to. Every invoice query built by this instance is listed in the
        /// exception DeliverVouchers throws for unknown invoice numbers.
        /// </summary>
        private readonly List<string> _createSelectInvoicesCommandTexts = new List<string>();

        #endregion

        #region Private Fields

        /// <summary>
        /// Maps invoice NumberFormatted to the order ID (SourceEntryId). It stays null until
        /// DeliverVouchers runs and is replaced on each later call.
        /// </summary>
        private Dictionary<string, string> _orderIds;

        #endregion

        #region Constructors

        public FutureImplementation(FutureSettings settings) : base(settings)
        {
            _invoices = new Dictionary<string, FutureInvoice>();
        }

        #endregion

        #region Protected Methods

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // CarRegNo comes from o.OR_BILREGNR in the invoice query. When present, it is put in
            // front of the text as its own line.
            var carRegistrationNo = ReadString(reader, "CarRegNo");
            if (!carRegistrationNo.IsNullOrWhiteSpace())
            {
                // Trim removes the trailing newline when the text is empty: registration "AB12345"
                // with empty text gives "Regnr. AB12345".
                invoice.Text = ("Regnr. " + carRegistrationNo + Environment.NewLine + invoice.Text).Trim();
            }

            if (string.IsNullOrEmpty(invoice.Debtor.Email))
            { // Invoice email not set, use general email if available
                invoice.Debtor.Email = ReadString(reader, "Email2");
            }

            // The stored rate is a percentage and is turned into a fraction: 25 becomes 0.25. A
            // null rate becomes 0, so the work line then carries no VAT.
            _invoices[invoice.NumberFormatted] = new FutureInvoice
                                                     {
                                                         WorkAmount = ReadDecimal(reader, "WorkAmount"),
                                                         VatRate = (ReadDecimal(reader, "VatRate") ?? 0m) / 100
                                                     };
            // Null when no PDF for this invoice number is found under InvoicePath.
            invoice.PrintedInvoice = GetPrintedInvoice(invoice.NumberFormatted);
            return invoice;
        }

        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            // The BT_OPPKRAV column is selected by CreateSelectInvoicesCommand and passed on as an
            // invoice property under the payment-terms table name.
            properties.Add("BETALINGSBETINGELSE.BT_OPPKRAV", ReadString(reader, "BT_OPPKRAV"));
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            // CashInvoice is 1 when the invoice and due dates are the same day (compared as
            // yyyy/mm/dd text, so time of day is ignored) and the total is positive, or when the
            // payment terms give zero credit days, or when the optional configured criterion
            // holds.
            var cmdTxt = "SELECT CASE WHEN (CONVERT(VARCHAR(10),o.OR_FAKTURADATO,111) = CONVERT(VARCHAR(10),o.OR_FORFALLSDATO,111) AND o.OR_SUM_INKL_MVA > 0) OR (bt.BT_DAGERKREDITT = 0) ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                cmdTxt += "OR (" + Settings.CashInvoiceCriteria + ") ";
            }
            cmdTxt += "THEN 1 ELSE 0 END CashInvoice, " +
                "CASE WHEN bt.BT_OPPKRAV = 1 ";
            // NoMonitoring is 1 when the payment terms have BT_OPPKRAV set or the optional
            // configured criterion holds.
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                cmdTxt += "OR (" + Settings.NoInvoiceMonitoringCriteria + ") ";
            }
            cmdTxt += "THEN 1 ELSE 0 END NoMonitoring, ";
            // The NoDebtorMonitoring column exists only when its criterion is configured;
            // otherwise the result set has no such column.
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                cmdTxt += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }
            cmdTxt += "k.KU_ID CustomerNumber, " +
                "o.OR_ID SourceEntryId, " +
                "o.OR_FAKTURANR InvoiceNumber, " +
                "RTrim(o.OR_KUNDEREF) Reference, " +
                "RTrim(k.KU_NAVN) Name, " +
                "RTrim(k.KU_ADRESSE1) Address1, " +
                "RTrim(k.KU_ADRESSE2) Address2, " +
                "RTrim(p.PO_ID) ZipCode, " +
                "RTrim(p.PO_NAVN) City, " +
                "RTrim(k.KU_BRUKER_TELEFON) PrivatePhone, " +
                "RTrim(k.KU_TELEFON) Phone, " +
                "CONVERT(varchar(8), o.OR_FAKTURADATO, 112) InvoiceDate, " +
                "CONVERT(varchar(8), o.OR_FORFALLSDATO, 112) DueDate, " +
                "CONVERT(varchar(8), o.OR_LEVDATO, 112) DeliveryDate, ";
            if (exportOpenOnly)
            {
                // Remainder is the total including VAT plus rounding, minus all counted payments.
                // For example, 1000 + 0.40 − 600 gives 400.40.
                cmdTxt += "(o.OR_SUM_INKL_MVA + o.OR_SUM_OREAVR - ISNULL(b.PaidAmount, 0)) Remainder, ";
            }
            cmdTxt += "o.OR_SUM_INKL_MVA + o.OR_SUM_OREAVR Amount, " +
                "o.OR_SUM_MVA VatAmount, " +
                "o.OR_SUM_EKS_MVA NetAmount, " +
                "o.OR_SUM_OREAVR Rounding, " +
                "o.OR_MVASATS VatRate, " +
                "o.OR_ARBEID WorkAmount, " +
                "o.OR_BILREGNR CarRegNo, " +
                "o.OR_FRITEKST Text, " +
                "k.KU_ORGNR OrganisationNumber, " +
                "k.KU_FAKTURA_EPOST Email, " +
                "k.KU_EPOST Email2, " +
                "o.OR_BT_ID PaymentMethodCode, " +
                "bt.BT_NAVN PaymentMethod, " +
                "bt.BT_OPPKRAV " +
                " FROM [{0}].[{1}].ORDRE o " +
                "LEFT OUTER JOIN [{0}].[{1}].KUNDE k on k.KU_ID = o.OR_KU_ID " +
                "LEFT OUTER JOIN [{0}].[{1}].POSTSTED p on p.PO_ID = k.KU_PO_ID " +
                "LEFT OUTER JOIN [{0}].[{1}].BETALINGSBETINGELSE bt on bt.BT_ID = o.OR_BT_ID ";
            if (exportOpenOnly)
            {
                // Payments with form 9 or 12 are left out of PaidAmount. Form 12 is the form
                // CreateInsertVoucherCommand gives interest-note rows, so those rows never count
                // as paid.
                cmdTxt += "LEFT OUTER JOIN (SELECT SUM(BE_BELOP) as PaidAmount, BE_OR_ID FROM [{0}].[{1}].BETALING WHERE NOT BE_BF_ID IN (9,12) GROUP BY BE_OR_ID) b ON b.BE_OR_ID = o.OR_ID ";
            }
            // Only orders that have an invoice number and a status of 4 or 5 are selected.
            cmdTxt += "WHERE OR_FAKTURANR IS NOT NULL AND o.OR_STATUS IN (4,5) ";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                cmdTxt += "AND (" + Settings.SqlFilter + ") ";
            }
            if (exportOpenOnly)
            {
                // Fully paid invoices are left out. Because the test is <>, overpaid ones stay in.
                cmdTxt += "AND ISNULL(b.PaidAmount, 0) <> (o.OR_SUM_INKL_MVA + o.OR_SUM_OREAVR) ";
            }
            if (range.From != null)
            {
                // Range bounds are invoice numbers, both inclusive, appended as numeric literals.
                cmdTxt += " AND o.OR_FAKTURANR >= " + range.From.Value;
            }
            if (range.To != null)
            {
                cmdTxt += " AND o.OR_FAKTURANR <= " + range.To.Value;
            }
            if (Settings.StartDate != null)
            {
                // Both sides are yyyyMMdd strings, so comparing them as text also compares the
                // dates in order.
                cmdTxt += string.Format(" AND CONVERT(varchar(8), o.OR_FAKTURADATO, 112) >= '{0}'", Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture));
            }
            cmdTxt += " ORDER BY o.OR_FAKTURANR";

            // {0} is the database name and {1} is ObjectOwner. The database name is read through
            // transaction.Connection, so the transaction must not be null here.
            cmdTxt = string.Format(cmdTxt, transaction.Connection.Database, Settings.ObjectOwner);

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = cmdTxt;
            // Kept only for the diagnostic message in DeliverVouchers.
            _createSelectInvoicesCommandTexts.Add(cmdTxt);
            return command;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // Net is delivered quantity × price × (1 − discount/100). VAT is added only when
            // OL_MVAKODE is 1, using the order's rate. For example, 2 × 100 with a 10% discount
            // gives 180 net, 45 VAT at 25%, and 225 in total.
            var cmdTxt = string.Format(
                @"SELECT
                        o.OR_FAKTURANR InvoiceNumber, 
                        l.OL_NAVN Text, 
                        l.OL_VA_ID ProductNumber,
                        l.OL_ENHET UnitCode,
                        (l.OL_LEVERT*l.OL_PRIS*(1-(l.OL_RABATTPROSENT/100))) NetAmount, 
                        (CASE WHEN l.OL_MVAKODE = 1 THEN (l.OL_LEVERT*l.OL_PRIS*(1-(l.OL_RABATTPROSENT/100)))*(o.OR_MVASATS/100) ELSE 0 END) VatAmount, 
                        ((l.OL_LEVERT*l.OL_PRIS*(1-(l.OL_RABATTPROSENT/100))) + (CASE WHEN l.OL_MVAKODE = 1 THEN (l.OL_LEVERT*l.OL_PRIS*(1-(l.OL_RABATTPROSENT/100)))*(o.OR_MVASATS/100) ELSE 0 END)) Amount,
                        l.OL_LEVERT Quantity
                        FROM [{0}].[{1}].[ORDRELINJE] l
                        INNER JOIN [{0}].[{1}].ORDRE o ON o.OR_ID = l.OL_OR_ID
                        WHERE ",
                connection.Database,
                Settings.ObjectOwner);

            // Lines are limited to the invoice numbers of the invoices passed in. Each number is
            // written into the IN list as a literal.
            cmdTxt += string.Format("o.OR_FAKTURANR > 0 AND o.OR_FAKTURANR IN ({0})", string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));

            // Sorting by order ID and then line number keeps each invoice's lines together and in
            // their original order.
            cmdTxt += " ORDER BY OL_OR_ID, OL_LINJENR";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = cmdTxt;

            return command;
        }

        protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
        {
            // Relies on GetInvoice having stored an entry for this invoice's NumberFormatted.
            var futureInvoice = _invoices[invoice.NumberFormatted];
            // A work line is added only for a non-null, non-zero work amount.
            if (futureInvoice.WorkAmount != null && futureInvoice.WorkAmount.Value != 0m)
            {
                var workAmount = futureInvoice.WorkAmount.Value;
                // With a work amount of 1000 and a rate of 0.25, VAT is 250 and the line total is
                // 1250.
                var workVat = workAmount * futureInvoice.VatRate;
                var totalWork = workAmount + workVat;
                lines.Add(new InvoiceLine { NetAmount = workAmount, VatAmount = workVat, Amount = totalWork, Text = "Arbeid" });
            }
            // The work line is already in the list when the base method receives it.
            base.AddLinesToInvoice(lines, invoice);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Searches InvoicePath and all its subdirectories for "Faktura_&lt;number&gt;.pdf" and
        /// returns the first match as a PDF attachment. Returns null when no path is configured or
        /// no file matches.
        /// </summary>
        public Attachment GetPrintedInvoice(string invoiceNumber)
        {
            if (!string.IsNullOrEmpty(Settings.InvoicePath))
            {
                var filename = string.Format("Faktura_{0}.pdf", invoiceNumber);
                // Directory.GetFiles throws if InvoicePath does not exist.
                var path = Directory.GetFiles(Settings.InvoicePath, filename, SearchOption.AllDirectories).FirstOrDefault();
                if (!string.IsNullOrEmpty(path))
                {
                    return new Attachment
                    {
                        ContentType = "application/pdf",
                        Name = Path.GetFileName(path),
                        File = File.ReadAllBytes(path)
                    };
                }
            }
            return null;
        }



        /// <summary>
        /// Matches SQL CONVERT style 112 (yyyymmdd), which both queries compare StartDate against.
        /// </summary>
        protected override string StringDateFormat
        {
            get
            {
                return "yyyyMMdd";
            }
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // CashInvoice uses the same rule as in the invoice query, so a payment is classed the
            // same way as its invoice.
            var cmdTxt = "SELECT CASE WHEN (CONVERT(VARCHAR(10),o.OR_FAKTURADATO,111) = CONVERT(VARCHAR(10),o.OR_FORFALLSDATO,111) AND o.OR_SUM_INKL_MVA > 0) OR (bt.BT_DAGERKREDITT = 0) ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                cmdTxt += "OR (" + Settings.CashInvoiceCriteria + ") ";
            }
            cmdTxt += "THEN 1 ELSE 0 END CashInvoice, ";
            // Only non-zero payments on invoiced orders with status 4 or 5 are returned. The inner
            // joins also drop payments that lack a matching payment form, order or customer.
            command.CommandText = string.Format(cmdTxt + "b.BE_ID PaymentNumber, bf.BF_ID PaymentMethodCode, bf.BF_NAVN PaymentMethod, b.BE_BELOP Amount, k.KU_ID CustomerNumber, o.OR_FAKTURANR InvoiceNumber, RTrim(k.KU_NAVN) Name, RTrim(k.KU_ADRESSE1) Address1, RTrim(k.KU_ADRESSE2) Address2, RTrim(zip.PO_ID) ZipCode, RTrim(zip.PO_NAVN) City, RTrim(k.KU_BRUKER_TELEFON) PrivatePhone, RTrim(k.KU_TELEFON) Phone, CONVERT(varchar(8), b.BE_DATO, 112) PaymentDate, b.BE_TEKST Text FROM [{0}].[{1}].[BETALING] b INNER JOIN [{0}].[{1}].[BETALINGSFORM] bf on bf.BF_ID = b.BE_BF_ID INNER JOIN [{0}].[{1}].[ORDRE] o on o.OR_ID  = b.BE_OR_ID AND o.OR_FAKTURANR IS NOT NULL AND o.OR_STATUS IN (4,5) INNER JOIN [{0}].[{1}].[KUNDE] k on k.KU_ID = o.OR_KU_ID LEFT OUTER JOIN [{0}].[{1}].[BETALINGSBETINGELSE] bt on bt.BT_ID = o.OR_BT_ID LEFT OUTER JOIN [{0}].[{1}].[POSTSTED] zip on zip.PO_ID = k.KU_PO_ID where b.BE_BELOP <> 0 ",
                    connection.Database, Settings.ObjectOwner);

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                command.CommandText += " and (" + Settings.SqlFilter + ")";
            }
            if (range.From != null)
            {
                // Unlike in the invoice query, these range bounds are payment IDs (BE_ID), not
                // invoice numbers.
                command.CommandText += " and (b.BE_ID >= " + range.From + ")";
            }
            if (range.To != null)
            {
                command.CommandText += " and (b.BE_ID <= " + range.To + ")";
            }
            if (Settings.StartDate != null)
            {
                command.CommandText += string.Format(" AND CONVERT(varchar(8), b.BE_DATO, 112) >= '{0}'", Settings.StartDate.Value.ToString(StringDateFormat));
            }
            command.CommandText += " order by b.BE_ID";

            return command;
        }

        protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
        {
            // A null voucher set books nothing and returns null.
            if (vouchers == null)
            {
                return null;
            }

            // Materialises the vouchers once so they are not enumerated more than once below.
            var voucherList = vouchers as ICollection<IVoucher> ?? vouchers.ToArray();

            var voucherNumbers = voucherList.Select(v => v.Number).ToArray();

            // Looks up which of these voucher numbers already appear in payment texts.
            string[] existingVouchers = GetExistingIcsVoucherNumbers(connection, transaction, voucherNumbers).ToArray();

            // Already-booked vouchers are skipped by comparing their NumberFormatted with the
            // descriptions parsed from those texts, so running this again does not book a voucher
            // twice.
            IVoucher[] vouchersToBook = voucherList.Where(v => !existingVouchers.Contains(v.NumberFormatted)).ToArray();

            // If every voucher is already booked, the method returns null without calling the base
            // method.
            if (!vouchersToBook.Any())
            {
                return null;
            }

            if (vouchersToBook.Any(v => string.IsNullOrEmpty(v.InvoiceNumber)))
            {
                throw new Exception("Invoice number must be specified on all vouchers");
            }

            // Duplicates are removed so each invoice is fetched and checked once.
            var invoiceNumbers = vouchersToBook.Select(v => v.InvoiceNumber.ToInt32()).Distinct().ToList();

            var orders = FetchInvoiceRanges(invoiceNumbers.GetRanges().ToList()).ToList();

            // If any invoice number has no fetched order, the whole delivery fails before anything
            // is inserted. The error lists every invoice query built so far.
            var notFound = invoiceNumbers.Where(i => orders.All(o => o.Number != i)).ToList();
            if (notFound.Any())
            {
                throw new Exception("The following invoice numbers were not found: " + string.Join(", ", notFound.Select(n => n.ToString()).ToArray()) + Environment.NewLine + "The following invoice queries have been used: " + Environment.NewLine + string.Join(Environment.NewLine + Environment.NewLine, _createSelectInvoicesCommandTexts.ToArray()));
            }

            // Rebuilt on each call, so only orders from the current delivery can be matched by
            // CreateInsertVoucherCommand.
            _orderIds = new Dictionary<string, string>();

            foreach (var order in orders)
            {
                if (string.IsNullOrEmpty(order.NumberFormatted))
                {
                    throw new Exception("NumberFormatted was not specified on an invoice");
                }
                if (string.IsNullOrEmpty(order.SourceEntryId))
                {
                    throw new Exception("SourceEntryId (order ID) was not specified on " + order);
                }
                // The map from invoice number to order ID is what CreateInsertVoucherCommand uses
                // to find the BE_OR_ID for each voucher.
                _orderIds[order.NumberFormatted] = order.SourceEntryId;
            }

            // Only the vouchers not yet booked are passed on.
            return base.DeliverVouchers(vouchersToBook, connection, transaction);
        }

        protected override IDbCommand CreateInsertVoucherCommand(IVoucher voucher, IDbConnection connection, IDbTransaction transaction)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Inserting " + voucher);
            }
            // Any voucher type other than an interest note throws.
            if (voucher.VoucherType != VoucherType.InterestNote)
            {
                throw new NotSupportedException("Only interest notes are supported");
            }
            if (string.IsNullOrEmpty(voucher.SynchronizationReference))
            {
                throw new Exception("SynchronizationReference must be specified");
            }
            if (string.IsNullOrEmpty(voucher.Debtor?.Number))
            {
                throw new Exception("Debtor information was not set on " + voucher);
            }

            // DeliverVouchers must run first to fill this map.
            if (_orderIds == null)
            {
                throw new Exception("_orderIds is not initialized.");
            }

            // The lookup uses voucher.InvoiceNumber against keys taken from NumberFormatted, so
            // both must be in the same format.
            if (!_orderIds.ContainsKey(voucher.InvoiceNumber))
            {
                throw new Exception("Order ID for invoice number " + voucher.InvoiceNumber + " could not be found. " + _orderIds.Count + " Order IDs have been fetched.");
            }

            string orderId = _orderIds[voucher.InvoiceNumber];

            // Writes two payment rows for the order. The first has the negated amount and copies
            // the payment form of the order's first existing payment; if the order has no
            // payments, that form is NULL. The second has the positive amount and form 12. Because
            // form 12 is left out of PaidAmount, an interest note of 50 lowers PaidAmount by 50
            // and raises Remainder by 50.
            var command = new SqlCommand("INSERT INTO BETALING (BE_OR_ID, BE_BF_ID, BE_BELOP, BE_DATO, BE_STATUSKODE, BE_TEKST, BE_OP_ID) VALUES (@orderid, (SELECT top 1 BE_BF_ID FROM BETALING WHERE BE_OR_ID = @orderid), @paymentAmount, @date, 0, @text, 0);INSERT INTO BETALING (BE_OR_ID, BE_BF_ID, BE_BELOP, BE_DATO, BE_STATUSKODE, BE_TEKST, BE_OP_ID) VALUES (@orderid, 12, @interestNoteAmount, @date, 0, @text, 0);", (SqlConnection)connection, (SqlTransaction)transaction);
            command.Parameters.AddWithValue("@orderid", orderId);
            command.Parameters.AddWithValue("@paymentAmount", -voucher.Amount);
            command.Parameters.AddWithValue("@interestNoteAmount", voucher.Amount);
            command.Parameters.AddWithValue("@date", voucher.Date);
            command.Parameters.AddWithValue("@text", voucher.Text);

            return command;
        }

        #endregion

        #region Private Methods

        private IEnumerable<string> GetExistingIcsVoucherNumbers(
            IDbConnection connection, IDbTransaction transaction,
            IEnumerable<long> voucherNumbers)
        {
            // Each filter matches payment texts that end in "(ICS #<number>)".
            var sqlSubFilters = voucherNumbers.Select(number =>
                                                      "(BE_TEKST LIKE '%(ICS #" + number + ")')")
                .ToList();

            var existing = new List<string>();

            // Queries in batches of 20 filters, so one statement never holds more than 20 LIKE
            // conditions.
            foreach (var subFilters in sqlSubFilters.Chunk(20))
            {
                var command = connection.CreateCommand();
                command.Transaction = transaction;
                try
                {
                    if (Settings.CommandTimeout != null)
                    {
                        command.CommandTimeout = Settings.CommandTimeout.Value;
                    }
                    var cmdTxt = @"SELECT BE_TEKST FROM [{0}].[{1}].[BETALING] l WHERE " +
                                 string.Join(" OR ", subFilters)
                                 + @"GROUP BY BE_TEKST";
                    command.CommandText = string.Format(
                        cmdTxt, connection.Database,
                        Settings.ObjectOwner);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string subject;
                            string fileDescription;
                            VoucherType type;
                            // Only texts the utility recognises as ICS-booked vouchers contribute,
                            // and only their parsed file description is collected.
                            if (LocalizationUtilities.IsIcsBookedVoucher(
                                ReadString(reader, "BE_TEKST"), out subject, out fileDescription,
                                out type))
                            {
                                existing.Add(fileDescription);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any failure together with the SQL text of the batch that failed.
                    throw new Exception(
                        @"Failed to filter out booked transactions " + Environment.NewLine +
                        command.CommandText, ex);
                }
            }
            return existing;
        }

        #endregion

        /// <summary>
        /// Holds invoice values that Invoice does not carry, from the time the invoice is read
        /// until its lines are added.
        /// </summary>
        private class FutureInvoice
        {
            public decimal? WorkAmount { get; set; }
            public decimal VatRate { get; set; }
        }

    }


}
