/*
 * Reads invoices and invoice lines from Access databases over OLE DB, with customers kept in a
 * second database file named by CustomerDatabasePath. The invoice query returns header amounts
 * split into tax-bound and tax-free parts, and GetInvoice turns these into two total lines. The
 * lines query is built for a batch of invoices that have already been read. GetInvoiceLine then
 * computes each line's VAT from the header's tax percentage and the line's bound-or-free flag.
 * Open-only export is not supported and throws.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using TotalLine = Galsarix.Ics.ServiceContracts.TotalLine;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

namespace Galsarix.Ics.Client.Sql
{
    public class NtfTakstnokkelenImplementation : SqlImplementationBase<NtfTakstnokkelenSettings>
    {
        public NtfTakstnokkelenImplementation(NtfTakstnokkelenSettings settings) : base(settings)
        {
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new System.Data.OleDb.OleDbConnection(Settings.ConnectionString);
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);
            // TaxBound is the line's KTVInl_BoundOrFree flag; if it cannot be read, the export
            // stops instead of guessing the VAT.
            var taxBound = reader.ReadBoolean("TaxBound");

            if (!taxBound.HasValue)
                throw new Exception("Failed to read TaxBound field");

            if (taxBound.Value)
            {
                // A tax-bound line without a net amount keeps whatever VatAmount the base set.
                if (invoiceLine.NetAmount.HasValue)
                {
                    var taxPercentage = reader.ReadDecimal("TaxPercentage");

                    if (!taxPercentage.HasValue)
                        throw new Exception("Failed to read TaxPercentage field");
                    
                    // The percentage is a whole number: net 200 with TaxPercentage 25 gives VAT
                    // 200 * 0.25 = 50.
                    invoiceLine.VatAmount = invoiceLine.NetAmount.Value * (taxPercentage.Value / 100);
                }
            }
            else
            {
                // Tax-free lines carry no VAT, so their Amount equals the net amount.
                invoiceLine.VatAmount = 0;
            }
            // Nullable arithmetic applies: 50 + 200 gives 250, and a null on either side gives a
            // null Amount.
            invoiceLine.Amount = invoiceLine.VatAmount + invoiceLine.NetAmount;
            return invoiceLine;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            var taxFree = reader.ReadDecimal("KTVInh_TaxFree");
            var taxBound = reader.ReadDecimal("KTVInh_TaxBound");

            // The tax-bound part is paired with the invoice's whole VAT and the tax-free part with
            // zero VAT; totals that fail HasAmounts are dropped.
            invoice.Totals = new[]
            {
                new TotalLine
                {
                    NetAmount = taxBound,
                    VatAmount = invoice.VatAmount
                },
                new TotalLine
                {
                    NetAmount = taxFree,
                    VatAmount = 0m
                }
            }.Where(t => t.HasAmounts()).ToArray();

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (invoices == null)
                throw new ArgumentNullException("invoices");

            // WHERE 1 = 1 lets the invoice-number condition be appended with AND. TaxPercentage
            // comes from the invoice head, so all lines of one invoice share one rate.
            var sql = "SELECT " +
                          "i.KTVInh_No AS [InvoiceNumber], " +
                          "l.KTVInl_Amount AS [NetAmount]," +
                          "l.KTVInl_Desc AS [Text]," +
                          "i.KTVInh_TaxPercent AS TaxPercentage," +
                          "l.KTVInl_BoundOrFree AS TaxBound," +
                          "l.[KTVInl_Number] AS Quantity," +
                          "l.[KTVInl_Unit] AS UnitCode" +
                      " FROM KTVInl_InvoiceLine AS l" +
                      " INNER JOIN KTVInh_InvoiceHead AS i ON i.KTVInh_ID = l.KTVInl_KTVInh_ID" +
                      " WHERE 1 = 1";

            // Numbers are listed unquoted: invoices 17 and 18 give IN (17,18).
            sql += string.Format(" AND i.KTVInh_No IN ({0})", string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));
            sql += " ORDER BY i.KTVInh_No";

            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = sql;
            return cmd;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            if (exportOpenOnly)
                throw new NotImplementedException("exportOpenOnly is not implemented");

            // The customer table is joined by the path of its separate database file, so the query
            // cannot be built without that path.
            if (string.IsNullOrEmpty(Settings.CustomerDatabasePath))
                throw new Exception("CustomerDatabasePath must be set to the path of the 'D_ADD.MDB' database");
            
            var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            // NetAmount is tax-bound plus tax-free, and both parts are also selected under their
            // own column names for GetInvoice to read. Rows with a zero total or an invoice number
            // of 0 or below are excluded.
            var sql = "SELECT " +
                      "c.KTVCp_No AS CustomerNumber, " +
                      "i.KTVInh_No AS InvoiceNumber, " + 
                      "c.KTVCp_Name AS Name, " + 
                      "c.KTVCp_Address AS Address1, " + 
                      "c.KTVCp_ZipCode AS ZipCode, " + 
                      "c.KTVCp_ZipRegion AS City, " + 
                      "c.KTVCp_Phone AS Phone, " + 
                      "c.KTVCp_Email AS Email, " + 
                      "i.KTVInh_DateInvoice AS InvoiceDate, " + 
                      "i.KTVInh_DatePayment AS DueDate, " + 
                      "(i.KTVInh_TaxBound + i.KTVInh_TaxFree) AS NetAmount, " + 
                      "i.KTVInh_TaxBound, " +
                      "i.KTVInh_TaxFree, " + 
                      "i.KTVInh_Tax AS VatAmount, " + 
                      "i.KTVInh_Total AS Amount, " + 
                      "i.KTVInh_KidNo AS KID, " +
                      "i.KTVInh_Text AS [Text], " + 
                      "i.KTVInh_OurRef AS Reference " + 
                      "FROM KTVInh_InvoiceHead AS i " +
                      "INNER JOIN [" + Settings.CustomerDatabasePath + "].KTVCp_Company AS c ON c.KTVCp_ID = i.KTVInh_Receiver_KTVCp_ID " +
                      "WHERE i.KTVInh_Total <> 0 AND i.KTVInh_No > 0";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += String.Format(" AND ({0}) ", Settings.SqlFilter);

            if (range.From.HasValue)
                sql += " AND i.KTVInh_No >= " + range.From.Value;

            if (range.To.HasValue)
                sql += " AND i.KTVInh_No <= " + range.To.Value;

            // Access date literals are enclosed in # and formatted with the invariant culture.
            if (Settings.StartDate.HasValue)
                sql += String.Format(" AND i.KTVInh_DateInvoice >= #{0}#", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));

            sql += " ORDER BY i.KTVInh_No";

            sql = string.Format(sql, cmd.Connection.Database, Settings.ObjectOwner);
            cmd.CommandText = sql;
            return cmd;
        }


        protected override System.Collections.Generic.IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // Without a configured query, null is returned and the base lookup is skipped.
            if (string.IsNullOrEmpty(databaseQuery))
                return null;

            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
