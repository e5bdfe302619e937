/*
 * Builds the SQL Server command that reads invoice rows from one configured table, renaming its
 * columns to aliases such as CustomerNumber, InvoiceNumber, DueDate and Amount. The query starts
 * as a pattern whose placeholders {0}, {1} and {2} stay unfilled while conditions are appended,
 * then are replaced by the connection's database, the configured object owner and the table name.
 */
using System;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using System.Data;
using System.Globalization;

namespace Galsarix.Ics.Client.Sql
{
    public class IToolsCrmImplementation : SqlImplementationBase<IToolsCrmSettings>
    {
        public IToolsCrmImplementation(IToolsCrmSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// Needs a range and a table name before building anything. Every optional condition is
        /// appended before ORDER BY, so rows always come back sorted by order number.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, ServiceContracts.Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");
            if (string.IsNullOrEmpty(Settings.TableName))
                throw new Exception("TableName must be specified");
            
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // status <> 1 excludes rows with that status from every export, whatever the other
            // settings are.
            var commandPattern =
                @"SELECT i.org_unit_id CustomerNumber, i.ordre_nr InvoiceNumber, i.description Text, i.org_unit_title Name, i.org_unit_address Address1, i.org_unit_postal ZipCode, i.org_unit_city City, i.org_unit_phone Phone, i.order_date InvoiceDate, i.forfallsdag_date DueDate, i.amount NetAmount, i.amount_vat VatAmount, i.amount_total Amount FROM [{0}].[{1}].[{2}] i WHERE i.status <> 1 ";
            if(exportOpenOnly) commandPattern += "AND i.is_payed = 0 ";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                commandPattern += " AND (" + Settings.SqlFilter + ") ";
            // Both bounds are inclusive and are written straight into the SQL text as numbers
            // compared against ordre_nr.
            if (range.From.HasValue)
                commandPattern += " AND i.ordre_nr >= " + range.From.Value;
            if (range.To.HasValue)
                commandPattern += " AND i.ordre_nr <= " + range.To.Value;
            // CONVERT style 111 renders order_date as yyyy/mm/dd text, and the start date is
            // formatted the same way with the invariant culture so the separator is always a
            // slash; the string comparison then orders like a date comparison.
            if (Settings.StartDate.HasValue)
                commandPattern += string.Format(" AND CONVERT(varchar(10),i.order_date,111) >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            commandPattern += " ORDER BY i.ordre_nr";

            // The database name is taken from the connection the command was created on, so the
            // table is always qualified with the currently connected database.
            var formattedCommandText = string.Format(commandPattern, command.Connection.Database, Settings.ObjectOwner, Settings.TableName);
            command.CommandText = formattedCommandText;

            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, ServiceContracts.Range range)
        {
            throw new NotImplementedException();
        }
    }
}
