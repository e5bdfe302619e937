/*
 * Builds the invoice query for Midas as one SQL string, joining invoices to customers, their type
 * 1 address and the salesperson. Optional filters from the invoice-number range and from the
 * settings are appended in turn, and the result is ordered by invoice number. Open-only export is
 * refused.
 */
using Galsarix.Ics.ServiceContracts;
using System;
using System.Data;
using System.Globalization;

namespace Galsarix.Ics.Client.Sql
{
    public class MidasImplementation : SqlImplementationBase<MidasSettings>
    {
        public MidasImplementation(MidasSettings settings) : base(settings)
        {
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            if (exportOpenOnly) throw new NotSupportedException("'Open only' is not yet supported");

            // The address and employee joins are LEFT joins, so invoices still appear when these
            // are missing. Amount adds the rounding column to the total. "WHERE 1=1" lets every
            // filter below start with "and".
            var cmd = "SELECT \r\n" +
                      "c.CUSNO CustomerNumber,\r\n" +
                      "c.CUSNAME Name,\r\n" +
                      "c.EMAIL, \r\n" +
                      "a.ADDADDR Address1,\r\n" +
                      "a.ADDPOSTNO ZipCode,\r\n" +
                      "a.ADDCITY City,\r\n" +
                      "a.ADDLAND Country,\r\n" +
                      "c.CUSTLFNO Phone,\r\n" +
                      "i.FKU_NUMMER InvoiceNumber,\r\n" +
                      "i.FKU_DERESREF Reference,\r\n" +
                      "e.ANSNO SalesPerson,\r\n" +
                      "i.FKU_FORFALL DueDate,\r\n" +
                      "i.FKU_DATO InvoiceDate,\r\n" +
                      "i.FKU_KID KID,\r\n" +
                      "i.FKU_TOTAl + i.FKU_AVRUNDING Amount\r\n" +
                      "FROM FAKTURAUT i\r\n" +
                      "INNER JOIN CUSTSUP c on i.CUSRECNO = c.CUSRECNO\r\n" +
                      "LEFT JOIN ADDRESS a on a.CUSRECNO = c.CUSRECNO and a.ADDTYPE = 1\r\n" +
                      "LEFT JOIN ANSATT e on i.ANSRECNO = e.ANSRECNO\r\n" +
                      "WHERE 1=1";

            // Both bounds are inclusive. From = 100 and To = 200 append "and i.FKU_NUMMER >= 100
            // and i.FKU_NUMMER <= 200". A missing bound leaves that side open.
            if (range.From.HasValue)
                cmd += $" and i.FKU_NUMMER >= {range.From.Value}";
            if (range.To.HasValue)
                cmd += $" and i.FKU_NUMMER <= {range.To.Value}";
            // The settings filter is wrapped in parentheses, so an OR inside it cannot widen the
            // other conditions.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                cmd += @" and (" + Settings.SqlFilter + ") ";
            // Invariant culture fixes the "yyyy/MM/dd" separators regardless of the machine's
            // culture settings.
            if (Settings.StartDate.HasValue)
                cmd += $" AND i.FKU_DATO >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";

            cmd += " order by InvoiceNumber";

            var sqlCommand = connection.CreateCommand();
            // The command joins the caller's transaction, so the query runs within it.
            sqlCommand.Transaction = transaction;
            sqlCommand.CommandText = cmd;
            return sqlCommand;    
        }

    }
}
