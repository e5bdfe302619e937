/*
 * Reads invoices, invoice lines and payments from the company database's SQL tables, and books
 * payments back through MamutApiImplementation. Invoices come from one of two queries: an
 * order-table query, or a ledger-line query over G_MAINL and G_MAIN that is used for open-only
 * exports and the transaction modes. The base reader calls the overridden hooks for each row, and
 * those hooks rebuild numbers, voucher types, addresses and properties. During an open-only read,
 * AddToMatchGroup fills a match-id dictionary that ReadInvoices then uses to set each remainder.
 * FindOpenInterestNotes sets two fields that steer the next query and read, and resets them in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Client.Api.Mamut;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Mamut;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Extensions;
using Galsarix.Ics.Library.Generics;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
using Galsarix.Ics.Client.Sql;
using log4net;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Also serves as the booked-voucher lookup, the existing-debtor check and the configuration
    /// reader that the API booking object calls back into.
    /// </summary>
    public class MamutSqlImplementation : SqlImplementationBase<MamutSqlSettings>, IMamutBookedInterestNotes, IMamutExistingDebtors, IReadMamutConfiguration
    {
        static protected readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Used only by GetAddress, and only when UseInvoiceAddress is on and the row carries a
        /// non-empty invoice address.
        /// </summary>
        readonly AddressExtractor _addressExtractor;

        public MamutSqlImplementation(MamutSqlSettings settings, AddressExtractor addressExtractor)
            : base(settings)
        {
            _addressExtractor = addressExtractor;
        }

        /// <summary>
        /// Copies the connection and behaviour settings into a new API settings object and passes
        /// this instance three times, so the API object's lookups of booked vouchers, existing
        /// debtors and data location call back into this class.
        /// </summary>
        public override void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
        {
            new MamutApiImplementation(new MamutApiSettings
                                           {
                                               CompanyDatabase = Settings.CompanyDatabase,
                                               ServerName = Settings.ServerName,
                                               InstanceName = Settings.InstanceName,
                                               SystemDatabase = Settings.SystemDatabase,
                                               Extenders = Settings.Extenders,
                                               MaximumRows = Settings.MaximumRows,
                                               EnsureDebtors = Settings.EnsureDebtors,
                                               DataLocation = Settings.DataLocation
                                           }, this, this, this).BookTransactions(transactions, debtors);
        }

        /// <summary>
        /// Builds a payment's formatted number from three columns of the payments query: prefix,
        /// accounting year, and transaction id padded to five digits. For example, prefix "B", year
        /// "2024" and id "42" give "B202400042".
        /// </summary>
        protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            var payment = base.GetPayment(reader, debtor);

            var numberPrefix = ReadString(reader, "NumberPrefix");
            var accountingYear = ReadString(reader, "AccountingYear");
            // The padding keeps the id at five digits so that year plus id is nine digits long,
            // which is the layout GetPaymentRangeYear and GetPaymentRangeNumber split range bounds
            // by.
            var paymentNumber = ReadString(reader, "PaymentNumber").PadLeft(5, '0');
            var numberFormatted = numberPrefix + accountingYear + paymentNumber;

            payment.NumberFormatted = numberFormatted;
            payment.Number = numberFormatted.GetNumber(true);

            // The GeneralLedgerAccountNumber column is selected only in this mode, and
            // FetchPaymentRanges later reads it from the properties for non-debtor lines.
            if (Settings.GetPaymentLedgerTransactions)
            {
                payment.Properties = payment.Properties.AddOrCreate("GeneralLedgerAccountNumber", ReadString(reader, "GeneralLedgerAccountNumber"));
            }

            return payment;
        }

        /// <summary>
        /// Per-row hook for invoices. It tidies debtor and department values, copies payment-term,
        /// match and order-link ids into properties, attaches the printed document and records the
        /// invoice in its match group.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, IList<InvoiceProperty> properties, Range range)
        {
            if (!string.IsNullOrEmpty(invoice.Debtor.Email))
            {
                // Only trailing semicolons are removed. For example, "x;y;;" becomes "x;y", and
                // separators inside the list stay.
                invoice.Debtor.Email = invoice.Debtor.Email.TrimEnd(';');
            }

            // A department that reads exactly "(Ingen)" is treated as having no department.
            if (invoice.Department == "(Ingen)")
            {
                invoice.Department = null;
            }

            var paymentTermId = ReadString(reader, "PAYTERMID");
            var paymentTermDescription = ReadString(reader, "PAYTERMDESCRIPTION");
            // MatchId is selected only by the open-only ledger query, and OrderLinkId by both
            // invoice queries. An empty value adds no property.
            var matchId = ReadString(reader, "MatchId");
            var linkId = ReadString(reader, "OrderLinkId");

            if (!string.IsNullOrEmpty(paymentTermId))
            {
                properties.Add("Mamut.G_PAYTERM.PAYTERMID", paymentTermId);
            }

            if (!string.IsNullOrEmpty(paymentTermDescription))
            {
                properties.Add("Mamut.G_PAYTERM.DESCRIPTION", paymentTermDescription);
            }

            if (!string.IsNullOrEmpty(matchId))
            {
                properties.Add("Mamut.G_MAINL.MATCHID", matchId);
            }
            if (!string.IsNullOrEmpty(linkId))
            {
                // FindInvoiceByLine relies on this property to attach invoice lines to their
                // invoice, so invoices without an order link id get no lines.
                properties.Add("Mamut.G_ORDER.LINKID", linkId);
            }

            // A credit-invoice reference is kept only on credit invoices. On every other voucher
            // type it is cleared.
            if (invoice.VoucherType != VoucherType.CreditInvoice && !string.IsNullOrEmpty(invoice.CreditInvoiceNumber))
            {
                invoice.CreditInvoiceNumber = null;
            }

            invoice.PrintedInvoice = GetPrintedInvoice(reader, properties);

            AddToMatchGroup(reader, invoice);
        }

        /// <summary>
        /// Groups invoices by ledger match id while an open-only read is in progress. The
        /// dictionary is non-null only between the start and the end of ReadInvoices with
        /// exportOpenOnly set.
        /// </summary>
        void AddToMatchGroup(IDataRecord reader, Invoice invoice)
        {
            if (_invoicesByMatchId != null)
            {
                var matchId = ReadInt(reader, "MatchId");
                // Open-only reads join G_MAINLMATCH on MATCHID, so a zero here means the column
                // was missing or unreadable. The read is aborted rather than grouping the invoice
                // under 0.
                if (matchId == 0) { throw new Exception("MatchId is 0?"); }

                List<Invoice> matchIdGroup;

                if (!_invoicesByMatchId.TryGetValue(matchId, out matchIdGroup))
                {
                    // The first invoice seen for a match id creates that id's list. Later invoices
                    // with the same id join it.
                    _invoicesByMatchId.Add(matchId, matchIdGroup = new List<Invoice>());
                }

                matchIdGroup.Add(invoice);
            }
        }

        /// <summary>
        /// When the debtor has no second address line, splits a multi-line first line on any
        /// newline style and drops blank lines. For example, "A\n\nB\r\nC" gives Address1 "A" and
        /// Address2 "B" and "C" joined by Environment.NewLine.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            if (string.IsNullOrEmpty(invoice.Debtor?.Address?.Address2))
            {
                if (!string.IsNullOrEmpty(invoice.Debtor?.Address?.Address1))
                {
                    var streets = invoice.Debtor.Address.Address1.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    invoice.Debtor.Address.Address1 = streets.FirstOrDefault();
                    // With a single line, Skip(1) is empty, so Address2 becomes an empty string
                    // rather than null.
                    invoice.Debtor.Address.Address2 = string.Join(Environment.NewLine, streets.Skip(1));
                }
            }

            return invoice;
        }

        /// <summary>
        /// When enabled, the free-text invoice address from the order is parsed into structured
        /// fields. If that text is empty, or the setting is off, the base reads the separate
        /// street, zip and city columns.
        /// </summary>
        protected override Address GetAddress(IDataReader reader)
        {
            if (Settings.UseInvoiceAddress)
            {
                var invoiceAddress = ReadString(reader, "InvoiceAddress");
                if (!string.IsNullOrEmpty(invoiceAddress))
                {
                    return _addressExtractor.Extract(invoiceAddress).AsWcfAddress();
                }
            }

            return base.GetAddress(reader);
        }

        /// <summary>
        /// Appends the line memo to the description on a new line, then zeroes every amount on
        /// lines that carry a linked line id.
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            InvoiceLine invoiceLine = base.GetInvoiceLine(reader);

            string invoiceText2 = ReadString(reader, "Text2");
            if (!string.IsNullOrEmpty(invoiceText2))
            {
                invoiceLine.Text = invoiceLine.Text + Environment.NewLine + invoiceText2;
            }

            // Primærfaktura, nulltelle faktura som blir "credited"
            if (ReadInt(reader, "LinkedLineId") != 0)
            {
                invoiceLine.Quantity = 0;
                invoiceLine.NetAmount = 0;
                invoiceLine.VatAmount = 0;
                invoiceLine.Amount = 0;
            }
            return invoiceLine;
        }

        /// <summary>
        /// Maps the ledger registration code from the transactions query to a voucher type. Rows
        /// without a code, such as order-query rows, fall through to the base rule at the end.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            var voucherTypeCode = ReadInt(reader, "VoucherTypeCode");
            if (voucherTypeCode != 0)
            {
                if (Settings.UseSupplierTransactions)
                {
                    // In supplier mode only codes 2 and 4 are kept, and the sign of the amount
                    // picks the type. For example, 150 gives SupplierPayment and -150 gives
                    // SupplierCreditPayment, while every other code is Ignored.
                    if (voucherTypeCode == 2 || voucherTypeCode == 4)
                    {
                        return invoice.Amount > decimal.Zero ? VoucherType.SupplierPayment : VoucherType.SupplierCreditPayment;
                    }
                    else
                    {
                        return VoucherType.Ignored;
                    }
                }
                else // UseTransactions || FactoringOnly
                {
                    // 1 Customer ledger (in POAS it is 2) + Prepayment invoice
                    // 3 Customer ledger (old)
                    // 10 Prepayment invoice
                    // 12 Timebased billing
                    if (voucherTypeCode == 1 || voucherTypeCode == 3 || (voucherTypeCode == 10 && !string.IsNullOrEmpty(invoice.InvoiceNumber) && !(invoice.Text ?? "").StartsWith("OCR: ")))
                    {
                        // A zero amount counts as an Invoice, because only a strictly negative
                        // amount gives CreditInvoice.
                        if (!(invoice.Amount < Decimal.Zero))
                            return VoucherType.Invoice;
                        else
                            return VoucherType.CreditInvoice;
                    }
                    else
                    {
                        // Everything that isn't an invoice is marked non-cash before its type is
                        // decided.
                        invoice.CashInvoice = false;

                        string invoiceNumber, synchronizationReference;
                        VoucherType type;
                        // Text written by an earlier booking from this system carries its own
                        // voucher type and references. Those override the registration code and
                        // replace the invoice number and synchronization reference on the invoice.
                        if (LocalizationUtilities.IsIcsBookedVoucher(invoice.Text, out invoiceNumber, out synchronizationReference, out type))
                        {
                            invoice.SynchronizationReference = synchronizationReference;
                            invoice.InvoiceNumber = invoiceNumber;
                            return type;
                        }
                        else if ((voucherTypeCode >= 5 && voucherTypeCode <= 9) || (!String.IsNullOrEmpty(invoice.Text) && invoice.Text.StartsWith("OCR: ")))
                        {
                            // Reached for codes 5 through 9, or for text starting with "OCR: ".
                            // This includes code 10 rows excluded above because of that prefix.
                            return VoucherType.Payment;
                        }
                        else
                        {
                            return VoucherType.Unknown;
                        }
                    }
                }
            }

            return base.GetVoucherType(reader, invoice);
        }

        /// <summary>
        /// Loads the newest stored document of the order, by EDITDATE, as a PDF attachment. The
        /// path comes from the data location, client subdirectory, document subdirectory and file
        /// name columns, which the order query selects only when GetPrintedInvoices is on.
        /// </summary>
        Attachment GetPrintedInvoice(IDataRecord reader, IList<InvoiceProperty> properties)
        {
            if (!Settings.GetPrintedInvoices) return null;

            // A configured DataLocation takes precedence over the value read from the system
            // database for each row.
            var dataDir = Settings.DataLocation.GetValueOrDefault(ReadString(reader, "DataLocation"));
            var clientSubDir = ReadString(reader, "ClientSubDirectory");
            var docSubDir = ReadString(reader, "DocumentSubDirectory");
            var fileName = ReadString(reader, "FileName");

            // If any of the four parts is empty, no attachment is made and no path property is
            // added.
            if (!dataDir.IsNullOrEmpty() && !clientSubDir.IsNullOrEmpty() && !docSubDir.IsNullOrEmpty() && !fileName.IsNullOrEmpty())
            {
                if (!dataDir.EndsWith("\\"))
                {
                    dataDir += "\\";
                }

                // A missing or inaccessible data directory stops the whole read, because every
                // invoice would resolve to the same directory.
                if (!Directory.Exists(dataDir))
                {
                    throw new Exception("The following DataLocation does not exist, or the user " + Environment.UserName + " does not have access to the path " + dataDir);
                }

                // Only a trailing backslash is added to the data directory. The subdirectory and
                // file name values are concatenated exactly as stored.
                var filePath = dataDir + clientSubDir + docSubDir + fileName;
                // The path is recorded even when the file is absent, so a maintainer can see where
                // the file was looked for.
                properties.Add("PrintedDocumentPath", filePath);

                if (File.Exists(filePath))
                {
                    byte[] file;
                    try
                    {
                        file = File.ReadAllBytes(filePath);
                    }
                    catch (Exception ex)
                    {
                        // Wraps the read failure so the message carries the path that failed.
                        throw new Exception("Failed to read file from path " + filePath, ex);
                    }
                    return new Attachment
                               {
                                   File = file,
                                   Name = fileName,
                                   ContentType = "application/pdf"
                               };
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses the ledger-line query for open-only exports and for both transaction modes, and
        /// the order-table query otherwise. The two queries select different columns, and the
        /// per-row hooks check for them.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (exportOpenOnly || Settings.UseTransactions || Settings.UseSupplierTransactions)
            {
                return CreateSelectInvoicesFromTransactionsCommand(connection, transaction, range, exportOpenOnly);
            }
            else
            {
                return CreateSelectInvoicesCommand(connection, transaction, range);
            }
        }

        IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (range == null) throw new ArgumentNullException("range");

            // Order mode filters the range on the order's invoice id.
            var invoiceNumberFilter = new AlphaNumericSqlRangeFilterBuilder("o.INVOICEID").Get(range);

            return CreateSelectInvoicesCommand(connection, transaction, invoiceNumberFilter, true);
        }

        IDbCommand CreateSelectInvoicesFromTransactionsCommand(IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (range == null) throw new ArgumentNullException("range");

            // Filters on the same number the row represents. It uses the order's invoice id when
            // an order is joined, the ledger line's invoice id for registrations 1 and 3, and the
            // transaction id for everything else.
            var invoiceNumberFilter = new AlphaNumericSqlRangeFilterBuilder("ISNULL(CAST(o.INVOICEID as nvarchar), CASE WHEN main.ACCREGID IN (1, 3) THEN CAST(l.INVOICEID as nvarchar) ELSE CAST(main.TRANSID as nvarchar) END)").Get(range);

            return CreateSelectInvoicesFromTransactionsCommand(connection, transaction, invoiceNumberFilter, exportOpenOnly);
        }

        /// <summary>
        /// Builds the order-table invoice query as one SQL string. The optional columns
        /// NoMonitoring, NoDebtorMonitoring and the printed-document columns appear only when their
        /// settings are set, so the readers must cope with their absence.
        /// </summary>
        IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, string filter, bool useStartDate)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Takes the database name from the transaction's connection, so this overload needs a
            // non-null transaction.
            var db = transaction.Connection;

            string sql = @"select o.LINKID SourceEntryId, o.LINKID OrderLinkId, o.ORDERID OrderNumber, o.INVOICEID InvoiceNumber, c.CUSTID CustomerNumber, RTRIM(o.REFYOUR) Reference, RTRIM(CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTNAME,o.CONTNAME) ELSE o.CONTNAME END) Name, RTRIM(cur.ISOCODE) CurrencyCode,RTRIM(c.phone2) PrivatePhone, RTRIM(c.phone1) Phone, RTRIM(c.EMAIL) Email, RTRIM(c.VATNO) OrganisationNumber, o.DATEINVOICE InvoiceDate, o.DATEDELIV DeliveryDate, o.DATEDUE DueDate, (CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTADRINVOICE,o.ADRINVOICE) ELSE o.ADRINVOICE END) InvoiceAddress, a.STREET Address1, a.ZIPCODE ZipCode, a.CITY City, aCtry.COUNTRIES Country, aCtry.SUFFIX CountryCode, da.STREET DeliveryAddress1, da.ZIPCODE DeliveryZipCode, da.CITY DeliveryCity, dCtry.COUNTRIES DeliveryCountry, dCtry.SUFFIX DeliveryCountryCode, ISNULL(lang.CHARVALUE2, lang.CHARVALUE) LanguageCode, dep.DESCR Department, o.CURR_PAYSUM Amount, o.CURR_SUM_N NetAmount, o.CURR_VAT VatAmount, -o.CURR_ROUND Rounding, p.DESCRIPTION PaymentMethod, p.PAYTERMLINEID PaymentMethodCode, pt.PAYTERMID PAYTERMID, pt.DESCRIPTION PAYTERMDESCRIPTION, ";

            // In factoring-only mode an order is unmonitored when its factoring status is zero or
            // below, or when the optional invoice criteria match. Without factoring, only the
            // criteria decide.
            if (Settings.FactoringOnly)
            {
                sql += "CASE WHEN (o.IFACTORINGSTATUS <= 0) ";
                if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                {
                    // no need for escaping of & <
                    sql += "OR (" + Settings.NoInvoiceMonitoringCriteria + ") ";
                }
                sql += "THEN 1 ELSE 0 END NoMonitoring, ";
            }
            else if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                // no need for escaping of & <
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                // no need for escaping of & <
                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }

            // An invoice counts as cash when its payment term id is outside 2 and 3, or when the
            // optional cash criteria match.
            sql += @"RTRIM(o.REFERENCE) Text, CRINVOICEID CreditInvoiceNumber, RTRIM(o.KID) KID, CASE WHEN (NOT p.PAYTERMID IN (2,3)) ";

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                // no need for escaping of & <
                sql += " OR (" + Settings.CashInvoiceCriteria + ")";
            }

            sql += " THEN 1 ELSE 0 END AS CashInvoice";

            if (Settings.GetPrintedInvoices)
            {
                // The data-location column and its join are added only when no DataLocation is
                // configured, matching the fallback in GetPrintedInvoices.
                if (string.IsNullOrEmpty(Settings.DataLocation))
                {
                    sql += ", dl.MEMO DataLocation";
                }
                sql += ", subdir.PropertyValue ClientSubDirectory, doc.LOCATION DocumentSubDirectory, doc.DOCNAME FileName ";
            }

            // The {0} and {1} placeholders are filled at the end with the connection's database
            // and the object owner. Settings text appended before that call also passes through
            // string.Format.
            sql += @" from [{0}].[{1}].[G_ORDER] o
left outer join [{0}].[{1}].[G_CONTAC] c on (CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTID,o.CONTID) ELSE o.CONTID END) = c.CONTID
left outer join [{0}].[{1}].[G_DELI] a ON a.SOURCEID = c.CONTID AND a.SourceType=1 AND a.ADRTYPE = 2 AND a.Standard=1
left outer join [{0}].[{1}].[G_COUNTRY] aCtry ON aCtry.COUNTRYID = a.DATA56
left outer join [{0}].[{1}].[G_CONTAC] dc on dc.CONTID = (case when o.MAINCONTDELIVERY = 1 then ISNULL(o.MAINCONTID, o.CONTID) ELSE o.CONTID END)
left outer join [{0}].[{1}].[G_DELI] da ON da.SOURCEID = dc.CONTID AND da.SourceType=1 AND da.ADRTYPE = 1 AND da.Standard=1
left outer join [{0}].[{1}].[G_COUNTRY] dCtry ON dCtry.COUNTRYID = da.DATA56
left outer join [{0}].[{1}].[G_CLISYS] lang ON lang.NR = o.REPLANGUAGEID AND lang.ID=55
left outer join [{0}].[{1}].[G_CLISYS] dep ON dep.NR = o.DATA15 AND dep.ID=15
left outer join [{0}].[{1}].[G_PAYTERML] p on p.PAYTERMLINEID = o.DATA4
left outer join [{0}].[{1}].[G_PAYTERM] pt on pt.PAYTERMID = p.PAYTERMID
left outer join [{0}].[{1}].[G_CURRENCY] cur on cur.CURRENCYID = o.CURRENCYID ";

            if (Settings.GetPrintedInvoices)
            {
                var systemDatabaseName = GetSystemDatabaseName();
                if (string.IsNullOrEmpty(Settings.DataLocation))
                {
                    sql += "left outer join [" + systemDatabaseName + "].[{1}].[G_SYSTEM] dl ON dl.DESCR = 'DataLoaction' OR dl.DESCR = 'DataLocation' ";
                }
                sql += "left outer join [{0}].[{1}].[g_ClientSettings] subdir ON subdir.PropertyName = 'SUBDIR' ";
                // The subquery picks at most one document per order: the newest by EDITDATE among
                // documents of type 10 linked to the order.
                sql += "left outer join [{0}].[{1}].[G_DOC] doc ON doc.PK_DOCID = (SELECT top 1 docs.PK_DOCID FROM [{0}].[{1}].[G_DOC] docs WHERE docs.LINKID = o.LINKID AND docs.FK_DOCTYPE = 10 ORDER BY docs.EDITDATE DESC) ";
            }

            // Orders without an invoice id, or with id 0, are never read.
            sql += @"WHERE o.INVOICEID IS NOT NULL AND o.INVOICEID <> 0";

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                // A user has in some cases been given write access
                // to the system database. His access will be there
                // if no access exists to a specific client.
                // Then there is a risk of updating the system database
                // on a wrong company. Therefore we must make sheer.
                sql += " and (" + Settings.SqlFilter + ")";  // no need for escaping of & <
            }
            if (filter != null)
            {
                sql += " and (" + filter + ")";
            }
            if (useStartDate)
            {
                if (Settings.StartDate.HasValue)
                {
                    // The date is written in invariant yyyy/MM/dd form, so the literal doesn't
                    // depend on the current culture.
                    sql += string.Format(" AND o.DATEINVOICE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
                }
            }
            sql += " order by o.INVOICEID";

            sql = string.Format(sql, db.Database, Settings.ObjectOwner);

            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Builds the system database name from the configured number, padded to four digits. For
        /// example, 7 gives "System0007". A value of 0 is rejected.
        /// </summary>
        string GetSystemDatabaseName()
        {
            if (Settings.SystemDatabase == 0)
            {
                throw new Exception("SystemDatabase must be specified");
            }

            return string.Format("System{0:0000}", Settings.SystemDatabase);
        }

        /// <summary>
        /// Returns the MEMO of the first G_SYSTEM row in the system database whose description
        /// matches either spelling. It throws when no row exists.
        /// </summary>
        public string GetDataLocation()
        {
            var systemDatabaseName = GetSystemDatabaseName();

            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    command.CommandText = string.Format("SELECT top 1 dl.MEMO FROM [" + systemDatabaseName + "].[{0}].[G_SYSTEM] dl WHERE dl.DESCR = 'DataLoaction' OR dl.DESCR = 'DataLocation'", Settings.ObjectOwner);
                    using (var reader = CreateReader(command))
                    {
                        while (reader.Read())
                        {
                            return ReadString(reader, "MEMO");
                        }
                    }
                }
            }

            throw new Exception("Failed to find data location in configuration");
        }

        protected override bool RequiresFirstAndLastWithSameDigits
        {
            get { return true; }
        }

        /// <summary>
        /// Shared state between ReadInvoices and the per-row hooks: set to a new dictionary for
        /// open-only reads, and null otherwise.
        /// </summary>
        Dictionary<int, List<Invoice>> _invoicesByMatchId;
        /// <summary>
        /// Extra WHERE clause for the ledger query, set only while FindOpenInterestNotes runs.
        /// </summary>
        string _customFilter;
        /// <summary>
        /// When true, ReadInvoices skips remainder matching even for open-only reads.
        /// </summary>
        bool _disableMatching;


        /// <summary>
        /// Prepares the match-group dictionary before the base reads the rows, because
        /// OnInvoiceRead fills it row by row. It then materializes the list so that matching runs
        /// after every row has been grouped.
        /// </summary>
        protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
        {
            _invoicesByMatchId = exportOpenOnly ? new Dictionary<int, List<Invoice>>() : null;
            var invoices = base.ReadInvoices(command, range, exportOpenOnly).ToList();
            if (exportOpenOnly && !_disableMatching)
            {
                // Within each match group the utility computes the open remainders and writes them
                // back through the setter lambda.
                CustomerLedgerMatchingUtility.MatchVouchersWithinMatchingGroup(invoices, _invoicesByMatchId.Values, (i, value) => i.Remainder = value);
            }

            return invoices;
        }

        /// <summary>
        /// For ledger rows, registrations 1, 3 and 10 use the order's invoice id, falling back to
        /// the ledger line's invoice id, and keep it only when it is numeric. Other registrations
        /// take the invoice id found through the inv join.
        /// </summary>
        protected override string GetInvoiceNumber(IDataReader reader, Debtor debtor, Range range)
        {
            // Only the ledger query selects IsTransactions, as a constant 1. Rows that don't read
            // as 1 use the base rule.
            if (ReadInt(reader, "IsTransactions") == 1)
            {
                var voucherTypeCode = ReadInt(reader, "VoucherTypeCode");
                if (voucherTypeCode == 1 || voucherTypeCode == 3 || voucherTypeCode == 10)
                {
                    var invoiceNumber = ReadString(reader, "o_INVOICEID").GetValueOrDefault(ReadString(reader, "l_INVOICEID"));
                    if (invoiceNumber.IsNumber())
                    {
                        return invoiceNumber;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return ReadString(reader, "inv_INVOICEID");
                }
            }

            return base.GetInvoiceNumber(reader, debtor, range);
        }

        /// <summary>
        /// For ledger rows, the voucher number is the order's invoice id when present. Next comes a
        /// numeric ledger invoice id for registrations 1, 3 and 10, and the transaction id
        /// otherwise.
        /// </summary>
        protected override string GetVoucherNumber(IDataReader reader, Debtor debtor, Range range)
        {
            if (ReadInt(reader, "IsTransactions") == 1)
            {
                var orderNumber = ReadString(reader, "o_INVOICEID");
                if (!string.IsNullOrEmpty(orderNumber))
                {
                    return orderNumber;
                }

                var voucherTypeCode = ReadInt(reader, "VoucherTypeCode");
                if (voucherTypeCode == 1 || voucherTypeCode == 3 || voucherTypeCode == 10)
                {
                    var invoiceNumber = ReadString(reader, "l_INVOICEID");
                    if (!string.IsNullOrEmpty(invoiceNumber) && invoiceNumber.IsNumber())
                    {
                        return invoiceNumber;
                    }
                }
                return ReadString(reader, "main_TRANSID");
            }

            return base.GetVoucherNumber(reader, debtor, range);
        }

        /// <summary>
        /// Builds the ledger-line query over G_MAINL joined to its G_MAIN registration. Each row is
        /// one customer line, or one supplier line in supplier mode. Open-only reads also join
        /// G_MAINLMATCH and select MatchId and Remainder.
        /// </summary>
        public IDbCommand CreateSelectInvoicesFromTransactionsCommand(IDbConnection connection, IDbTransaction transaction, string filter, bool exportOpenOnly)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Unlike the order query, this query accepts a null transaction. The database
            // placeholder is then formatted from null.
            var db = transaction != null ? transaction.Connection : null;

            // InvoiceDate falls back from the order date to the registration date, and then to a
            // date built from year and period. For example, year 2024 and period 5 give 2024/5/01,
            // and any period above 12 gives 2024/12/31.
            string sql = @"select 1 AS IsTransactions, l.MAINLID SourceEntryId, o.LINKID OrderLinkId, l.INVOICEID l_INVOICEID, main.TRANSID main_TRANSID, o.INVOICEID o_INVOICEID, inv.INVOICEID inv_INVOICEID, o.ORDERID OrderNumber, main.ACCREGID VoucherTypeCode, RTRIM(o.REFYOUR) Reference, RTRIM(ISNULL(CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTNAME,o.CONTNAME) ELSE o.CONTNAME END,c.NAME)) Name, RTRIM(cur.ISOCODE) CurrencyCode, RTRIM(c.phone2) PrivatePhone, RTRIM(c.phone1) Phone, RTRIM(c.EMAIL) Email, RTRIM(c.VATNO) OrganisationNumber, ISNULL(ISNULL(o.DATEINVOICE, main.REGDATE), CAST(CAST(main.ACCYEAR as varchar) + '/' + CAST((CASE WHEN main.PERIOD > 12 THEN 12 ELSE main.PERIOD END) as varchar) + '/' + (CASE WHEN main.PERIOD > 12 THEN '31' ELSE '01' END) as datetime)) AS InvoiceDate, o.DATEDELIV DeliveryDate, l.DUEDATE DueDate, (CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTADRINVOICE,o.ADRINVOICE) ELSE o.ADRINVOICE END) InvoiceAddress, a.STREET Address1, a.ZIPCODE ZipCode, a.CITY City, aCtry.COUNTRIES Country, aCtry.SUFFIX CountryCode, ISNULL(lang.CHARVALUE2, lang.CHARVALUE) LanguageCode, dep.DESCR Department, p.DESCRIPTION PaymentMethod, p.PAYTERMLINEID PaymentMethodCode, ";
            // In supplier mode the counterparty number is the vendor id and the bank account is
            // also selected. Otherwise it is the customer id.
            if (Settings.UseSupplierTransactions)
            {
                sql += "c.VENDID CustomerNumber, b.BANKACCOUNT CreditorBankAccountNumber, ";
            }
            else
            {
                sql += "c.CUSTID CustomerNumber, ";
            }
            if (exportOpenOnly)
            {
                sql += @"l.MATCHID MatchId, l.CURRENCYSUM Remainder, ";
            }
            sql += @"l.CURRENCYSUM Amount, o.CURR_SUM_N NetAmount, o.CURR_VAT VatAmount, ";

            if (Settings.FactoringOnly)
            {
                sql += "CASE WHEN (o.IFACTORINGSTATUS <= 0) ";
                if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                {
                    // no need for escaping of & <
                    sql += "OR (" + Settings.NoInvoiceMonitoringCriteria + ") ";
                }
                sql += "THEN 1 ELSE 0 END NoMonitoring, ";
            }
            else if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                // no need for escaping of & <
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                // no need for escaping of & <
                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }
            // Text and KID come from the order when one is joined, and from the ledger line
            // otherwise.
            sql += @"RTRIM(ISNULL(o.REFERENCE, l.DESCRIPTION)) Text, CRINVOICEID CreditInvoiceNumber, RTRIM(ISNULL(o.KID, l.KID)) KID, CASE WHEN (NOT p.PAYTERMID IN (2,3)) ";

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                // no need for escaping of & <
                sql += " OR (" + Settings.CashInvoiceCriteria + ")";
            }
            sql += " THEN 1 ELSE 0 END AS CashInvoice";
            sql += @" FROM [{0}].[{1}].[G_MAINL] l
INNER JOIN [{0}].[{1}].[G_MAIN] main ON main.MAINID = l.MAINID";
            if (exportOpenOnly)
            {
                sql += " INNER JOIN [{0}].[{1}].[G_MAINLMATCH] m ON m.MATCHID = l.MATCHID";
            }
            // Orders are joined only for registrations 1 and 3. For other registrations, inv finds
            // an invoice line of the same contact with the same invoice id on account 1510,
            // belonging to a registration of type 1 or 3.
            sql += @"
 left outer join [{0}].[{1}].[G_ORDER] o ON l.LINKID = o.LINKID and l.CONTID = o.CONTID and main.ACCREGID IN (1, 3) 
 left outer join [{0}].[{1}].[G_CONTAC] c on l.CONTID = c.CONTID 
 left outer join [{0}].[{1}].[G_MAINL] inv ON NOT main.ACCREGID IN (1, 3) AND inv.CONTID = l.CONTID AND inv.ACCID=1510 AND inv.INVOICEID IS NOT NULL AND inv.INVOICEID <> '' AND inv.INVOICEID = ISNULL(CAST(o.INVOICEID as nvarchar), CAST(l.INVOICEID as nvarchar)) AND inv.MAINID IN (
SELECT MAINID FROM [{0}].[{1}].[G_MAIN] invmain WHERE ACCREGID IN (1,3) AND inv.MAINID = invmain.MAINID)
 left outer join [{0}].[{1}].[G_DELI] a ON a.SOURCEID = c.CONTID AND a.SourceType=1 AND a.ADRTYPE = 2 AND a.Standard=1 
 left outer join [{0}].[{1}].[G_COUNTRY] aCtry ON aCtry.COUNTRYID = a.DATA56
 left outer join [{0}].[{1}].[G_CLISYS] lang ON lang.NR = ISNULL(o.REPLANGUAGEID, c.DATA55) AND lang.ID=55 
 left outer join [{0}].[{1}].[G_CLISYS] dep ON dep.NR = ISNULL(o.DATA15, c.DATA15) AND dep.ID=15 
 left outer join [{0}].[{1}].[G_PAYTERML] p on p.PAYTERMLINEID = ISNULL(o.DATA4, l.DATA4) 
 left outer join [{0}].[{1}].[G_CURRENCY] cur on cur.CURRENCYID = l.CURRENCYID ";

            if (Settings.UseSupplierTransactions)
            {
                sql += "LEFT OUTER JOIN [{0}].[{1}].[G_BANKACC] b ON b.PK_BANKACCID = c.FK_BANKACC ";
                sql += @"WHERE l.ACCID = 2410
and c.VENDID IS NOT NULL";
            }
            else
            {
                sql += @"WHERE l.ACCID = 1510
and c.CUSTID IS NOT NULL";
            }
            // Open-only keeps lines whose match group has a non-zero sum and no closing line.
            if (exportOpenOnly)
            {
                sql += " AND m.SUM <> 0 AND m.MAINLID_CLOSED IS NULL";
            }
            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                // A user has in some cases been given write access
                // to the system database. His access will be there
                // if no access exists to a specific client.
                // Then there is a risk of updating the system database
                // on a wrong company. Therefore we must make sheer.
                sql += " and (" + Settings.SqlFilter + ")"; // no need for escaping of & <
            }
            if (filter != null)
            {
                sql += " and (" + filter + ")";  // no need for escaping of & <
            }
            // Set only by FindOpenInterestNotes, to narrow the read to lines whose descriptions
            // reference given invoice numbers.
            if (_customFilter != null)
            {
                sql += " and (" + _customFilter + ")"; // no need for escaping of & <
            }
            if (Settings.StartDate.HasValue)
            {
                // The start date narrows by accounting year only. For example, a start date in
                // March 2024 keeps every line from accounting year 2024.
                sql += string.Format(" AND main.ACCYEAR >= {0}", Settings.StartDate.Value.Year);
            }
            sql += " order by ISNULL(CAST(o.INVOICEID as nvarchar), CAST(main.TRANSID as nvarchar))";

            sql = string.Format(sql, db != null ? db.Database : null, Settings.ObjectOwner);

            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Lines are fetched only in order mode with GetInvoiceLines on. Both other cases return
        /// null.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (Settings.UseTransactions)
            {
                // Invoice lines not supported when using transactions
                return null;
            }

            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            // For gross orders (BRUTTO=1) the stored line sum includes VAT. For example, a sum of
            // 125 with VAT 25 gives net 100 and amount 125, while a net order with the same values
            // gives net 125 and amount 150.
            var sql = string.Format(@"SELECT 
                            o.INVOICEID InvoiceNumber,
                            o.LINKID,
                            l.PRODID ProductNumber,
                            l.QTYINV Quantity, 
                            l.PRODDESC Text,
                            l.PRODMEMO Text2, 
                            (CASE WHEN l.PRODUNIT = '(Ingen)' THEN NULL ELSE l.PRODUNIT END) UnitCode, 
                            l.CURR_PRICE NetUnitPrice, 
                            l.DISCOUNT DiscountPercentage, 
                            (CASE WHEN o.BRUTTO=1 THEN (l.CURR_SUM - l.CURR_VAT) ELSE l.CURR_SUM END) NetAmount, 
                            l.CURR_VAT VatAmount, 
                            (CASE WHEN o.BRUTTO=1 THEN l.CURR_SUM ELSE (l.CURR_SUM + l.CURR_VAT) END) Amount,
                            l.DATEDELIV Date,
                            l.ACCID SalesAccount,
                            l.LINKEDLINE LinkedLineId
                            FROM [{0}].[{1}].[G_ORDERL] l
                            INNER JOIN [{0}].[{1}].[G_ORDER] o ON o.LINKID = l.LINKID", connection.Database, Settings.ObjectOwner);

            // Selects lines of every read invoice in one query through an IN list of the invoices'
            // numeric Number values.
            var invoiceNumberFilter = string.Format(" WHERE o.INVOICEID > 0 AND o.INVOICEID IN ({0})", string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));

            sql += invoiceNumberFilter + " ORDER BY l.LINENUMBER";

            var invoiceLineCommand = connection.CreateCommand();
            invoiceLineCommand.Transaction = transaction;
            invoiceLineCommand.CommandText = sql;
            return invoiceLineCommand;
        }

        /// <summary>
        /// Attaches a line to the invoice whose order link id property equals the line's LINKID.
        /// SingleOrDefault throws if two invoices share that id, and the result is null when none
        /// matches.
        /// </summary>
        protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
        {
            var invoice = invoices.SingleOrDefault(i => i.PropertiesDictionary.ContainsKey("Mamut.G_ORDER.LINKID") && i.PropertiesDictionary["Mamut.G_ORDER.LINKID"] == ReadString(invoiceLineReader, "LINKID"));
            return invoice;
        }

        /// <summary>
        /// In ledger-transaction mode, collapses all payment rows with the same formatted and
        /// numeric number into one voucher carrying its full set of ledger lines. Groups with no
        /// debtor row are dropped.
        /// </summary>
        public override IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            if (Settings.GetPaymentLedgerTransactions)
            {
                var groups = from p in base.FetchPaymentRanges(ranges).AsWcfVouchers(true, true)
                             group p by new { p.NumberFormatted, p.Number }
                             into g
                             where g.Any(p => p.Debtor != null)
                             select g;

                foreach (var g in groups)
                {
                    var numberFormatted = g.Key.NumberFormatted;
                    var debtorVouchers = g.Where(v => v.Debtor != null).ToCollection();

                    // A single debtor row is reused as the voucher. Several are merged into a new
                    // payment with the summed amount, the latest dates, and invoice number,
                    // currency and KID only where TrySingleNotNullOrWhiteSpace yields one.
                    var invoice = debtorVouchers.Count == 1
                        ? debtorVouchers.Single()
                        : new Invoice
                            {
                                VoucherType = VoucherType.Payment,
                                NumberFormatted = numberFormatted,
                                Number = g.Key.Number,
                                Amount = debtorVouchers.Sum(),
                                InvoiceNumber = debtorVouchers.TrySingleNotNullOrWhiteSpace(r => r.InvoiceNumber),
                                Date = debtorVouchers.Max(d => d.Date),
                                Currency = g.TrySingleNotNullOrWhiteSpace(r => r.Currency),
                                DateDue = debtorVouchers.Max(d => d.DateDue),
                                Kid = debtorVouchers.TrySingleNotNullOrWhiteSpace(r => r.Kid)
                            };

                    // Every row of the group becomes a ledger line, including rows without a
                    // debtor. Those rows go to the general ledger under the account number that
                    // GetPayment stored.
                    invoice.LedgerTransactions = g.Select(v =>
                        {
                            var ledgerTransaction = new LedgerTransaction
                                {
                                    Currency = v.Currency,
                                    Date = v.Date,
                                    DateDue = v.DateDue,
                                    Kid = v.Kid,
                                    VoucherType = v.VoucherType,
                                    VoucherNumber = numberFormatted,
                                    InvoiceNumber = v.InvoiceNumber,
                                    Text = v.Text
                                };

                            if (v.Debtor != null)
                            {
                                ledgerTransaction.AccountNumber = v.Debtor.Number;
                                ledgerTransaction.LedgerType = LedgerType.Customer;
                                ledgerTransaction.Debtor = v.Debtor;
                            }
                            else
                            {
                                ledgerTransaction.AccountNumber = v.Properties.TryGet("GeneralLedgerAccountNumber");
                                ledgerTransaction.LedgerType = LedgerType.General;
                            }

                            // SetAmount derives the debit or credit side from the sign of the row
                            // amount.
                            ledgerTransaction.SetAmount(v.Amount);
                            return ledgerTransaction;
                        }).ToArray();

                    // The account-number property served only to build the general ledger lines,
                    // so it is removed from the voucher that is returned.
                    invoice.Properties = invoice.Properties == null ? null : invoice.Properties.Where(p => p.Key != "GeneralLedgerAccountNumber").ToArray();

                    yield return invoice;
                }
            }
            else
            {
                foreach (var voucher in base.FetchPaymentRanges(ranges))
                {
                    yield return voucher;
                }
            }
        }

        /// <summary>
        /// Builds the payments query over ledger lines and their registrations, ordered by
        /// transaction id. The optional TOP limit comes from MaximumRows.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var sql = "SELECT";
            if (Settings.MaximumRows.HasValue)
            {
                sql += " TOP " + Settings.MaximumRows.Value;
            }
            sql += @" 

main.LEADINGCHAR NumberPrefix, 
main.TRANSID PaymentNumber, 
main.ACCYEAR AccountingYear, 
l.MAINLID SourceEntryId,
ISNULL(l.PAYDATE,main.REGDATE) PaymentDate,
l.INVOICEID InvoiceNumber,
RTRIM(cur.ISOCODE) CurrencyCode, ";
            // Ledger-transaction mode takes credit minus debit in base currency on every gross
            // line. The other mode negates the currency sum of customer lines only.
            if (Settings.GetPaymentLedgerTransactions)
            {
                sql += "l.ACCID GeneralLedgerAccountNumber, (l.BKREDIT-l.BDEBET) Amount, ";
            }
            else
            {
                sql += "-l.CURRENCYSUM Amount, ";
            }

            sql += @"l.KID KID, 
RTRIM(l.DESCRIPTION) Text, 
RTRIM(c.Name) Name,
c.CUSTID CustomerNumber,
c.PHONE1 Phone, 
c.EMAIL Email
        FROM [{0}].[{1}].[G_MAINL] l
        INNER JOIN [{0}].[{1}].[G_MAIN] main ON main.MAINID = l.MAINID 
        LEFT OUTER JOIN [{0}].[{1}].G_CONTAC c on l.CONTID = c.CONTID
        left outer join [{0}].[{1}].G_CURRENCY cur on cur.CURRENCYID = l.CURRENCYID 
        WHERE ";

            if (Settings.GetPaymentLedgerTransactions)
            {
                sql += "l.BRUTTO = 1 "; // No need to filter additionalized line as main invoice line already has a payment date and kid
            }
            else
            {
                // Keeps paid lines on account 1510 and excludes any line whose invoice id points
                // to an order with payment term outside 2 and 3. Non-numeric ids, or ids
                // containing '.' or ',', compare as 0.
                sql += @"l.PAYDATE IS NOT NULL AND l.ACCID = 1510 AND NOT EXISTS 
                                                        (SELECT o.INVOICEID FROM [{0}].[{1}].G_ORDER o 
                                                        left outer join [{0}].[{1}].[G_PAYTERML] p on o.DATA4 = p.PAYTERMLINEID
                                                        WHERE o.INVOICEID = (CASE WHEN ISNUMERIC(l.INVOICEID) = 1 AND l.INVOICEID NOT LIKE '%.%' AND l.INVOICEID NOT LIKE '%,%' THEN l.INVOICEID ELSE 0 END) AND p.PAYTERMID not in (2,3))";
            }

            // For [LEADINGCHAR] = '{0}' bruk string.Format(range.NumberFormat, string.Empty)
            // the first argument is never apllied but is added for generic reasons.
            if (!string.IsNullOrEmpty(range.NumberFormat))
            {
                // The number format is formatted with an empty string to get the bare prefix. For
                // example, "B{0}" gives "B", which must equal the registration's leading
                // characters.
                sql += " and main.LEADINGCHAR = '" + EscapeSqlString(string.Format(range.NumberFormat, string.Empty)) + "'";
            }

            // A nine-digit bound splits into year and id and compares on both. For example, From
            // 202400123 keeps years after 2024, plus 2024 with transaction id 123 or higher.
            // Shorter bounds compare the id alone.
            if (range.From.HasValue)
            {
                var year = GetPaymentRangeYear(range.From.Value);
                if (year.HasValue)
                {
                    sql += string.Format(" and (main.ACCYEAR > {0} or (main.ACCYEAR = {0} and main.TRANSID >= {1}))", year, GetPaymentRangeNumber(range.From.Value));
                }
                else
                {
                    sql += string.Format(" and main.TRANSID >= {0}", GetPaymentRangeNumber(range.From.Value));
                }
            }
            if (range.To.HasValue)
            {
                var year = GetPaymentRangeYear(range.To.Value);
                if (year.HasValue)
                {
                    sql += string.Format(" and (main.ACCYEAR < {0} or (main.ACCYEAR = {0} and main.TRANSID <= {1}))", year, GetPaymentRangeNumber(range.To.Value));
                }
                else
                {
                    sql += string.Format(" and main.TRANSID <= {0}", GetPaymentRangeNumber(range.To.Value));
                }
            }

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                // A user has in some cases been given write access
                // to the system database. His access will be there
                // if no access exists to a specific client.
                // Then there is a risk of updating the system database
                // on a wrong company. Therefore we must make sheer.
                sql += " AND (" + Settings.SqlFilter + ") "; // no need for escaping of & <
            }

            // The start date applies to the registration date in ledger-transaction mode and to
            // the payment date otherwise.
            if (Settings.StartDate.HasValue)
            {
                if (Settings.GetPaymentLedgerTransactions)
                {
                    sql += string.Format(" AND main.REGDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
                }
                else
                {
                    sql += string.Format(" AND l.PAYDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
                }
            }

            sql += " ORDER BY main.TRANSID";

            command.CommandText = string.Format(sql, connection.Database, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// Returns the last five digits of a nine-digit range number. For example, 202400123 gives
        /// 123. Any other length is returned unchanged.
        /// </summary>
        static long GetPaymentRangeNumber(long rangeNumber)
        {
            var rangeString = rangeNumber.ToString("0", CultureInfo.InvariantCulture);
            if (rangeString.Length == 9)
            {
                return Convert.ToInt32(rangeString.Substring(4));
            }

            return rangeNumber;
        }

        /// <summary>
        /// Returns the first four digits of a nine-digit range number as the year. For example,
        /// 202400123 gives 2024. Any other length gives null, so the caller compares the
        /// transaction id alone.
        /// </summary>
        static int? GetPaymentRangeYear(long rangeNumber)
        {
            var rangeString = rangeNumber.ToString("0", CultureInfo.InvariantCulture);
            if (rangeString.Length == 9)
            {
                return Convert.ToInt32(rangeString.Substring(0, 4));
            }

            return null;
        }

        /// <summary>
        /// Returns the vouchers whose formatted number isn't found among earlier bookings in the
        /// ledger descriptions for the vouchers' years. An empty list skips the query.
        /// </summary>
        public IList<T> FilterOutBookedVouchers<T>(IDbConnection connection, IDbTransaction transaction, IList<T> vouchers) where T : IVoucher
        {
            if (vouchers == null) throw new ArgumentNullException("vouchers");

            var foundVouchers = new List<string>();

            if (vouchers.Any())
            {
                foundVouchers.AddRange(GetExistingIcsVoucherNumbers(connection, transaction, vouchers.Select(v => v.NumberFormatted), vouchers.Select(v => v.Date.Year)));
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug(foundVouchers.Count + " vouchers are already booked");
            }

            // The result is a new list, and the input list is left as it was.
            return vouchers.Where(v => !foundVouchers.Contains(v.NumberFormatted)).ToList();
        }

        /// <summary>
        /// Drops interest notes whose voucher number already appears in a booked ledger
        /// description. All other transactions pass through.
        /// </summary>
        public IEnumerable<IMamutTransaction> FilterOutBookedInterestNotes(IEnumerable<IMamutTransaction> transactions)
        {
            // The input is materialized once, because it is enumerated twice below.
            var transationList = (transactions as IList<IMamutTransaction>) ?? transactions.ToList();
            var invoiceInterestNotes = transationList.Where(t => t.VoucherType == VoucherType.InterestNote).ToList();
            List<string> foundInterestNotes = new List<string>();

            if (invoiceInterestNotes.Any())
            {
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    using (var transaction = BeginTransaction(connection))
                    {
                        foundInterestNotes.AddRange(GetExistingIcsVoucherNumbers(connection, transaction, invoiceInterestNotes.Select(n => n.VoucherNumber), invoiceInterestNotes.Select(n => n.Date.Year)));
                    }
                }
            }

            // Returned lazily, but the found list is already complete by the time the caller
            // enumerates.
            return transationList.Where(t => t.VoucherType != VoucherType.InterestNote || !foundInterestNotes.Contains(t.VoucherNumber));
        }

        /// <summary>
        /// Looks for ledger descriptions ending in "(ICS #&lt;number&gt;)" within the given
        /// accounting years, and returns the numbers that IsIcsBookedVoucher parses from them.
        /// Callers pass a non-empty voucher set, so the year list is never empty.
        /// </summary>
        IEnumerable<string> GetExistingIcsVoucherNumbers(IDbConnection connection, IDbTransaction transaction, IEnumerable<string> vouchers, IEnumerable<int> years)
        {
            var uniqueVouchers = vouchers.Distinct().ToArray();

            var accYear = years.Distinct().ToArray();

            // The numbers are escaped for SQL literals, but '%' or '_' inside a number still act
            // as LIKE wildcards.
            var voucherFilter = uniqueVouchers.Select(number => "(l.DESCRIPTION LIKE '%(ICS #" + EscapeSqlString(number) + ")')").ToList();

            // We have seen cases where this query fails and all 
            // vouchers are booked a second time. Therefore we
            // are splitting into chunks.
            var foundVouchers = new List<string>();
            // Each query carries at most 20 LIKE clauses. For example, 45 vouchers give three
            // queries of 20, 20 and 5.
            foreach (var chunk in voucherFilter.Chunk(20))
            {
                var command = connection.CreateCommand();
                command.Transaction = transaction;
                try
                {
                    if (Settings.CommandTimeout.HasValue) { command.CommandTimeout = Settings.CommandTimeout.Value; }
                    command.CommandText = "SELECT DESCRIPTION FROM [{0}].[{1}].[G_MAINL] l WHERE (" + string.Join(" OR ", chunk) + ") AND Accyear IN (" + string.Join(", ", accYear) + ") GROUP BY DESCRIPTION";
                    command.CommandText = string.Format(command.CommandText, connection.Database, Settings.ObjectOwner);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string accountNumber, invoiceNumber;
                            VoucherType type;

                            // The value collected is the second out value of IsIcsBookedVoucher,
                            // the one GetVoucherType stores as SynchronizationReference. This is
                            // what callers compare with NumberFormatted.
                            if (LocalizationUtilities.IsIcsBookedVoucher(ReadString(reader, "DESCRIPTION"), out accountNumber, out invoiceNumber, out type))
                            {
                                foundVouchers.Add(invoiceNumber);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error message includes the failing SQL text, so the chunk that failed
                    // can be identified.
                    throw new Exception("Failed to filter out booked transactions " + Environment.NewLine + command.CommandText, ex);
                }
            }
            return foundVouchers;
        }

        /// <summary>
        /// Finds interest notes by reading ledger lines whose descriptions contain " &lt;invoice
        /// number&gt; (ICS #", 20 invoice numbers per read. Only rows typed InterestNote and
        /// carrying an invoice number are kept.
        /// </summary>
        public List<Invoice> FindOpenInterestNotes(string[] invoiceNumbers)
        {
            var interestNoteFilter = invoiceNumbers.Select(invoiceNumber => "(l.DESCRIPTION LIKE '% " + EscapeSqlString(invoiceNumber) + " (ICS #%)')").ToList();

            var invoices = new List<Invoice>();

            foreach (var chunk in interestNoteFilter.Chunk(20))
            {
                // These two fields change what the ledger query and ReadInvoices do while
                // FetchInvoices runs. The finally block resets them, even on failure, so later
                // reads aren't narrowed.
                _customFilter = string.Join(" OR ", chunk);

                _disableMatching = true;
                try
                {
                    // Passes true as the export-open-only flag with an unbounded range. Matching
                    // is disabled above, so remainders are left as read.
                    invoices.AddRange(from Invoice i in FetchInvoices(new Range(null, null), true) where i.VoucherType == VoucherType.InterestNote && !string.IsNullOrEmpty(i.InvoiceNumber) select i);
                }
                finally
                {
                    _customFilter = null;
                    _disableMatching = false;
                }
            }

            Log.DebugFormat("Found " + invoices.Count + " interest notes for invoice numbers " + string.Join(", ", invoiceNumbers));

            return invoices;
        }

        /// <summary>
        /// Links ledger lines into one match group in a single transaction. The first id is linked
        /// with flag 1, and its resulting MatchId is then passed to Acc_LedgerLink for each
        /// remaining id with flag 0.
        /// </summary>
        public void MatchLedgers(IEnumerable<string> sourceEntryIds)
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    IList<string> mainlIds = (sourceEntryIds as IList<string>) ?? sourceEntryIds.ToList();
                    // Every id must be non-empty. An empty sequence passes this check, but First()
                    // below then throws.
                    if (mainlIds.Any(string.IsNullOrEmpty)) throw new Exception("SourceEntryId can not be null or empty");

                    var master = mainlIds.First();
                    var slaves = mainlIds.Skip(1).ToList();

                    var command = connection.CreateCommand();
                    command.Transaction = transaction;

                    // Runs the link procedure for the first line and reads back the match id it
                    // now has, in the same batch.
                    command.CommandText = string.Format("exec Acc_LedgerLink '{0}', null, null, 1; select MatchId from G_MAINL where Mainlid = '{0}';", EscapeSqlString(master));

                    var matchId = command.ExecuteScalar();

                    if (slaves.Any())
                    {
                        command = connection.CreateCommand();
                        command.Transaction = transaction;
                        command.CommandText = string.Join(";", slaves.Select(slave => string.Format("exec Acc_LedgerLink '{0}', {1}, null, 0; ", EscapeSqlString(slave), matchId)).ToArray());
                        command.ExecuteScalar();
                    }

                    // If any step before this throws, the transaction is disposed without commit,
                    // so no partial links are kept.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the matchId for the open invoice that the order line
        /// is registered against
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int? MatchIdForInterestNote(IMamutTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException("transaction");

            if (transaction.VoucherType != VoucherType.InterestNote)
            {
                throw new Exception("Invalid voucher type " + transaction.VoucherType);
            }

            if (transaction.DisableMatching || !transaction.Custvendid.HasValue) return null;

            using (var connection = CreateConnection())
            {
                connection.Open();

                var command = connection.CreateCommand();

                // ICS syncref is ignored here to avoid "ICS # DEBTORACCOUNT" bookings as a voucher with that invoice number will exist
                command.CommandText = string.Format("SELECT TOP 1 l.MATCHID FROM [{0}].[{1}].[G_MAINL] l WHERE l.CUSTVENDID = " + transaction.Custvendid + " AND l.INVOICEID = '" + EscapeSqlString(transaction.InvoiceNumber) + "' AND l.ACCID = '1510' AND NOT l.Description LIKE '%(ICS #%)'ORDER BY MAINLID", connection.Database, Settings.ObjectOwner);
                var matchId = command.ExecuteScalar().TryGet(s => s.ToString()).ToInt32Safe();
                // A match id of 0 is reported as null, the same as finding no line.
                var result = matchId == 0 ? null : matchId as int?;
                Log.DebugFormat("MatchIdForInterestNote returned {0} for voucher {1} on account {2}", result.HasValue ? result.Value.ToString() : "null", transaction.VoucherNumber, transaction.AccountNumber);
                return result;
            }
        }

        /// <summary>
        /// Books a batch of payments as one voucher. It has one bank line for the total and one
        /// customer line per payment, after dropping payments booked earlier and resolving missing
        /// invoices by KID. It always returns null.
        /// </summary>
        protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
        {
            IList<Invoice> invoices = (from v in vouchers select v.AsWcfVoucher(true, true)).ToList();
            // Every voucher must be a payment, and all non-empty currencies must be the same.
            // Blank currencies are ignored.
            if (invoices.Any(v => v.VoucherType != VoucherType.Payment)) throw new NotSupportedException("Only payments are supported");
            if (invoices.Select(v => v.Currency).Where(currency => !string.IsNullOrEmpty(currency)).Distinct().Count() > 1) throw new Exception("Multiple currencies are not supported");

            invoices = FilterOutBookedVouchers(connection, transaction, invoices);
            if (invoices.Count > 0)
            {
                // Must run before the totals are built, because it fills in the debtor and invoice
                // number that the customer lines use.
                MatchPaymentsByKid(invoices, connection, transaction);

                var totalAmount = invoices.Sum(v => v.Amount);

                // The bank line carries the batch total on the opposite side. For example,
                // payments of 100 and 200 give Credit 300 on account "1930" against Debit 100 and
                // Debit 200 on the customer lines.
                var ledgerTransactions = new List<ILedgerTransaction>
                                             {
                                                 new LedgerTransaction
                                                     {
                                                         VoucherType = VoucherType.Payment,
                                                         AccountName = Translations.Bank,
                                                         AccountNumber = "1930",
                                                         Currency = null,
                                                         VoucherNumber = null,
                                                         Date = invoices.Max(v => v.Date),
                                                         LedgerType = LedgerType.General,
                                                         InvoiceNumber = null,
                                                         Text = Translations.BatchSum,
                                                         Kid = null,
                                                         ProjectCode = null,
                                                         DateDue = null,
                                                         VoucherTypeCode = null,
                                                         DepartmentCode = null,
                                                         AmountClass = AmountClass.Ord,
                                                         Credit = totalAmount > 0 ? totalAmount : 0,
                                                         Debit = totalAmount < 0 ? -totalAmount : 0,
                                                         VatClass = VatClass.None,
                                                         TaxCode = null
                                                     }
                                             };

                foreach (var invoice in invoices)
                {
                    var numberFormatted = invoice.NumberFormatted;
                    ledgerTransactions.Add(new LedgerTransaction
                                               {
                                                   VoucherType = invoice.VoucherType,
                                                   AccountNumber = invoice.Debtor.Number,
                                                   Date = invoice.Date,
                                                   LedgerType = LedgerType.Customer,
                                                   InvoiceNumber = invoice.InvoiceNumber,
                                                   Text = Translations.PaymentInvoiceX.FormatString(invoice.InvoiceNumber, numberFormatted),
                                                   Kid = invoice.Kid,
                                                   ProjectCode = invoice.ProjectCode,
                                                   DateDue = null,
                                                   Credit = invoice.Amount < 0 ? -invoice.Amount : 0,
                                                   Debit = invoice.Amount > 0 ? invoice.Amount : 0,
                                                   VoucherNumber = numberFormatted,
                                                   Currency = null
                                               });
                }

                // Passes null debtors, so only the ledger lines are handed to the API booking.
                BookTransactions(ledgerTransactions, null);
            }

            return null;
        }

        /// <summary>
        /// Every payment must have a KID. Payments missing an invoice number or debtor number get
        /// both from the invoice that has the same KID, looked up 10 KIDs per query.
        /// </summary>
        void MatchPaymentsByKid(IList<Invoice> payments, IDbConnection connection, IDbTransaction transaction)
        {
            CheckKidIsSet(payments);

            foreach (var invoices in (from p in payments where string.IsNullOrEmpty(p.InvoiceNumber) || string.IsNullOrEmpty(p.Debtor.TryGet(d => d.Number)) select p).Chunk(10))
            {
                var kidFilter = "l.KID IN ('" + string.Join("','", invoices.Select(p => EscapeSqlString(p.Kid)).ToArray()) + "')";

                var invoiceQuery = CreateSelectInvoicesFromTransactionsCommand(connection, transaction, kidFilter, false);

                // Uses the ledger query without the open-only restriction. The match dictionary is
                // therefore cleared to null, and no remainder matching runs.
                var invoiceQueryResults = ReadInvoices(invoiceQuery, null, false).ToArray();

                foreach (var payment in invoices)
                {
                    // SingleOrDefault throws when two invoices share the same KID. No invoice for
                    // the KID throws with the query text below.
                    var invoice = invoiceQueryResults.SingleOrDefault(i => i.Kid == payment.Kid);

                    if (invoice == null)
                    {
                        throw new Exception("Invoice with KID " + payment.Kid + " was not found" + Environment.NewLine + invoiceQuery.CommandText);
                    }

                    // The payment references the invoice by its formatted number.
                    payment.InvoiceNumber = invoice.NumberFormatted;
                    payment.Debtor = invoice.Debtor;
                }
            }
        }

        static void CheckKidIsSet(IEnumerable<IVoucher> vouchers)
        {
            var invoiceWithoutKid = vouchers.FirstOrDefault(v => string.IsNullOrEmpty(v.Kid));
            if (invoiceWithoutKid != null)
            {
                throw new Exception("KID is not set on " + invoiceWithoutKid);
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a single-quoted SQL literal, and
        /// returns null for null.
        /// </summary>
        static string EscapeSqlString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region IMamutExistingDebtors Members

        /// <summary>
        /// Reports whether any contact row has this customer id. The first row read returns true,
        /// and an empty result returns false.
        /// </summary>
        public bool Exists(string debtorNumber)
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT TOP 1 CUSTID FROM [{0}].[{1}].[G_CONTAC] WHERE CUSTID = '" + EscapeSqlString(debtorNumber) + "'";
                command.CommandText = string.Format(command.CommandText, connection.Database, Settings.ObjectOwner);
                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Query failures are wrapped together with the SQL text.
                    throw new Exception("Failed to check if customer exists with query '" + command.CommandText + "'", ex);
                }
            }

            return false;
        }

        #endregion
    }
}
