/*
 * Reads invoices with their customer data from an ODBC data source by overriding the hooks of the
 * SQL base class. No transaction is used: BeginTransaction yields null and CommitTransaction does
 * nothing. The invoice query joins invoices to customers and narrows them by an inclusive
 * invoice-number range and an optional settings filter. Exporting open invoices only is refused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Sql
{
    public class CalmeTroImplementation : SqlImplementationBase<CalmeTroSettings>
    {
        public CalmeTroImplementation(CalmeTroSettings settings)
            : base(settings)
        {
        }

        protected override IDbConnection CreateConnection()
        {
            return new OdbcConnection(this.Settings.ConnectionString);
        }

        /// <summary>
        /// Returning null means no transaction is started; CommitTransaction correspondingly has
        /// nothing to commit.
        /// </summary>
        protected override IDbTransaction BeginTransaction(IDbConnection connection)
        {
            return null;
        }

        protected override void CommitTransaction(IDbTransaction transaction)
        {
            return;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            if (exportOpenOnly)
            {
                throw new NotSupportedException("'Open only' is not yet supported");
            }
            
            // NetAmount is the sum of the Eks and Avg columns. The comma join with the WHERE
            // condition acts as an inner join, so invoices without a matching customer row are
            // left out.
            string sql = @"SELECT 
F.Fakturanr AS InvoiceNumber, 
F.FakturaDato AS InvoiceDate, 
F.ForfallsDato AS DueDate, 
F.DRef AS Reference, 
F.Eks + F.Avg AS NetAmount, 
F.MVA AS VatAmount, 
F.Total AS Amount,
K.Kundenr AS CustomerNumber, 
K.Firma AS Name, 
K.Adresse AS Address1, 
K.Postnr AS ZipCode, 
K.Poststed AS City, 
K.Telefon AS Phone
FROM Faktura F, Kunder K
WHERE F.KundeID = K.IdKunde";
            // Bounds are inclusive and appended unquoted, and either may be absent; From 1000 and
            // To 1999 add " and F.Fakturanr >= 1000 and F.Fakturanr <= 1999".
            if (range.From != null)
            {
                sql += string.Format(" and F.Fakturanr >= {0}", range.From.Value);
            }
            if (range.To != null)
            {
                sql += string.Format(" and F.Fakturanr <= {0}", range.To.Value);
            }
            // The filter is wrapped in parentheses so that an OR inside it cannot widen the
            // customer join condition.
            if (!string.IsNullOrEmpty(this.Settings.SqlFilter))
            {
                sql += " and (" + this.Settings.SqlFilter + ") ";
            }

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;

            return command;
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // With no query text the base lookup is skipped and null is returned.
            if (string.IsNullOrEmpty(databaseQuery))
            {
                return null;
            }
            return base.FetchDatabases(connection, databaseQuery);
        }

        protected override string GetDatabaseName(IDbConnection connection)
        {
            return null;
        }
    }
}
