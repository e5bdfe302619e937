/*
 * Builds SQL Server query text that reads sales document headers and lines, customer ledger
 * transactions, payments and KID setup rows from company-prefixed tables named like
 * [db].[owner].[company$Table]. Configure probes the open connection to learn which credit memo
 * and customer ledger table names exist and stores them in private fields. The Build methods then
 * combine those fields with Settings to assemble SELECT text, and fill the {0}, {1}, {2}
 * placeholders last with database name, company name and object owner. Configure must therefore
 * run before any Build method. The methods only return text; none of them executes a query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Holds no per-query state beyond Settings and the table names chosen by Configure, so the
    /// Build methods can be called repeatedly after one Configure call.
    /// </summary>
    public class DynamicsNavEnglishSqlQueryBuilder : IDynamicsNavSqlQueryBuilder
    {
        /// <summary>
        /// Gets the Settings associated with the query builder.
        /// </summary>
        public DynamicsNavSqlSettings Settings { get; private set; }

        /// <summary>
        /// Settings has a private setter and is assigned only here, so after construction it is
        /// always non-null.
        /// </summary>
        public DynamicsNavEnglishSqlQueryBuilder(DynamicsNavSqlSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            this.Settings = settings;
        }

        /// <summary>
        /// Table-name parts filled by Configure and read by the Get* helpers. They stay null until
        /// Configure runs, and a null concatenated into a table name adds nothing.
        /// </summary>
        private string _tableBase;
        private string _creditNoteTableName;
        private string _invoiceTableName;
        private string _creditNoteLinesTableName;
        private string _customerLedgerTableName;

        /// <summary>
        /// The probes run on the caller's connection and transaction. Each probe treats a thrown
        /// exception as "table absent" and keeps the default name, so a failed probe never escapes
        /// this method.
        /// </summary>
        public void Configure(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            // An empty or null TablePrefix falls back to "Sales", giving table names such as
            // "company$Sales Invoice Header".
            _tableBase = !String.IsNullOrEmpty(this.Settings.TablePrefix) ? this.Settings.TablePrefix : "Sales";
            _invoiceTableName = "Invoice";
            _customerLedgerTableName = "Cust_ Ledger Entry";

            if(!String.IsNullOrEmpty(this.Settings.CreditNoteTableName))
            {
                // A configured name is used for both the header and the lines table, and no probe
                // can override it.
                _creditNoteLinesTableName = _creditNoteTableName = this.Settings.CreditNoteTableName;
            }
            else
            {
                _creditNoteLinesTableName = _creditNoteTableName = "Credit Memo";

                var ss = connection.CreateCommand();
                ss.Transaction = transaction;
                // This format passes the owner as {1} and the company as {2}, while the Build
                // methods use the opposite order. Both produce the same
                // [database].[owner].[company$...] layout. The database comes from
                // connection.Database, not from a method argument.
                ss.CommandText = string.Format("SELECT COUNT(*) FROM [{0}].[{1}].[{2}$" + _tableBase + " Cr_Memo Header]", connection.Database, Settings.ObjectOwner, Settings.CompanyName);
                try
                {
                    // COUNT(*) is never negative, so the test passes whenever the query runs at
                    // all. A missing table makes ExecuteScalar throw, and the empty catch keeps
                    // "Credit Memo". Existence of the table, not its row count, decides the name.
                    if (ss.ExecuteScalar().ToInt32() >= 0)
                    {
                        _creditNoteTableName = "Cr_Memo";
                    }
                }
                catch { }
            }

            // Without a configured CreditNoteTableName, a found Cr_Memo Line table decides the
            // lines table name on its own.
            var l = connection.CreateCommand();
            l.Transaction = transaction;
            l.CommandText = string.Format("SELECT COUNT(*) FROM [{0}].[{1}].[{2}$" + _tableBase + " Cr_Memo Line]", connection.Database, Settings.ObjectOwner, Settings.CompanyName);
            try
            {
                // Because of the short-circuit &&, the lines probe is only executed when no
                // CreditNoteTableName is configured. The header and lines names are decided
                // independently, so a header "Cr_Memo" can pair with lines "Credit Memo" when only
                // the header table answers.
                if (String.IsNullOrEmpty(this.Settings.CreditNoteTableName) && l.ExecuteScalar().ToInt32() >= 0)
                {
                    _creditNoteLinesTableName = "Cr_Memo";
                }
            }
            catch { }

            // Check for Customer Ledger Entry alternatives
            var c = connection.CreateCommand();
            c.Transaction = transaction;
            c.CommandText = string.Format("SELECT COUNT(*) FROM [{0}].[{1}].[{2}$Customer Ledger Entry]", connection.Database, Settings.ObjectOwner, Settings.CompanyName);
            try
            {
                // As with the credit memo probes, any successful count switches to "Customer
                // Ledger Entry", and an exception keeps "Cust_ Ledger Entry". Only the version "5"
                // query shapes read this field.
                if (c.ExecuteScalar().ToInt32() >= 0)
                {
                    _customerLedgerTableName = "Customer Ledger Entry";
                }
            }
            catch (System.Exception)
            {
            }
        }

        string GetTableBase()
        {
            return _tableBase;
        }

        /// <summary>
        /// Returns the middle part of the header table name. For example, with base "Sales" and
        /// "Cr_Memo" the header becomes "Sales Cr_Memo Header", and in invoice mode it becomes
        /// "Sales Invoice Header".
        /// </summary>
        string GetDocumentTableName(bool creditNoteMode)
        {
            if (creditNoteMode)
            {
                return _creditNoteTableName;
            }
            return _invoiceTableName;
        }

        /// <summary>
        /// The lines name can differ from the header name in credit note mode. Invoice mode always
        /// uses "Invoice" for both.
        /// </summary>
        string GetDocumentLinesTableName(bool creditNoteMode)
        {
            if (creditNoteMode)
            {
                return _creditNoteLinesTableName;
            }
            return _invoiceTableName;
        }

        /// <summary>
        /// A non-empty Settings.CountryCodeField wins over both the caller's default and "Bill-to
        /// Country Code". Invoices use the bill-to column on the header, while transactions pass
        /// the customer table column "Country_Region Code".
        /// </summary>
        string GetCountryField(string defaultField = null)
        {
            string countryField = defaultField ?? "Bill-to Country Code";
            if (!String.IsNullOrEmpty(Settings.CountryCodeField))
            {
                countryField = Settings.CountryCodeField;
            }
            return countryField;
        }

        string GetCashInvoiceField(bool creditNoteMode)
        {
            // A non-null, non-zero balancing account on the joined payment method marks a cash
            // invoice. In invoice mode with criteria "X" the result reads "CASE WHEN (NOT (...))
            // OR (X) THEN 1 ELSE 0 END AS CashInvoice". Credit notes ignore the extra criteria.
            string cashInvoiceField = "CASE WHEN (NOT (p.[Bal_ Account No_] IS NULL OR p.[Bal_ Account No_] = 0))";
            if (!creditNoteMode && !String.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                cashInvoiceField += " OR (" + Settings.CashInvoiceCriteria + ")";
            }
            cashInvoiceField += " THEN 1 ELSE 0 END AS CashInvoice";
            return cashInvoiceField;
        }

        /// <summary>
        /// Builds one SELECT over the document header table. It joins the customer, an aggregate of
        /// the line table (Amount, NetAmount, VatAmount per document), payment method and reminder
        /// terms. Optional pieces add a remaining-amount aggregate, PDF paths and filters. The
        /// result is ordered by the document number as text.
        /// </summary>
        public string BuildInvoiceSql(bool exportOpenOnly, Range range, string databaseName, bool creditNoteMode)
        {
            var documentTableName = GetDocumentTableName(creditNoteMode);
            var documentLinesTableName = GetDocumentLinesTableName(creditNoteMode);
            var countryField = GetCountryField();
            var tableBase = GetTableBase();

            var sql = @"SELECT ";

            // When MaximumRows is set, "TOP n" sits right after SELECT and before every optional
            // column, so it limits the number of headers returned.
            var top = Settings.MaximumRows;
            if (top.HasValue)
            {
                sql += "TOP " + top.Value;
            }

            // Each optional column ends with a comma because the fixed column list always follows,
            // so the comma never trails the final column.
            if (!String.IsNullOrEmpty(Settings.DebtorReferenceField))
            {
                sql += " " + Settings.DebtorReferenceField + " Reference,";
            }

            if (!String.IsNullOrEmpty(Settings.TextField))
            {
                sql += " " + Settings.TextField + " Text,";
            }

            if (exportOpenOnly)
            {
                // Columns come from the remainderdetails join added further down (Id and
                // Remainder). That join only exists when exportOpenOnly is true, which is why this
                // column is added under the same condition.
                sql += " remainderdetails.*,";
            }

            sql += @" cast(i.[No_] as varchar) InvoiceNumber,
details.*,
i.[Bill-to Customer No_] CustomerNumber,
i.[Your Reference] Reference,
i.[Bill-to Name] Name,
i.[Bill-to Address] Address1,
i.[Bill-to Address 2] Address2,
i.[Bill-to Post Code] ZipCode,
i.[Bill-to City] City,
i.[" + countryField + @"] CountryCode,
i.[Currency Code] CurrencyCode,
i.[Language Code] LanguageCode, 
c.[Phone No_] Phone,
c.[E-Mail] Email,
i.[Document Date] InvoiceDate,
i.[Due Date] DueDate,
i.[Salesperson Code] SalesPerson, 
p.[Code] PaymentMethodCode, 
rt.[Code] ReminderTermsCode, 
rt.[Max_ No_ of Reminders] ReminderTermsMaxNumberOfReminders, 
rt.[Description] ReminderTermsDescription, 
p.[Description] PaymentMethod, " +
GetCashInvoiceField(creditNoteMode);

            // The criteria text is inserted verbatim, so it must be a valid SQL boolean over the
            // aliases i, c, p, rt and details.
            if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                sql += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring";
            }

            if (!creditNoteMode)
            {
                sql += ", i.[Order No_] OrderNumber";
            }

            // With reminder terms, a customer whose terms allow zero reminders is flagged as not
            // monitored. Because rt is outer-joined, a customer without terms has NULL there, the
            // comparison is not true, and the flag is 0 unless the extra criteria match.
            if (Settings.UseReminderTerms)
            {
                sql += ", CASE WHEN rt.[Max_ No_ of Reminders] = 0 ";
                if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                {
                    sql += " OR (" + Settings.NoDebtorMonitoringCriteria + ") ";
                }
                sql += "THEN 1 ELSE 0 END NoDebtorMonitoring";
            }
            else if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                sql += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            // The column read depends on the mode. The pdf alias comes from the cross join added
            // after the other outer joins.
            if (Settings.GetPrintedDocuments)
            {
                if (creditNoteMode)
                {
                    sql += ", pdf.[Sales Credit Memo Path] PrintedDocumentsPath";
                }
                else
                {
                    sql += ", pdf.[Sales Invoice Path] PrintedDocumentsPath";
                }
            }

            // The placeholders stay unfilled until the final String.Format, which supplies {0}
            // database, {1} company and {2} owner. The same header text is reused as "di" inside
            // the line aggregate when StartDate is set.
            var headerSql = @"[{0}].[{2}].[{1}$" + tableBase + " " + documentTableName + " Header]";
            sql += " FROM " + headerSql + @" i
left outer join [{0}].[{2}].[{1}$Customer] c on cast(i.[Bill-to Customer No_] as varchar) = cast(c.[No_] as varchar)";

            if (exportOpenOnly)
            {
                // Version "5" sums Remaining Amount from the ledger table Configure chose. Other
                // versions sum Detailed Cust_ Ledg_ Entry amounts through their Cust_ Ledger Entry
                // rows. Both only count open entries and group by document, and the inner join
                // drops headers without open entries.
                if (Settings.Version == "5")
                {
                    sql += @"inner join (Select cast(b.[Document No_] as varchar) Id, Sum(b.[Remaining Amount]) Remainder from [{0}].[{2}].[{1}$" + _customerLedgerTableName + @"] b where b.[Open] = 1 group by b.[Document No_]) remainderdetails on remainderdetails.Id = cast(i.[No_] as varchar) ";
                }
                else
                {
                    sql += @"inner join (Select cast(b.[Document No_] as varchar) Id, Sum(a.Amount) Remainder from [{0}].[{2}].[{1}$Detailed Cust_ Ledg_ Entry] a inner join [{0}].[{2}].[{1}$Cust_ Ledger Entry] b on a.[Cust_ Ledger Entry No_] = b.[Entry No_] where b.[Open] = 1 group by b.[Document No_]) remainderdetails on remainderdetails.Id = cast(i.[No_] as varchar) ";
                }
            }

            // Line totals are grouped per document and inner-joined, so a header with no lines
            // produces no row. VatAmount is the gross amount minus the net amount, e.g. 125 and
            // 100 give 25.
            sql += @"inner join (Select cast(dl.[Document No_] as varchar) Id, Sum(dl.[Amount Including VAT]) Amount , Sum(dl.[Amount]) NetAmount, Sum(dl.[Amount Including VAT] - dl.[Amount]) VatAmount from [{0}].[{2}].[{1}$" + tableBase + " " + documentLinesTableName + @" Line] dl ";

            if (Settings.StartDate.HasValue)
            {
                // Restricting the aggregate to headers on or after StartDate limits the summing to
                // documents that the outer StartDate filter keeps anyway.
                sql += "inner join " + headerSql + " di ON cast(di.[No_] as varchar) = cast(dl.[Document No_] as varchar) AND di.[Document Date] >= '" + Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "' ";
            }

            sql += @"group by dl.[Document No_]) details on details.Id = cast(i.[No_] as varchar) ";

            // Blank or NULL codes are excluded in the join, so documents without a payment method
            // still appear, with p columns NULL and CashInvoice 0.
            sql += @"LEFT OUTER JOIN [{0}].[{2}].[{1}$Payment Method] p ON i.[Payment Method Code] = p.[Code] AND p.[Code] <> '' AND p.[Code] IS NOT NULL ";
            sql += @"LEFT OUTER JOIN [{0}].[{2}].[{1}$Reminder Terms] rt ON c.[Reminder Terms Code] = rt.[Code] AND rt.[Code] <> '' AND rt.[Code] IS NOT NULL ";
            if (Settings.GetPrintedDocuments)
            {
                // ON 1 = 1 pairs every PDF Invoice Setup row with every header. The result has one
                // row per header only when that table holds exactly one row, and headers vanish
                // from nothing because the join is outer.
                sql += @"LEFT OUTER JOIN [{0}].[{2}].[{1}$PDF Invoice Setup] pdf ON 1 = 1 ";
            }

            // Besides excluding early posting dates, this fixed condition gives every later filter
            // a WHERE to append " and (...)" to.
            sql += "where i.[Posting Date] > '1900/01/01' ";

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            // Mode-specific filters are added after the general SqlFilter, and each is wrapped in
            // parentheses so an OR inside it cannot widen the whole WHERE.
            if (creditNoteMode && !String.IsNullOrEmpty(Settings.CreditNoteSqlFilter))
            {
                sql += " and (" + Settings.CreditNoteSqlFilter + ") ";
            }

            if (!creditNoteMode && !String.IsNullOrEmpty(Settings.InvoiceSqlFilter))
            {
                sql += " and (" + Settings.InvoiceSqlFilter + ") ";
            }

            if (Settings.StartDate.HasValue)
            {
                sql += String.Format(" and i.[Document Date] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            // The range filter is built on the raw header number. A null result means no range
            // condition is added.
            var rangeCriteria = new AlphaNumericSqlRangeFilterBuilder("i.[No_]").Get(range);
            if (rangeCriteria != null)
            {
                sql += " and (" + rangeCriteria + ")";
            }

            // InvoiceNumber is the varchar cast, so sorting is textual: "10" comes before "9".
            sql += " Order By InvoiceNumber";

            return String.Format(sql, databaseName, Settings.CompanyName, Settings.ObjectOwner);
        }

        /// <summary>
        /// Version "5" is routed to the ledger-only query before the Settings check. Otherwise
        /// there is one row per detailed ledger entry joined to its ledger entry, the customer and
        /// General Ledger Setup.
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

            // Here the default points at the customer table's column, since the address fields
            // come from c rather than from a document header.
            var countryField = GetCountryField("Country_Region Code");

            var sql = "SELECT";

            var top = Settings.MaximumRows;
            if (top.HasValue)
            {
                sql += " TOP " + top.Value;
            }

            sql += @" detail.[Document No_] InvoiceNumber, 
                entry.[Document Type] VoucherTypeCode, 
                entry.[Customer No_] CustomerNumber, 
                entry.[Document Date] InvoiceDate, 
                entry.[Due Date] DueDate, 
                CASE WHEN entry.[Currency Code] IS NULL OR entry.[Currency Code] = '' THEN gls.[LCY Code] ELSE entry.[Currency Code] END CurrencyCode, 
                entry.[Description] Text, 
                detail.[Amount] Amount, 
                c.[Name] Name, 
                c.[Address] Address1, 
                c.[Address 2] Address2, 
                c.[Post Code] ZipCode, 
                c.[City] City, 
                c.[" + countryField + @"] CountryCode, 
                c.[Language Code] LanguageCode, 
                c.[Phone No_] Phone,
                c.[E-Mail] Email,
                c.[Salesperson Code] SalesPerson,
                entry.[Document Type] DocumentType";

            if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                sql += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring";
            }

            if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                sql += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            // These are comma joins with conditions in WHERE. General Ledger Setup has no join
            // condition, so every result row pairs with each of its rows. Its LCY Code supplies
            // the currency when the entry's currency is blank.
            sql += @" from [{0}].[{2}].[{1}$Detailed Cust_ Ledg_ Entry] detail, 
                     [{0}].[{2}].[{1}$General Ledger Setup] gls,
                     [{0}].[{2}].[{1}$Cust_ Ledger Entry] entry,
                     [{0}].[{2}].[{1}$Customer] c 
                where detail.[Cust_ Ledger Entry No_] = entry.[Entry No_] and cast(c.[No_] as nvarchar) = cast(entry.[Customer No_] as nvarchar)";

            // Open-only exports take every open entry regardless of document type. Otherwise the
            // type list below applies.
            if (exportOpenOnly)
            {
                sql += " and entry.[Open] = 1";
            }
            else
            {
                // The flags map to document type codes: payments 1, invoices 2, credit notes 3.
                // For example, GetPayments plus GetCreditNotes gives "IN (1,3)". With none set the
                // method throws, because an empty IN list would be invalid SQL.
                var documentTypeValues = new List<int>();
                if (Settings.GetPayments)
                {
                    documentTypeValues.Add(1);
                }

                if (Settings.GetInvoices)
                {
                    documentTypeValues.Add(2);
                }

                if (Settings.GetCreditNotes)
                {
                    documentTypeValues.Add(3);
                }


                if (!documentTypeValues.Any())
                {
                    throw new Exception("Either GetInvoices, GetCreditNotes or GetPayments must be used");
                }

                sql += " and (entry.[Document Type] IN (" + String.Join(",", documentTypeValues.Select(t => t.ToString()).ToArray()) + ")";

                // Treats both NULL and 0 as an unknown type. The parenthesis opened before IN and
                // closed after this keeps the OR from escaping the surrounding AND conditions.
                if(Settings.GetUnknownVouchers)
                {
                    sql += " OR ISNULL(entry.[Document Type], 0) = 0";
                }

                sql += ")";
            }

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            var rangeCriteria = new AlphaNumericSqlRangeFilterBuilder("detail.[Document No_]").Get(range);
            if (rangeCriteria != null)
            {
                sql += " and (" + rangeCriteria + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                // We need to filter transaction on the document date instead of posting date
                sql += String.Format(" and entry.[Document Date] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            // As in the other builders, the arguments fill {0} database, {1} company and {2} owner
            // across all the accumulated text.
            return String.Format(sql, databaseName, Settings.CompanyName, Settings.ObjectOwner);
        }

        /// <summary>
        /// Reads whole ledger entries from the table Configure chose, rather than detailed entries.
        /// VoucherNumber is the entry's own document number and InvoiceNumber the document it
        /// applies to. In the open-only case it also returns Remaining Amount.
        /// </summary>
        public string BuildTransactionsSqlVersion5(bool exportOpenOnly, Range range, string databaseName)
        {
            if (Settings == null)
            {
                throw new InvalidOperationException("Query builder has not been initialized with Settings");
            }

            var sql = "SELECT";

            var top = Settings.MaximumRows;
            if (top.HasValue)
            {
                sql += " TOP " + top.Value;
            }

            // Remainder leads the column list, so it sits right after any TOP clause.
            if (exportOpenOnly)
            {
                sql += " entry.[Remaining Amount] Remainder,";
            }

            // Unlike BuildTransactionsSql, the country column here is fixed to "Country Code" and
            // does not follow Settings.CountryCodeField.
            sql += @" entry.[Document No_] VoucherNumber, 
                entry.[Applies-to Doc_ No_] InvoiceNumber, 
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
                c.[E-Mail] Email,
                c.[Salesperson Code] SalesPerson,
                entry.[Document Type] DocumentType";

            if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                sql += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring";
            }

            if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                sql += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            // The ledger table name comes from Configure. If Configure has not run, the field is
            // null and the name reduces to "company$".
            sql += @" from [{0}].[{2}].[{1}$General Ledger Setup] gls,
                     [{0}].[{2}].[{1}$" + _customerLedgerTableName + @"] entry,
                     [{0}].[{2}].[{1}$Customer] c 
                where cast(c.[No_] as nvarchar) = cast(entry.[Customer No_] as nvarchar)";

            if (exportOpenOnly)
            {
                sql += " and entry.[Open] = 1";
            }
            else
            {
                var documentTypeValues = new List<int>();
                if (Settings.GetPayments)
                {
                    documentTypeValues.Add(1);
                }

                if (Settings.GetInvoices)
                {
                    documentTypeValues.Add(2);
                }

                if (Settings.GetCreditNotes)
                {
                    documentTypeValues.Add(3);
                }


                if (!documentTypeValues.Any())
                {
                    throw new Exception("Either GetInvoices, GetCreditNotes or GetPayments must be used");
                }

                sql += " and (entry.[Document Type] IN (" + String.Join(",", documentTypeValues.Select(t => t.ToString()).ToArray()) + ")";

                if (Settings.GetUnknownVouchers)
                {
                    sql += " OR ISNULL(entry.[Document Type], 0) = 0";
                }

                sql += ")";
            }

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            var rangeCriteria = new AlphaNumericSqlRangeFilterBuilder("entry.[Document No_]").Get(range);
            if (rangeCriteria != null)
            {
                sql += " and (" + rangeCriteria + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                sql += String.Format(" and entry.[Document Date] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            return String.Format(sql, databaseName, Settings.CompanyName, Settings.ObjectOwner);
        }

        /// <summary>
        /// Only version "5" has a payments query; any other Version value throws.
        /// </summary>
        public string BuildPaymentsSql(Range range, string databaseName)
        {
            if (Settings.Version == "5")
            {
                return BuildPaymentsSqlVersion5(range, databaseName);
            }
            else
            {
                throw new NotImplementedException("Payments from other versions than version 5 is not yet implemented");
            }
        }

        /// <summary>
        /// Reads ledger entries of type 0 or 1 (the unknown and payment codes used in the
        /// transaction filters) with their customer. Amount is negated, so a ledger amount of -500
        /// is returned as 500. The currency falls back to LCY Code through the 1=1 outer join to
        /// General Ledger Setup.
        /// </summary>
        public string BuildPaymentsSqlVersion5(Range range, string databaseName)
        {
            if (String.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentNullException("databaseName");
            }
            if (Settings == null)
            {
                throw new InvalidOperationException("Query builder has not been initialized with Settings");
            }

            var sql = "select";

            var top = Settings.MaximumRows;
            if (top.HasValue)
            {
                sql += " top " + top.Value;
            }
            
            sql += @" entry.[Document No_] PaymentNumber, 
                entry.[Customer No_] CustomerNumber, 
                entry.[Document Date] PaymentDate, 
                entry.[Applies-to Doc_ No_] InvoiceNumber, 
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
                c.[E-Mail] Email,
                c.[Salesperson Code] SalesPerson,
                entry.[Document Type] DocumentType 
                from [{0}].[{2}].[{1}$" + _customerLedgerTableName + @"] entry
                inner join [{0}].[{2}].[{1}$Customer] c on cast(c.[No_] as nvarchar) = cast(entry.[Customer No_] as nvarchar)
                left outer join [{0}].[{2}].[{1}$Sales Invoice Header] i on cast(entry.[Applies-to Doc_ No_] as nvarchar) = cast(i.[No_] as nvarchar) and cast(entry.[Customer No_] as nvarchar) = cast(i.[Bill-to Customer No_] as nvarchar)
                left outer join [{0}].[{2}].[{1}$Payment Method] p ON i.[Payment Method Code] = p.[Code] AND p.[Code] <> '' AND p.[Code] IS NOT NULL
                left outer join [{0}].[{2}].[{1}$General Ledger Setup] gls on 1=1 where entry.[Document Type] IN (0,1)";

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            var rangeCriteria = new AlphaNumericSqlRangeFilterBuilder("entry.[Document No_]").Get(range);
            if (rangeCriteria != null)
            {
                sql += " and (" + rangeCriteria + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                sql += String.Format(" and entry.[Document Date] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            return String.Format(sql, databaseName, Settings.CompanyName, Settings.ObjectOwner);
        }

        /// <summary>
        /// Returns lines for the given documents only. Settings and database name are checked
        /// before any text is built, and an empty databaseName is rejected as well as null.
        /// </summary>
        public string BuildInvoiceLineSql(string databaseName, Invoice[] invoices, bool creditNoteMode)
        {
            if (invoices == null)
            {
                throw new ArgumentNullException("invoices");
            }
            if (Settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (String.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentNullException("databaseName");
            }
            if (Settings == null)
            {
                throw new InvalidOperationException("Query builder has not been initialized with Settings");
            }

            var tableBase = GetTableBase();
            // In credit note mode the lines table can differ from the header name chosen by
            // Configure, e.g. "Sales Credit Memo Line" even when headers use "Cr_Memo".
            var documentLinesTableName = GetDocumentLinesTableName(creditNoteMode);

            // Only the first part goes through the placeholder format. The IN list is built
            // separately by doubling single quotes in each number and joining with "','", so "A'1"
            // and "B2" give IN ('A''1','B2'). A null number becomes '', and an empty array gives
            // IN (''), which the <> '' test excludes, so no lines match.
            return String.Format(@"SELECT 
                            l.[Document No_] InvoiceNumber, 
                            l.[Line No_] LineNumber, 
                            l.[Amount Including VAT] Amount, 
                            l.[Amount] NetAmount, 
                            (l.[Amount Including VAT] - l.[Amount]) VatAmount,
                            l.[Description] Text,
                            l.[Unit of Measure] UnitCode,
                            l.[Quantity] Quantity,
                            l.[VAT %] VatPercentage
                            FROM [{0}].[{2}].[{1}$" + tableBase + " " + documentLinesTableName + @" Line] l WHERE 1=1", databaseName, Settings.CompanyName, Settings.ObjectOwner)
                + String.Format(" AND l.[Document No_] <> '' AND l.[Document No_] IS NOT NULL AND l.[Document No_] IN ('{0}')",
                    String.Join("','", invoices.Select(i => (i.NumberFormatted ?? String.Empty).Replace("'", "''")).ToArray()))
                + " ORDER BY l.[Document No_], l.[Line No_]";
        }

        /// <summary>
        /// Returns three alternative queries in fixed order. Each reads the same aliases KidSetup,
        /// KidCustomerLength and KidInvoiceLength, from differently named columns or from an
        /// extension table, so any of them yields the same result shape. Only null is rejected for
        /// databaseName.
        /// </summary>
        public IEnumerable<string> BuildKidConfigurationSqlQueries(string databaseName)
        {
            if (databaseName == null)
            {
                throw new ArgumentNullException("databaseName");
            }

            // Each template uses {0} database, {1} company and {2} owner, filled per query by the
            // Select below. ToArray runs the formatting immediately rather than on enumeration.
            return new string[] {
@"SELECT top 1
                            s.[KID Setup] KidSetup,
                            s.[Customer No_ length] KidCustomerLength,
                            s.[Document No_ length] KidInvoiceLength
                            FROM [{0}].[{2}].[{1}$Sales & Receivables Setup] s",
@"SELECT top 1
                            s.[KID oppsett] KidSetup,
                            s.[Bilagsnr_lengde] KidInvoiceLength,
                            s.[Kundenr_ lengde] KidCustomerLength
                            FROM [{0}].[{2}].[{1}$Sales & Receivables Setup] s",
@"SELECT top 1
                            s.[KID Setup] KidSetup,
                            s.[Customer No_ length] KidCustomerLength,
                            s.[Document No_ length] KidInvoiceLength
                            FROM [{0}].[{2}].[{1}$Sales & Receivables Setup Ext_] s"
                    }.Select(sql => String.Format(sql, databaseName, Settings.CompanyName, Settings.ObjectOwner)).ToArray();
        }
    }
}
