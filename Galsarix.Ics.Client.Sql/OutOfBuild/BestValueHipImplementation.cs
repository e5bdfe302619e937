/*
 * Builds the invoice SELECT for a BestValue HIP SQL Server database, joining invoice headers with
 * customers and appending optional filters from the settings and the range. Rows are read by the
 * base implementation using the column aliases given here.
 */
using System;
using System.Data;
using System.Globalization;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class BestValueHipImplementation : SqlImplementationBase<BestValueHipSettings>
    {
        public BestValueHipImplementation(BestValueHipSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// A null range throws. TOP is inserted right after SELECT, so MaximumRows limits the rows
        /// before any filter clause is added.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var sql = "SELECT";
            if (Settings.MaximumRows.HasValue)
            {
                sql += " TOP " + Settings.MaximumRows.Value;
            }
            sql += @" i.InvoiceDate InvoiceDate, 
i.InvoiceNo InvoiceNumber, 
i.DueDate DueDate, 
i.bankAmount Amount, 
i.YourRef Reference, 
c.custKeyIn CustomerNumber, 
RTRIM(LTRIM(ISNULL(c.custFirstName,'') + ' ' + ISNULL(c.custLastName,''))) Name, 
c.custAdress1 Address1, 
c.custAdress2 Address2, 
c.custPostNr ZipCode, 
c.custPostSted City, 
c.custEmail Email, 
c.custPhonePrivate PrivatePhone, 
c.custPhoneAtWork Phone, 
c.custMobPhone CellPhone, 
c.custOrgNo OrganisationNumber

FROM [InvoiceHeader] i
INNER JOIN [Customer] c ON c.CustId = i.CustId
WHERE 1=1";
            if (exportOpenOnly)
            {
                // Open-only export keeps invoices whose InvoiceStatus is 10.
                sql += " AND i.InvoiceStatus = 10";
            }
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " AND (" + Settings.SqlFilter + ") ";
            }
            if (range.From != null)
            {
                sql += " AND i.InvoiceNo >= " + range.From.Value;
            }
            if (range.To != null)
            {
                sql += " AND i.InvoiceNo <= " + range.To.Value;
            }
            if (Settings.StartDate.HasValue)
            {
                // StartDate is written as a quoted yyyy/MM/dd literal with the invariant culture,
                // so the format does not follow the machine's locale.
                sql += string.Format(" AND i.InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }
            command.CommandText = sql;
            return command;
        }
    }
}
