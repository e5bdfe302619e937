/*
 * Fills in each invoice's debtor email from the customer table, querying in batches of up to 50
 * debtor numbers. CompatibilityMode switches to another table with one email column instead of
 * three, and both queries are limited to the configured ClientNumber. The same invoices come back
 * in the same order, with Debtor.Email set only where a matching row was found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
	public class DaTaxDebtorInfoExtender : IFilterInvoicesExtender
	{
		public DaTaxSettings Settings { get; private set; }

		public DaTaxDebtorInfoExtender(DaTaxSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");
			Settings = settings;
		}
		public IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly)
		{
			// Materializing once lets the same invoice objects be grouped, updated and returned.
			var result = invoices as IList<Invoice> ?? invoices.ToList();
			foreach (var invoicesByDebtor in result.GroupBy(i => i.Debtor.Number).Chunk(50))
			{
				var command = connection.CreateCommand();
				if (Settings.CompatibilityMode)
				{
					command.CommandText = "SELECT c.RESKONTRONR CustomerNumber, c.EPOST Email1 FROM MDSFARES c WHERE c.GRUPPEID = " + Settings.ClientNumber + " and c.RESKONTRONR IN (" + string.Join(",", invoicesByDebtor.Select(d => d.Key)) + ")";
				}
				else
					command.CommandText = "SELECT c.KUNDERESKONTRONR CustomerNumber, c.EMAIL1, c.Email2, c.Email3 FROM MDSCONTA c WHERE c.KLIENTID = " + Settings.ClientNumber + " and c.KUNDERESKONTRONR IN (" + string.Join(",", invoicesByDebtor.Select(d => d.Key)) + ")";
				if (Settings.CommandTimeout.HasValue)
					command.CommandTimeout = Settings.CommandTimeout.Value;
				IDataReader reader;
				try
				{
					reader = command.ExecuteReader();
				}
				catch (Exception ex)
				{
					// Wrapping the failure keeps the generated SQL in the message.
					throw new Exception("Failed to execute command: " + Environment.NewLine + command.CommandText, ex);
				}
				using (reader)
				{
					while (reader.Read())
					{
						string customerNumber = reader[0].ToString();
						string email1 = reader[1].ToString();
						string email2 = null, email3 = null;
						if (!Settings.CompatibilityMode)
						{
							email2 = reader[2].ToString();
							email3 = reader[3].ToString();
						}
						// Each returned row matches exactly one debtor group of this batch; if a
						// customer has several rows, the last one read sets the email.
						foreach (var invoice in invoicesByDebtor.Single(d => d.Key == customerNumber))
						{
							// email2 and email3 are passed as successive defaults to
							// GetValueOrDefault; in compatibility mode both are null.
							invoice.Debtor.Email = email1.GetValueOrDefault(email2).GetValueOrDefault(email3);
						}
					}
				}
			}
			return result;
		}
	}
}
