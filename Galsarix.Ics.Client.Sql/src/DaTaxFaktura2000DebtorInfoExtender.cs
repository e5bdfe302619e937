/*
 * Fills in debtor details for invoices with a separate query against the customer table. Invoices
 * are grouped by debtor number, and each query covers at most 50 numbers. Each returned row
 * becomes a new Debtor that is set on every invoice with that number, and those invoices are
 * yielded lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
	[Description("Adds debtor info to invoices. Joining does not work, so we have to use a separate query")]
	public class DaTaxFaktura2000DebtorInfoExtender : IFilterInvoicesExtender
	{
		public DaTaxFaktura2000Settings Settings { get; private set; }

		public DaTaxFaktura2000DebtorInfoExtender(DaTaxFaktura2000Settings settings)
		{
			Settings = settings ?? throw new ArgumentNullException("settings");
		}

		public IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly)
		{
			// Grouping puts each debtor number in the IN list only once, so 120 invoices for 3
			// debtors give one query with 3 numbers.
			foreach (var chunk in invoices.GroupBy(i => i.Debtor.Number).Chunk(50))
			{
				var command = connection.CreateCommand();
				command.CommandText = "SELECT KUNDENR CustomerNumber, KUNDENAVN Name, KUNDEADRESSE Address1, KUNDEPOSTNR ZipCode, KUNDEPOSTSTED City, KUNDETELEFON Phone FROM KUNDE972 WHERE GRUPPEID = "
					+ Settings.ClientNumber + " and KUNDENR IN (" + string.Join(",", chunk.Select(d => d.Key)) + ")";
				if (Settings.CommandTimeout.HasValue)
					command.CommandTimeout = Settings.CommandTimeout.Value;

				IDataReader reader;
				try
				{
					reader = command.ExecuteReader();
				}
				catch (Exception ex)
				{
					throw new Exception("Failed to execute command: " + Environment.NewLine + command.CommandText, ex);
				}

				using (reader)
				{
					while (reader.Read())
					{
						var debtor = new Debtor
						{
							Number = reader[0].ToString(),
							Name = reader[1].ToString(),
							Address = new Address
							{
								Address1 = reader[2].ToString(),
								ZipCode = reader[3].ToString(),
								City = reader[4].ToString(),
							},
							Phone = reader[5].ToString(),
						};

						// Single throws if a returned number matches no group key, because the
						// keys are compared as exact strings.
						foreach (var invoice in chunk.Single(d => d.Key == debtor.Number))
						{
							invoice.Debtor = debtor;
							yield return invoice;
						}
					}
				}

				// Any invoice whose debtor still has no name after the rows are read, including
				// one with no returned row, stops the whole enumeration here.
				foreach (var invoice in chunk.SelectMany(ch => ch.Where(d => string.IsNullOrEmpty(d.Debtor.Name))))
					throw new Exception("Failed to read debtor info for " + invoice.Debtor.Number);
			}
		}
	}
}
