namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    using Galsarix.Ics.Contracts;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    /// <summary>
    /// Microsoft Dynamics NAV native database implementation.
    /// Designed for directly querying the SQL database, NOT the finance-web generated tables.
    /// </summary>
    public class DynamicsNavNativeImplementation : SqlImplementationBase<DynamicsNavNativeSettings>
    {
        /// <summary>
        /// Read by GetInvoice and both query builders while base.FetchInvoices runs, so it must be
        /// set before each base call. Being per-thread, fetches on different threads keep their own
        /// value.
        /// </summary>
        [ThreadStatic]
        private static bool creditNoteMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicsNavNativeImplementation"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <exception cref="ArgumentNullException"><paramref name="settings"/> is <c>null</c>;</exception>
        public DynamicsNavNativeImplementation(DynamicsNavNativeSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// Fetches all invoices within the given range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="exportOpenOnly">Only export invoices that are currently open.</param>
        /// <returns>The invoices.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="range"/> is <c>null</c>.</exception>
        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            List<IVoucher> results = new List<IVoucher>();
            if (this.Settings.GetInvoices)
            {
                // Invoices and credit notes come from separate header tables, so the base fetch
                // runs once per mode.
                creditNoteMode = false;
                results.AddRange(base.FetchInvoices(range, exportOpenOnly));
            }

            if (this.Settings.GetCreditNotes)
            {
                creditNoteMode = true;
                results.AddRange(base.FetchInvoices(range, exportOpenOnly));
            }

            // Merges both lists into a single sequence ordered by number, so credit notes
            // interleave with invoices.
            return results.OrderBy(i => i.Number);
        }
        
        /// <summary>Creates a connection to the database.</summary>
        /// <returns>The connection to the database.</returns>
        protected override IDbConnection CreateConnection()
        {
            return new System.Data.Odbc.OdbcConnection(this.Settings.ConnectionString);
        }

        /// <summary>
        /// Reads an invoice from the DataReader, using the provided constructor function
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="debtor">The debtor.</param>
        /// <param name="range">The range.</param>
        /// <returns>The invoice</returns>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice result = base.GetInvoice(reader, debtor, range);
            // The number and date filters are repeated here because the open-only queries leave
            // them out of the SQL. A missing range bound or start date means no limit on that
            // side.
            if (result.Number < (range.From ?? long.MinValue) || result.Number > (range.To ?? long.MaxValue) ||
                result.Date < (this.Settings.StartDate ?? DateTime.MinValue))
            {
                // A null result stands for a row that falls outside the range or before the start
                // date.
                return null;
            }

            // Credit memo headers hold positive amounts. They are negated here, so a credit of 100
            // with 20 VAT becomes -100, -80 net and -20 VAT.
            if (creditNoteMode)
            {
                result.Amount = -result.Amount;
                result.NetAmount = -result.NetAmount;
                result.VatAmount = -result.VatAmount;
                result.VoucherType = VoucherType.CreditNotification;
            }

            // Reads the KID columns from the same row, which exist only when the query was built
            // without DontGenerateKid.
            result.Kid = this.GetKid(reader);
            return result;
        }

        /// <summary>
        /// Gets the KID (this is a bonus bonus feature, not part of the scheme)
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <returns>The KID string.</returns>
        public virtual string GetKid(IDataReader dataReader)
        {
            // This must agree with the query builders: the KID length columns are selected only
            // when this setting is off.
            if (this.Settings.DontGenerateKid)
            {
                return null;
            }

            // The lengths come from the joined "Sales & Receivables Setup" row.
            int customerLength = ReadInt(dataReader, "KidCustomerLength");
            int invoiceNumberLength = ReadInt(dataReader, "KidInvoiceNumberLength");
            string customerNumber = ReadString(dataReader, "CustomerNumber");
            string invoiceNumber = ReadString(dataReader, "InvoiceNumber");
            return Kid.GenerateStandardKid(customerNumber, customerLength, invoiceNumber, invoiceNumberLength);
        }

        /// <summary>Starts a new transaction.</summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The transaction.</returns>
        protected override IDbTransaction BeginTransaction(IDbConnection connection)
        {
            // With transactions disabled, commands run with a null transaction, and
            // CommitTransaction below skips the commit to match.
            return this.Settings.DisableTransactions ? null : base.BeginTransaction(connection);
        }

        /// <summary>Performs a commit of the provided transaction.</summary>
        /// <param name="transaction">The transaction to commit.</param>
        protected override void CommitTransaction(IDbTransaction transaction)
        {
            if (!this.Settings.DisableTransactions)
            {
                base.CommitTransaction(transaction);
            }
        }

        /// <summary>Creates a select command for retrieving invoices. Override this method if SQL specifics (row format) are different.</summary>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction, or null.</param>
        /// <param name="exportOpenOnly">Only export invoices that are currently open.</param>
        /// <param name="range">The range to query for.</param>
        /// <exception cref="ArgumentNullException"><paramref name="range"/> is <c>null</c>.</exception>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            IDbCommand result = connection.CreateCommand();
            result.Transaction = transaction;
            // Table and column names differ between the English and Norwegian database layouts, so
            // each needs its own query.
            result.CommandText = this.Settings.Norwegian ? GetNorwegianQuery(range, exportOpenOnly) : GetEnglishQuery(range, exportOpenOnly);
            return result;
        }

        /// <summary>
        /// Gets the english query.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="exportOpenOnly">if set to <c>true</c> [export open only].</param>
        /// <returns>An SQL query string.</returns>
        private string GetEnglishQuery(Range range, bool exportOpenOnly)
        {
            string result = @"select            
i.""No_"" InvoiceNumber,
";
            if (exportOpenOnly)
            {
                // The remaining amount comes from the customer ledger entry, so it is available
                // only when that table is joined in open-only mode.
                result += @"l.""Remaining Amount"" Remainder, ";                
            }

            result += @"i.""Amount Including VAT"" Amount,
i.""Amount"" NetAmount,
i.""Amount Including VAT"" - i.Amount VatAmount,
i.""Bill-to Customer No_"" CustomerNumber,
i.""Your Reference"" Reference,
i.""Bill-to Name"" Name,
i.""Bill-to Address"" Address1,
i.""Bill-to Address 2"" Address2,
i.""Bill-to Post Code"" ZipCode,
i.""Bill-to City"" City,";

            // Version 4 databases have no "Bill-to Country/Region Code" column, so the sell-to
            // country is used instead.
            if (this.Settings.NavVersion == 4)
            {
                result += @"
i.""Sell-to Country Code"" CountryCode,";
            }
            else
            {
                result += @"
i.""Bill-to Country/Region Code"" CountryCode,";
            }
            
            result += @"
i.""Currency Code"" CurrencyCode,
c.""Phone No_"" Phone,
c.""E-mail"" Email,
i.""Document Date"" InvoiceDate,
i.""Due Date"" DueDate,
i.""Salesperson Code"" SalesPerson";

            // These column aliases are the names GetKid reads.
            if (!this.Settings.DontGenerateKid)
            {
                result += @", s.""Customer No_ length"" KidCustomerLength,
                             s.""Document No_ length"" KidInvoiceNumberLength";
            }

            // The setup table is joined with no condition, so each of its rows multiplies the
            // result rows.
            result += " from \"Sales " + (creditNoteMode ? "Cr_Memo" : "Invoice") + @" Header"" i, ""Customer"" c, ""Sales & Receivables Setup"" s
";
            if (exportOpenOnly)
            {
                result += @", ""Cust_ Ledger Entry"" l ";
            }

            // Each header row is matched to the customer it is billed to, which supplies phone and
            // e-mail.
            result += @"where c.""No_"" = i.""Bill-to Customer No_""";
            if (exportOpenOnly)
            {
                // Only open ledger entries for the same document number are kept, which limits the
                // export to unpaid vouchers.
                result += @" and l.""Document No_"" = i.""No_"" and l.""Open"" = 1";
            }

            if (!string.IsNullOrEmpty(this.Settings.SqlFilter))
            {
                // The filter is wrapped in parentheses so that an OR inside it cannot undo the
                // preceding AND conditions.
                result += " and (" + this.Settings.SqlFilter + ")";
            }
           
            // In open-only mode the number and date limits are not added to the SQL; GetInvoice
            // applies them after reading instead.
            if (!exportOpenOnly) // Remainder gets very wonky otherwise.
            {
                if (range.From.HasValue)
                {
                    result += string.Format(" and (LEN(i.\"No_\") > {1} or (LEN(i.\"No_\") = {1} and i.\"No_\" >= '{0}'))", range.From.Value, range.From.Value.ToString().Length);
                }

                if (range.To.HasValue)
                {
                    result += string.Format(" and (LEN(i.\"No_\") < {1} or (LEN(i.\"No_\") = {1} and i.\"No_\" <= '{0}'))", range.To.Value, range.To.Value.ToString().Length);
                }

                if (this.Settings.StartDate.HasValue)
                {
                    // The invariant yyyy-MM-dd format keeps the date literal the same whatever the
                    // thread culture is.
                    result += string.Format(" AND i.\"Document Date\" >= '{0}'", this.Settings.StartDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the Norwegian query.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns>An SQL query string.</returns>
        /// <param name="exportOpenOnly">if set to <c>true</c> [export open only].</param>
        /// <exception cref="System.NotSupportedException">
        /// Auto-determining KID configuration is not yet supported for Norwegian query. Use DontGenerateKid to avoid this exception.
        /// </exception>
        private string GetNorwegianQuery(Range range, bool exportOpenOnly)
        {
            // The Norwegian query never selects the KID length columns, so generating a KID would
            // fail when GetKid reads them.
            if (!this.Settings.DontGenerateKid)
            {
                throw new NotSupportedException("Auto-determining KID configuration is not yet supported for Norwegian query. Use DontGenerateKid to avoid this exception.");
            }

            string result = @"select            
i.""Nr_"" InvoiceNumber, ";
            if (exportOpenOnly)
            {
                result += @"l.""Restbeløp"" Remainder, ";
            }

            result += @"i.""Beløp inkl_ mva_"" Amount,
i.""Beløp"" NetAmount,
i.""Beløp inkl_ mva_"" - i.Beløp VatAmount,
i.""Faktura til-kundenr_"" CustomerNumber,
i.""Deres referanse"" Reference,
i.""Faktura til-navn"" Name,
i.""Faktura til-adresse"" Address1,
i.""Faktura til-adresse 2"" Address2,
i.""Faktura til-postnr_"" ZipCode,
i.""Faktura til-sted"" City,
i.""Faktura til-landskode"" CountryCode,
i.""Valutakode"" CurrencyCode,
c.""Telefonnr_"" Phone,
i.""Bilagsdato"" InvoiceDate,
i.""Forfallsdato"" DueDate,
i.""Selgerkode"" SalesPerson
from """ + (creditNoteMode ? "Salgskreditnotahode" : "Salgsfakturahode") + @""" i, ""Kunde"" c";

            if (exportOpenOnly)
            {
                result += @", ""Kundepost"" l ";
            }
            
            // Unlike the English query, this one joins no setup table, which is why it cannot
            // supply KID lengths.
            result += @" where c.""Nr_"" = i.""Faktura til-kundenr_""";
            if (!string.IsNullOrEmpty(this.Settings.SqlFilter))
            {
                result += " and (" + this.Settings.SqlFilter + ")";
            }

            if (exportOpenOnly)
            {
                // The ledger join and open flag play the same role as in the English query. Range
                // and date limits are again left to GetInvoice.
                result += @" and l.""Bilagsnr_"" = i.""Nr_"" and l.""Åpne"" = 1";
            } // Remainder gets very wonky otherwise.
            else
            {
                if (range.From.HasValue)
                {
                    result += string.Format(" and (LEN(i.\"Nr_\") > {1} or (LEN(i.\"Nr_\") = {1} and i.\"Nr_\" >= '{0}'))", range.From.Value, range.From.Value.ToString().Length);
                }

                if (range.To.HasValue)
                {
                    result += string.Format(" and (LEN(i.\"Nr_\") < {1} or (LEN(i.\"Nr_\") = {1} and i.\"Nr_\" <= '{0}'))", range.To.Value, range.To.Value.ToString().Length);
                }

                if (this.Settings.StartDate.HasValue)
                {
                    result += string.Format(" AND i.\"Bilagsdato\" >= '{0}'", this.Settings.StartDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
            }

            return result;
        }
        
        /// <summary>Fetches a list of databases using the provided connection.</summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="databaseQuery">The database query to use (custom queries or defaults must be supported).</param>
        /// <returns>A list of databases, or <c>null</c> if no query is given.</returns>
        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // An empty or null query returns null rather than calling the base class.
            return string.IsNullOrEmpty(databaseQuery) ? null : base.FetchDatabases(connection, databaseQuery);
        }
    }
}
