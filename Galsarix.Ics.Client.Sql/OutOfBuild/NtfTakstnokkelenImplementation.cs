/*
 * Reads invoices and invoice lines from a database reached through an OLE DB connection, where the
 * invoice heads join a customer table held in a second database file named by
 * CustomerDatabasePath. The invoice query runs first, and the lines query is built afterwards from
 * the invoice numbers it returned. The base class maps each head row to an Invoice, and this class
 * then adds totals split into tax-bound and tax-free amounts. Each line row is mapped by the base
 * class and then gets its VAT and amount recomputed here, since the lines hold only net amounts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class NtfTakstnokkelenImplementation : SqlImplementationBase<NtfTakstnokkelenSettings>
    {
        public NtfTakstnokkelenImplementation(NtfTakstnokkelenSettings settings)
            : base(settings)
        {
        }

        protected override IDbConnection CreateConnection()
        {
            // The connection string from the settings is passed through unchanged, and the
            // connection is returned unopened.
            return new OleDbConnection(Settings.ConnectionString);
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);

            // TaxBound has to be present on every line, because a missing value leaves no rule for
            // the VAT and the read fails with an exception.
            var taxBound = ReadBoolean(reader, "TaxBound");
            if (!taxBound.HasValue)
                throw new Exception("Failed to read TaxBound field");

            if (taxBound.Value)
            {
                // tax bound lines does not have vat amount, so calculate from netAmount and taxpercentage
                if (invoiceLine.NetAmount.HasValue)
                {
                    // The percentage comes from the invoice head column KTVInh_TaxPercent, which
                    // the lines query joins in, so all lines of one invoice share the same rate.
                    var taxPercentage = ReadDecimal(reader, "TaxPercentage");
                    if (!taxPercentage.HasValue)
                        throw new Exception("Failed to read TaxPercentage field");

                    // The percentage is stored as a whole number, so it is divided by 100 first: a
                    // net of 200 at 25 gives 200 * 0.25 = 50.
                    invoiceLine.VatAmount = invoiceLine.NetAmount.Value*(taxPercentage.Value/100);
                }
            }
            else
            {
                // tax free lines does not have vat amount, so set 0
                invoiceLine.VatAmount = 0;
            }

            // Both values are nullable decimals, so the sum becomes null whenever either side is
            // null, for example a tax-bound line without a net amount.
            invoiceLine.Amount = invoiceLine.VatAmount + invoiceLine.NetAmount;

            return invoiceLine;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            var amountTaxFree = ReadDecimal(reader, "KTVInh_TaxFree");
            var amountTaxBound = ReadDecimal(reader, "KTVInh_TaxBound");

            // The tax-bound total carries the head's VAT, and the tax-free total always carries
            // zero VAT. Lines for which HasAmounts is false are dropped, so Totals can end up with
            // zero, one or two entries.
            invoice.Totals = new[]
                {
                    new TotalLine {NetAmount = amountTaxBound, VatAmount = invoice.VatAmount},
                    // Totallinjen täcker inte vissa dokumenttyper, exempelvis faktura på avgiftsfri vara.
                    // I de fallen skickas en avgiftsfri totallinje med 0 vat
                    new TotalLine {NetAmount = amountTaxFree, VatAmount = 0},
                }.Where(t => t.HasAmounts()).ToArray();

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction,
            Invoice[] invoices)
        {
            if (invoices == null)
                throw new ArgumentNullException("invoices");

            var sql =
                @"SELECT 
                            i.KTVInh_No AS [InvoiceNumber], 
                            l.KTVInl_Amount AS [NetAmount],
                            l.KTVInl_Desc AS [Text],
                            i.KTVInh_TaxPercent AS TaxPercentage,
                            l.KTVInl_BoundOrFree AS TaxBound,
                            l.[KTVInl_Number] AS Quantity,
                            l.[KTVInl_Unit] AS UnitCode
                            FROM KTVInl_InvoiceLine AS l
                            INNER JOIN KTVInh_InvoiceHead AS i ON i.KTVInh_ID = l.KTVInl_KTVInh_ID
                            WHERE 1 = 1";

            // The invoice numbers are written unquoted as a comma-separated list, so invoices 5
            // and 7 give "IN (5,7)" and are compared as numbers.
            sql += string.Format(" AND i.KTVInh_No IN ({0})",
                string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));

            sql += " ORDER BY i.KTVInh_No";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction,
                                                                  bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            // Only a full export is supported, so asking for open invoices only fails immediately
            // rather than returning everything.
            if (exportOpenOnly)
                throw new NotImplementedException("exportOpenOnly is not implemented");

            // The customer table lives in a separate database file, and its path is spliced in
            // brackets into the FROM clause so the query can read that file's table directly.
            if (string.IsNullOrEmpty(Settings.CustomerDatabasePath))
                throw new Exception("CustomerDatabasePath must be set to the path of the 'D_ADD.MDB' database");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Heads with a zero total or a non-positive number are skipped. NetAmount is the sum
            // of the tax-bound and tax-free parts, and both parts are also selected raw so
            // GetInvoice can read them by name.
            var sql =
                @"SELECT c.KTVCp_No AS CustomerNumber, i.KTVInh_No AS InvoiceNumber, c.KTVCp_Name AS Name, c.KTVCp_Address AS Address1, c.KTVCp_ZipCode AS ZipCode, c.KTVCp_ZipRegion AS City, c.KTVCp_Phone AS Phone, c.KTVCp_Email AS Email, i.KTVInh_DateInvoice AS InvoiceDate, i.KTVInh_DatePayment AS DueDate, (i.KTVInh_TaxBound + i.KTVInh_TaxFree) AS NetAmount, i.KTVInh_TaxBound, i.KTVInh_TaxFree, i.KTVInh_Tax AS VatAmount, i.KTVInh_Total AS Amount, i.KTVInh_KidNo AS KID, i.KTVInh_Text AS [Text], i.KTVInh_OurRef AS Reference FROM KTVInh_InvoiceHead AS i INNER JOIN [" +
                Settings.CustomerDatabasePath +
                "].KTVCp_Company AS c ON c.KTVCp_ID = i.KTVInh_Receiver_KTVCp_ID WHERE i.KTVInh_Total <> 0 AND i.KTVInh_No > 0";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " AND (" + Settings.SqlFilter + ") ";

            if (range.From.HasValue)
                sql += " AND i.KTVInh_No >= " + range.From.Value;
            if (range.To.HasValue)
                sql += " AND i.KTVInh_No <= " + range.To.Value;
            // Dates are written as #year/month/day#. The invariant culture keeps the "/"
            // separators literal, because the current culture could otherwise swap them for its
            // own date separator.
            if (Settings.StartDate.HasValue)
                sql += string.Format(" AND i.KTVInh_DateInvoice >= #{0}#",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            sql += " ORDER BY i.KTVInh_No";


            // Any {0} or {1} in the assembled text is replaced with the connection's database name
            // and ObjectOwner. The command's own Connection is used here, which CreateCommand set.
            sql = string.Format(sql, command.Connection.Database, Settings.ObjectOwner);

            command.CommandText = sql;

            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            throw new NotImplementedException();
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // With no database query there is nothing to list, so null is returned without calling
            // the base class.
            if (string.IsNullOrEmpty(databaseQuery))
                return null;

            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
