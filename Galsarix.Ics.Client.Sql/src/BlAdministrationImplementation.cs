/*
 * Reads invoices from an OLE DB source using Access-style SQL (IIF, Trim, &, #date# literals) over
 * KundFakt joined to Kund. GenerateCreateSelectInvoicesCommandQuery builds the text from the
 * settings and the range, and CreateSelectInvoicesCommand wraps it in a command bound to the given
 * transaction.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
	public class BlAdministrationImplementation : SqlImplementationBase<BlAdministrationSettings>
	{
		/// <summary>
		/// This format also shapes the #...# date literal that the start-date filter adds.
		/// </summary>
		protected override string StringDateFormat { get; } = "yyyy-MM-dd";

		public BlAdministrationImplementation(BlAdministrationSettings settings) : base(settings) { }

		public override IDbConnection CreateDatabaseConnection() => new OleDbConnection(Settings.ConnectionString);

		public string GenerateCreateSelectInvoicesCommandQuery(bool exportOpenOnly, Range range)
		{
			string query = "SELECT ";

			if (Settings.MaximumRows.HasValue)
			{
				query += " TOP " + Settings.MaximumRows.Value + " ";
			}

			// Trim(d.Box) & "" turns a null Box into an empty string, so a null or blank Box makes
			// Address1 fall back to Street.
			query += "i.KundId AS CustomerNumber, i.Id AS InvoiceNumber, d.Name AS Name, IIF(Trim(d.Box) & \"\" = \"\",d.Street,d.Box) AS Address1, d.Zip AS ZipCode, d.City AS City, d.Telephone AS Phone, d.Email AS Email, d.Country AS Country, d.Orgnr AS OrgNr, i.FaktDatum AS InvoiceDate, i.FfDatum AS DueDate, i.Valuta AS CurrencyCode, d.YourRef AS Reference, ";


			query += "i.BeloppVal AS Amount ";
			if (exportOpenOnly)
			{
				query += ", (i.BeloppVal - i.BetaltVal) AS Remainder ";
			}

			query +=
			@"
                FROM KundFakt AS i
                INNER JOIN Kund AS d ON i.KundId = d.Id
                WHERE i.Id <> 0";

			if (exportOpenOnly)
			{
				// An invoice counts as open when the absolute difference is at least 0.01, so both
				// underpaid and overpaid invoices count. A difference of 0.005 is excluded.
				query += " AND ABS(i.BeloppVal - i.BetaltVal) >= 0.01";
			}

			if (!String.IsNullOrEmpty(Settings.SqlFilter))
			{
				query += " AND (" + Settings.SqlFilter + ")";
			}
			// The range is dereferenced without a null check, so callers must pass one.
			if (range.From.HasValue)
			{
				query += " AND i.Id >= " + range.From.Value;
			}
			if (range.To.HasValue)
			{
				query += " AND i.Id <= " + range.To.Value;
			}

			if (Settings.StartDate.HasValue)
			{
				query += " AND i.FaktDatum >= #" + Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture) + "#";
			}

			query += " ORDER BY i.Id";

			return query;
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null) throw new ArgumentNullException(nameof(range));

			var cmd = connection.CreateCommand();
			cmd.Transaction = transaction;
			string query = GenerateCreateSelectInvoicesCommandQuery(exportOpenOnly, range);

			cmd.CommandText = query;
			return cmd;
		}
	}
}
