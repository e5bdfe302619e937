/*
 * Reads invoices from an ECS Retail PostgreSQL database through an Npgsql connection. The select
 * command joins each invoice entity to its customer's default address. Conditions for open-only
 * exports, an optional SQL filter, the invoice number range and a start date are then appended to
 * the WHERE clause in turn.
 */
using System;
using System.Data;
using System.Globalization;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using log4net;
using Npgsql;

namespace Galsarix.Ics.Client.Sql
{
    public class EcsRetailImplementation : SqlImplementationBase<EcsRetailSettings>
    {
        public EcsRetailImplementation(EcsRetailSettings settings) : base(settings)
        {
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range is null) throw new ArgumentNullException(nameof(range));

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var query = "SELECT ";
            // Remainder (total minus payed) is selected only for open-only exports, which also get
            // the payed < total filter below.
            if (exportOpenOnly)
                query += "(total-payed) Remainder, ";

            // The siteid test drops site 9999 and any site whose last character is X. For example,
            // 'A12X' has length 4, and substring from position 4 yields 'X'.
            query += @"i.primaryid InvoiceNumber,
i.entitydate InvoiceDate,
i.paydate DueDate,
i.total Amount,
i.vat VatAmount,
i.customerlabel AS Name,
i.customerprimid CustomerNumber,
c.adress_1 Address1,
c.adress_2 Address2,
c.adress_3 Address3,
c.postalcode ZipCode,
c.city City,
c.country Country
FROM custord.entity i
INNER JOIN customer.customeradress c on i.customerid = c.customerid AND c.isdefault = true
WHERE (type='ECS_InvoiceNormal' OR type='ECS_InvoiceCredit') AND i.siteid <> '9999' AND substring(i.siteid, length(i.siteid)) <> 'X'";
            if (exportOpenOnly)
                query += " AND payed < total";

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
                query += " AND (" + Settings.SqlFilter + ") ";

            // Invoice numbers are trimmed and cast to int before comparison, so a From of 100 adds
            // ">= 100" using numeric order rather than text order.
            if (range.From.HasValue)
                query += $" AND CAST (trim(primaryid) AS int) >= " + range.From.Value.ToString();

            if (range.To.HasValue)
                query += $" AND CAST (trim(primaryid) AS int) <= " + range.To.Value.ToString();

            // The start date is written as a yyyy/MM/dd literal in the invariant culture, so the
            // text does not depend on local separators.
            if (Settings.StartDate.HasValue)
                query += $" AND i.entitydate >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";

            query = string.Format(query, command.Connection.Database, Settings.ObjectOwner);

            command.CommandText = query;
            return command;
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new NpgsqlConnection(Settings.ConnectionString);
        }
    }
}
