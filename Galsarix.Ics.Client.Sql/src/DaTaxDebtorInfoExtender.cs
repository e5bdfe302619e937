/*
 * Fills Debtor.Email on already fetched invoices by looking up debtor numbers in a contact table.
 * Invoices are grouped by debtor number, and each batch of up to 50 debtors is sent as one query.
 * CompatibilityMode selects MDSFARES with one e-mail column, otherwise MDSCONTA with three, tried
 * in order through GetValueOrDefault. The debtors are updated in place and the same list is
 * returned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
	/// <summary>
	/// Adds e-mail addresses to debtors
	/// </summary>
	[Description("Adds e-mail addresses to debtors")]
	public class DaTaxDebtorInfoExtender : IFilterInvoicesExtender
	{
		public DaTaxSettings Settings { get; private set; }

		public DaTaxDebtorInfoExtender(DaTaxSettings settings)
		{
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));
		}

		public IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly)
		{
			// The list is built once, so the groups, the updates and the returned sequence all
			// share the same invoice objects.
			var list = invoices as IList<Invoice> ?? invoices.ToList();
			// For example, 120 distinct debtors produce three queries, with 50, 50 and 20 numbers.
			foreach (var chunk in list.GroupBy(i => i.Debtor.Number).Chunk(50))
			{
				var emailCmd = connection.CreateCommand();

				if (Settings.CompatibilityMode)
				{
					// Debtor numbers go into the IN list unquoted.
					emailCmd.CommandText = "SELECT c.RESKONTRONR CustomerNumber, c.EPOST Email1 FROM MDSFARES c WHERE c.GRUPPEID = " + Settings.ClientNumber + " and c.RESKONTRONR IN (" + string.Join(",", chunk.Select(d => d.Key)) + ")";
				}
				else
				{
					emailCmd.CommandText = "SELECT c.KUNDERESKONTRONR CustomerNumber, c.EMAIL1, c.Email2, c.Email3 FROM MDSCONTA c WHERE c.KLIENTID = " + Settings.ClientNumber + " and c.KUNDERESKONTRONR IN (" + string.Join(",", chunk.Select(d => d.Key)) + ")";
				}

				if (Settings.CommandTimeout.HasValue)
				{
					emailCmd.CommandTimeout = Settings.CommandTimeout.Value;
				}
				IDataReader reader;
				try
				{
					reader = emailCmd.ExecuteReader();
				}
				catch (Exception ex)
				{
					// The wrapped exception carries the failing command text.
					throw new Exception("Failed to execute command: " + Environment.NewLine + emailCmd.CommandText, ex);
				}
				using (reader)
				{
					while (reader.Read())
					{
						var customerNumber = reader[0].ToString();
						var email1 = reader[1].ToString();
						string email2 = null;
						string email3 = null;
						if (!Settings.CompatibilityMode)
						{
							email2 = reader[2].ToString();
							email3 = reader[3].ToString();
						}
						// The returned number is compared as text with the group keys, and Single
						// throws if no key matches exactly. If a customer has several rows, the
						// last row's e-mail wins.
						var debtor = chunk.Single(d => d.Key == customerNumber);
						foreach (var invoice in debtor)
						{
							invoice.Debtor.Email = email1.GetValueOrDefault(email2).GetValueOrDefault(email3);
						}
					}
				}
			}
			return list;
		}
	}
}
