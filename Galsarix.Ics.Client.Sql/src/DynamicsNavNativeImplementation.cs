/*
 * Reads sales invoice and credit note headers over ODBC and turns each row into an invoice with a
 * generated Kid. FetchInvoices runs the base fetch once per enabled document kind. Before each run
 * it sets a per-thread flag. The query builders read that flag to pick the header table, and
 * GetInvoice reads it to flip signs. The query text uses either English or Norwegian table and
 * column names, and every column gets the same alias in both, so rows map the same way.
 * Transactions and the database listing can each be turned off through settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    ///     Dynamics NAV implementation, that connects directly 
    ///     to a SQL Server using native ODBC and the NAV database.
    /// </summary>
    public class DynamicsNavNativeImplementation : SqlImplementationBase<DynamicsNavNativeSettings>
    {
        /// <summary>
        /// Per-thread flag telling the query builders and GetInvoice whether the current pass reads
        /// credit notes. Because it is thread-static, fetches running on different threads do not
        /// see each other's mode.
        /// </summary>
        [ThreadStatic]

        private static bool creditNoteMode;

        public DynamicsNavNativeImplementation(DynamicsNavNativeSettings settings)
            : base(settings)
        {
        }


        protected override IEnumerable<IVoucher> FetchInvoices(
            Range range,
            bool exportOpenOnly)
        {
            // Invoices are added before credit notes. OrderBy is a stable sort, so an invoice and
            // a credit note with the same number stay in that order. The sorted sequence is only
            // evaluated when it is enumerated.
            var results = new List<IVoucher>();
                

            if (Settings.GetInvoices)
            {
                // Get invoices first, apply filter if defined
                creditNoteMode = false;
                results.AddRange(base.FetchInvoices(range, exportOpenOnly));
            }

            if (Settings.GetCreditNotes)
            {
                // Get credit notes second, then put at the back of the list
                creditNoteMode = true;
                // The flag must be switched before this second base fetch so that the query
                // targets the credit memo header table.
                results.AddRange(base.FetchInvoices(range, exportOpenOnly));
            }

            // Sort results for invoices and creditnotes by their numbers:
            return results.OrderBy(i => i.Number);
        }


        public override IDbConnection CreateDatabaseConnection()
        {
            // The connection is created from the configured string but not opened here, and the
            // caller owns it.
            return new OdbcConnection(Settings.ConnectionString);
        }


        protected override Invoice GetInvoice(
            IDataReader reader,
            Debtor debtor,
            Range range,
            bool exportOpenOnly)
        {
            // The base class maps the reader's aliased columns into the invoice.
            var invoice = base.GetInvoice(
                reader,
                debtor,
                range,
                exportOpenOnly);

            // Filter invoices on range and start date
            if(invoice.Number < (range.From??long.MinValue) || invoice.Number > (range.To??long.MaxValue) || invoice.Date < (Settings.StartDate??DateTime.MinValue))
            {
                // In open-only mode the SQL leaves out the range and start date clauses, so they
                // are applied here instead. A missing bound becomes long.MinValue, long.MaxValue
                // or DateTime.MinValue, which lets every value through. For example, with From
                // 1000 and To unset, invoice 999 returns null and invoice 1500 is kept.
                return null;
            }

            if (creditNoteMode)
            {
                // Credit note amounts are stored positive and are negated here, so a credit note
                // of 100 is exported as -100 for the amount, the net amount and the VAT amount.
                invoice.Amount = -invoice.Amount;

                invoice.NetAmount = -invoice.NetAmount;

                invoice.VatAmount = -invoice.VatAmount;


                // Invoice type mark's invoice as credit note
                invoice.VoucherType = VoucherType.Createcreditcancelpreabt;

            }

            // Called after the range check, so the Kid is only built for rows that are kept.
            invoice.Kid = GetKid(reader);


            return invoice;
        }
        /// <summary>
        /// Derived classes can override this method to provide their own Kid logic.
        /// </summary>
        public virtual string GetKid(IDataReader reader)
        {
            // 'Configuration' specific code
            if (Settings.DontGenerateKid)
            {
                // The length columns are only selected when Kid generation is enabled, so the
                // reader must not be asked for them here.
                return null;
            }

            // Both lengths come from the setup table, which the English query cross-joins onto
            // every row.
            var customerLength = reader.ReadInt("KidCustomerLength");
            var invoiceLength = reader.ReadInt("KidInvoiceNumberLength");


            var customerNumber = reader.ReadString("CustomerNumber");
			var invoiceNumber = reader.ReadString("InvoiceNumber");


			// The customer and invoice numbers are read as text and combined using the configured
			// lengths.
			return Kid.GenerateStandardKid(customerNumber, customerLength, invoiceNumber, invoiceLength);
        }

        public override IDbTransaction BeginTransaction(IDbConnection connection)
        {
            if (Settings.DisableTransactions)
            {
                // A null transaction flows on into CreateSelectInvoicesCommand, which assigns it
                // to the command as is.
                return null;
            }
            return base.BeginTransaction(connection);
        }

        public override void CommitTransaction(IDbTransaction transaction)
        {
            if (!Settings.DisableTransactions)
            {
                // When transactions are disabled, no transaction was begun, so the commit is
                // skipped.
                base.CommitTransaction(transaction);
            }
        }

        #region SQL

        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;

            // The two builders share the same column aliases, so the base mapping works for either
            // language.
            cmd.CommandText = 
                Settings.Norwegian
                    ? GetNorwegianQuery(range, exportOpenOnly)
                    : GetEnglishQuery(range, exportOpenOnly);

            return cmd;
        }


        private string GetEnglishQuery(
            Range range,
            bool exportOpenOnly)
        {
            // The query is built in pieces because the Remainder column, the Kid length columns
            // and the ledger join only appear in some modes.
            var commandText = "select            \r\n" +
                              "i.\"No_\" InvoiceNumber,\r\n";


            if (exportOpenOnly)
            {
                commandText += "l.\"Remaining Amount\" Remainder, ";
            }

            commandText += "i.\"Amount Including VAT\" Amount,\r\n" +
                            "i.\"Amount\" NetAmount,\r\n" +
                            "i.\"Amount Including VAT\" - i.Amount VatAmount,\r\n" +
                            "i.\"Bill-to Customer No_\" CustomerNumber,\r\n" +
                            "i.\"Your Reference\" Reference,\r\n" +
                            "i.\"Bill-to Name\" Name,\r\n" +
                            "i.\"Bill-to Address\" Address1,\r\n" +
                            "i.\"Bill-to Address 2\" Address2,\r\n" +
                            "i.\"Bill-to Post Code\" ZipCode,\r\n" +
                            "i.\"Bill-to City\" City,";


            // Version 4 takes the country from the sell-to field rather than the bill-to field.
            // The alias stays CountryCode either way.
            if (Settings.NavVersion == 4)
            {
                // For Dynamics NAV 2009 R2, it's Sell-to - they've changed it so CR Memo takes Country from Sales-To
                commandText +=
                             "\r\ni.\"Sell-to Country Code\" CountryCode," ;
            }
            else
            {
                commandText +=
                             "\r\ni.\"Bill-to Country/Region Code\" CountryCode,";
            }

            commandText +=
                            "\r\ni.\"Currency Code\" CurrencyCode,\r\n" +
                            "c.\"Phone No_\" Phone,\r\n" +
                            "c.\"E-mail\" Email,\r\n" +
                            "i.\"Document Date\" InvoiceDate,\r\n" +
                            "i.\"Due Date\" DueDate,\r\n" +
                            "i.\"Salesperson Code\" SalesPerson";


            if (!Settings.DontGenerateKid)
            {
                // These aliases are the names GetKid reads.
                commandText += ", s.\"Customer No_ length\" KidCustomerLength,\r\n                             s.\"Document No_ length\" KidInvoiceNumberLength";
            }

            // The header table depends on the credit note flag. The setup table is joined without
            // a condition, so its values repeat on every row.
            commandText += " from \"Sales " + (creditNoteMode ? "Cr_Memo" : "Invoice") + " Header\" i, \"Customer\" c, \"Sales & Receivables Setup\" s\r\n";

            if (exportOpenOnly)
            {
                commandText += ", \"Cust_ Ledger Entry\" l ";
            }

            commandText += "where c.\"No_\" = i.\"Bill-to Customer No_\"";

			if(exportOpenOnly)
			{
				// Open-only mode keeps only headers that have a matching open customer ledger
				// entry with the same document number.
				commandText += " and l.\"Document No_\" = i.\"No_\" and l.\"Open\" = 1";
			}

			if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                // The configured filter is inserted verbatim. The parentheses keep any OR inside
                // it from escaping the surrounding AND chain.
                commandText += " and (" + Settings.SqlFilter + ")";
            }

            if(!exportOpenOnly)
			{
                if (range.From != null)
                {
                        // Numbers are stored as text, so the query compares length first and the
                        // text second. With From 1050 (length 4), 999 is excluded as shorter,
                        // 10500 is included as longer, and among four-character values only those
                        // >= '1050' pass.
                        commandText += String.Format(" and (LEN(i.\"No_\") > {1} or (LEN(i.\"No_\") = {1} and i.\"No_\" >= '{0}'))", range.From.Value, range.From.Value.ToString().Length);
                }

                if (range.To != null)
                {
                        commandText += String.Format(" and (LEN(i.\"No_\") < {1} or (LEN(i.\"No_\") = {1} and i.\"No_\" <= '{0}'))", range.To.Value, range.To.Value.ToString().Length);
                }

                // Filtering by invoice date if set
                if (Settings.StartDate != null)
				{
					// The invariant yyyy-MM-dd format keeps the date literal independent of the
					// local culture.
					commandText += String.Format(" AND i.\"Document Date\" >= '{0}'", Settings.StartDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
				}
			}
           
            return commandText;
        }


        private string GetNorwegianQuery(
            Range range,
            bool exportOpenOnly)
        {
            // This query should not be treated as correct for english locale.


            if (!Settings.DontGenerateKid)
            {
                // This query selects no Kid length columns, so Kid generation cannot work with it
                // and is refused up front.
                throw new NotSupportedException("Auto-determining KID configuration is not yet supported for Norwegian query. Use DontGenerateKid to avoid this exception.");
            }
            var commandText = "select            \r\n" +
                              "i.\"Nr_\" InvoiceNumber, ";

            if (exportOpenOnly)
            {
                commandText += "l.\"Restbeløp\" Remainder, ";
            }

            commandText += "i.\"Beløp inkl_ mva_\" Amount,\r\n" +
                            "i.\"Beløp\" NetAmount,\r\n" +
                            "i.\"Beløp inkl_ mva_\" - i.Beløp VatAmount,\r\n" +
                            "i.\"Faktura til-kundenr_\" CustomerNumber,\r\n" +
                            "i.\"Deres referanse\" Reference,\r\n" +
                            "i.\"Faktura til-navn\" Name,\r\n" +
                            "i.\"Faktura til-adresse\" Address1,\r\n" +
                            "i.\"Faktura til-adresse 2\" Address2,\r\n" +
                            "i.\"Faktura til-postnr_\" ZipCode,\r\n" +
                            "i.\"Faktura til-sted\" City,\r\n" +
                            "i.\"Faktura til-landskode\" CountryCode,\r\n" +
                            "i.\"Valutakode\" CurrencyCode,\r\n" +
                            "c.\"Telefonnr_\" Phone,\r\n" +
                            "i.\"Bilagsdato\" InvoiceDate,\r\n" +
                            "i.\"Forfallsdato\" DueDate,\r\n" +
                            "i.\"Selgerkode\" SalesPerson\r\n" +
                            "from \"" + (creditNoteMode ? "Salgskreditnotahode" : "Salgsfakturahode") + "\" i, \"Kunde\" c";

            if (exportOpenOnly)
            {
                commandText += ", \"Kundepost\" l ";
            }


            // Joins each header to its bill-to customer. Unlike the English query, no setup table
            // is joined here.
            commandText += " where c.\"Nr_\" = i.\"Faktura til-kundenr_\"";;

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ")";
            }

            if (exportOpenOnly)
            {
                // The open-only branch joins the customer ledger on the document number and skips
                // the range and date clauses, which GetInvoice applies after reading.
                commandText += " and l.\"Bilagsnr_\" = i.\"Nr_\" and l.\"Åpne\" = 1";
            }
            else
            {
                if (range.From != null)
                {
                    // Uses the same length-then-text comparison as the English query, applied to
                    // the Norwegian number column.
                    commandText += String.Format(" and (LEN(i.\"Nr_\") > {1} or (LEN(i.\"Nr_\") = {1} and i.\"Nr_\" >= '{0}'))", range.From.Value, range.From.Value.ToString().Length);
                }

                if (range.To != null)
                {
                    commandText += String.Format(" and (LEN(i.\"Nr_\") < {1} or (LEN(i.\"Nr_\") = {1} and i.\"Nr_\" <= '{0}'))", range.To.Value, range.To.Value.ToString().Length);
                }

                // Filtering by invoice date if set
                if (Settings.StartDate != null)
                {
                    commandText += String.Format(" AND i.\"Bilagsdato\" >= '{0}'", Settings.StartDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            return commandText;
        }

        protected override IEnumerable<Database> FetchDatabases(
            IDbConnection connection,
            string databaseQuery)
        {
            // With no database query configured, no database list is fetched and null is returned.
            if(String.IsNullOrEmpty(databaseQuery))
            {
                return null;
            }
            return base.FetchDatabases(connection, databaseQuery);
        }



        #endregion
    }
}
