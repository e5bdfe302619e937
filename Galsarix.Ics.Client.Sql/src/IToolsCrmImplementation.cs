/*
 * Builds the invoice query for a single configurable table: rows whose status is not 1 are
 * selected, optional open-only, custom-filter, number-range and start-date conditions are
 * appended, and the database, owner and table names are filled in last.
 */
using System;
using System.Data;
using System.Globalization;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
  public class IToolsCrmImplementation : SqlImplementationBase<IToolsCrmSettings>
  {
    public IToolsCrmImplementation(IToolsCrmSettings settings)
      : base(settings)
    {
    }

    protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
    {
      if (range == null)
        throw new ArgumentNullException(nameof(range));
      // The table name is required because it fills the third name part of the FROM clause, while
      // a missing database or owner only leaves that part empty.
      if (string.IsNullOrEmpty(Settings.TableName))
        throw new Exception("TableName must be specified");

      IDbCommand command = connection.CreateCommand();
      command.Transaction = transaction;

      // Status: 1 = Opprettet, 2 = Betalt, 3 = Sendt inkasso, 4 = Delbetalt, 5 = Rykket 1. gang, 6 = Rykket 2. gang, 7 = Avskrevet betaling
      const string query = "SELECT i.org_unit_id CustomerNumber, i.ordre_nr InvoiceNumber, i.description Text, i.org_unit_title Name, i.org_unit_address Address1, i.org_unit_postal ZipCode, i.org_unit_city City, i.org_unit_phone Phone, i.order_date InvoiceDate, i.forfallsdag_date DueDate, i.amount NetAmount, i.amount_vat VatAmount, i.amount_total Amount FROM [{0}].[{1}].[{2}] i WHERE i.status <> 1 ";
      string commandText = query;
      if (exportOpenOnly)
        commandText += "AND i.is_payed = 0 ";
      if (!string.IsNullOrEmpty(Settings.SqlFilter))
        commandText += " AND (" + Settings.SqlFilter + ") ";
      if (range.From.HasValue)
        commandText += " AND i.ordre_nr >= " + range.From.Value;
      if (range.To.HasValue)
        commandText += " AND i.ordre_nr <= " + range.To.Value;
      // Dates are compared as text: CONVERT style 111 yields yyyy/mm/dd, the same shape as the
      // invariant StartDate string, so string order matches date order.
      if (Settings.StartDate.HasValue)
        commandText += string.Format(" AND CONVERT(varchar(10),i.order_date,111) >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
      commandText += " ORDER BY i.ordre_nr";

      // The {0}.{1}.{2} placeholders are filled only after all conditions are appended, and each
      // closing bracket is doubled so every name stays inside its [ ] quoting.
      commandText = string.Format(commandText, command.Connection.Database?.Replace("]", "]]"), Settings.ObjectOwner?.Replace("]", "]]"), Settings.TableName.Replace("]", "]]"));
      command.CommandText = commandText;
      return command;
    }

    protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
    {
      throw new NotImplementedException();
    }
  }
}
