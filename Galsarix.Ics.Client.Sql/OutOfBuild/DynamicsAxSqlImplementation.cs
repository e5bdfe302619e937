/*
 * Reads customer invoices and open posts from a Dynamics AX SQL database by building
 * version-specific SELECT statements. CreateSelectInvoicesCommand picks one of five query builders
 * from Settings.UseProjectInvoices, Settings.Version and the exportOpenOnly flag. Each builder
 * adds optional flag columns, the data-area filter, a free SQL filter, an invoice or voucher range
 * and a start date, in that order. On the first fetch, Configure probes EMPLTABLE for the
 * employee-name column that the project-invoice query splices in, and caches it in
 * _employeeNameField. The GetInvoice and GetVoucherType overrides add language, country and
 * debt-voucher handling on top of the base mapping.
 */
using System;
using System.Data;
using System.Globalization;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Holds one piece of per-instance state, the probed employee-name column. Everything else is
    /// read from Settings each time a command is built, so settings changes take effect on the next
    /// query.
    /// </summary>
    public class DynamicsAxSqlImplementation : SqlImplementationBase<DynamicsAxSqlSettings>
    {
        /// <summary>
        /// Column name used for the SalesPersonName alias in the project-invoice query. It stays
        /// null until Configure runs, which then sets it to NAME, NAV_NAME or DEL_NAME.
        /// </summary>
        private string _employeeNameField;
        public DynamicsAxSqlImplementation(DynamicsAxSqlSettings settings)
            : base (settings)
        { }

        /// <summary>
        /// Configure runs only while the field is still null, so EMPLTABLE is probed at most once
        /// per instance. It reuses the caller's connection and transaction before the base fetch
        /// continues.
        /// </summary>
        protected override Invoice[] FetchWcfInvoices(
               Range range,
               bool exportOpenOnly,
               IDbConnection connection,
               IDbTransaction transaction)
        {
            if (this._employeeNameField == null)
            {
                this.Configure(connection, transaction);
            }

            return base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
        }

        /// <summary>
        /// Escapes a name for use inside square brackets by doubling each closing bracket, so "a]b"
        /// becomes "a]]b". The caller supplies the surrounding brackets. Null passes through as
        /// null.
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// Escapes text for use inside a single-quoted SQL literal by doubling each quote, so
        /// "O'Hara" becomes "O''Hara". The caller supplies the outer quotes. Null passes through as
        /// null.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Tries each candidate column in turn, and a later success overwrites an earlier one. The
        /// precedence is therefore NAME, then NAV_NAME, then the DEL_NAME fallback set first.
        /// </summary>
        private void Configure(IDbConnection connection, IDbTransaction transaction)
        {
            // Fallback that remains if neither probe below succeeds, so the project query always
            // has a column name to splice in.
            this._employeeNameField = "DEL_NAME";

            using (IDbCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // The table name is qualified with the connection's database and the configured
                // owner. A missing column makes the query throw, and the empty catch turns that
                // into "not available".
                command.CommandText = string.Format("SELECT COUNT(NAV_NAME) FROM [{0}].[{1}].[EMPLTABLE]", QuoteIdentifier(connection.Database), QuoteIdentifier(this.Settings.ObjectOwner));
                try
                {
                    // A COUNT is never negative, so this test in effect passes whenever the query
                    // itself succeeds.
                    if (command.ExecuteScalar().ToInt32() >= 0)
                    {
                        this._employeeNameField = "NAV_NAME";
                    }
                }
                catch
                { }
            }

            using (IDbCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // Runs after the NAV_NAME probe, so a table that has both columns ends up using
                // NAME.
                command.CommandText = string.Format("SELECT COUNT(NAME) FROM [{0}].[{1}].[EMPLTABLE]", QuoteIdentifier(connection.Database), QuoteIdentifier(this.Settings.ObjectOwner));
                try
                {
                    if (command.ExecuteScalar().ToInt32() >= 0)
                    {
                        this._employeeNameField = "NAME";
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Lets the base class build the invoice first, then fills in language and possibly country
        /// from the same reader row.
        /// </summary>
        protected override Invoice GetInvoice(
            IDataReader reader,
            Debtor debtor,
            Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            SetLanguageAndCountryCode(reader, invoice);
            return invoice;
        }

        /// <summary>
        /// Classifies a voucher as debt before falling back to the base rules. This needs the
        /// VoucherTypeCode column, which only the open-post queries select.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            var voucherTypeCode = ReadString(reader, "VoucherTypeCode");
            long invoiceNumber = invoice.InvoiceNumber.GetNumber(false);

            // Kontroller om det er faktura med nummer null (feil)
            // Dette er en midlertidig hack pga angjeld 15.
            // AX lagrer angjeld med faktura nummer 0.
            if (voucherTypeCode == "15" || invoiceNumber == 0)
            {
                // Either condition is enough: transaction type "15" with any invoice number, or
                // invoice number 0 with any type.
                return VoucherType.Debt;
            }

            return base.GetVoucherType(reader, invoice);
        }

        /// <summary>
        /// Derives the language code, and sometimes the country code, from the CultureName column.
        /// Null or empty input leaves the invoice unchanged.
        /// </summary>
        private static void SetLanguageAndCountryCode(
            IDataRecord reader,
            Invoice invoice)
        {
            var language = ReadString(reader, "CultureName");

            if (string.IsNullOrEmpty(language) == false)
            {
                // If language does not exceed two chars it's not a culture format like nb-NO
                // In dynamics AX 2012 CustTable does only contain language code, i.e. no country.
                if (language.Length == 2)
                {
                    // A two-letter value such as "nb" becomes "NB". The early return skips country
                    // derivation, because such a value holds no region.
                    invoice.LanguageCode = language.ToUpper();

                    return;
                }

                CultureInfo cultureInfo = null;
                try
                {
                    // Strings that CultureInfo rejects leave cultureInfo null, so no language or
                    // country is set for them.
                    cultureInfo = new CultureInfo(language);
                }
                catch (Exception)
                {
                    // Wrong culture format
                }

                if (cultureInfo != null)
                {
                    // "nb-NO" gives "NB" here.
                    invoice.LanguageCode = cultureInfo.TwoLetterISOLanguageName.ToUpper();

                    // This won't work for Dynamics AX 2012 !!
                    if (string.IsNullOrEmpty(invoice.Debtor.Address.CountryCode) && !cultureInfo.IsNeutralCulture)
                    {
                        var regionInfo = new RegionInfo(cultureInfo.Name);
                        invoice.Debtor.Address.CountryCode = regionInfo.TwoLetterISORegionName.ToUpper();
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the query to run. Project invoices take priority over version, but only for full
        /// exports. Open-post polling always uses the CUSTTRANS queries.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range) 
        {
            // Checked here so that every builder below can pass range to its filter builder
            // without its own null check.
            if (range == null) throw new ArgumentNullException("range");

            // Use projects stuff only if not explicitly asking for open posts.
            // Open posts are polled by ICS Monitor to test connections and set status.
            // If set status would fail due to this particular ICS reader implementation being faulty,
            // the client will not launch.
            if (Settings.UseProjectInvoices && !exportOpenOnly)
            {
                return CreateSelectProjectInvoicesCommand2009(connection, transaction, range);
            }

            // An exact string match: only "2012" selects the newer schema. Any other value,
            // including null, falls through to the 2009 queries.
            if (Settings.Version == "2012")
            {
                if (exportOpenOnly)
                    return CreateSelectOpenPostsCommand2012(connection, transaction, range);

                return CreateSelectInvoicesCommand2012(connection, transaction, range);
            }

            // Dynamics AX 2009 / 2011
            if (exportOpenOnly)
                return CreateSelectOpenPostsCommand2009(connection, transaction, range);
            
            return CreateSelectInvoicesCommand2009(connection, transaction, range);
        }

        /// <summary>
        /// Builds the full-invoice query over CUSTINVOICEJOUR with customer data from CUSTTABLE.
        /// The command is returned undisposed, so the caller owns it.
        /// </summary>
        private IDbCommand CreateSelectInvoicesCommand2009(
            IDbConnection connection,
            IDbTransaction transaction,
            Range range)
        {
            IDbCommand command = connection.CreateCommand();

            command.Transaction = transaction;

            // The aliases are the column names read back when invoices are mapped. For example,
            // CultureName feeds SetLanguageAndCountryCode.
            var commandText = @"SELECT 
jour.INVOICEAMOUNT as Amount,
jour.INVOICEID InvoiceNumber,
jour.INVOICEACCOUNT CustomerNumber,
jour.CUSTOMERREF Reference,
cust.NAME Name,
cust.STREET Address1,
RTRIM(LTRIM(cust.ZIPCODE)) ZipCode,
RTRIM(LTRIM(cust.CITY)) City, 
cust.LANGUAGEID CultureName, 
jour.CURRENCYCODE CurrencyCode,
cust.PHONE Phone,
jour.PAYMENT PaymentMethodCode,
jour.[DIMENSION] Department, 
jour.[DIMENSION2_] DepartmentCode, 
jour.INVOICEDATE InvoiceDate,
jour.DUEDATE DueDate";

            // Adds the KID and CountryCode columns for every version except "4".
            if (Settings.Version != "4")
            {
                commandText += ", jour.PAYMID KID, cust.COUNTRYREGIONID CountryCode";
            }
            // Each configured criterion becomes a computed 1/0 column, so one row can carry the
            // CashInvoice, NoMonitoring and NoDebtorMonitoring flags at once.
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.CashInvoiceCriteria, ") THEN 1 ELSE 0 END CashInvoice");
            }
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoInvoiceMonitoringCriteria, ") THEN 1 ELSE 0 END NoMonitoring");
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoDebtorMonitoringCriteria, ") THEN 1 ELSE 0 END NoDebtorMonitoring");
            }

            // Both sides of the data-area comparisons are lowercased, so the configured DataAreaId
            // matches regardless of case. The LEFT JOIN keeps invoices whose customer row is
            // missing, with null customer columns.
            commandText += string.Concat(@" FROM [CUSTINVOICEJOUR] jour
LEFT OUTER JOIN [CUSTTABLE] cust on jour.INVOICEACCOUNT = cust.ACCOUNTNUM and LOWER(jour.DATAAREAID) = LOWER(cust.DATAAREAID)
WHERE LOWER(jour.DATAAREAID) = '", QuoteLiteral(StringExtensions.ToLowerSafe(Settings.DataAreaId)), @"'");

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ") ";
            }

            // The range filters on the invoice number. No clause is added when the builder returns
            // null.
            var builder = new AlphaNumericSqlRangeFilterBuilder("jour.INVOICEID");
            var whereRange = builder.Get(range);
            if (whereRange != null)
            {
                commandText += " and (" + whereRange + ")";
            }

            if (Settings.StartDate != null)
            {
                // Formats with the invariant culture, so the literal always has digits and slashes
                // whatever the thread culture is.
                commandText += string.Format(" AND jour.INVOICEDATE >= '{0}'",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Builds the open-post query over CUSTTRANS, returning one row per transaction with an
        /// unsettled remainder.
        /// </summary>
        private IDbCommand CreateSelectOpenPostsCommand2009(
            IDbConnection connection,
            IDbTransaction transaction,
            Range range)
        {
            IDbCommand command = connection.CreateCommand();

            command.Transaction = transaction;

            var commandText = @"SELECT 
t.TRANSTYPE AS VoucherTypeCode, 
(t.AmountCur-t.SettleAmountCur) as Remainder,
jour.INVOICEAMOUNT as Amount,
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
t.CURRENCYCODE CurrencyCode,
cust.PHONE Phone,
t.[DIMENSION] Department, 
t.[DIMENSION2_] DepartmentCode, 
t.TRANSDATE InvoiceDate,
t.DUEDATE DueDate";
            if (Settings.Version != "4")
            {
                commandText += ", t.PAYMID KID, cust.COUNTRYREGIONID CountryCode";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.CashInvoiceCriteria, ") THEN 1 ELSE 0 END CashInvoice");
            }
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoInvoiceMonitoringCriteria, ") THEN 1 ELSE 0 END NoMonitoring");
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoDebtorMonitoringCriteria, ") THEN 1 ELSE 0 END NoDebtorMonitoring");
            }

            // The derived jour table unions the customer and project invoice journals, so open
            // posts from either kind of invoice get an amount and payment code. Project rows have
            // a null CUSTOMERREF. UNION also removes duplicate rows.
            commandText += string.Concat(@" FROM [CUSTTRANS] t
LEFT OUTER JOIN [CUSTTABLE] cust on t.ACCOUNTNUM = cust.ACCOUNTNUM and LOWER(t.DATAAREAID) = LOWER(cust.DATAAREAID)
LEFT OUTER JOIN (SELECT DATAAREAID, INVOICEID, INVOICEAMOUNT, CUSTOMERREF, PAYMENT FROM [CUSTINVOICEJOUR] 
                 UNION SELECT DATAAREAID, PROJINVOICEID AS INVOICEID, INVOICEAMOUNT, NULL AS CUSTOMERREF, PAYMENT FROM [PROJINVOICEJOUR]) jour 
                        ON jour.INVOICEID = t.INVOICE AND LOWER(t.DATAAREAID) = LOWER(jour.DATAAREAID)
WHERE (t.AmountCur-t.SettleAmountCur) <> 0 AND LOWER(t.DATAAREAID) = '", QuoteLiteral(StringExtensions.ToLowerSafe(Settings.DataAreaId)), @"'");

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ") ";
            }

            // Open posts are ranged by voucher number, not by invoice number as in the invoice
            // queries.
            var builder = new AlphaNumericSqlRangeFilterBuilder("t.VOUCHER");
            var whereRange = builder.Get(range);
            if (whereRange != null)
            {
                commandText += " and (" + whereRange + ")";
            }

            if (Settings.StartDate != null)
            {
                // Filters on the transaction date, the column aliased as InvoiceDate above.
                commandText += string.Format(" AND t.TRANSDATE >= '{0}'",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Builds the project-invoice query over PROJINVOICEJOUR for full exports when project
        /// invoices are enabled. It joins the project and its responsible employee.
        /// </summary>
        private IDbCommand CreateSelectProjectInvoicesCommand2009(
            IDbConnection connection,
            IDbTransaction transaction,
            Range range)
        {
            IDbCommand command = connection.CreateCommand();

            command.Transaction = transaction;

            var commandText = @"SELECT 
jour.INVOICEAMOUNT as Amount,
jour.PROJINVOICEID InvoiceNumber,
jour.INVOICEACCOUNT CustomerNumber,
cust.NAME Name,
cust.STREET Address1,
RTRIM(LTRIM(cust.ZIPCODE)) ZipCode,
RTRIM(LTRIM(cust.CITY)) City, 
cust.LANGUAGEID CultureName, 
jour.CURRENCYID CurrencyCode,
cust.PHONE Phone,
jour.PAYMENT PaymentMethodCode,
jour.INVOICEDATE InvoiceDate,
jour.DUEDATE DueDate, 
proj.NAME Project, 
proj.PROJID ProjectCode, 
proj.RESPONSIBLE SalesPerson,
emp." + _employeeNameField + " SalesPersonName ";

            if (Settings.Version != "4")
            {
                commandText += ", jour.PAYMID KID, cust.COUNTRYREGIONID CountryCode";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.CashInvoiceCriteria, ") THEN 1 ELSE 0 END CashInvoice");
            }
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoInvoiceMonitoringCriteria, ") THEN 1 ELSE 0 END NoMonitoring");
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoDebtorMonitoringCriteria, ") THEN 1 ELSE 0 END NoDebtorMonitoring");
            }

            commandText += @" FROM [PROJINVOICEJOUR] jour
LEFT OUTER JOIN [CUSTTABLE] cust on jour.INVOICEACCOUNT = cust.ACCOUNTNUM and LOWER(jour.DATAAREAID) = LOWER(cust.DATAAREAID)
LEFT OUTER JOIN [PROJTABLE] proj ON proj.PROJID = jour.PROJINVOICEPROJID and LOWER(jour.DATAAREAID) = LOWER(proj.DATAAREAID)
LEFT OUTER JOIN [EMPLTABLE] emp ON emp.EMPLID = proj.RESPONSIBLE AND LOWER(emp.DATAAREAID) = LOWER(proj.DATAAREAID)
WHERE LOWER(jour.DATAAREAID) = '" + QuoteLiteral(StringExtensions.ToLowerSafe(Settings.DataAreaId)) + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ") ";
            }

            // Ranges on the project invoice id, the column aliased as InvoiceNumber.
            var builder = new AlphaNumericSqlRangeFilterBuilder("jour.PROJINVOICEID");
            var whereRange = builder.Get(range);
            if (whereRange != null)
            {
                commandText += " and (" + whereRange + ")";
            }

            if (Settings.StartDate != null)
            {
                commandText += string.Format(" AND jour.INVOICEDATE >= '{0}'",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Builds the full-invoice query for the 2012 schema, where the name and address live
        /// outside CUSTTABLE. This query selects no CultureName column.
        /// </summary>
        private IDbCommand CreateSelectInvoicesCommand2012(
            IDbConnection connection,
            IDbTransaction transaction,
            Range range)
        {
            IDbCommand command = connection.CreateCommand();

            command.Transaction = transaction;

            var commandText = @"SELECT 
jour.INVOICEAMOUNT as Amount,
jour.INVOICEID InvoiceNumber,
jour.INVOICEACCOUNT CustomerNumber,
jour.CUSTGROUP CustomerGroup, 
jour.CUSTOMERREF Reference,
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
                commandText += string.Concat(", CASE WHEN (", Settings.CashInvoiceCriteria, ") THEN 1 ELSE 0 END CashInvoice");
            }
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoInvoiceMonitoringCriteria, ") THEN 1 ELSE 0 END NoMonitoring");
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoDebtorMonitoringCriteria, ") THEN 1 ELSE 0 END NoDebtorMonitoring");
            }

            // The name comes through cust.PARTY into DIRPARTYTABLE. The address is the invoice's
            // own postal address, not the customer's, and CountryCode is the country table's ISO
            // code.
            commandText += @" FROM [CUSTINVOICEJOUR] jour
LEFT OUTER JOIN [CUSTTABLE] cust on jour.INVOICEACCOUNT = cust.ACCOUNTNUM and LOWER(jour.DATAAREAID) = LOWER(cust.DATAAREAID)
LEFT OUTER JOIN [DIRPARTYTABLE] AS p ON cust.PARTY = p.RECID
LEFT OUTER JOIN [LOGISTICSPOSTALADDRESS] AS addr ON addr.RECID = jour.INVOICEPOSTALADDRESS
LEFT OUTER JOIN [LOGISTICSADDRESSCOUNTRYREGION] AS country ON country.COUNTRYREGIONID = addr.COUNTRYREGIONID
WHERE LOWER(jour.DATAAREAID) = '" + QuoteLiteral(StringExtensions.ToLowerSafe(Settings.DataAreaId)) + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ") ";
            }

            // The range filter is the same as in the 2009 invoice query, on jour.INVOICEID.
            var builder = new AlphaNumericSqlRangeFilterBuilder("jour.INVOICEID");
            var whereRange = builder.Get(range);
            if (whereRange != null)
            {
                commandText += " and (" + whereRange + ")";
            }

            if (Settings.StartDate != null)
            {
                commandText += string.Format(" AND jour.INVOICEDATE >= '{0}'",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Builds the open-post query for the 2012 schema. It joins only CUSTINVOICEJOUR, unlike
        /// the 2009 union with project invoices.
        /// </summary>
        private IDbCommand CreateSelectOpenPostsCommand2012(
            IDbConnection connection,
            IDbTransaction transaction,
            Range range)
        {
            IDbCommand command = connection.CreateCommand();

            command.Transaction = transaction;

            var commandText = @"SELECT 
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
                commandText += string.Concat(", CASE WHEN (", Settings.CashInvoiceCriteria, ") THEN 1 ELSE 0 END CashInvoice");
            }
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoInvoiceMonitoringCriteria, ") THEN 1 ELSE 0 END NoMonitoring");
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText += string.Concat(", CASE WHEN (", Settings.NoDebtorMonitoringCriteria, ") THEN 1 ELSE 0 END NoDebtorMonitoring");
            }

            commandText += @" FROM [CUSTTRANS] t
LEFT OUTER JOIN [CUSTINVOICEJOUR] jour ON jour.INVOICEID = t.INVOICE AND LOWER(t.DATAAREAID) = LOWER(jour.DATAAREAID)
LEFT OUTER JOIN [CUSTTABLE] cust on t.ACCOUNTNUM = cust.ACCOUNTNUM and LOWER(t.DATAAREAID) = LOWER(cust.DATAAREAID)
LEFT OUTER JOIN [DIRPARTYTABLE] AS p ON cust.PARTY = p.RECID
LEFT OUTER JOIN [LOGISTICSPOSTALADDRESS] AS addr ON addr.RECID = jour.INVOICEPOSTALADDRESS
LEFT OUTER JOIN [LOGISTICSADDRESSCOUNTRYREGION] AS country ON country.COUNTRYREGIONID = addr.COUNTRYREGIONID
WHERE (t.AmountCur-t.SettleAmountCur) <> 0 AND LOWER(t.DATAAREAID) = '" + QuoteLiteral(StringExtensions.ToLowerSafe(Settings.DataAreaId)) + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ") ";
            }

            // Open posts are ranged by voucher number here too.
            var builder = new AlphaNumericSqlRangeFilterBuilder("t.VOUCHER");
            var whereRange = builder.Get(range);
            if (whereRange != null)
            {
                commandText += " and (" + whereRange + ")";
            }

            if (Settings.StartDate != null)
            {
                commandText += string.Format(" AND t.TRANSDATE >= '{0}'",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Returns true regardless of Settings, so every version and query choice uses the same
        /// setting.
        /// </summary>
        protected override Boolean RequiresFirstAndLastWithSameDigits { get { return true; } }
    }
}
