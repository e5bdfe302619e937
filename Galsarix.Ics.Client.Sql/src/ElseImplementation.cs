/*
 * Links a ledger database, reached over OLE DB for Access/Jet providers or over SQL Server
 * otherwise, to the shared SQL export and delivery pipeline of the base class. For export, the
 * base class runs the select commands built here and reads each row back through the overridden
 * debtor and invoice readers. Those readers attach a PDF from a configured folder, tidy phone,
 * organisation number and address data, and flag cash invoices. For delivery, vouchers are first
 * filtered against references already present in the import table. Payments lacking a debtor then
 * get one from their invoice before the base class inserts each voucher. The debug log and the
 * last insert command built are kept as instance state so that a failed delivery can report what
 * was attempted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using Invoice = Galsarix.Ics.ServiceContracts.Invoice;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Every SQL statement here branches on the connection's runtime type, because the two
    /// providers differ in date literals and in parameter placeholders.
    /// </summary>
    public class ElseImplementation : SqlImplementationBase<ElseSettings>
    {
        private readonly AddressExtractor _addressExtractor;
        /// <summary>
        /// Collects progress lines from the delivery steps, so the text in a delivery failure
        /// message describes how far filtering and debtor lookup got.
        /// </summary>
        private readonly StringBuilder _debugLogger = new StringBuilder();
        /// <summary>
        /// Holds the insert command built most recently for each provider. Only the error handler
        /// in DeliverVouchers reads them, to list its parameters.
        /// </summary>
        private OleDbCommand _previousOleDbCommand;
        private SqlCommand _previousSqlCommand;
        /// <summary>
        /// Checked before anything else in CreateInsertVoucherCommand, so any other voucher type
        /// fails with NotSupportedException before its debtor is checked.
        /// </summary>
        private readonly VoucherType[] _supportedDeliveryVoucherTypes = {VoucherType.PaymentRequest, VoucherType.Credit};

        public ElseImplementation(ElseSettings settings, AddressExtractor addressExtractor) : base(settings)
        {
            _addressExtractor = addressExtractor;
        }

        /// <summary>
        /// Picks the provider by a case-sensitive substring test on the connection string. Only the
        /// ACE or Jet OLE DB provider prefixes give an OleDbConnection, and anything else is handed
        /// to SqlConnection.
        /// </summary>
        public override IDbConnection CreateDatabaseConnection()
        {
            if (string.IsNullOrEmpty(Settings.ConnectionString))
            {
                throw new Exception("ConnectionString must be specified");
            }
            if (Settings.ConnectionString.Contains("Provider=Microsoft.ACE.OLEDB") || Settings.ConnectionString.Contains("Provider=Microsoft.Jet.OLEDB"))
            {
                return new OleDbConnection(Settings.ConnectionString);
            }

            return new SqlConnection(Settings.ConnectionString);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // Uses the formatted number, so the file looked up is that text plus ".pdf" in
            // InvoicePath.
            invoice.PrintedInvoice = GetPrintedInvoice(invoice.NumberFormatted);
            return invoice;
        }

        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            var debtor = base.GetDebtor(reader, includeAddress, allowEmptyNumber);
            if (debtor != null)
            {
                if (string.IsNullOrEmpty(debtor.Phone))
                {
                    // Falls back to the row's second phone column only when the base reader left
                    // Phone empty.
                    debtor.Phone = reader.ReadString("Phone2");
                }

                // Some databases has the OrganisationNumber filled with 0
                if (debtor.OrganisationNumber != null && string.IsNullOrEmpty(debtor.OrganisationNumber.Trim(' ', '0')))
                {
                    debtor.OrganisationNumber = null;
                }

                // Re-parses zip code and city joined by a space. The parsed values replace the
                // stored ones only when the extractor finds a country code, so a plain domestic
                // address is left as read.
                var address = _addressExtractor.Extract(debtor.Address.ZipCode + " " + debtor.Address.City, false);
                if (address != null && !string.IsNullOrEmpty(address.CountryCode))
                {
                    debtor.Address.City = address.City;
                    debtor.Address.ZipCode = address.ZipCode;
                    debtor.Address.CountryCode = address.CountryCode;
                    debtor.Address.Country = address.Country;
                }
            }
            return debtor;
        }

        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<ServiceContracts.InvoiceProperty> properties, Range range)
        {
            // The raw type is kept as an invoice property whatever its value, and only a match
            // with "E-CASH" through EqualText marks the invoice as cash.
            var value = reader.ReadString("ElseFakturaType");
            properties.Add("ElseFakturaType", value);
            if (value.EqualText("E-CASH"))
            {
                invoice.CashInvoice = true;
            }
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }
            
            // Each optional IIF column yields -1 for true and 0 for false, which matches the
            // Access boolean encoding. A column is only emitted when its setting applies, so
            // readers must cope with it being absent.
            var sql = "SELECT";

            // If IgnoreCustomerCreditFlag is enabled then do not select debtor's InvoiceMonitoring value.
            if (!Settings.IgnoreCustomerCreditFlag)
            {
                // A customer whose KundeKroppf is 0 is excluded from debtor monitoring, and the
                // optional extra criteria widen that exclusion through OR.
                sql += " IIF((k.KundeKroppf = 0)";
                if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                {
                    sql += " OR (" + Settings.NoDebtorMonitoringCriteria + ")";
                }

                sql += ",-1,0) AS NoDebtorMonitoring, ";
            }
            else if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                sql += " IIF((" + Settings.NoDebtorMonitoringCriteria + "),-1,0) AS NoDebtorMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                sql += " IIF((" + Settings.NoInvoiceMonitoringCriteria + "),-1,0) AS NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                sql += " IIF((" + Settings.CashInvoiceCriteria + "),-1,0) AS CashInvoice,";
            }

            if (exportOpenOnly)
            {
                // Remainder is selected only in open-only mode, because alias r exists only when
                // the extra join below is added.
                sql += " r.Amount AS Remainder, ";
            }

            // Amount is the sum of ledger rows with Open = 4 for the invoice, grouped per
            // reference number. The inner join therefore drops invoices that have no such rows.
            // The three opening parentheses follow the nesting Access requires for several joins,
            // and the last one is closed after the optional join.
            sql += @" f.FakturaNr AS InvoiceNumber,
f.FakturaType AS ElseFakturaType, 
f.FakturaKundenr AS CustomerNumber,
f.FakturaAdresse AS Address1,
f.FakturaPostnr AS ZipCode,
f.FakturaPoststed AS City,
f.FakturaNavn AS Name,
f.FakturaBetalingsfrist AS DueDate,
f.Fakturadato AS InvoiceDate,
f.FakturaKID AS KID,
a.Amount AS Amount,
'NOK' AS CurrencyCode, 
f.FakturaNote AS [Text],
k.KundeEpost AS [Email],
k.KundeMobil AS [CellPhone],
k.Kundetelefon1 AS [Phone],
k.Kundetelefon2 AS [Phone2],
k.KundeOrgNo AS [OrganisationNumber]
FROM (((T20EnkelFakt f 
inner join T07Kunder k on (f.FakturaKundenr = k.Kundenummer))
inner join (SELECT RefNummer, Sum(Beløp) AS Amount 
            FROM T30Reskontro 
            WHERE Referanse = 'Faktura' and [Open] = 4
            GROUP BY RefNummer) a on (a.RefNummer = f.FakturaNr))
";
            if (exportOpenOnly)
            {
                // The remainder adds up ledger rows with Open 4, 5 and 7 and the rows in
                // T30Transimport with Importert = 0. Delivered payments (5) and credits (7) still
                // waiting in the import table therefore already reduce it.
                sql += @" inner join (SELECT Fakturanr, Sum(Beløp) AS Amount 
                                            FROM (SELECT Refnummer AS Fakturanr, Beløp FROM T30Reskontro WHERE Referanse = 'Faktura' AND [Open] IN (4,5,7)
                                                  UNION ALL SELECT Fakturanr, Beløp FROM T30Transimport WHERE Importert=0) u
                                        GROUP BY Fakturanr) r on (r.Fakturanr = f.FakturaNr)";
            }
            // Closes the outermost join parenthesis. WHERE 1=1 lets every later filter start with
            // AND.
            sql += @") WHERE 1=1 ";
            if (exportOpenOnly)
            {
                // Treats remainders under one hundredth in absolute value as settled. For example,
                // 0.004 is skipped and -0.01 is still exported.
                sql += "AND ABS(r.Amount) >= 0.01 ";
            }

            if (range.From.HasValue)
            {
                // Range bounds are inclusive, and because they are numbers they go into the SQL
                // text directly.
                sql += $" and f.FakturaNr >= {range.From.Value}";
            }

            if (range.To.HasValue)
            {
                sql += $" and f.FakturaNr <= {range.To.Value}";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            if (Settings.StartDate.HasValue)
            {
                // The date literal is built per provider by ToSqlDate.
                sql += $" AND f.Fakturadato >= {ToSqlDate(connection, Settings.StartDate.Value)}";
            }

            sql += " order by f.FakturaNr";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;

            return command;
        }
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            // Payments are ledger rows with Open = 5 that refer to an invoice. Their amount is
            // negated, so a stored -500 is exported as 500. Unlike the invoice query, the range
            // here filters on the transaction number and not on the invoice number.
            var sql = @"SELECT
p.Transaksjon AS PaymentNumber,
p.Dato AS PaymentDate,
f.FakturaNr AS InvoiceNumber,
'NOK' AS CurrencyCode,
(-p.Beløp) AS Amount,
p.Tekst AS [Text]
FROM ((T30Reskontro p
INNER JOIN T20EnkelFakt f on p.Refnummer = f.FakturaNr)
INNER JOIN T07Kunder k on f.FakturaKundenr = k.Kundenummer)
WHERE p.[Open] = 5 and p.[Referanse] = 'Faktura' ";
            if (range.From.HasValue)
            {
                sql += $" and Transaksjon >= {range.From.Value}";
            }

            if (range.To.HasValue)
            {
                sql += $" and Transaksjon <= {range.To.Value}";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                // The same SqlFilter as the invoice query is applied. It may refer to aliases f
                // and k, which both queries define.
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            if (Settings.StartDate.HasValue)
            {
                sql += $" AND p.Dato >= {ToSqlDate(connection, Settings.StartDate.Value)}";
            }

            sql += " Order By Transaksjon";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;

            return command;
        }

        /// <summary>
        /// Jet only accepts #year/month/day# literals. For SQL Server the string is parsed with a
        /// fixed en-US culture, so the server's language setting cannot change how it is read.
        /// </summary>
        private static string ToSqlDate(IDbConnection connection, DateTime date)
        {
            if (connection is OleDbConnection)
            {
                return $"#{date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}#";
            }
            else
            {
                return $"PARSE('{date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}' AS datetime USING 'en-US')";
            }
        }

        protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                // Order matters here: already imported vouchers are removed before debtor lookup,
                // so no invoices are fetched for payments that will not be inserted.
                var vouchersList = FillPaymentsWithDebtor(FilterOutBookedVouchers(vouchers, connection, transaction), connection, transaction);
                return base.DeliverVouchers(vouchersList, connection, transaction);
            }
            catch (Exception ex)
            {
                // The error message joins the collected debug lines to the parameters of the last
                // command built. If an OLE DB command was ever built, it is reported instead of an
                // SQL command.
                var error = ("Failed to deliver vouchers" + Environment.NewLine + _debugLogger).Trim();
                if (_previousOleDbCommand != null)
                {
                    throw new Exception(error + Environment.NewLine +
                        "Parameters: " + string.Join(Environment.NewLine, _previousOleDbCommand.Parameters.Cast<OleDbParameter>().Select(p => p.ParameterName + " (" + p.OleDbType + " " +p.DbType + " " + p.Value + ")")), ex);
                }
                else if (_previousSqlCommand != null)
                {
                    throw new Exception(error + Environment.NewLine +
                                        "Parameters: " +
                                        string.Join(Environment.NewLine,
                                            _previousSqlCommand.Parameters.Cast<SqlParameter>()
                                                .Select(p => p.ParameterName + " (" + p.SqlDbType + " " + p.DbType + " " + p.Value + ")")), ex);
                }
                throw new Exception(error, ex);
            }
        }

        public IEnumerable<IVoucher> FillPaymentsWithDebtor(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
        {
            var invoices = vouchers.Select(p => p.AsWcfVoucher()).ToArray();
            // Only payment requests with no debtor number need a lookup, and each of them needs an
            // invoice number to find its invoice.
            var payments = invoices.Where(p => p.VoucherType == VoucherType.PaymentRequest && string.IsNullOrEmpty(p.Debtor.TryGet(d => d.Number))).ToArray();
            if (payments.Any(v => string.IsNullOrEmpty(v.InvoiceNumber)))
            {
                throw new Exception("Invoice number must be specified on payments");
            }

            _debugLogger.AppendLine("Getting debtor information for " + payments.Length + " payments");
            
            // Get invoice details so we can set debtor number
            var ranges = payments.Select(p => p.InvoiceNumber.ToInt64())
                .GetRanges(n => n)
                .Select(r => new Range(r.first, r.last));
            foreach (var range in ranges)
            {
                // Fetches all invoices in the range, open or not, with a full debtor read.
                var localInvoices = FetchWcfInvoices(range, false, connection, transaction).ToCollection();
                _debugLogger.AppendLine("Loaded " + localInvoices.Count + " invoices in range " + range.GetFormattedRange());

                foreach (var invoice in localInvoices)
                {
                    // Several payments can point at the same invoice, and each of them receives
                    // that invoice's debtor.
                    foreach (var payment in payments.Where(p => p.InvoiceNumber.ToInt64() == invoice.Number))
                    {
                        _debugLogger.AppendLine("Setting debtor " + invoice.Debtor + " on " + payment);
                        payment.Debtor = invoice.Debtor;
                    }
                }
            }

            // Returns every voucher, not only the payments. The payments are elements taken from
            // this same array, so the debtors assigned above appear in the result.
            return invoices;
        }

        public IEnumerable<IVoucher> FilterOutBookedVouchers(IEnumerable<IVoucher> transactions, IDbConnection connection, IDbTransaction transaction)
        {
            // An empty input skips the database and returns an empty sequence.
            var transactionList = transactions.ToCollection();
            var foundVouchers = new List<string>();
            if (transactionList.Any())
            {
                if (transactionList.Any(t => string.IsNullOrEmpty(t.SynchronizationReference)))
                {
                    throw new Exception("SynchronizationReference must be set on all vouchers");
                }

                // References are stored with an "ICS#" prefix, matching what
                // CreateInsertVoucherCommand writes. They are queried in chunks of 20, so 45
                // vouchers take three queries of 20, 20 and 5 parameters.
                foreach (var chunk in transactionList.Select(x => "ICS#" + x.SynchronizationReference).ToList().Chunk(20))
                {
                    var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    var placeholders = new List<string>();
                    foreach (var reference in chunk)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + placeholders.Count;
                        parameter.Value = reference;
                        command.Parameters.Add(parameter);
                        // OLE DB binds parameters by position and ignores their names, so it gets
                        // "?" placeholders, while SQL Server gets the named @p0, @p1 and so on.
                        placeholders.Add(connection is OleDbConnection ? "?" : parameter.ParameterName);
                    }
                    command.CommandText = "SELECT Eksternref FROM T30Transimport WHERE Eksternref IN (" + string.Join(",", placeholders) + ")";

                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The prefix is removed so that the found value can be compared
                                // with the voucher's bare SynchronizationReference.
                                var voucherNumber = reader.ReadString("Eksternref").TrimStartOnce("ICS#");
                                foundVouchers.Add(voucherNumber);
                                if (Log.IsDebugEnabled)
                                {
                                    Log.DebugFormat("Filtered out sync.ref. {0} because it does already exists in the database", voucherNumber);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to get already booked vouchers (" + command.CommandText + ")", ex);
                    }
                }
            }

            _debugLogger.AppendLine(foundVouchers.Count + " are already imported");
            // The filter runs lazily over the materialised list, and a voucher is dropped when its
            // reference matches one found in the table exactly.
            return transactionList.Where(t => !foundVouchers.Contains(t.SynchronizationReference));
        }

        protected override IDbCommand CreateInsertVoucherCommand(IVoucher voucher, [NotNull] IDbConnection connection, IDbTransaction transaction)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Inserting " + voucher);
            }
            if (!_supportedDeliveryVoucherTypes.Contains(voucher.VoucherType))
            {
                throw new NotSupportedException("Voucher type " + voucher.VoucherType + " is not supported");
            }
            if (string.IsNullOrEmpty(voucher.SynchronizationReference))
            {
                throw new Exception("SynchronizationReference must be specified");
            }
            if (string.IsNullOrEmpty(voucher.Debtor?.Number))
            {
                throw new Exception("Debtor information was not set on " + voucher);
            }

            // These codes match the Open values the ledger queries treat as payments (5) and
            // credits (7).
            int transType;
            if (voucher.VoucherType == VoucherType.Credit)
            {
                transType = 7; // Kreditnota
            }
            else if (voucher.VoucherType == VoucherType.PaymentRequest)
            {
                transType = 5; // Innbetaling
            }
            else
            {
                throw new NotSupportedException("VoucherType " + voucher.VoucherType + " is not supported");
            }

            var oleDbConnection = connection as OleDbConnection;
            if (oleDbConnection != null)
            {
                // The positional "?" values are bound in the order the parameters are added, so
                // that order has to follow the column list.
                var insertVoucherCommand = new OleDbCommand(
                    "INSERT INTO T30Transimport (Kundenr, Fakturanr, Dato, beløp, transtype, eksternref) VALUES (?, ?, ?, ?, ?, ?)"
                    , oleDbConnection, (OleDbTransaction)transaction);
                insertVoucherCommand.Parameters.AddWithValue("@Kundenr", voucher.Debtor.Number);
                insertVoucherCommand.Parameters.AddWithValue("@Fakturanr", voucher.InvoiceNumber.ToInt32());
                // DBDate passes a date without a time part, and Currency keeps the amount as a
                // fixed-point money value rather than a floating-point number.
                insertVoucherCommand.Parameters.AddWithValue("@Dato", voucher.Date).OleDbType = OleDbType.DBDate;
                insertVoucherCommand.Parameters.AddWithValue("@Beløp", voucher.Amount).OleDbType = OleDbType.Currency;
                insertVoucherCommand.Parameters.AddWithValue("@Transtype", transType);
                // The prefixed reference written here is what FilterOutBookedVouchers looks for,
                // and that is how a voucher is kept from being inserted twice.
                insertVoucherCommand.Parameters.AddWithValue("@Eksternref", "ICS#" + voucher.SynchronizationReference);
                // Kept only for the parameter dump in DeliverVouchers.
                _previousOleDbCommand = insertVoucherCommand;
                return insertVoucherCommand;
            }
            else
            {
                var sqlConnection = connection as SqlConnection;
                if (sqlConnection != null)
                {
                    // SQL Server binds by name, and the types are inferred from the values passed
                    // to AddWithValue.
                    var insertVoucherCommand = new SqlCommand("INSERT INTO T30Transimport (Kundenr, Fakturanr, Dato, Beløp, transtype, eksternref) VALUES (@Kundenr, @Fakturanr, @Dato, @Beløp, @Transtype, @Eksternref)"
                        , sqlConnection, (SqlTransaction)transaction);
                    insertVoucherCommand.Parameters.AddWithValue("@Kundenr", voucher.Debtor.Number);
                    insertVoucherCommand.Parameters.AddWithValue("@Fakturanr", voucher.InvoiceNumber.ToInt32());
                    insertVoucherCommand.Parameters.AddWithValue("@Dato", voucher.Date);
                    insertVoucherCommand.Parameters.AddWithValue("@Beløp", voucher.Amount);
                    insertVoucherCommand.Parameters.AddWithValue("@Transtype", transType);
                    insertVoucherCommand.Parameters.AddWithValue("@Eksternref", "ICS#" + voucher.SynchronizationReference);
                    _previousSqlCommand = insertVoucherCommand;
                    return insertVoucherCommand;
                }
            }

            // Reached only for a connection that is neither OLE DB nor SQL Server.
            throw new Exception("Connection of type " + connection.GetType().GetDisplayName() + " is not supported");
        }

        /// <summary>
        /// Returns null when no folder is configured or when the file is not there, so an invoice
        /// without a PDF is still exported. When the file exists, its whole content is read into
        /// memory.
        /// </summary>
        public Attachment GetPrintedInvoice(string invoiceNumber)
        {
            if (!string.IsNullOrEmpty(Settings.InvoicePath))
            {
                var fileName = $"{invoiceNumber}.pdf";

                var pathToFile = Path.Combine(Settings.InvoicePath, fileName);

                if (File.Exists(pathToFile))
                {
                    return new Attachment
                    {
                        ContentType = "application/pdf",
                        Name = fileName,
                        File = File.ReadAllBytes(pathToFile)
                    };
                }
            }

            return null;
        }
    }
}
