/*
 * Builds the SQL text that reads sales invoices, credit notes and customer ledger entries from a
 * Norwegian-localized Dynamics NAV database, and reorders debtor names on invoices. Configure
 * probes the sales header tables for filled vehicle registration numbers and stores a flag; unless
 * it runs first, the flag stays false and BuildInvoiceSql leaves out the vehicle text column. Each
 * query is built by concatenating text with {0}, {1} and {2} placeholders, which String.Format
 * fills with database, company and object owner. The settings filter, start date, range filter and
 * ordering are appended after formatting. Invoice totals come from a grouped join over the line
 * table, so no separate line query is produced.
 */
using System;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using System.Data;
using System.Collections.Generic;
using System.Globalization;

namespace Galsarix.Ics.Client.Sql
{
    public class Incadea2NorwegianExtender : DynamicsNavSqlImplementation.IResolveTheQueryBuilder, IDynamicsNavSqlQueryBuilder, IGetInvoiceExtender
    {
        public Incadea2NorwegianExtender(DynamicsNavSqlSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }
        public DynamicsNavSqlSettings Settings { get; }

        /// <summary>
        /// Returns the same instance, so the flag set by Configure on it is the one BuildInvoiceSql
        /// reads.
        /// </summary>
        public IDynamicsNavSqlQueryBuilder ResolveBuilder()
        {
            return this;
        }

        /// <summary>
        /// Set only by ConfigureCarVersion; stays false until Configure runs.
        /// </summary>
        bool _isCarVersion;

        public void Configure(IDbConnection connection, IDbTransaction transaction)
        {
            ConfigureCarVersion(connection, transaction);
        }

        /// <summary>
        /// Runs the invoice probe, then the credit note probe. Any returned row with a registration
        /// number sets the flag, and a query that returns nothing leaves it unchanged. Any
        /// exception, for example when the column does not exist, clears the flag and skips the
        /// remaining probe, even if the first probe had set it.
        /// </summary>
        void ConfigureCarVersion(IDbConnection connection, IDbTransaction transaction)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            foreach (var sql in GetCarFieldQueries(Settings, connection.Database))
            {
                var cmd = connection.CreateCommand();
                cmd.Transaction = transaction;
                cmd.CommandText = sql;

                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var carRegNo = reader.ReadString("CarRegNo");
                            // The probe's WHERE clause already excludes null and empty numbers, so
                            // a returned row normally sets the flag.
                            if (carRegNo != null)
                            {
                                _isCarVersion = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    _isCarVersion = false;
                    return;
                }
            }
        }


        public static IEnumerable<string> GetCarFieldQueries(DynamicsNavSqlSettings settings, string databaseName)
        {
            return new[]
            {
                GetCarFieldsQuery(settings, databaseName, "faktura"),
                GetCarFieldsQuery(settings, databaseName, "kreditnota")
            };
        }

        static string GetCarFieldsQuery(DynamicsNavSqlSettings settings, string databaseName, string tableName)
        {
            // The table name is spliced into the header table name: with owner "dbo", company
            // "CompanyA" and "faktura", the path is [db].[dbo].[CompanyA$Salgsfakturahode].
            return string.Format(@"SELECT top 1 [Kjøretøy Reg_nr_] CarRegNo, [Kjøretøy modell] FROM [{0}].[{1}].[{2}$Salgs{3}hode] WHERE ISNULL([Kjøretøy Reg_nr_],'') <> ''",
                    databaseName, settings.ObjectOwner, settings.CompanyName, tableName);
        }

        public string BuildInvoiceSql(bool exportOpenOnly, Range range, string databaseName, bool getCreditNotes)
        {
            return BuildInvoiceSql(Settings, exportOpenOnly, range, databaseName, getCreditNotes, _isCarVersion);
        }

        /// <summary>
        /// Static form takes the vehicle flag as an argument instead of reading the instance field.
        /// </summary>
        public static string BuildInvoiceSql(DynamicsNavSqlSettings settings, bool exportOpenOnly, Range range, string databaseName, bool getCreditNotes, bool isCarVersion)
        {
            var tableName = getCreditNotes ? "kreditnota" : "faktura";
            var sql = @"SELECT ";
            if (settings.MaximumRows.HasValue)
            {
                // With MaximumRows 500 the query starts "SELECT  top 500 ", which caps the number
                // of header rows returned.
                sql += @" top " + settings.MaximumRows.Value.ToString() + @" ";
            }

            // remainderdetails.* exists only when the open-items join below is added.
            if (exportOpenOnly)
            {
                sql += "remainderdetails.*, ";
            }

            sql += @"
cast(i.[Nr_] as varchar) InvoiceNumber,
details.*,
i.[Faktura til kundenr_] CustomerNumber,
i.[Deres referanse] Reference,
i.[Faktura til navn] Name,
i.[Faktura til adresse] Address1,
i.[Faktura til adresse 2] Address2,
i.[Faktura til postnr_] ZipCode,
i.[Faktura til sted] City,
i.[Faktura til landkode] CountryCode,
i.[Valutakode] CurrencyCode,
c.[Telefonnr_ Arbeid] Phone,
c.[Telefon privat] PrivatePhone, 
c.[Mobiltelefon] CellPhone,
c.[E-post] Email,  
i.[Bilagsdato] InvoiceDate,
i.[Forfallsdato] DueDate, ";

            if (isCarVersion)
            {
                // Adds a Text column joining registration number and model with a space, only for
                // databases where the probe found vehicle data.
                sql += @"i.[Kjøretøy Reg_nr_] + ' ' + i.[Kjøretøy modell] Text, ";
            }

            sql += @"
i.[Selgerkode] SalesPerson,
c.[Organisasjonsnr_] OrganisationNumber
from [{0}].[{2}].[{1}$Salgs" + tableName + @"hode] i 
left outer join [{0}].[{2}].[{1}$Kunde] c on i.[Faktura til kundenr_] = c.[Nr_] ";

            // Groups the line table by document number into per-document sums. Lines totalling 125
            // including VAT and 100 net give Amount 125, NetAmount 100 and VatAmount 25. Being an
            // inner join, it drops headers that have no lines.
            sql += @"inner join (Select cast([Bilagsnr_] as varchar) Id, Sum([Beløp inkl_ mva_]) Amount , Sum([Beløp]) NetAmount, Sum([Beløp inkl_ mva_] - [Beløp]) VatAmount from [{0}].[{2}].[{1}$Salgs" + tableName + @"linje] group by [Bilagsnr_]) details on details.Id = cast(i.[Nr_] as varchar) ";

            // As an inner join, this leaves out invoices with no open customer entry.
            if (exportOpenOnly)
            {
                sql += "inner join (Select cast(b.[Bilagsnr_] as varchar) Id, Sum(b.[Restbeløp]) Remainder from [{0}].[{2}].[{1}$Kunde post] b where b.[Åpen] = 1 group by b.[Bilagsnr_]) remainderdetails on remainderdetails.Id = cast(i.[Nr_] as varchar) ";
            }

            // Makes sure the query has a WHERE clause, so every later filter can start with "and".
            sql += @"WHERE i.[Bokføringsdato] > '1900/01/01' ";

            // Start at from the complete structure
            sql = String.Format(sql, databaseName, settings.CompanyName, settings.ObjectOwner);

            //Filter sql
            if (!string.IsNullOrEmpty(settings.SqlFilter))
            {
                // Appended after String.Format, so braces inside the filter are not read as format
                // items. The parentheses keep an OR in the filter from escaping the earlier
                // conditions.
                sql = sql + " and (" + settings.SqlFilter + ") ";
            }

            // simple start day
            if (settings.StartDate != null)
            {
                // Invariant culture keeps the slash separators whatever the thread culture is.
                sql += string.Format(" and i.[Bilagsdato] >= '{0}'", settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            // Range
            var rangeFilter = new AlphaNumericSqlRangeFilterBuilder("i.[Nr_]").Get(range);
            // A null result means the range adds no restriction.
            if (rangeFilter != null)
            {
                sql = sql + " and (" + rangeFilter + ")";
            }

            // Ordering
            sql = sql + " Order By InvoiceNumber";

            return sql;
        }

        public string BuildInvoiceLineSql(string databaseName, IEnumerable<string> invoiceNumbers, bool getCreditNotes)
        {
            return null; // Invoice lines are included in the invoice sql
        }

        public string BuildTransactionsSql(bool exportOpenOnly, Range range, string databaseName)
        {
                // Reads customer ledger entries joined to their customer; the placeholders follow
                // the same database, owner and company order as the invoice query.
                var sql = @"SELECT ";
                if (Settings.MaximumRows.HasValue)
                {
                    sql = sql + @" TOP " + Settings.MaximumRows.Value.ToString() + @" ";
                }

                if (exportOpenOnly)
                {
                    sql += @"b.[Restbeløp] Remainder, ";
                }

                // For document types 0 and 1, InvoiceNumber is the applied-to document number; for
                // other types it is the entry's own document number. Only type 3 fills
                // CreditInvoiceNumber, from the applied-to number.
                sql +=
                    @"
b.[Bilagstype] DocumentType, 
b.[Beløp] Amount, 
b.[Bilagsnr_] VoucherNumber,
b.[Kundenr_] CustomerNumber,
c.[Navn] Name,
c.[Fornavn] FirstName, 
c.[Etternavn] LastName, 
c.[Adresse] Address1,
c.[Adresse 2] Address2,
c.[Postnr_] ZipCode,
c.[Sted] City,
c.[Landkode] CountryCode,
b.[Valutakode] CurrencyCode,
c.[Telefonnr_ Arbeid] Phone,
c.[Telefon privat] PrivatePhone, 
c.[Mobiltelefon] CellPhone, 
c.[E-post] Email, 
b.[Bilagsdato] InvoiceDate,
b.[Forfallsdato] DueDate,
c.[Organisasjonsnr_] OrganisationNumber,
(CASE WHEN b.[Bilagstype] IN (0,1) THEN b.[Utligningsbilagsnr_] ELSE b.[Bilagsnr_] END) InvoiceNumber,
(CASE WHEN b.[Bilagstype] = 3 THEN b.[Utligningsbilagsnr_] ELSE NULL END) AS CreditInvoiceNumber
from [{0}].[{2}].[{1}$Kunde post] b 
left outer join [{0}].[{2}].[{1}$Kunde] c on b.[Kundenr_] = c.[Nr_] ";

                sql += @"WHERE b.[Bokføringsdato] > '1900/01/01' ";


                // Export open only 
                if (exportOpenOnly)
                {
                    // The open-only path ignores the document type settings and returns every open
                    // entry.
                    sql += " AND b.[Åpen] = 1";
                }
                else
                {
                    // Maps settings to document type codes: payments 1, invoices 2, credit notes
                    // 3. With payments and credit notes enabled, the clause becomes "IN (1,3)".
                    var types = new List<int>();
                    if (Settings.GetPayments) types.Add(1);
                    if (Settings.GetInvoices) types.Add(2);
                    if (Settings.GetCreditNotes) types.Add(3);

                    if (!types.Any())
                    {
                        // Thrown only on the path that is not open-only, when no type is selected,
                        // because an empty IN list would be invalid SQL.
                        throw new Exception("Either GetInvoices, GetCreditNotes or GetPayments must be used");
                    }

                    sql += " and (b.[Bilagstype] IN (" + string.Join(",", types.Select(t => t.ToString()).ToArray()) + ")";
                    if (Settings.GetUnknownVouchers)
                    {
                        // Adds entries whose type is null or 0, inside the same parentheses as the
                        // IN list.
                        sql += " OR ISNULL(b.[Bilagstype], 0) = 0";
                    }
                    sql += ")";
                }

                // Formatting happens after the type clause is added; that clause contains only
                // digits and commas, so it adds no format items.
                sql = string.Format(sql, databaseName, Settings.CompanyName, Settings.ObjectOwner);

                // Filter sql
                if (!string.IsNullOrEmpty(Settings.SqlFilter))
                {
                    sql = sql + " and (" + Settings.SqlFilter + ") ";
                }

                // simple start day
                if (Settings.StartDate != null)
                {
                    sql += string.Format(" and b.[Bilagsdato] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
                }

                // Range
                var rangeFilter = new AlphaNumericSqlRangeFilterBuilder("b.[Bilagsnr_]").Get(range);
                if (rangeFilter != null)
                {
                    sql = sql + " and (" + rangeFilter + ")";
                }

                // Ordering
                sql = sql + " Order By b.[Bilagsnr_]";

                return sql;
            }

        public string BuildPaymentsSql(Range range, string databaseName)
        {
            // This builder has no separate payment query; payments come through
            // BuildTransactionsSql when GetPayments is set.
            throw new NotSupportedException();
        }

        public IEnumerable<string> BuildKidConfigurationSqlQueries(string databaseName)
        {
            // Returns a single query that reads the KID setup and its customer-number and
            // document-number lengths from the first sales setup row.
            return new[] { String.Format(
@"SELECT top 1
                            s.[KID oppsett] KidSetup,
                            s.[Kundenr_ lengde] KidCustomerLength,
                            s.[Bilagsnr_lengde] KidInvoiceLength
                            FROM [{0}].[{2}].[{1}$Salgsoppsett] s", databaseName, Settings.CompanyName, Settings.ObjectOwner)
            };
        }

        /// <summary>
        /// When both names are present and the trimmed debtor name starts with "last first",
        /// ignoring case, the name is rewritten as "first last". With FirstName "A" and LastName
        /// "B", "B A" becomes "A B". The test reads the debtor argument but writes to
        /// invoice.Debtor, and the same invoice is returned.
        /// </summary>
        public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
        {
            var firstName = reader.ReadString("FirstName");
            var lastName = reader.ReadString("LastName");
            if (!firstName.IsNullOrEmpty() && 
                !lastName.IsNullOrEmpty() && 
                debtor.Name.Trim().StartsWith((lastName + " " + firstName).Trim(), StringComparison.InvariantCultureIgnoreCase))
            {
                invoice.Debtor.Name = firstName + " " + lastName;
            }
            return invoice;
        }
    }
}
