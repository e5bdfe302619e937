/*
 * Builds the SQL text that reads customer invoices, open ledger posts, project invoices, sales
 * orders, payments and invoice lines from an ERP database, and feeds those commands into the fetch
 * flow of SqlImplementationBase through its overrides. CreateSelectInvoicesCommand picks one query
 * builder from the settings flags and the Version string, and CreateSelectInvoiceLinesCommand
 * picks a line query or returns null in the same way. Each builder joins a fixed column list with
 * optional CASE flag columns, a data-area filter, the verbatim SqlFilter, a range condition from
 * AlphaNumericSqlRangeFilterBuilder and an optional start date. The only mutable state is the
 * employee name column, which FetchWcfInvoices detects through Configure before the base fetch
 * runs. Rows that are read then pass through GetInvoice and GetVoucherType, which add language,
 * country and voucher type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using Galsarix.Ics.Library;
using Galsarix.Ics.Client.Files;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Based on Dynamics AX 2009
    /// </summary>
    public class DynamicsAxSqlImplementation : SqlImplementationBase<DynamicsAxSqlSettings>
    {
        #region Constructor

        /// <summary>
        /// Column of EMPLTABLE that the project invoice query reads as SalesPersonName. It is null
        /// until a Configure probe succeeds, and while it stays null FetchWcfInvoices calls
        /// Configure again before every fetch.
        /// </summary>
        private string _employeeNameField;

        public DynamicsAxSqlImplementation(DynamicsAxSqlSettings settings) : base(settings)
        {
        }

        #endregion

        /// <summary>
        /// Runs the column probe lazily on the same connection and transaction that the base fetch
        /// uses, so _employeeNameField is settled before any query is built.
        /// </summary>
        protected override IReadOnlyCollection<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection,
            IDbTransaction transaction)
        {
            // If no probe succeeded on an earlier call, the field is still null and this check
            // triggers another probe.
            if (_employeeNameField == null)
            {
                Configure(connection, transaction);
            }

            return base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
        }

        /// <summary>
        /// When a PrintedDocumentPathFormat is set and full invoices rather than open posts are
        /// requested, the base vouchers are passed to FileInvoiceReader.GetPrintedDocuments
        /// together with that format. Otherwise the base result is returned unchanged. Passing
        /// false to the wrapped call matches exportOpenOnly, because that branch is reached only
        /// when exportOpenOnly is false.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            return exportOpenOnly || String.IsNullOrEmpty(Settings.PrintedDocumentPathFormat) ? base.FetchInvoiceRanges(ranges, exportOpenOnly) : FileInvoiceReader.GetPrintedDocuments(base.FetchInvoiceRanges(ranges, false), Settings.PrintedDocumentPathFormat);
        }

        /// <summary>
        /// Probes three candidate columns of EMPLTABLE in turn by counting them. A probe is a hit
        /// when its query runs and returns a non-negative count. A query against a missing column
        /// throws, the empty catch swallows the exception, and the field keeps its previous value.
        /// Later hits overwrite earlier ones, so NAME takes precedence over NAV_NAME, which takes
        /// precedence over DEL_NAME. If no column exists, the field stays null.
        /// </summary>
        private void Configure(IDbConnection connection, IDbTransaction transaction)
        {
            using (var command = connection.CreateCommand())
            {
                // Each probe is enlisted in the caller's transaction, so it runs in the same unit
                // of work as the fetch that follows.
                command.Transaction = transaction;

                // The table is qualified with the connection's database and the ObjectOwner
                // schema, whereas the invoice queries below use unqualified table names.
                command.CommandText = $"SELECT COUNT(DEL_NAME) FROM [{connection.Database}].[{Settings.ObjectOwner}].[EMPLTABLE]";

                try
                {
                    var value = command.ExecuteScalar().ToInt32();
                    if (value >= 0)
                    {
                        _employeeNameField = "DEL_NAME";
                    }
                }
                catch
                {
                }
            }

            // Second probe; a hit here overwrites a DEL_NAME result.
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;

                command.CommandText = $"SELECT COUNT(NAV_NAME) FROM [{connection.Database}].[{Settings.ObjectOwner}].[EMPLTABLE]";

                try
                {
                    var value = command.ExecuteScalar().ToInt32();
                    if (value >= 0)
                    {
                        _employeeNameField = "NAV_NAME";
                    }
                }
                catch
                {
                }
            }

            // Last probe, so a hit here wins over both earlier columns.
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;

                command.CommandText = $"SELECT COUNT(NAME) FROM [{connection.Database}].[{Settings.ObjectOwner}].[EMPLTABLE]";

                try
                {
                    var value = command.ExecuteScalar().ToInt32();
                    if (value >= 0)
                    {
                        _employeeNameField = "NAME";
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Completes the invoice built by the base class with a language and country derived from
        /// the CultureName column of the current row.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            SetLanguageAndCountryCode(reader, invoice);

            return invoice;
        }

        /// <summary>
        /// With GetSalesOrders set, every row is typed as a bill-of-material sale, and
        /// VoucherTypeCode is not read; the sales order query does not select that column.
        /// Otherwise a VoucherTypeCode of "15", or an invoice number whose numeric part from
        /// GetNumber(false) is 0, marks an interest note. For example, code "15" gives InterestNote
        /// whatever the number is. All remaining rows get the base type.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            if (Settings.GetSalesOrders)
            {
                return VoucherType.BillOfMaterialSales;
            }
            var voucherTypeCode = reader.ReadString("VoucherTypeCode");
            var voucherNumber = invoice.InvoiceNumber.GetNumber(false);

            if (voucherTypeCode == "15" || voucherNumber == 0)
            {
                return VoucherType.InterestNote;
            }
            return base.GetVoucherType(reader, invoice);
        }

        /// <summary>
        /// Sales orders always have their lines fetched; all other vouchers follow the base rule.
        /// </summary>
        protected override bool ShouldFetchLinesForVoucher(IVoucher voucher)
        {
            if (Settings.GetSalesOrders)
            {
                return true;
            }
            return base.ShouldFetchLinesForVoucher(voucher);
        }

        /// <summary>
        /// Sets LanguageCode from a culture name and, when the debtor has no country yet, sets
        /// CountryCode from the culture's region. A two-character name is taken as a language code
        /// and only upper-cased: "da" becomes "DA", with no country lookup. A longer name goes
        /// through CultureInfo: "nb-NO" gives language "NB" and, because it is a specific culture,
        /// region "NO". A null or empty name changes nothing.
        /// </summary>
        private static void SetLanguageAndCountryCode(IDataRecord reader, Invoice invoice)
        {
            var cultureName = reader.ReadString("CultureName");
            if (!string.IsNullOrEmpty(cultureName))
            {
                if (cultureName.Length == 2)
                {
                    invoice.LanguageCode = cultureName.ToUpper();
                }
                else
                {
                    // An unknown culture name makes the constructor throw. The exception is
                    // swallowed, culture stays null, and the invoice's language and country are
                    // left untouched.
                    CultureInfo culture = null;
                    try
                    {
                        culture = new CultureInfo(cultureName);
                    }
                    catch (Exception)
                    {

                    }
                    if (culture != null)
                    {
                        invoice.LanguageCode = culture.TwoLetterISOLanguageName.ToUpper();

                        // An existing country code is never overwritten, and neutral cultures are
                        // skipped because they carry no region.
                        if (String.IsNullOrEmpty(invoice.Debtor.Address.CountryCode) && !culture.IsNeutralCulture)
                        {
                            RegionInfo region = new RegionInfo(culture.Name);
                            invoice.Debtor.Address.CountryCode = region.TwoLetterISORegionName.ToUpper();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routes the request to one query builder. Project invoices are checked first: when
        /// UseProjectInvoices is on and neither open posts nor sales orders are requested, the 2009
        /// project query is used for every version. Otherwise only the exact string "2012" selects
        /// the 2012 builders. Any other version, including "4" and "2009", uses the 2009 builders,
        /// which reject sales orders with NotSupportedException. For example, Version "2012" with
        /// exportOpenOnly true and GetSalesOrders false yields the 2012 open-posts query.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The null check happens before routing, and none of the builders check range again.
            if (range == null) throw new ArgumentNullException("range");
            if (Settings.UseProjectInvoices && !exportOpenOnly && !Settings.GetSalesOrders)
                return CreateSelectProjectInvoicesCommand2009(connection, transaction, range);

            if (Settings.Version == "2012")
            {
                if (Settings.GetSalesOrders)
                {
                    return GetSalesOrdersCommand2012(connection, transaction, range);
                }
                return exportOpenOnly ? CreateSelectOpenPostsCommand2012(connection, transaction, range) : CreateSelectInvoicesCommand2012(connection, transaction, range);
            }
            else
            {
                if (Settings.GetSalesOrders)
                {
                    throw new NotSupportedException("GetSalesOrders is only implemented for version 2012");
                }

                return exportOpenOnly ? CreateSelectOpenPostsCommand2009(connection, transaction, range) : CreateSelectInvoicesCommand2009(connection, transaction, range);
            }
        }

        /// <summary>
        /// Wraps the static sales order query in a command enlisted in the caller's transaction.
        /// </summary>
        private IDbCommand GetSalesOrdersCommand2012(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = GetSalesOrdersQuery2012(Settings, connection.Database, range);
            return cmd;
        }

        /// <summary>
        /// Static, so the text can be produced without a connection; database and ObjectOwner
        /// qualify the table names. Orders are filtered by data area, the optional SqlFilter, an
        /// optional lower bound on creation time, and the sales id range.
        /// </summary>
        public static string GetSalesOrdersQuery2012(DynamicsAxSqlSettings settings, string database, Range range)
        {
            // A TOP clause is added only when MaximumRows has a value: 500 gives "SELECT TOP 500
            // s.SalesId ...". Without a value, no row limit is added.
            var query = "SELECT " + (settings.MaximumRows.HasValue ? "TOP " + settings.MaximumRows.Value.ToInvariantCultureString() + " " : "") +
"s.SalesId VoucherNumber, s.InvoiceAccount CustomerNumber, s.SalesName [Name], s.PurchOrderFormNum PurchaseOrderNumber, s.CustomerRef DebtorReference, s.DocumentStatus DocumentStatus, s.CurrencyCode CurrencyCode, s.CreatedDateTime [InvoiceDate], c.OrgId OrganisationNumber " +
"FROM [" + database + "].[" + settings.ObjectOwner + "].SALESTABLE s " +
"LEFT OUTER JOIN [" + database + "].[" + settings.ObjectOwner + "].CUSTTABLE c on c.AccountNum = s.CustAccount AND c.DATAAREAID = s.DATAAREAID ";

            // Area matching is case-insensitive because both the column and the setting are
            // lower-cased.
            query += "WHERE LOWER(s.DATAAREAID) = '" + settings.DataAreaId?.ToLower() + "' ";

            // SqlFilter is inserted verbatim inside parentheses, so an OR inside it stays bound to
            // its own clause and cannot widen the area condition.
            if (!String.IsNullOrEmpty(settings.SqlFilter))
            {
                query += " and (" + settings.SqlFilter + ") ";
            }

            // Compares against the order's creation timestamp. A date-only string compares as
            // midnight of that day, so the bound is inclusive.
            if (settings.StartDate.HasValue)
            {
                query += " and s.CreatedDateTime >= '" + settings.StartDate.Value.ToString("yyyy-MM-dd") + "' ";
            }

            // The range is matched against the sales id. When Get returns null, no range condition
            // is appended.
            var rangeBuilder = new AlphaNumericSqlRangeFilterBuilder("s.SalesId");
            var rangeQuery = rangeBuilder.Get(range);
            if (rangeQuery != null)
            {
                query += " and (" + rangeQuery + ")";
            }

            return query;
        }

        /// <summary>
        /// Chooses the line query by the same flags as the header query: sales order lines for
        /// version "2012" with GetSalesOrders, and invoice lines for version "2009" with
        /// GetInvoiceLines. Every other combination, including version "4", produces no line
        /// command and returns null. Lines for a batch of headers are matched by each header's
        /// NumberFormatted.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {

            if (Settings.Version == "2012"
                && Settings.GetSalesOrders)
            {
                return connection.CreateCommand(transaction, GetSalesOrderLinesQuery2012(
                    settings: Settings,
                    database: connection.Database,
                    salesOrderNumbers: invoices.Select(i => i.NumberFormatted)
               ));
            }
            else if (Settings.GetInvoiceLines
                && Settings.Version == "2009")
            {
                return connection.CreateCommand(transaction, GetInvoiceLinesQuery2009(
                    settings: Settings,
                    database: connection.Database,
                    invoiceNumbers: invoices.Select(i => i.NumberFormatted).ToReadOnlyCollection()
                ));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one query for all lines of a batch of orders by using an IN list. Each number has
        /// its single quotes doubled before it is placed in quotes, so A'1 becomes 'A''1', and the
        /// list for A1 and B2 reads IN ('A1', 'B2'). A null element becomes an empty literal
        /// because string.Join treats null as empty. LineSqlFilter is appended only when it is set.
        /// </summary>
        public static string GetSalesOrderLinesQuery2012([NotNull] DynamicsAxSqlSettings settings, [NotNull] string database, [NotNull] IEnumerable<string> salesOrderNumbers)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (database == null) throw new ArgumentNullException("database");
            if (salesOrderNumbers == null) throw new ArgumentNullException("salesOrderNumbers");
            return

"SELECT l.SalesId InvoiceNumber, l.SalesUnit Unit, l.[Name] Text, l.ItemId ProductNumber, l.LineAmount NetAmount, l.SalesQty Quantity " +
"FROM [" + database + "].[" + settings.ObjectOwner + "].SALESLINE l " +
"WHERE LOWER(l.DATAAREAID) = '" + settings.DataAreaId?.ToLower() + "' " +
"AND l.SalesId IN ('" + string.Join("', '", salesOrderNumbers.Select(n => n?.Replace("'", "''"))) + "') " +
(!String.IsNullOrEmpty(settings.LineSqlFilter) ? "AND (" + settings.LineSqlFilter + ") " : "");
        }

        /// <summary>
        /// Uses the same IN-list construction as the sales order lines, over CustInvoiceTrans by
        /// INVOICEID. Zero discounts are turned into NULL, so a line with DISCPERCENT 0 reports no
        /// DiscountPercentage rather than 0. Amount is computed in SQL as tax plus net: LINEAMOUNT
        /// 100 and TAXAMOUNT 25 give Amount 125.
        /// </summary>
        public static string GetInvoiceLinesQuery2009([NotNull] DynamicsAxSqlSettings settings, [NotNull] string database, [NotNull] IReadOnlyCollection<string> invoiceNumbers)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            if (database == null) throw new ArgumentNullException("database");
            if (invoiceNumbers == null) throw new ArgumentNullException("invoiceNumbers");

            // MaximumRows limits invoice headers, not the lines of a batch. The newline that opens
            // the verbatim column list separates SELECT from the first column.
            return @"SELECT 
    l.INVOICEID InvoiceNumber,
    l.ITEMID ProductNumber,
    l.[NAME] [Text],
    l.QTY Quantity,
    l.SALESPRICE NetUnitPrice,
    CASE WHEN (l.DISCPERCENT)<>0 THEN (l.DISCPERCENT) ELSE NULL END As DiscountPercentage,
    CASE WHEN (l.DISCAMOUNT)<>0 THEN (l.DISCAMOUNT) ELSE NULL END As DiscountAmount,
    l.LINEAMOUNT NetAmount,
    l.TAXAMOUNT VatAmount,
    l.TAXAMOUNT + l.LINEAMOUNT Amount,
    l.SALESUNIT Unit --,
    --1 As InvoiceLineType -- INVOICE LINE
FROM CustInvoiceTrans l "
+ "WHERE LOWER(l.DATAAREAID) = '" + settings.DataAreaId?.ToLower() + "' "
+ "AND l.InvoiceId IN ('" + string.Join("', '", invoiceNumbers.Select(n => n?.Replace("'", "''"))) + "') "
+ (!String.IsNullOrEmpty(settings.LineSqlFilter) ? "AND (" + settings.LineSqlFilter + ") " : "");
        }

        #region Invoice2009

        /// <summary>
        /// Wraps the 2009 invoice query in a command on the caller's transaction.
        /// </summary>
        private IDbCommand CreateSelectInvoicesCommand2009(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = GenerateSelectInvoicesQuery2009(range);
            return cmd;
        }

        /// <summary>
        /// Reads posted invoice headers from CUSTINVOICEJOUR, with the customer joined for contact
        /// details. The fixed column list ends in a comma, so the address block below must follow
        /// it directly, and every later optional column begins with its own comma.
        /// </summary>
        public string GenerateSelectInvoicesQuery2009(Range range)
        {
            var query = @"SELECT 
jour.SALESBALANCE as NetAmount,
jour.SUMTAX as VatAmount,
jour.INVOICEAMOUNT as Amount,
jour.INVOICEID InvoiceNumber,
jour.INVOICEACCOUNT CustomerNumber,
jour.CUSTOMERREF Reference,
cust.NAME Name,
cust.LANGUAGEID CultureName, 
cust.CUSTGROUP CustomerGroup, 
jour.CURRENCYCODE CurrencyCode,
cust.PHONE Phone,
cust.EMAIL Email, 
jour.PAYMENT PaymentMethodCode,
jour.[DIMENSION] Department, 
jour.[DIMENSION2_] DepartmentCode, 
jour.INVOICEDATE InvoiceDate,
jour.DUEDATE DueDate, ";
            // With UseInvoiceAddress, name and address come from the journal's invoicing fields,
            // including the country for every version. Otherwise the customer record supplies the
            // address, with padding trimmed from the zip code and city.
            if (Settings.UseInvoiceAddress)
            {
                query += "jour.INVOICINGNAME AddressName, jour.INVOICESTREET Address1, jour.INVZIPCODE ZipCode, jour.INVOICECITY City, jour.INVCOUNTRYREGIONID CountryCode ";
            }
            else
            {
                query += @"cust.STREET Address1,
                             RTRIM(LTRIM(cust.ZIPCODE)) ZipCode,
                             RTRIM(LTRIM(cust.CITY)) City ";
                // The customer country column is left out when Version is "4".
                if (Settings.Version != "4")
                {
                    query += ", cust.COUNTRYREGIONID CountryCode";
                }
            }
            // The KID payment id is selected for every version except "4".
            if (Settings.Version != "4")
            {
                query += ", jour.PAYMID KID";
            }

            // Each criteria setting is an SQL boolean expression over the query's aliases and is
            // inserted verbatim. It becomes a column holding 1 for rows that match and 0
            // otherwise. Every header builder adds the same three optional flags.
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                query += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END " + "CashInvoice";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoMonitoring";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoDebtorMonitoring";
            }

            // The table names are unqualified, so they resolve against the connection's current
            // database and default schema. The customer join filters on
            // CustomerDataAreaId.GetValueOrDefault(DataAreaId), which can differ from the area
            // that filters the journal rows. Because the join is LEFT, invoices whose customer is
            // missing are still returned, with null customer columns.
            query += " FROM [CUSTINVOICEJOUR] jour\r\n" +
"LEFT OUTER JOIN [CUSTTABLE] cust on jour.INVOICEACCOUNT = cust.ACCOUNTNUM and LOWER(cust.DATAAREAID) = '" + Settings.CustomerDataAreaId.GetValueOrDefault(Settings.DataAreaId)?.ToLower() + "'\r\n" +
"WHERE LOWER(jour.DATAAREAID) = '" + Settings.DataAreaId?.ToLower() + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += " and (" + Settings.SqlFilter + ") ";
            }

            // The range is applied to the invoice id.
            var rangeBuilder = new AlphaNumericSqlRangeFilterBuilder("jour.INVOICEID");
            var rangeQuery = rangeBuilder.Get(range);
            if (rangeQuery != null)
            {
                query += " and (" + rangeQuery + ")";
            }

            // InvariantCulture is needed because '/' in a custom format string is otherwise
            // replaced by the current culture's date separator.
            if (Settings.StartDate.HasValue)
            {
                query += String.Format(" AND jour.INVOICEDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            return query;
        }

        public IDbCommand CreateSelectOpenPostsCommand2009(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = CreateSelectOpenPostsQuery2009(range);
            return cmd;
        }

        /// <summary>
        /// Lists CUSTTRANS ledger transactions that still carry an unsettled amount. Remainder is
        /// AmountCur minus SettleAmountCur, and only rows where it is nonzero are kept: 1000 posted
        /// with 400 settled leaves 600, while 1000 posted with 1000 settled drops out. Amount here
        /// is the transaction amount, not the invoice total.
        /// </summary>
        public string CreateSelectOpenPostsQuery2009(Range range)
        {
            var query = @"SELECT 
t.TRANSTYPE AS VoucherTypeCode, 
(t.AmountCur-t.SettleAmountCur) as Remainder,
t.AmountCur as Amount,
t.VOUCHER AS VoucherNumber, 
t.INVOICE AS InvoiceNumber,
t.ACCOUNTNUM CustomerNumber,
jour.CUSTOMERREF Reference,
jour.PAYMENT PaymentMethodCode,
cust.NAME Name,
cust.STREET Address1,
RTRIM(LTRIM(cust.ZIPCODE)) ZipCode,
RTRIM(LTRIM(cust.CITY)) City,
cust.LANGUAGEID CultureName, 
cust.CUSTGROUP CustomerGroup, 
t.CURRENCYCODE CurrencyCode,
cust.PHONE Phone,
cust.EMAIL Email, 
cust.VATNUM OrganisationNumber, 
t.[DIMENSION] Department, 
t.[DIMENSION2_] DepartmentCode, 
t.TRANSDATE InvoiceDate,
t.DUEDATE DueDate";
            // KID and the customer country are added for every version except "4".
            if (Settings.Version != "4")
            {
                query += ", t.PAYMID KID, cust.COUNTRYREGIONID CountryCode";
            }
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                query += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END " + "CashInvoice";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoMonitoring";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoDebtorMonitoring";
            }

            // The journal join uses a derived table. Outside version "4" it adds project invoice
            // journals through UNION, renaming PROJINVOICEID to INVOICEID and supplying a NULL
            // reference, so project invoices also provide a payment method. For version "4" the
            // conditional yields null, which concatenation turns into nothing, leaving only
            // CUSTINVOICEJOUR. UNION also removes duplicate rows.
            query += " FROM [CUSTTRANS] t\r\n" +
"LEFT OUTER JOIN [CUSTTABLE] cust on t.ACCOUNTNUM = cust.ACCOUNTNUM and LOWER(cust.DATAAREAID) = '" + Settings.CustomerDataAreaId.GetValueOrDefault(Settings.DataAreaId)?.ToLower() + "' \r\n" +
"LEFT OUTER JOIN (SELECT DATAAREAID, INVOICEID, INVOICEAMOUNT, CUSTOMERREF, PAYMENT FROM [CUSTINVOICEJOUR] \r\n" +
"                 " + (Settings.Version != "4" ?
                 " UNION SELECT DATAAREAID, PROJINVOICEID AS INVOICEID, INVOICEAMOUNT, NULL AS CUSTOMERREF, PAYMENT FROM [PROJINVOICEJOUR]" : null) + ") jour \r\n" +
"                        ON jour.INVOICEID = t.INVOICE AND LOWER(t.DATAAREAID) = LOWER(jour.DATAAREAID)\r\n" +
"WHERE (t.AmountCur-t.SettleAmountCur) <> 0 AND LOWER(t.DATAAREAID) = '" + Settings.DataAreaId?.ToLower() + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += " and (" + Settings.SqlFilter + ") ";
            }

            // Open posts are ranged by the transaction's voucher number, not its invoice number.
            var rangeBuilder = new AlphaNumericSqlRangeFilterBuilder("t.VOUCHER");
            var rangeQuery = rangeBuilder.Get(range);
            if (rangeQuery != null)
            {
                query += " and (" + rangeQuery + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                query += String.Format(" AND t.TRANSDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            return query;
        }

        /// <summary>
        /// Builds the project invoice query from PROJINVOICEJOUR, with the customer, project and
        /// responsible employee joined. The project's RESPONSIBLE id is always returned as
        /// SalesPerson.
        /// </summary>
        public IDbCommand CreateSelectProjectInvoicesCommand2009(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            var query = @"SELECT 
jour.INVOICEAMOUNT as Amount,
jour.PROJINVOICEID InvoiceNumber,
jour.INVOICEACCOUNT CustomerNumber,
cust.NAME Name,
cust.STREET Address1,
RTRIM(LTRIM(cust.ZIPCODE)) ZipCode,
RTRIM(LTRIM(cust.CITY)) City, 
cust.LANGUAGEID CultureName, 
cust.CUSTGROUP CustomerGroup, 
jour.CURRENCYID CurrencyCode,
cust.PHONE Phone,
cust.EMAIL Email, 
jour.PAYMENT PaymentMethodCode,
jour.INVOICEDATE InvoiceDate,
jour.DUEDATE DueDate, 
proj.NAME Project, 
proj.PROJID ProjectCode, 
proj.DIMENSION DepartmentCode, proj.RESPONSIBLE SalesPerson";
            // When no column has been detected, because Configure has not run or no probe
            // succeeded, SalesPersonName is left out, but the EMPLTABLE join below is still
            // present.
            if (!String.IsNullOrEmpty(_employeeNameField))
            {
                query += ", emp." + _employeeNameField + " SalesPersonName";
            }
            if (Settings.Version != "4")
            {
                query += ", jour.PAYMID KID, cust.COUNTRYREGIONID CountryCode";
            }
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                query += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END " + "CashInvoice";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoMonitoring";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoDebtorMonitoring";
            }

            // The project join matches the journal's project id and compares data areas in lower
            // case; the employee join then follows the project's responsible id.
            query += " FROM [PROJINVOICEJOUR] jour\r\n" +
"LEFT OUTER JOIN [CUSTTABLE] cust on jour.INVOICEACCOUNT = cust.ACCOUNTNUM and LOWER(cust.DATAAREAID) = '" + Settings.CustomerDataAreaId.GetValueOrDefault(Settings.DataAreaId)?.ToLower() + "'\r\n" +
"LEFT OUTER JOIN [PROJTABLE] proj ON proj.PROJID = jour.PROJINVOICEPROJID and LOWER(jour.DATAAREAID) = LOWER(proj.DATAAREAID)\r\n" +
"LEFT OUTER JOIN [EMPLTABLE] emp ON emp.EMPLID = proj.RESPONSIBLE AND LOWER(emp.DATAAREAID) = LOWER(proj.DATAAREAID)\r\n" +
"WHERE LOWER(jour.DATAAREAID) = '" + Settings.DataAreaId?.ToLower() + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += " and (" + Settings.SqlFilter + ") ";
            }

            // The range is matched against the project invoice id.
            var rangeBuilder = new AlphaNumericSqlRangeFilterBuilder("jour.PROJINVOICEID");
            var rangeQuery = rangeBuilder.Get(range);
            if (rangeQuery != null)
            {
                query += " and (" + rangeQuery + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                query += String.Format(" AND jour.INVOICEDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            cmd.CommandText = query;
            return cmd;
        }

        /// <summary>
        /// Builds the payment query used for every version. Each CUSTSETTLEMENT row is linked to
        /// its own transaction through TransRecId, and to the transaction it settled through
        /// OFFSETTRANSVOUCHER; the INVOICE of that second transaction becomes InvoiceNumber.
        /// </summary>
        public string CreateSelectPaymentsQuery2009(Range range)
        {
            // Amount is the settled amount negated, so a settlement of -250 is reported as 250.
            var query = @"SELECT 
t.TXT AS Text, 
t.TRANSTYPE VoucherTypeCode, 
-s.SETTLEAMOUNTCUR as Amount,
t.VOUCHER AS PaymentNumber, 
i.INVOICE AS InvoiceNumber,
t.ACCOUNTNUM CustomerNumber,
cust.NAME Name,
cust.STREET Address1,
RTRIM(LTRIM(cust.ZIPCODE)) ZipCode,
RTRIM(LTRIM(cust.CITY)) City,
cust.LANGUAGEID CultureName, 
cust.CUSTGROUP CustomerGroup, 
t.CURRENCYCODE CurrencyCode,
cust.PHONE Phone,
cust.EMAIL Email, 
t.TRANSDATE PaymentDate";
            if (Settings.Version != "4")
            {
                query += ", t.PAYMID KID, cust.COUNTRYREGIONID CountryCode";
            }

            // Only transactions whose TRANSTYPE is one of the listed codes are kept. A settlement
            // whose transaction row is missing gets nulls from the LEFT join, which then fail the
            // TRANSTYPE and area tests, so that settlement is excluded.
            query += " FROM [CUSTSETTLEMENT] s \r\n" +
"left outer join [CUSTTRANS] t ON LOWER(s.DATAAREAID) = LOWER(t.DATAAREAID) and s.TransRecId = t.RecId and s.AccountNum = t.AccountNum\r\n" +
"LEFT OUTER JOIN [CUSTTABLE] cust on t.ACCOUNTNUM = cust.ACCOUNTNUM and LOWER(cust.DATAAREAID) = '" + Settings.CustomerDataAreaId.GetValueOrDefault(Settings.DataAreaId)?.ToLower() + "'\r\n" +
"left outer join CUSTTRANS i ON i.VOUCHER = s.OFFSETTRANSVOUCHER and i.ACCOUNTNUM = s.ACCOUNTNUM AND LOWER(i.DATAAREAID) = LOWER(t.DATAAREAID)\r\n" +
"WHERE LOWER(t.DATAAREAID) = '" + Settings.DataAreaId?.ToLower() + "' AND t.TRANSTYPE IN (0,8,15,17)";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += " and (" + Settings.SqlFilter + ") ";
            }

            // Payments are ranged by voucher number.
            var rangeBuilder = new AlphaNumericSqlRangeFilterBuilder("t.VOUCHER");
            var rangeQuery = rangeBuilder.Get(range);
            if (rangeQuery != null)
            {
                query += " and (" + rangeQuery + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                query += String.Format(" AND t.TRANSDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            return query;


        }
        
        #endregion

        #region Invoice2012

        /// <summary>
        /// The 2012 invoice headers differ from the 2009 layout. The customer name comes from
        /// DIRPARTYTABLE through cust.PARTY, the address comes from the postal address the journal
        /// references, and the country is the ISO code of that address's country region.
        /// DepartmentCode is the journal's inventory location and Department is that location's
        /// name. No CultureName column is selected here.
        /// </summary>
        private IDbCommand CreateSelectInvoicesCommand2012(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            var query= @"SELECT 
jour.INVOICEAMOUNT as Amount,
jour.INVOICEID InvoiceNumber,
jour.INVOICEACCOUNT CustomerNumber,
jour.CUSTGROUP CustomerGroup, 
jour.CUSTOMERREF Reference,
jour.INVENTLOCATIONID  DepartmentCode, 
dep.Name Department, 
p.NAME Name,
addr.STREET Address1,
RTRIM(LTRIM(addr.ZIPCODE)) ZipCode,
RTRIM(LTRIM(addr.CITY)) City,
country.ISOCODE CountryCode, 
jour.PURCHASEORDER, 
jour.CURRENCYCODE CurrencyCode,
jour.INVOICEDATE InvoiceDate,
jour.DUEDATE DueDate,
jour.PAYMID KID";

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                query += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END " + "CashInvoice";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoMonitoring";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoDebtorMonitoring";
            }

            // All joins are LEFT, so an invoice with no party, address or location is still
            // returned, with nulls in those columns.
            query += " FROM [CUSTINVOICEJOUR] jour\r\n" +
"LEFT OUTER JOIN [CUSTTABLE] cust on jour.INVOICEACCOUNT = cust.ACCOUNTNUM and LOWER(cust.DATAAREAID) = '" + Settings.CustomerDataAreaId.GetValueOrDefault(Settings.DataAreaId)?.ToLower() + "' \r\n" +
"LEFT OUTER JOIN [DIRPARTYTABLE] AS p ON cust.PARTY = p.RECID\r\n" +
"LEFT OUTER JOIN [LOGISTICSPOSTALADDRESS] AS addr ON addr.RECID = jour.INVOICEPOSTALADDRESS\r\n" +
"LEFT OUTER JOIN [LOGISTICSADDRESSCOUNTRYREGION] AS country ON country.COUNTRYREGIONID = addr.COUNTRYREGIONID\r\n" +
"LEFT OUTER JOIN [INVENTLOCATION] AS dep ON dep.INVENTLOCATIONID = jour.INVENTLOCATIONID and LOWER(dep.DATAAREAID) = LOWER(jour.DATAAREAID)\r\n" +
"WHERE LOWER(jour.DATAAREAID) = '" + Settings.DataAreaId?.ToLower() + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += " and (" + Settings.SqlFilter + ") ";
            }

            var rangeBuilder = new AlphaNumericSqlRangeFilterBuilder("jour.INVOICEID");
            var rangeQuery = rangeBuilder.Get(range);
            if (rangeQuery != null)
            {
                query += " and (" + rangeQuery + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                query += String.Format(" AND jour.INVOICEDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            cmd.CommandText = query;
            return cmd;
        }

        /// <summary>
        /// The 2012 open posts keep the 2009 rule of a nonzero remainder but take customer data
        /// through the party and postal address tables. Amount comes from the journal's
        /// INVOICEAMOUNT, so a transaction with no matching journal row reports a null Amount while
        /// Remainder is still filled.
        /// </summary>
        private IDbCommand CreateSelectOpenPostsCommand2012(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            var query =
@"SELECT 
t.TRANSTYPE AS VoucherTypeCode, 
(t.AmountCur-t.SettleAmountCur) as Remainder,
jour.INVOICEAMOUNT as Amount,
t.VOUCHER AS VoucherNumber, 
t.INVOICE AS InvoiceNumber, 
t.ACCOUNTNUM CustomerNumber,
jour.CUSTOMERREF Reference,
p.NAME Name,
addr.STREET Address1,
RTRIM(LTRIM(addr.ZIPCODE)) ZipCode,
RTRIM(LTRIM(addr.CITY)) City,
country.ISOCODE CountryCode, 
t.CURRENCYCODE CurrencyCode,
t.TRANSDATE InvoiceDate,
t.DUEDATE DueDate,
t.PAYMID KID";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                query += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END " + "CashInvoice";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoMonitoring";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                query += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END " + "NoDebtorMonitoring";
            }

            query += " FROM [CUSTTRANS] t\r\n" +
"LEFT OUTER JOIN [CUSTINVOICEJOUR] jour ON jour.INVOICEID = t.INVOICE AND LOWER(t.DATAAREAID) = LOWER(jour.DATAAREAID)\r\n" +
"LEFT OUTER JOIN [CUSTTABLE] cust on t.ACCOUNTNUM = cust.ACCOUNTNUM and LOWER(cust.DATAAREAID) = '" + Settings.CustomerDataAreaId.GetValueOrDefault(Settings.DataAreaId)?.ToLower() + "'\r\n" +
"LEFT OUTER JOIN [DIRPARTYTABLE] AS p ON cust.PARTY = p.RECID\r\n" +
"LEFT OUTER JOIN [LOGISTICSPOSTALADDRESS] AS addr ON addr.RECID = jour.INVOICEPOSTALADDRESS\r\n" +
"LEFT OUTER JOIN [LOGISTICSADDRESSCOUNTRYREGION] AS country ON country.COUNTRYREGIONID = addr.COUNTRYREGIONID\r\n" +
"WHERE (t.AmountCur-t.SettleAmountCur) <> 0 AND LOWER(t.DATAAREAID) = '" + Settings.DataAreaId?.ToLower() + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += " and (" + Settings.SqlFilter + ") ";
            }

            // Ranged by voucher number, as in the 2009 open posts.
            var rangeBuilder = new AlphaNumericSqlRangeFilterBuilder("t.VOUCHER");
            var rangeQuery = rangeBuilder.Get(range);
            if (rangeQuery != null)
            {
                query += " and (" + rangeQuery + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                query += String.Format(" AND t.TRANSDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            cmd.CommandText = query;
            return cmd;
        }
        #endregion

        /// <summary>
        /// Reports true to the base class for every settings combination.
        /// </summary>
        protected override bool RequiresFirstAndLastWithSameDigits => true;

        /// <summary>
        /// The 2009 payment query serves every version, including "2012".
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            return connection.CreateCommand(transaction, CreateSelectPaymentsQuery2009(range));
        }
    }
}
