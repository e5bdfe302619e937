/*
 * Extends a VismaBusinessImplementation with its own invoice and invoice line queries and a fixed
 * VAT rule based on the sales account. GetFetchInvoiceCommand rewrites the text of the command it
 * is handed to read customer transactions, preferring the linked order's customer number,
 * reference, KID and address over the customer's own. GetFetchInvoiceLinesCommand fetches order
 * lines for a batch of invoices by their formatted numbers. GetInvoiceLine then sets each line's
 * VAT and amount. Settings are copied from the implementation once, in the constructor.
 */
using System;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Sql
{
	public class TeltetorExtender : IFetchInvoiceCommandExtender, IFetchInvoiceLinesCommandExtender, IGetInvoiceLineExtender
	{
        public VismaBusinessImplementation Implementation { get; set; }
	    public VismaBusinessSettings Settings { get; set; }

        public TeltetorExtender(VismaBusinessImplementation implementation)
	    {
	        Implementation = implementation;
            Settings = implementation.Settings;
	    }

        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand command, bool exportOpenOnly, Range range)
        {
            // Dimension columns are not part of this query, so either dimension setting causes a
            // NotSupportedException before any SQL is built.
            if (!string.IsNullOrEmpty(Settings.ProjectDimension))
                throw new NotSupportedException("ProjectDimension is not supported here");

            if (!string.IsNullOrEmpty(Settings.DepartmentDimension))
                throw new NotSupportedException("DepartmentDimension is not supported here");
            
            var sql = "SELECT ";

            // MaximumRows limits the rows returned by using TOP.
            if (Settings.MaximumRows.HasValue)
                sql += "TOP " + Settings.MaximumRows + " ";

            // Each configured criteria adds a 0/1 column; CashInvoice, for example, is 1 for rows
            // matching CashInvoiceCriteria. When a criteria is unset, its column is absent.
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                sql += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";

            // A non-empty FactNo on the linked order replaces the customer number, and when an
            // order row is joined, its name and address replace the Actor's. Remainder columns are
            // selected only for open-only exports.
            sql += "(CASE WHEN o.FactNo IS NOT NULL AND o.FactNo <> '' THEN o.FactNo ELSE CustTr.CustNo END) CustomerNumber, " +
                "CustTr.InvoNo InvoiceNumber, " +
                "CustTr.VoNo VoucherNumber, " +
                "ISNULL(o.YrRef,CustTr.Ref) Reference, " +
                "CustTr.VoTp VoTp, " +
                "CustTr.VoTp VoucherTypeCode, " +
                "CustTr.Txt Text, " +
                "(CASE WHEN o.OrdNo IS NULL THEN Actor.Nm ELSE o.Nm END) Name, " +
                "(CASE WHEN o.OrdNo IS NULL THEN Actor.Ad1 ELSE o.Ad1 END) Address1, " +
                "(CASE WHEN o.OrdNo IS NULL THEN Actor.Ad2 ELSE o.Ad2 END) Address2, " +
                "(CASE WHEN o.OrdNo IS NULL THEN Actor.PNo ELSE o.PNo END) ZipCode, " +
                "(CASE WHEN o.OrdNo IS NULL THEN Actor.PArea ELSE o.PArea END) City, " +
                "Ctry.ISO CountryCode, " +
                "Cur.ISO CurrencyCode, " +
                "CustTr.VoDt InvoiceDate, " +
                "CustTr.DueDt DueDate, " +
                "CustTr.CurAm Amount, " +
                "CustTr.Am Amount2, " +
                (exportOpenOnly ? "CustTr.RCurAm Remainder, " : "") +
                (exportOpenOnly ? "CustTr.RAm Remainder2, " : "") +
                "ISNULL(o.CID, CustTr.CID) KID, " +
                "Lang.Nm LanguageName, " +
                "emp.Nm SalesPerson, " +
                "emp.EmpNo SalesPersonNumber ";

            // The {2} slot picks the table: opCustTr for open-only exports and CustTr otherwise,
            // both qualified by database and owner.
            sql += String.Format(
                    " from [{0}].[{1}].[{2}CustTr] CustTr inner join [{0}].[{1}].Actor on CustTr.CustNo = Actor.CustNo left join [{0}].[{1}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry left join [{0}].[{1}].Lang Lang on Lang.LangNo = Actor.Lang left join [{0}].[{1}].Cur Cur " +
                    "on Cur.CurNo = CustTr.Cur left join [{0}].[{1}].Actor emp ON emp.EmpNo = CustTr.EmpNo AND emp.EmpNo <> 0 left join [{0}].[{1}].Ord o ON o.OrdNo = CustTr.OrdNo where 1=1",
                    command.Connection.Database,
                    Settings.ObjectOwner,
                    exportOpenOnly ? "op" : string.Empty);

            // Open-only exports keep rows with a nonzero RAm; otherwise only the configured
            // voucher types are read, inserted as a raw list.
            if (exportOpenOnly)
                sql += " and CustTr.RAm <> 0";
            else
                sql += " and CustTr.VoTp in (" + Settings.VoucherTypes + ")";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += String.Format(" and ({0}) ", Settings.SqlFilter);

            // A null filter adds no range condition.
            var rangeFilter = new AlphaNumericSqlRangeFilterBuilder("CustTr.InvoNo").Get(range);
            if (rangeFilter != null)
                sql += " and (" + rangeFilter + ")";

            // The start date is compared as an unquoted yyyyMMdd value.
            if (Settings.StartDate.HasValue)
                sql += String.Format(" AND CustTr.VoDt >= {0}", Settings.StartDate.Value.ToString("yyyyMMdd"));
            
            sql += " order by CustTr.InvoNo";

            // The caller's command object is changed and returned; no new command is created.
            command.CommandText = sql;
            return command;
        }

        public IDbCommand GetFetchInvoiceLinesCommand(IDbCommand original, Invoice[] invoiceBulk)
        {
            // When GetInvoiceLines is off, no lines command is built and null is returned.
            if (!Settings.GetInvoiceLines)
                return null;

            var sql = string.Format ("SELECT\r\n" +
                          "                        o.InvoNo InvoiceNumber, \r\n" +
                          "                        l.Descr Text, \r\n" +
                          "                        l.InvoSF NetAmount,\r\n" +
                          "                        l.ProdNo ProductNumber,\r\n" +
                          "                        l.NoInvo Quantity,\r\n" +
                          "                        l.DelDt Date,\r\n" +
                          "                        l.ProdGr SalesAccount\r\n" +
                          "                        FROM [{0}].[{1}].[OrdLn] l  \r\n" +
                          "                        INNER JOIN [{0}].[{1}].[Ord] o ON o.OrdNo = l.OrdNo\r\n" +
                          "                        ", original.Connection.Database, Settings.ObjectOwner);

            // Formatted numbers are quoted with any single quotes doubled, so A'1 and 2 give IN
            // ('A''1','2'); a null number becomes an empty string.
            sql += string.Format("WHERE o.InvoNo IN ('{0}')", string.Join("','", invoiceBulk.Select(i => (i.NumberFormatted ?? string.Empty).Replace("'", "''")).ToArray()));
            sql += " ORDER BY o.InvoNo, l.LnNo ";

            // The new command shares the original's connection and transaction, so lines are read
            // in the same transaction as the invoices.
            var cmd = original.Connection.CreateCommand();
            cmd.Transaction = original.Transaction;
            cmd.CommandText = sql;
            return cmd;
        }

        public bool? GetLinesForVoucher(IVoucher voucher)
        {
            // Returns null for every voucher.
            return null;
        }

        public InvoiceLine GetInvoiceLine(InvoiceLine invoiceLine, IDataReader reader)
        {
            // VAT follows the sales account: accounts 3000 to 3099 get 25 %, other accounts below
            // 3199 get none, and 3199 and above stop the export.
            var salesAccount = invoiceLine.SalesAccount.ToInt32();

            // A line on account 0 with zero net gets zero VAT and zero amount.
            if (salesAccount == 0
             && invoiceLine.NetAmount == 0)
            {
                invoiceLine.VatAmount = 0;
                invoiceLine.Amount = 0;
            }
            else if (salesAccount >= 3000 && salesAccount < 3100)
            {
                // Net 100 on account 3010 gives VAT 25 and amount 125.
                invoiceLine.VatAmount = invoiceLine.NetAmount * 0.25m;
                invoiceLine.Amount = invoiceLine.NetAmount + invoiceLine.VatAmount;
            }
            else if (salesAccount < 3199)
            {
                invoiceLine.VatAmount = 0;
                invoiceLine.Amount = invoiceLine.NetAmount;
            }
            else
            {
                throw new Exception("Unexpected sales account " + salesAccount + " for " + invoiceLine);
            }
            return invoiceLine;
        }
    }
}
