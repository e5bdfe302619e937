/*
 * Builds the T-SQL text that reads invoices, credit notes, ledger transactions, payments, invoice
 * lines and KID setup from a Dynamics NAV SQL Server database, with table names written as
 * [database].[owner].[company$name suffix]. Configure must run once on an open connection before
 * any Build method. It runs trial queries inside the given transaction and records which table
 * names and optional columns exist, storing them in fields and properties that the builders then
 * read. Each probe starts from a default, sometimes null or false, changes it only when its query
 * runs or finds a value, and swallows exceptions. The builders join strings that include SQL
 * fragments from Settings, and version "5" has its own paths that use string.Format placeholders.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using log4net;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Keeps what Configure learns about the schema in private fields and public properties. The
    /// Build methods only read this state, with one exception: BuildInvoiceSql may rewrite
    /// _debtorOrganisationNumberFieldName for the Telveno service case.
    /// </summary>
    public class DynamicsNavEnglishSqlQueryBuilder : IDynamicsNavSqlQueryBuilder
    {
        /// <summary>
        /// Assigned once, in the constructor, which rejects null. ObjectOwner, CompanyName and
        /// TableSuffix from here go into most of the table names generated below.
        /// </summary>
        public DynamicsNavSqlSettings Settings { [return: NotNull] get; }

        /// <summary>
        /// Prefix for document tables: "Sales" unless Settings.TablePrefix is set. Names are built
        /// as "{_tableBase} {document} Header" or "... Line". The value "Service", compared with
        /// EqualText, switches several builders to service-item columns and joins.
        /// </summary>
        private string _tableBase;
        /// <summary>
        /// Middle word of the credit note header table name. It is Settings.CreditNoteTableName
        /// when given, otherwise "Credit Memo", and becomes "Cr_Memo" when the "Cr_Memo Header"
        /// table can be counted.
        /// </summary>
        private string _creditNoteTableName;
        /// <summary>
        /// Set to "Invoice" by Configure and used for both the header and the line tables of
        /// invoices.
        /// </summary>
        private string _invoiceTableName;
        /// <summary>
        /// Middle word of the credit note line table name. It starts equal to the header name but
        /// is probed separately, so header and lines can end up different, e.g. a "Cr_Memo" header
        /// with "Credit Memo" lines.
        /// </summary>
        private string _creditNoteLinesTableName;
        /// <summary>
        /// Either "Customer Ledger Entry" or "Cust_ Ledger Entry". It must be set before
        /// ConfigureHasClosedByAndLedgerEntryAmount, because that probe's SQL embeds it.
        /// </summary>
        private string _customerLedgerTableName;
        /// <summary>
        /// "Department Code" when invoice lines have that column and at least one non-null value;
        /// otherwise null, and BuildInvoiceLineSql then leaves out the DepartmentCode column.
        /// </summary>
        private string _lineDepartmentCodeFieldName;
        /// <summary>
        /// A SQL expression over the customer alias c, not a bare column name. It is spliced as
        /// OrganisationNumber into the invoice, transaction and payment queries, so it only works
        /// where c is joined.
        /// </summary>
        private string _debtorOrganisationNumberFieldName;
        /// <summary>
        /// A SQL expression over alias c taken from the first working cell phone suggestion, or
        /// null when none works. The invoice and transaction builders pass it to
        /// AddIfNotNullOrEmpty to decide on the CellPhone column.
        /// </summary>
        private string _debtorCellPhoneFieldName;

        /// <summary>
        /// Column name placed inside l.[...] by BuildInvoiceLineSql. Configure sets it to "Line
        /// Discount %" or "Line Discount _", and the public setter allows a later override.
        /// </summary>
        public string LineDiscountPercentageFieldName { get; set; }
        /// <summary>
        /// Column name placed inside l.[...] by BuildInvoiceLineSql as VatPercentage. Configure
        /// sets it to "VAT %" or "VAT _".
        /// </summary>
        public string LineVatPercentageFieldName { get; set; }
        /// <summary>
        /// True only when the join of detailed entries to ledger entries selecting [Closed by Entry
        /// No_] runs. It enables the closed/closedby lookups, the InvoiceNumber and
        /// CreditInvoiceNumber columns and the Remainder column in BuildTransactionsSql.
        /// </summary>
        public bool HasClosedByField { get; set; }
        /// <summary>
        /// Probed only after HasClosedByField is true. When set, GetAmountDetailsJoinPart filters
        /// detail rows on [Ledger Entry Amount] = 1 instead of [Entry Type] = 1.
        /// </summary>
        public bool HasLedgerEntryAmountField { get; set; }
        /// <summary>
        /// Set by ConfigureTelveno. It adds vehicle or service-item columns to BuildInvoiceSql and,
        /// with the Service prefix, the extra sih/si/dxcb joins and the organisation number wrap.
        /// </summary>
        public bool IsTelveno { get; set; }

        /// <summary>
        /// Only stores the settings. All schema-dependent state stays null or false until Configure
        /// runs.
        /// </summary>
        public DynamicsNavEnglishSqlQueryBuilder(DynamicsNavSqlSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// Create and execute required queries to setup queries database object names and fields.
        /// This just needs to be called once after connection was stablished.
        /// </summary>
        public void Configure(IDbConnection connection, IDbTransaction transaction)
        {
            // Example: an empty TablePrefix gives "Sales", so the tables become "Sales Invoice
            // Header" and "Sales Invoice Line"; a TablePrefix of "Service" gives "Service Invoice
            // Header".
            _tableBase = !Settings.TablePrefix.IsNullOrEmpty() ? Settings.TablePrefix : "Sales";
            _invoiceTableName = "Invoice";

            // The order matters. The credit note header step sets both credit note names before
            // the line step may change the line name. ConfigureTelveno needs both header names,
            // and the ledger table name must precede the closed-by probe that embeds it.
            ConfigureLineDepartmentCode(connection, transaction);
            ConfigureCreditNoteTableName(connection, transaction);
            ConfigureCreditNoteLinesTableName(connection, transaction);
            ConfigureCustomerLedgerTableName(connection, transaction);
            ConfigureTelveno(connection, transaction);
            ConfigureLineDiscountPercentage(connection, transaction);
            ConfigureLineVatPercentage(connection, transaction);
            ConfigureDebtorOrganisationNumber(connection, transaction);
            ConfigureDebtorCellPhoneNumber(connection, transaction);
            ConfigureHasClosedByAndLedgerEntryAmount(connection, transaction);
        }

        /// <summary>
        /// COUNT(*) is never negative, so the &gt;= 0 test holds whenever the query runs. What is
        /// really tested is whether "Customer Ledger Entry" exists: if it is missing, the exception
        /// goes to the catch and the short name set first is kept.
        /// </summary>
        private void ConfigureCustomerLedgerTableName(IDbConnection connection, IDbTransaction transaction)
        {
            _customerLedgerTableName = "Cust_ Ledger Entry";
            var configCommand = connection.CreateCommand();
            configCommand.Transaction = transaction;
            configCommand.CommandText = $"SELECT COUNT(*) FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Customer Ledger Entry{Settings.TableSuffix}]";
            try
            {
                if (configCommand.ExecuteScalar().ToInt32() >= 0)
                {
                    _customerLedgerTableName = "Customer Ledger Entry";
                }
            }
            catch (Exception)
            {
                //failed to query using Customer Ledger Entry, using Cust_ Ledger Entry
            }
        }

        /// <summary>
        /// Returns early when Settings names the credit note table, since
        /// ConfigureCreditNoteTableName already set both names to it. Otherwise it relies on that
        /// method having set the line name to "Credit Memo", and switches it to "Cr_Memo" only if
        /// "{_tableBase} Cr_Memo Line" can be counted.
        /// </summary>
        private void ConfigureCreditNoteLinesTableName(IDbConnection connection, IDbTransaction transaction)
        {
            if (!Settings.CreditNoteTableName.IsNullOrEmpty())
            {
                return;
            }

            var configCommand = connection.CreateCommand();
            configCommand.Transaction = transaction;
            configCommand.CommandText = $"SELECT COUNT(*) FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} Cr_Memo Line{Settings.TableSuffix}]";
            try
            {
                if (configCommand.ExecuteScalar().ToInt32() >= 0)
                {
                    _creditNoteLinesTableName = "Cr_Memo";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A two-stage probe. The first query tests whether the ledger join reading [Closed by
        /// Entry No_] runs at all; if it throws, the method returns and both flags stay false. Only
        /// after it succeeds is the detailed-entry column [Ledger Entry Amount] tested.
        /// </summary>
        private void ConfigureHasClosedByAndLedgerEntryAmount(IDbConnection connection, IDbTransaction transaction)
        {
            var configCommand = connection.CreateCommand(transaction, GetConfigureHasClosedByAndLedgerEntryAmountFields(connection, false));

            try
            {
                if (configCommand.ExecuteScalar().ToInt32() >= 0)
                {
                    HasClosedByField = true;
                }
            }
            catch (Exception)
            {
                return;
            }

            // The second query adds a WHERE on detail.[Ledger Entry Amount]. It is expected to
            // throw when that column is missing, which leaves HasLedgerEntryAmountField false.
            if (HasClosedByField)
            {
                var configCommandLedgerAmount = connection.CreateCommand(transaction, GetConfigureHasClosedByAndLedgerEntryAmountFields(connection, true));

                try
                {
                    if (configCommandLedgerAmount.ExecuteScalar().ToInt32() >= 0)
                    {
                        HasLedgerEntryAmountField = true;
                    }
                }
                catch (Exception)
                {
                    //Ledger Entry Amount field not found in Detailed Customer Ledger Entry
                }
            }
        }

        /// <summary>
        /// Returns probe SQL that counts [Closed by Entry No_] over detailed customer ledger
        /// entries joined to their ledger entries. It reads _customerLedgerTableName, so its table
        /// name is only right after ConfigureCustomerLedgerTableName has run.
        /// </summary>
        public string GetConfigureHasClosedByAndLedgerEntryAmountFields(IDbConnection connection, bool withLedgerEntryAmount)
        {
            var sql =
                $@"SELECT COUNT(entry.[Closed by Entry No_])
FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Detailed Cust_ Ledg_ Entry{Settings.TableSuffix}] detail
INNER JOIN [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_customerLedgerTableName}{Settings.TableSuffix}] entry ON detail.[Cust_ Ledger Entry No_] = entry.[Entry No_] ";

            if (withLedgerEntryAmount)
            {
                // The join text above ends with a space, which keeps this WHERE apart from the ON
                // clause.
                sql += "WHERE detail.[Ledger Entry Amount] = 1";
            }

            return sql;
        }

        /// <summary>
        /// A configured name fixes both header and line names without probing. Otherwise both start
        /// as "Credit Memo", and only the header switches to "Cr_Memo", when for example "X$Sales
        /// Cr_Memo Header" can be counted for company X and prefix Sales.
        /// </summary>
        private void ConfigureCreditNoteTableName(IDbConnection connection, IDbTransaction transaction)
        {
            if (!Settings.CreditNoteTableName.IsNullOrEmpty())
            {
                _creditNoteLinesTableName = _creditNoteTableName = Settings.CreditNoteTableName;
                return;
            }

            _creditNoteLinesTableName = _creditNoteTableName = "Credit Memo";

            var configCommand = connection.CreateCommand();
            configCommand.Transaction = transaction;
            configCommand.CommandText = $"SELECT COUNT(*) FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} Cr_Memo Header{Settings.TableSuffix}]";

            try
            {
                if (configCommand.ExecuteScalar().ToInt32() >= 0)
                {
                    _creditNoteTableName = "Cr_Memo";
                }
            }
            catch
            {
                //failed to query using Sales Cr_Memo Header, using Credit Memo Header instead
            }
        }

        /// <summary>
        /// Always reads "Sales Invoice Line", whatever _tableBase is. The column name is recorded
        /// only when a row with a non-null Department Code comes back; an empty table or a missing
        /// column leaves the field null.
        /// </summary>
        private void ConfigureLineDepartmentCode(IDbConnection connection, IDbTransaction transaction)
        {
            var configCommand = connection.CreateCommand();
            configCommand.Transaction = transaction;
            configCommand.CommandText = $"SELECT top 1 [Department Code] AS DepartmentCode FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Sales Invoice Line{Settings.TableSuffix}] WHERE [Department Code] IS NOT NULL";

            try
            {
                using (var reader = configCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.ReadString("DepartmentCode") != null)
                        {
                            _lineDepartmentCodeFieldName = "Department Code";
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //not able to query Department Code, skipping it in results
            }
        }

        /// <summary>
        /// Starts from "Line Discount %" and switches to "Line Discount _" only if that column
        /// exists on "{_tableBase} Invoice Line" and has a non-null value. A missing column throws
        /// into the empty catch, and an empty table also keeps the percent-sign name.
        /// </summary>
        private void ConfigureLineDiscountPercentage(IDbConnection connection, IDbTransaction transaction)
        {
            LineDiscountPercentageFieldName = "Line Discount %";

            var configCommand = connection.CreateCommand();
            configCommand.Transaction = transaction;
            configCommand.CommandText = $"SELECT top 1 [Line Discount _] AS DiscountPercentage FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} Invoice Line{Settings.TableSuffix}] WHERE [Line Discount _] IS NOT NULL";

            try
            {
                using (var reader = configCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.ReadString("DiscountPercentage") != null)
                        {
                            LineDiscountPercentageFieldName = "Line Discount _";
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern as the discount probe: the default is "VAT %", replaced by "VAT _" when
        /// that column exists and has a value. Here the value is read through ReadDecimal.
        /// </summary>
        private void ConfigureLineVatPercentage(IDbConnection connection, IDbTransaction transaction)
        {
            LineVatPercentageFieldName = "VAT %";

            var configCommand = connection.CreateCommand();
            configCommand.Transaction = transaction;
            configCommand.CommandText = $"SELECT top 1 [VAT _] AS VatPercentage FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} Invoice Line{Settings.TableSuffix}] WHERE [VAT _] IS NOT NULL";

            try
            {
                using (var reader = configCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.ReadDecimal("VatPercentage") != null)
                        {
                            LineVatPercentageFieldName = "VAT _";
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tries the suggestions in order and keeps the first one whose probe returns a non-null
        /// CellPhone. A throwing query, for example one naming a missing column, just moves on to
        /// the next suggestion; if all fail, the field stays null.
        /// </summary>
        private void ConfigureDebtorCellPhoneNumber(IDbConnection connection, IDbTransaction transaction)
        {
            var suggestions = GetConfigureDebtorCellPhoneNumberSuggestions(connection);

            // Select is lazy, so each suggestion's query text is built only when the loop reaches
            // it, and none is built after the first success.
            foreach (var suggestion in suggestions)
            {
                var configCommand = connection.CreateCommand();
                configCommand.Transaction = transaction;
                configCommand.CommandText = suggestion.query;

                try
                {
                    using (var reader = configCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.ReadString("CellPhone") != null)
                            {
                                _debtorCellPhoneFieldName = suggestion.column;
                                return;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The first expression falls back from [Mobile Phone No_] to [Home Mobile Phone No_] when
        /// the former is null or empty. If the Customer table lacks the home column, that probe
        /// throws and the plain [Mobile Phone No_] expression is tried next.
        /// </summary>
        public IEnumerable<(string column, string query)> GetConfigureDebtorCellPhoneNumberSuggestions(IDbConnection connection)
        {
            var columns = new[]
            {
                "(CASE WHEN ISNULL(c.[Mobile Phone No_],'') <> '' THEN c.[Mobile Phone No_] ELSE c.[Home Mobile Phone No_] END)",
                "c.[Mobile Phone No_]"
            };

            return columns.Select(column => (column, GenerateConfigureDebtorCellPhoneNumberQuery(connection, column)));
        }

        /// <summary>
        /// The expression appears twice: as the selected value and inside the ISNULL filter, so a
        /// row comes back only where the whole expression is non-empty. The alias c matches the
        /// customer alias in the builders, which is why the chosen expression can be reused there
        /// as it is.
        /// </summary>
        private string GenerateConfigureDebtorCellPhoneNumberQuery(IDbConnection connection, string suggestion)
        {
            return $"SELECT top 1 {suggestion} AS CellPhone FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Customer{Settings.TableSuffix}] c WHERE ISNULL({suggestion},'') <> ''";
        }

        /// <summary>
        /// Example: if any customer has a non-empty corporate registration number, the field
        /// becomes "ISNULL(c.[Corporate Registration No_], c.[VAT Registration No_])". Each row
        /// then uses the corporate number and falls back to the VAT number only where it is NULL;
        /// otherwise the field stays the plain VAT column.
        /// </summary>
        private void ConfigureDebtorOrganisationNumber(IDbConnection connection, IDbTransaction transaction)
        {
            _debtorOrganisationNumberFieldName = "c.[VAT Registration No_]";

            var configCommand = connection.CreateCommand();
            configCommand.Transaction = transaction;
            configCommand.CommandText = $"SELECT top 1 [Corporate Registration No_] AS OrganisationNumber FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Customer{Settings.TableSuffix}] WHERE ISNULL([Corporate Registration No_],'') <> ''";

            try
            {
                using (var reader = configCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.ReadString("OrganisationNumber") != null)
                        {
                            _debtorOrganisationNumberFieldName = $"ISNULL(c.[Corporate Registration No_], {_debtorOrganisationNumberFieldName})";
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //not able to query Corporate Registration No_ on Customer, using VAT Registration No_ instead
            }
        }

        /// <summary>
        /// Probes the invoice header first and then the credit note header. With the Service
        /// prefix, both passes run the same Service Item query instead. IsTelveno turns true when
        /// any row read has a non-null make code, and a later successful probe that finds nothing
        /// does not reset it.
        /// </summary>
        private void ConfigureTelveno(IDbConnection connection, IDbTransaction transaction)
        {
            foreach (var headerTable in new[] { _invoiceTableName, _creditNoteTableName })
            {
                var configCommand = connection.CreateCommand();
                configCommand.Transaction = transaction;

                if (_tableBase.EqualText("Service"))
                {
                    configCommand.CommandText = $@"SELECT top 1 [Service Item Group Code] MakeCode, [Description], [Serial No_], [No_] FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Service Item{Settings.TableSuffix}] WHERE ISNULL([Service Item Group Code],'') <> ''";
                }
                else
                {
                    configCommand.CommandText = $"SELECT top 1 [Make Code] MakeCode, [Model], [VIN], [License No_], [Initial registration], [Mileage] FROM [{connection.Database}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} {headerTable} Header{Settings.TableSuffix}] WHERE ISNULL([Make Code],'') <> ''";
                }

                try
                {
                    using (var reader = configCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.ReadString("MakeCode") != null)
                            {
                                IsTelveno = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //not Telveno version
                    IsTelveno = false;
                    // A failing probe on either header table ends the loop, so IsTelveno is only
                    // true when every probed table has the expected columns and at least one of
                    // them returned a make code.
                    break;
                }
            }
        }

        /// <summary>
        /// Invoice mode gives "Invoice". Credit note mode gives the configured header name, e.g.
        /// "Cr_Memo", which produces "Sales Cr_Memo Header".
        /// </summary>
        private string GetDocumentTableName(bool creditNoteMode)
        {
            return !creditNoteMode ? _invoiceTableName : _creditNoteTableName;
        }

        /// <summary>
        /// Differs from GetDocumentTableName only for credit notes, where the line table may have
        /// been probed to a different variant than the header.
        /// </summary>
        private string GetDocumentLinesTableName(bool creditNoteMode)
        {
            return !creditNoteMode ? _invoiceTableName : _creditNoteLinesTableName;
        }

        /// <summary>
        /// Precedence is Settings.CountryCodeField, then the given default, then "Bill-to Country
        /// Code". BuildInvoiceSql uses the last one on the header, and BuildTransactionsSql passes
        /// "Country_Region Code" for the customer table.
        /// </summary>
        private string GetCountryField(string defaultField = null)
        {
            var countryField = defaultField ?? "Bill-to Country Code";
            if (!Settings.CountryCodeField.IsNullOrEmpty())
            {
                countryField = Settings.CountryCodeField;
            }

            return countryField;
        }

        /// <summary>
        /// A payment method whose balance account is NULL, '0' or '' counts as not cash. Example:
        /// CashInvoiceCriteria "p.[Code] = 'K'" gives "CASE WHEN (NOT (...)) OR (p.[Code] = 'K')
        /// THEN 1 ELSE 0 END AS CashInvoice". In credit note mode the criteria are ignored.
        /// </summary>
        private string GetCashInvoiceField(bool creditNoteMode)
        {
            var cashInvoiceField = "CASE WHEN (NOT (p.[Bal_ Account No_] IS NULL OR p.[Bal_ Account No_] = '0' OR p.[Bal_ Account No_] = ''))";
            if (!creditNoteMode && !Settings.CashInvoiceCriteria.IsNullOrEmpty())
            {
                cashInvoiceField += $" OR ({Settings.CashInvoiceCriteria})";
            }

            cashInvoiceField += $" THEN 1 ELSE 0 END AS CashInvoice";
            return cashInvoiceField;
        }

        /// <summary>
        /// Settings.EmailAddressField is used, with c.[E-Mail] passed as the default. Both the
        /// invoice and the transaction queries splice this in, so it must only refer to aliases
        /// that both of them have, such as c.
        /// </summary>
        public string GetEmailAddressField()
        {
            return Settings.EmailAddressField.GetValueOrDefault("c.[E-Mail]");
        }

        /// <summary>
        /// Builds one SELECT over document headers (alias i), joined to per-document line totals
        /// (details), optional open remainders, and the customer, location, payment method,
        /// reminder terms, company and ledger setup. Column blocks and join blocks are keyed on the
        /// same settings, so an alias selected in one block must be joined in the matching one.
        /// MaximumRows, the SQL filters, StartDate and range limit the rows.
        /// </summary>
        public string BuildInvoiceSql(bool exportOpenOnly, Range range, string databaseName, bool creditNoteMode)
        {
            var voucherTableName = GetDocumentTableName(creditNoteMode);
            var documentLineTableName = GetDocumentLinesTableName(creditNoteMode);
            var countryField = GetCountryField();

            var query = "SELECT ";

            // Example: MaximumRows 100 gives "SELECT TOP 100", and the next append starts with a
            // space so the number stays apart from the reference expression.
            if (Settings.MaximumRows != null)
            {
                query += $"TOP {Settings.MaximumRows.Value}";
            }

            query += $" {GetDebtorReferenceField("i")} Reference,";

            // Each Telveno column block ends with ", " so the next block can be appended without
            // its own separator. The service branch reads aliases sih, si, dxcbServiceItem and
            // dxcbCustomer, which are joined further down only under the same IsTelveno and
            // Service condition.
            if (IsTelveno)
            {
                if (_tableBase.EqualText("Service"))
                {
                    // The wrapped expression is stored back into the field, so later queries use
                    // it too. The Contains test stops a repeated BuildInvoiceSql call from
                    // wrapping it a second time.
                    if (!_debtorOrganisationNumberFieldName.Contains("dxcbCustomer.[DXCB Corp_ Registration No_]"))
                    {
                        _debtorOrganisationNumberFieldName = $"CASE WHEN ISNULL(dxcbCustomer.[DXCB Corp_ Registration No_],'') <> '' THEN dxcbCustomer.[DXCB Corp_ Registration No_] ELSE {_debtorOrganisationNumberFieldName} END";
                    }

                    query +=
                        $"si.[Service Item Group Code] CarMake, si.[Description] CarModel, si.[Serial No_] CarVehicleIdentificationNumber, si.[No_] CarLicenseNumber, dxcbServiceItem.[DXCB First Reg_ Date] CarRegistrationDate, sih.[DXCB Actual mileage (km)] CarMileage, company.[Vat Registration No_] CreditorOrganisationNumber, c.[GLN] GLN, ";
                    // For service credit notes, the invoice number referenced on the service
                    // header is added as CreditInvoiceNumber.
                    if (creditNoteMode)
                    {
                        query += "sih.[DXCB Posted Srv_ Invoice No_] CreditInvoiceNumber, ";
                    }
                }
                else
                {
                    query +=
                        $"i.[Make Code] CarMake, i.[Model] CarModel, i.[VIN] CarVehicleIdentificationNumber, cast(i.[License No_] as varchar) CarLicenseNumber, i.[Initial registration] CarRegistrationDate, i.[Mileage] CarMileage, company.[Vat Registration No_] CreditorOrganisationNumber, c.[Text 1] GLN, ";
                }
            }

            if (!Settings.TextField.IsNullOrEmpty())
            {
                query += $" {Settings.TextField} Text,";
            }

            // The appended text ends with ", " because more columns always follow it in this
            // query.
            query = query.AddIfNotNullOrEmpty(_debtorCellPhoneFieldName, $" {_debtorCellPhoneFieldName} CellPhone, ");

            // remainderdetails.* brings Id and Remainder, and exists only with the
            // remainderdetails join added further down when exportOpenOnly is set.
            if (exportOpenOnly)
            {
                query += " remainderdetails.*,";
            }

            // details.* adds Id, Amount, NetAmount and VatAmount from the line aggregate.
            // InvoiceNumber is cast to varchar, so the final ORDER BY is textual: "10" sorts
            // before "9". An empty header currency means local currency, taken from gls.[LCY
            // Code].
            query +=
                $@" cast(i.[No_] as varchar) InvoiceNumber,
details.*,
company.[Name] CreditorName, 
company.[Address] CreditorAddress1, 
company.[Address 2] CreditorAddress2, 
company.[Post Code] CreditorZipCode, 
company.[City] CreditorCity, 
company.[Bank Account No_] CreditorBankAccountNumber,
i.[Bill-to Customer No_] CustomerNumber,
i.[Bill-to Name] Name,
i.[Bill-to Address] Address1,
i.[Bill-to Address 2] Address2,
i.[Bill-to Post Code] ZipCode,
i.[Bill-to City] City,
i.[{countryField}] CountryCode,
i.[Ship-to Name] DeliveryName, 
i.[Ship-to Address] DeliveryAddress1,
i.[Ship-to Address 2] DeliveryAddress2,
i.[Ship-to Post Code] DeliveryZipCode,
i.[Ship-to City] DeliveryCity,
i.[External Document No_] ExternalDocumentNumber,
CASE WHEN i.[Currency Code] IS NULL OR i.[Currency Code] = '' THEN gls.[LCY Code] ELSE i.[Currency Code] END CurrencyCode,
i.[Language Code] LanguageCode, 
c.[Phone No_] Phone, 
{GetEmailAddressField()} Email,
{_debtorOrganisationNumberFieldName} OrganisationNumber, 
c.[Payment Method Code] DebtorPaymentMethodCode, 
c.[Payment Terms Code] DebtorPaymentTermsCode, 
i.[Document Date] InvoiceDate,
i.[Due Date] DueDate,
p.[Code] PaymentMethodCode, 
rt.[Code] ReminderTermsCode, 
rt.[Max_ No_ of Reminders] ReminderTermsMaxNumberOfReminders, 
rt.[Description] ReminderTermsDescription, 
p.[Description] PaymentMethod, 
p.[Bal_ Account No_] CashAccountNumber, {GetCashInvoiceField(creditNoteMode)}";

            // The Department columns here come from the location. The else branch selects location
            // and department separately and needs the dep join that is added below under the
            // negated condition.
            if (Settings.UseLocationAsDepartment)
            {
                query += ", l.[Name] AS Department, i.[Location Code] AS DepartmentCode";
            }
            else
            {
                query += ", l.[Name] AS LocationName, i.[Location Code] AS LocationCode, dep.[Name] AS Department, i.[Department Code] AS DepartmentCode";
            }

            // The literal "[Salesperson_Purchaser]" is a switch value, not a column: it selects
            // the spp join below. An empty setting uses the header code alone, and any other value
            // is treated as a dimension code matched through spdim.
            if (Settings.SalesPersonDimensionCode == "[Salesperson_Purchaser]")
            {
                query +=
                    $", i.[Salesperson Code] SalesPerson, spp.[Name] SalesPersonName";
            }
            else if (Settings.SalesPersonDimensionCode.IsNullOrEmpty())
            {
                query +=
                    $", i.[Salesperson Code] SalesPerson";
            }
            else
            {
                query +=
                    $", spdim.[Dimension Value Code] SalesPerson";
            }

            if (!Settings.NoInvoiceMonitoringCriteria.IsNullOrEmpty())
            {
                query += $", CASE WHEN ({Settings.NoInvoiceMonitoringCriteria}) THEN 1 ELSE 0 END NoMonitoring";
            }

            // Only invoices select OrderNumber.
            if (!creditNoteMode)
            {
                query += ", i.[Order No_] OrderNumber";
            }

            // With reminder terms on, a debtor is unmonitored when its terms allow 0 reminders or
            // the criteria hold. A customer without reminder terms gets NULL from the left join,
            // so the comparison with 0 is not true and the result is 0 unless the criteria match.
            if (Settings.UseReminderTerms)
            {
                query += ", CASE WHEN rt.[Max_ No_ of Reminders] = 0 ";
                if (!Settings.NoDebtorMonitoringCriteria.IsNullOrEmpty())
                {
                    query += $" OR ({Settings.NoDebtorMonitoringCriteria}) ";
                }

                query += "THEN 1 ELSE 0 END NoDebtorMonitoring";
            }
            else if (!Settings.NoDebtorMonitoringCriteria.IsNullOrEmpty())
            {
                query += $", CASE WHEN ({Settings.NoDebtorMonitoringCriteria}) THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            // The path column comes from the pdf setup row joined with ON 1 = 1 further down, and
            // is chosen by document kind.
            if (Settings.GetPrintedDocuments)
            {
                if (creditNoteMode)
                {
                    query += ", pdf.[Sales Credit Memo Path] PrintedDocumentsPath";
                }
                else
                {
                    query += ", pdf.[Sales Invoice Path] PrintedDocumentsPath";
                }
            }

            // Example: database Nav, owner dbo, company X, prefix Sales, invoice mode and an empty
            // suffix give [Nav].[dbo].[X$Sales Invoice Header]. The same text is reused for the
            // StartDate join inside the details aggregate.
            var invoiceHeaderTableName = $"[{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} {voucherTableName} Header{Settings.TableSuffix}]";
            query += $" {Environment.NewLine}FROM {invoiceHeaderTableName} i {Environment.NewLine}";

            if (!Settings.UseLocationAsDepartment)
            {
                query += $"left outer join [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Department{Settings.TableSuffix}] dep on i.[Department Code] = dep.[Code] {Environment.NewLine}";
            }

            // Customer numbers are compared as varchar on both sides. The inner join to details
            // drops headers without lines, because the aggregate has no row for them.
            query +=
                $@"left outer join [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Customer{Settings.TableSuffix}] c on cast(i.[Bill-to Customer No_] as varchar) = cast(c.[No_] as varchar)
left outer join [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Location{Settings.TableSuffix}] l on i.[Location Code] = l.[Code]
inner join (Select cast(dl.[Document No_] as varchar) Id, Sum(dl.[Amount Including VAT]) Amount, Sum(dl.[Amount]) NetAmount, Sum(dl.[Amount Including VAT] - dl.[Amount]) VatAmount 
from [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} {documentLineTableName} Line{Settings.TableSuffix}] dl ";

            // The header join inside the aggregate limits line summing to documents dated on or
            // after StartDate, and the outer WHERE applies the same date to the headers. The
            // custom format "yyyy/MM/dd" with the invariant culture keeps '/' as the separator
            // whatever the thread culture is.
            if (Settings.StartDate != null)
            {
                query += $"inner join {invoiceHeaderTableName} di ON cast(di.[No_] as varchar) = cast(dl.[Document No_] as varchar) AND di.[Document Date] >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}' ";
            }

            query +=
                $@"group by dl.[Document No_]) details on details.Id = cast(i.[No_] as varchar) ";

            // Version "5" sums the Remaining Amount of open ledger entries per document number,
            // while other versions sum detailed-entry amounts of open ledger entries. Both are
            // inner joins, so documents without open entries drop out of an open-only export.
            if (exportOpenOnly)
            {
                query += Settings.Version == "5"
                    ? $"inner join (Select cast(b.[Document No_] as varchar) Id, Sum(b.[Remaining Amount]) Remainder from [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_customerLedgerTableName}{Settings.TableSuffix}] b where b.[Open] = 1 group by b.[Document No_]) remainderdetails on remainderdetails.Id = cast(i.[No_] as varchar) "
                    : $"inner join (Select cast(b.[Document No_] as varchar) Id, Sum(a.Amount) Remainder from [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Detailed Cust_ Ledg_ Entry{Settings.TableSuffix}] a inner join [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_customerLedgerTableName}{Settings.TableSuffix}] b on a.[Cust_ Ledger Entry No_] = b.[Entry No_] where b.[Open] = 1 group by b.[Document No_]) remainderdetails on remainderdetails.Id = cast(i.[No_] as varchar) ";
            }

            // Empty or null payment method codes never match, so the p columns are NULL for such
            // headers and CashInvoice is 0 unless CashInvoiceCriteria matches.
            query +=
                $@"LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Payment Method{Settings.TableSuffix}] p ON i.[Payment Method Code] = p.[Code] AND p.[Code] <> '' AND p.[Code] IS NOT NULL ";
            query +=
                $@"LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Reminder Terms{Settings.TableSuffix}] rt ON c.[Reminder Terms Code] = rt.[Code] AND rt.[Code] <> '' AND rt.[Code] IS NOT NULL ";
            // ON 1=1 attaches every row of Company Information, and below of General Ledger Setup,
            // to every header, so each header row repeats once per row in those tables.
            query +=
                $@"LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Company Information{Settings.TableSuffix}] company ON 1=1 ";
            query +=
                $@"LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$General Ledger Setup{Settings.TableSuffix}] gls ON 1=1 ";

            // Must use the same condition and the same literal as the column block above, so that
            // spp or spdim is joined exactly when it is selected.
            if (Settings.SalesPersonDimensionCode == "[Salesperson_Purchaser]")
            {
                query += $"{Environment.NewLine}LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Salesperson_Purchaser{Settings.TableSuffix}] spp ON spp.[Code] = i.[Salesperson Code] ";
            }
            else if (!Settings.SalesPersonDimensionCode.IsNullOrEmpty())
            {
                // Single quotes are doubled, so a dimension code O'X becomes 'O''X' inside the
                // literal.
                query += $"{Environment.NewLine}LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Dimension Set Entry{Settings.TableSuffix}] spdim ON spdim.[Dimension Set ID] = i.[Dimension Set ID] AND spdim.[Dimension Code] = '{Settings.SalesPersonDimensionCode.Replace("'", "''")}' ";
            }

            // These joins use a fixed table suffix instead of Settings.TableSuffix. They supply
            // the aliases read by the Telveno service columns and by the wrapped organisation
            // number expression.
            if (IsTelveno && _tableBase.EqualText("Service"))
            {
                query +=
                    $@"{Environment.NewLine}LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} {voucherTableName} Header$e3edd66d-4932-4b68-90e5-ef857b8aa0f5] sih ON i.[No_] = sih.[No_] 
                       LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Service Item{Settings.TableSuffix}] si ON si.[No_] = sih.[DXCB Service Item No_] 
                       LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Service Item$e3edd66d-4932-4b68-90e5-ef857b8aa0f5] dxcbServiceItem ON dxcbServiceItem.[No_] = sih.[DXCB Service Item No_] 
                       LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Customer$e3edd66d-4932-4b68-90e5-ef857b8aa0f5] dxcbCustomer on cast(i.[Bill-to Customer No_] as varchar) = cast(dxcbCustomer.[No_] as varchar) ";
            }

            if (Settings.GetPrintedDocuments)
            {
                query += $"{Environment.NewLine}LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$PDF Invoice Setup{Settings.TableSuffix}] pdf ON 1 = 1 ";
            }

            // The posting date condition opens the WHERE clause, so every later condition can
            // begin with AND.
            query += Environment.NewLine + "WHERE i.[Posting Date] > '1900/01/01' ";

            // SqlFilter, CreditNoteSqlFilter and InvoiceSqlFilter are inserted as raw SQL inside
            // parentheses, so they can refer to any alias in this query, such as i, c or p.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += $" AND ({Settings.SqlFilter}) ";
            }

            if (creditNoteMode && !string.IsNullOrEmpty(Settings.CreditNoteSqlFilter))
            {
                query += $" AND ({Settings.CreditNoteSqlFilter}) ";
            }

            if (!creditNoteMode && !string.IsNullOrEmpty(Settings.InvoiceSqlFilter))
            {
                query += $" AND ({Settings.InvoiceSqlFilter}) ";
            }

            if (Settings.StartDate != null)
            {
                query += $" AND i.[Document Date] >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";
            }

            // The range condition on i.[No_] is appended only when the builder returns text for
            // the given range.
            var filter = new AlphaNumericSqlRangeFilterBuilder("i.[No_]").Get(range);
            if (filter != null)
            {
                query += $@" AND ({filter})";
            }

            // InvoiceNumber is the select alias of the varchar-cast document number, which SQL
            // Server accepts in ORDER BY.
            query += " ORDER BY InvoiceNumber";

            return query;
        }

        /// <summary>
        /// Uses Settings.DebtorReferenceField when it is set; the default is [Your Reference]
        /// qualified by tableName. BuildTransactionsSql passes null from inside the header union,
        /// where the tables have no alias.
        /// </summary>
        private string GetDebtorReferenceField(string tableName)
        {
            return Settings.DebtorReferenceField.GetValueOrDefault(tableName.Append("[Your Reference]", "."));
        }

        /// <summary>
        /// Reads customer ledger entries (alias entry) with summed detail amounts, the customer,
        /// the location and the ledger setup. When invoices or credit notes are wanted, it also
        /// reads the matching header through a UNION subquery aliased i. Version "5" goes to its
        /// own builder before anything else.
        /// </summary>
        public string BuildTransactionsSql(bool exportOpenOnly, Range range, string databaseName)
        {
            if (Settings.Version == "5")
            {
                return BuildTransactionsSqlVersion5(exportOpenOnly, range, databaseName);
            }

            if (Settings == null)
            {
                throw new InvalidOperationException("Query builder has not been initialized with Settings");
            }

            var countryCode = GetCountryField("Country_Region Code");

            // "SELECT" has no trailing space; each following append supplies its own leading
            // space, e.g. "SELECT TOP 100 i.*,".
            var query = "SELECT";
            if (Settings.MaximumRows != null)
            {
                query += $" TOP {Settings.MaximumRows.Value}";
            }

            // i.* exposes [No_], [Document Type] and Reference from the header union joined
            // further down.
            if (Settings.GetInvoices || Settings.GetCreditNotes)
            {
                query += $" i.*,{Environment.NewLine}";
            }

            // When this is null, the interpolation below inserts nothing, so InvoiceNumber and
            // CreditInvoiceNumber are absent. Example: an entry of Document Type 1 whose closedby
            // row has document "F100" gets InvoiceNumber "F100" and CreditInvoiceNumber NULL.
            var closedBySql = HasClosedByField ?
                "(CASE WHEN entry.[Document Type] = 1 THEN ISNULL(closedby.[Document No_], closed.[Document No_]) ELSE NULL END) AS InvoiceNumber, " + Environment.NewLine +
                "(CASE WHEN entry.[Document Type] = 3 THEN ISNULL(closedby.[Document No_], closed.[Document No_]) ELSE NULL END) AS CreditInvoiceNumber, "
                : null;

            query +=
                $@" details.[Document No_] VoucherNumber, 
                entry.[Applies-to Doc_ No_] AS AppliesToDocNo, 
                {closedBySql} 
                entry.[Document Type] VoucherTypeCode, 
                entry.[Customer No_] CustomerNumber, 
                entry.[Document Date] InvoiceDate, 
                entry.[Due Date] DueDate, 
                CASE WHEN entry.[Currency Code] IS NULL OR entry.[Currency Code] = '' THEN gls.[LCY Code] ELSE entry.[Currency Code] END CurrencyCode, 
                entry.[Description] Text, 
                details.[Amount] Amount, 
                c.[Name] Name, 
                c.[Address] Address1, 
                c.[Address 2] Address2, 
                c.[Post Code] ZipCode, 
                c.[City] City, 
                c.[{countryCode}] CountryCode, 
                c.[Language Code] LanguageCode, 
                c.[Phone No_] Phone,
                {GetEmailAddressField()} Email,
                c.[Salesperson Code] SalesPerson,
                c.[Credit Limit (LCY)] CreditLimit, 
                {_debtorOrganisationNumberFieldName} OrganisationNumber, 
                entry.[Document Type] DocumentType";

            query = query.AddIfNotNullOrEmpty(_debtorCellPhoneFieldName, $", {_debtorCellPhoneFieldName} CellPhone");

            // MatchId is the ledger entry number carried by details. Remainder is selected only
            // when the remainderDetails join below exists, which needs both exportOpenOnly and
            // HasClosedByField.
            if (exportOpenOnly)
            {
                query += $", details.[Cust_ Ledger Entry No_] MatchId";

                if (HasClosedByField)
                {
                    query += ", remainderDetails.[Amount] AS Remainder";
                }
            }

            if (!Settings.NoInvoiceMonitoringCriteria.IsNullOrEmpty())
            {
                query += $", CASE WHEN ({Settings.NoInvoiceMonitoringCriteria}) THEN 1 ELSE 0 END NoMonitoring";
            }

            if (!Settings.NoDebtorMonitoringCriteria.IsNullOrEmpty())
            {
                query += $", CASE WHEN ({Settings.NoDebtorMonitoringCriteria}) THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            // Here the department comes from the customer's location, through the l join added
            // just below.
            if (Settings.UseLocationAsDepartment)
            {
                query += ", l.[Name] Department, c.[Location Code] DepartmentCode";
            }

            // The details join is an inner join with HAVING SUM <> 0, so ledger entries whose
            // selected detail amounts sum to zero are left out. Customer numbers are compared as
            // nvarchar.
            query +=
                $@"{Environment.NewLine} FROM [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_customerLedgerTableName}{Settings.TableSuffix}] entry 
                     {GetAmountDetailsJoinPart(databaseName, true, "details", true, exportOpenOnly)}
                     INNER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$General Ledger Setup{Settings.TableSuffix}] gls ON 1=1 
                     INNER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Customer{Settings.TableSuffix}] c ON cast(c.[No_] as nvarchar) = cast(entry.[Customer No_] as nvarchar) 
                     LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Location{Settings.TableSuffix}] l on c.[Location Code] = l.[Code] ";

            // Example: with GetInvoices and GetCreditNotes both set, the subquery is "SELECT
            // [No_], 2 AS [Document Type], ... FROM [...Sales Invoice Header] UNION SELECT [No_],
            // 3 AS [Document Type], ... FROM [...Sales Credit Memo Header]". The join also matches
            // the type, so an invoice and a credit note with the same number do not collide.
            if (Settings.GetInvoices || Settings.GetCreditNotes)
            {
                var headerTables = "";

                var tables = new[]
                {
                    Settings.GetInvoices ? _invoiceTableName: null,
                    Settings.GetCreditNotes ? _creditNoteTableName: null,
                }.WhereNotNull().ToArray();

                for (var i = 0; i < tables.Length; i++)
                {
                    var table = tables[i];
                    if (headerTables.IsNotNullOrEmpty())
                    {
                        headerTables += $"{Environment.NewLine}\t\t\t\t\t\tUNION ";
                    }

                    // Only the credit note table gets type 3; every other table gets 2. These
                    // numbers must match the entry.[Document Type] values used in the WHERE below.
                    headerTables +=
                        $"SELECT [No_], {(table == _creditNoteTableName ? 3 : 2)} AS [Document Type], {GetDebtorReferenceField(null)} AS Reference FROM [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} {table} Header{Settings.TableSuffix}]";
                }

                query += $"{Environment.NewLine}LEFT OUTER JOIN ({headerTables}) AS i ON i.[No_] = details.[Document No_] AND i.[Document Type] = entry.[Document Type]";
            }

            // remainderDetails has no amount filter: it sums all detail rows of each ledger entry
            // and is not grouped by document number.
            if (HasClosedByField)
            {
                if (exportOpenOnly)
                {
                    query += Environment.NewLine + GetAmountDetailsJoinPart(databaseName, false, "remainderDetails", false, true);
                }

                // closed finds an entry that this entry closed, and closedby is the entry that
                // closed this one. ISNULL in closedBySql prefers closedby.
                query +=
                    $"{Environment.NewLine}" +
                    $"OUTER APPLY (SELECT DISTINCT top 1 [Document No_], [Closed by Entry No_] FROM [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_customerLedgerTableName}{Settings.TableSuffix}] WHERE [Closed by Entry No_] = entry.[Entry No_]) AS closed " +
                    $"{Environment.NewLine}" +
                    $"LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_customerLedgerTableName}{Settings.TableSuffix}] closedby ON closedby.[Entry No_] = entry.[Closed by Entry No_] ";
            }

            query += $@"{Environment.NewLine}WHERE ";
            // An open-only export keeps just the entries with [Open] = 1 and ignores the type
            // selection. Otherwise, example: GetPayments and GetCreditNotes give "(entry.[Document
            // Type] IN (1,3))", and GetUnknownVouchers extends it inside the same parentheses with
            // types NULL or 0. Selecting no type at all throws.
            if (exportOpenOnly)
            {
                query += " entry.[Open] = 1";
            }
            else
            {
                var documentTypes = new List<int>();
                if (Settings.GetPayments)
                {
                    documentTypes.Add(1);
                }

                if (Settings.GetInvoices)
                {
                    documentTypes.Add(2);
                }

                if (Settings.GetCreditNotes)
                {
                    documentTypes.Add(3);
                }

                if (!documentTypes.Any())
                {
                    throw new Exception("Either GetInvoices, GetCreditNotes or GetPayments must be used");
                }

                query += $" (entry.[Document Type] IN ({string.Join(",", documentTypes.Select((t) => t.ToString()).ToArray())})";
                if (Settings.GetUnknownVouchers)
                {
                    query += " OR ISNULL(entry.[Document Type], 0) = 0";
                }

                query += ")";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += $" and ({Settings.SqlFilter}) ";
            }

            // Here the range condition is applied to details.[Document No_].
            var filter = new AlphaNumericSqlRangeFilterBuilder("details.[Document No_]").Get(range);
            if (filter != null)
            {
                query += $@" and ({filter})";
            }

            if (Settings.StartDate != null)
            {
                query += $" and entry.[Document Date] >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";
            }

            return query;
        }

        /// <summary>
        /// Builds an INNER JOIN of per-ledger-entry sums of detailed amounts under the alias name.
        /// With ledgerEntryAmountOnly, rows are filtered on [Ledger Entry Amount] = 1 when
        /// HasLedgerEntryAmountField is set, otherwise on [Entry Type] = 1. Example: detail rows of
        /// 1000 and -400, where only the first passes the filter, give 1000 filtered and 600
        /// unfiltered.
        /// </summary>
        private string GetAmountDetailsJoinPart(string databaseName, bool ledgerEntryAmountOnly, string name, bool includeDocumentNo, bool exportOpenOnly)
        {
            var sql = $@"INNER JOIN (SELECT [Cust_ Ledger Entry No_], {(includeDocumentNo ? "[Document No_]," : null)} SUM([Amount]) Amount FROM [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Detailed Cust_ Ledg_ Entry{Settings.TableSuffix}] {(
                    HasLedgerEntryAmountField && ledgerEntryAmountOnly ? "WHERE [Ledger Entry Amount] = 1 " : ledgerEntryAmountOnly ? "WHERE [Entry Type] = 1 " : "")}GROUP BY [Cust_ Ledger Entry No_]{(includeDocumentNo ? ", [Document No_]" : null)} HAVING SUM([Amount]) <> 0) {name} ON {name}.[Cust_ Ledger Entry No_] = entry.[Entry No_] ";

            // With includeDocumentNo, the grouping also splits by [Document No_], so one ledger
            // entry can yield several rows. For open exports this condition keeps only the row for
            // the entry's own document.
            if (includeDocumentNo && exportOpenOnly)
            {
                sql += $"AND {name}.[Document No_] = entry.[Document No_]";
            }

            return sql;
        }

        /// <summary>
        /// Version "5" reads amounts directly from the ledger entry table, joining the tables
        /// through a comma list. Table names carry {0}, {2} and {1} placeholders, written as
        /// doubled braces in the interpolated strings, and are filled in by string.Format at the
        /// end. These names have no TableSuffix.
        /// </summary>
        public string BuildTransactionsSqlVersion5(bool exportOpenOnly, Range range, string databaseName)
        {
            if (Settings == null)
            {
                throw new InvalidOperationException("Query builder has not been initialized with Settings");
            }

            var query = "SELECT";
            if (Settings.MaximumRows != null)
            {
                query += $" TOP {Settings.MaximumRows.Value}";
            }

            // Open rows report the ledger entry's own Remaining Amount here, not a detail sum.
            if (exportOpenOnly)
            {
                query += " entry.[Remaining Amount] Remainder,";
            }

            query +=
                $@" entry.[Document No_] VoucherNumber, 
                entry.[Applies-to Doc_ No_] AppliesToDocNo, 
                entry.[Document Type] VoucherTypeCode, 
                entry.[Customer No_] CustomerNumber, 
                entry.[Document Date] InvoiceDate, 
                entry.[Due Date] DueDate, 
                CASE WHEN entry.[Currency Code] IS NULL OR entry.[Currency Code] = '' THEN gls.[LCY Code] ELSE entry.[Currency Code] END CurrencyCode, 
                entry.[Description] Text, 
                entry.[Amount] Amount, 
                c.[Name] Name, 
                c.[Address] Address1, 
                c.[Address 2] Address2, 
                c.[Post Code] ZipCode, 
                c.[City] City, 
                c.[Country Code] CountryCode, 
                c.[Language Code] LanguageCode, 
                c.[Phone No_] Phone,
                {GetEmailAddressField()} Email,
                c.[Salesperson Code] SalesPerson,
                {_debtorOrganisationNumberFieldName} OrganisationNumber, 
                entry.[Document Type] DocumentType";

            if (!Settings.NoInvoiceMonitoringCriteria.IsNullOrEmpty())
            {
                query += $", CASE WHEN ({Settings.NoInvoiceMonitoringCriteria}) THEN 1 ELSE 0 END NoMonitoring";
            }

            if (!Settings.NoDebtorMonitoringCriteria.IsNullOrEmpty())
            {
                query += $", CASE WHEN ({Settings.NoDebtorMonitoringCriteria}) THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            // Example: "[{0}].[{2}].[{1}$Customer]" with database Nav, company X and owner dbo
            // becomes [Nav].[dbo].[X$Customer]. The comma list is a cross product narrowed by the
            // customer match in the WHERE.
            query +=
                $@" from [{{0}}].[{{2}}].[{{1}}$General Ledger Setup] gls,
                     [{{0}}].[{{2}}].[{{1}}${_customerLedgerTableName}] entry,
                     [{{0}}].[{{2}}].[{{1}}$Customer] c 
                WHERE cast(c.[No_] as nvarchar) = cast(entry.[Customer No_] as nvarchar)";

            // Same rule as BuildTransactionsSql: an open export uses entry.[Open], and otherwise
            // the type list comes from the settings, with an exception when no type is selected.
            if (exportOpenOnly)
            {
                query += " and entry.[Open] = 1";
            }
            else
            {
                var documentTypes = new List<int>();
                if (Settings.GetPayments)
                {
                    documentTypes.Add(1);
                }

                if (Settings.GetInvoices)
                {
                    documentTypes.Add(2);
                }

                if (Settings.GetCreditNotes)
                {
                    documentTypes.Add(3);
                }

                if (!documentTypes.Any())
                {
                    throw new Exception("Either GetInvoices, GetCreditNotes or GetPayments must be used");
                }

                query += $" and (entry.[Document Type] IN ({string.Join(",", documentTypes.Select((t) => t.ToString()).ToArray())})";
                if (Settings.GetUnknownVouchers)
                {
                    query += " OR ISNULL(entry.[Document Type], 0) = 0";
                }

                query += ")";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += $" and ({Settings.SqlFilter}) ";
            }

            var filter = new AlphaNumericSqlRangeFilterBuilder("entry.[Document No_]").Get(range);
            if (filter != null)
            {
                query += $@" and ({filter})";
            }

            if (Settings.StartDate != null)
            {
                query += $" and entry.[Document Date] >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";
            }

            // Index 0 is databaseName, 1 is CompanyName and 2 is ObjectOwner, which matches the
            // [{0}].[{2}].[{1}$...] pattern above.
            return string.Format(query, databaseName, Settings.CompanyName, Settings.ObjectOwner);
        }

        /// <summary>
        /// Only version "5" has a payment query; any other version throws NotImplementedException.
        /// </summary>
        public string BuildPaymentsSql(Range range, string databaseName)
        {
            if (Settings.Version == "5")
            {
                return BuildPaymentsSqlVersion5(range, databaseName);
            }
            else
            {
                throw new NotImplementedException("Using payments selection is only implemented for version 5, for other versions use UseTransactions=True and GetPayments=True");
            }
        }

        /// <summary>
        /// Payments are ledger entries of document types 0 and 1. Each is left-joined to the sales
        /// invoice it applies to, matched on both document number and customer, to read that
        /// invoice's payment method. Amount is negated, so a ledger amount of -500 is reported as
        /// 500.
        /// </summary>
        public string BuildPaymentsSqlVersion5(Range range, string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentNullException(nameof(databaseName));
            }

            if (Settings == null)
            {
                throw new InvalidOperationException("Query builder has not been initialized with Settings");
            }

            var query = "select";
            if (Settings.MaximumRows != null)
            {
                query += " top " + Settings.MaximumRows.Value;
            }

            query +=
                $@" entry.[Document No_] PaymentNumber, 
                entry.[Customer No_] CustomerNumber, 
                entry.[Document Date] PaymentDate, 
                entry.[Applies-to Doc_ No_] AppliesToDocNo, 
                CASE WHEN entry.[Currency Code] IS NULL OR entry.[Currency Code] = '' THEN gls.[LCY Code] ELSE entry.[Currency Code] END CurrencyCode, 
                entry.[Description] Text, 
                -entry.[Amount] Amount, 
                c.[Name] Name, 
                c.[Address] Address1, 
                c.[Address 2] Address2, 
                c.[Post Code] ZipCode, 
                c.[City] City, 
                c.[Country Code] CountryCode, 
                c.[Language Code] LanguageCode, 
                c.[Phone No_] Phone,
                {GetEmailAddressField()} Email,
                c.[Salesperson Code] SalesPerson,
                {_debtorOrganisationNumberFieldName} OrganisationNumber, 
                entry.[Document Type] DocumentType 
                from [{{0}}].[{{2}}].[{{1}}${_customerLedgerTableName}] entry
                inner join [{{0}}].[{{2}}].[{{1}}$Customer] c on cast(c.[No_] as nvarchar) = cast(entry.[Customer No_] as nvarchar)
                left outer join [{{0}}].[{{2}}].[{{1}}$Sales Invoice Header] i on cast(entry.[Applies-to Doc_ No_] as nvarchar) = cast(i.[No_] as nvarchar) and cast(entry.[Customer No_] as nvarchar) = cast(i.[Bill-to Customer No_] as nvarchar)
                left outer join [{{0}}].[{{2}}].[{{1}}$Payment Method] p ON i.[Payment Method Code] = p.[Code] AND p.[Code] <> '' AND p.[Code] IS NOT NULL
                left outer join [{{0}}].[{{2}}].[{{1}}$General Ledger Setup] gls on 1=1 where entry.[Document Type] IN (0,1)";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += $" and ({Settings.SqlFilter}) ";
            }

            var filter = new AlphaNumericSqlRangeFilterBuilder("entry.[Document No_]").Get(range);
            if (filter != null)
            {
                query += $@" and ({filter})";
            }

            if (Settings.StartDate != null)
            {
                query += $" and entry.[Document Date] >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";
            }

            return string.Format(query, databaseName, Settings.CompanyName, Settings.ObjectOwner);
        }

        /// <summary>
        /// Builds one line query for a batch of document numbers, reading the invoice line table or
        /// the credit note line table. Which optional columns appear depends on the Configure
        /// results and the settings. Rows are ordered by document and line number.
        /// </summary>
        public string BuildInvoiceLineSql(string databaseName, IEnumerable<string> invoiceNumbers, bool creditNoteMode)
        {
            if (invoiceNumbers == null)
            {
                throw new ArgumentNullException(nameof(invoiceNumbers));
            }
            if (string.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentNullException(nameof(databaseName));
            }

            if (Settings == null)
            {
                throw new InvalidOperationException("Query builder has not been initialized with Settings");
            }

            var lineTable = GetDocumentLinesTableName(creditNoteMode);
            var query = "SELECT ";

            // DepartmentCode appears only when Configure found a non-null Department Code on
            // invoice lines.
            if (!string.IsNullOrEmpty(_lineDepartmentCodeFieldName))
            {
                query += $"l.[{_lineDepartmentCodeFieldName}] DepartmentCode, ";
            }

            // The configured project code column name is placed inside l.[...] as it is.
            if (Settings.InvoiceLineProjectCodeField.IsNotNullOrEmpty())
            {
                query += $"l.[{Settings.InvoiceLineProjectCodeField}] ProjectCode, ";
            }

            if (_tableBase.EqualText("Service"))
            {
                query += "l.[Service Item Line Description] ServiceItemLineDescription, ";
            }

            // Example for a non-service line: Type 2 gives the posting setup's Sales Account, Type
            // 0 gives NULL, and any other type gives the line's own No_. Service lines also map
            // Type 1 to the Sales Account, and the SalesAccount column below maps Type 3 to the
            // Service Cost account.
            var caseProductNumber = _tableBase.EqualText("Service")
                ? "CASE WHEN l.Type = 1 OR l.Type = 2 THEN gs.[Sales Account] ELSE (CASE WHEN l.Type = 0 THEN NULL ELSE l.[No_] END) END "
                : "CASE WHEN l.Type = 2 THEN gs.[Sales Account] ELSE (CASE WHEN l.Type = 0 THEN NULL ELSE l.[No_] END) END ";

            // The discount and VAT column names come from the Configure probes, which pick between
            // the '%' and '_' spellings.
            query +=
                $@"
                            l.[No_] ProductNumber, 
                            l.[Document No_] InvoiceNumber, 
                            l.[Line No_] LineNumber, 
                            l.[Amount Including VAT] Amount, 
                            l.[Amount] NetAmount, 
                            (l.[Amount Including VAT] - l.[Amount]) VatAmount,
                            l.[{LineDiscountPercentageFieldName}] DiscountPercentage,
                            l.[Description] Text,
                            l.[Unit of Measure] UnitCode,
                            l.[Quantity] Quantity,
                            l.[{LineVatPercentageFieldName}] VatPercentage, pg.[Invoice Rounding Account] RoundingAccount, ";

            if (_tableBase.EqualText("Service"))
            {
                query +=
                    $"CASE WHEN l.Type = 3 THEN sc.[Account No_] ELSE ({caseProductNumber}) END AS SalesAccount, sn.Note ";
            }
            else
            {
                query +=
                    $"{caseProductNumber} AS SalesAccount ";
            }

            // For service lines, Service Cost is joined by code and notes are joined by document
            // and line number, keeping only notes printed on external documents. gs must match
            // both posting groups. "WHERE 1=1" lets the next append begin with AND.
            query +=
                $"FROM [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}${_tableBase} {lineTable} Line{Settings.TableSuffix}] l {Environment.NewLine}                                    " +
                (_tableBase.EqualText("Service") ? $"LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Service Cost{Settings.TableSuffix}] sc ON sc.[Code] = l.[No_]{Environment.NewLine}                                        LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$DXCB Service Notes$e3edd66d-4932-4b68-90e5-ef857b8aa0f5] sn ON sn.[No_] = l.[Document No_] AND sn.[Line No_] = l.[Line No_] AND sn.[Print on External Documents] = 1 " : null) +
                $"{Environment.NewLine}                                   LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$General Posting Setup{Settings.TableSuffix}] gs ON gs.[Gen_ Bus_ Posting Group] = l.[Gen_ Bus_ Posting Group] AND gs.[Gen_ Prod_ Posting Group] = l.[Gen_ Prod_ Posting Group] " +
                $"{Environment.NewLine}                                   LEFT OUTER JOIN [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Customer Posting Group{Settings.TableSuffix}] pg ON pg.[Code] = l.[Gen_ Bus_ Posting Group] WHERE 1=1";

            // Quotes inside each number are doubled; example: ["A1", "O'B"] gives IN
            // ('A1','O''B'). An empty list gives IN (''), which together with the <> '' condition
            // returns no rows.
            query += $" AND l.[Document No_] <> '' AND l.[Document No_] IS NOT NULL AND l.[Document No_] IN ('{string.Join("','", invoiceNumbers.Select(number => number?.Replace("'", "''")))}')";

            query +=
                $" ORDER BY l.[Document No_], l.[Line No_]";
            return query;
        }

        /// <summary>
        /// Returns three alternative queries that yield the same aliases: KidSetup,
        /// KidCustomerLength and KidInvoiceLength. The first two read Sales &amp; Receivables Setup
        /// under different column names, and the third reads the "Ext_" table. Nothing runs here;
        /// the method only throws for a null databaseName.
        /// </summary>
        public IEnumerable<string> BuildKidConfigurationSqlQueries(string databaseName)
        {
            if (databaseName == null)
            {
                throw new ArgumentNullException(nameof(databaseName));
            }

            return new[]
            {
                $@"SELECT top 1
                            s.[KID Setup] KidSetup,
                            s.[Customer No_ length] KidCustomerLength,
                            s.[Document No_ length] KidInvoiceLength
                            FROM [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Sales & Receivables Setup{Settings.TableSuffix}] s",
                $@"SELECT top 1
                            s.[KID oppsett] KidSetup,
                            s.[Bilagsnr_lengde] KidInvoiceLength,
                            s.[Kundenr_ lengde] KidCustomerLength
                            FROM [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Sales & Receivables Setup{Settings.TableSuffix}] s",
                $@"SELECT top 1
                            s.[KID Setup] KidSetup,
                            s.[Customer No_ length] KidCustomerLength,
                            s.[Document No_ length] KidInvoiceLength
                            FROM [{databaseName}].[{Settings.ObjectOwner}].[{Settings.CompanyName}$Sales & Receivables Setup Ext_{Settings.TableSuffix}] s"
            };
        }
    }
}
