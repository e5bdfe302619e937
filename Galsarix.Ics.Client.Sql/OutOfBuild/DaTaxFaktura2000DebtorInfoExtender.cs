/*
 * Fills in each invoice's debtor name, address and phone from the customer table, since invoices
 * arrive carrying only a debtor number. Invoices are grouped by debtor number, and one query is
 * run for each batch of up to 50 debtor numbers. Each returned customer row becomes one shared
 * Debtor object that is set on every invoice in its group. The method is a lazy iterator, so
 * queries and failures happen only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Globalization;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Sql
{
    public class DaTaxFaktura2000DebtorInfoExtender : IFilterInvoicesExtender
    {
        public DaTaxFaktura2000Settings Settings { get; private set; }

        public DaTaxFaktura2000DebtorInfoExtender(DaTaxFaktura2000Settings settings)
        {
            if (settings == null) { throw new ArgumentNullException("settings"); }
            Settings = settings;
        }

        public IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly)
        {
            // Grouping makes each debtor appear once in the IN list. With 120 distinct debtor
            // numbers, three queries run, for 50, 50 and 20 numbers.
            foreach (var chunk in invoices.GroupBy(i => i.Debtor.Number).Chunk(50))
            {
                var command = connection.CreateCommand();
                command.CommandText = "SELECT KUNDENR CustomerNumber, KUNDENAVN Name, KUNDEADRESSE Address1, KUNDEPOSTNR ZipCode, KUNDEPOSTSTED City, KUNDETELEFON Phone FROM KUNDE972 WHERE GRUPPEID = " + Settings.ClientNumber + " and KUNDENR IN (" + string.Join(",", chunk.Select(d => FormatCustomerNumber(d.Key))) + ")";
                if (Settings.CommandTimeout != null) { command.CommandTimeout = Settings.CommandTimeout.Value; }
                IDataReader dataReader;
                try
                {
                    dataReader = command.ExecuteReader();
                }
                catch (Exception ex)
                {
                    // Wraps the error with the full SQL text so the failing query shows up in the
                    // log.
                    throw new Exception("Failed to execute command: " + Environment.NewLine + command.CommandText, ex);
                }
                using (var reader = dataReader)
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
                                City = reader[4].ToString()
                            },
                            Phone = reader[5].ToString()
                        };
                        // Matches the returned customer number to the group whose key is exactly
                        // that string; Single throws if there is no such group.
                        foreach (var invoice in chunk.Single(d => d.Key == debtor.Number))
                        {
                            invoice.Debtor = debtor;
                            yield return invoice;
                        }
                    }
                }
                // Any invoice still without a debtor name had no matching customer row. Its
                // invoices are not yielded, and enumeration stops at the first one.
                var x = chunk.SelectMany(ch => ch.Where(d => string.IsNullOrEmpty(d.Debtor.Name)));
                foreach (var invoice in x)
                {
                    throw new Exception("Failed to read debtor info for " + invoice.Debtor.Number);
                }
            }
        }

        /// <summary>
        /// Normalizes a customer number so the IN list holds only plain integer literals. For
        /// example, " 0042 " becomes "42"; null, "A1" or an empty value throws FormatException.
        /// </summary>
        private static string FormatCustomerNumber(string customerNumber)
        {
            long number;
            if (customerNumber == null || !long.TryParse(customerNumber.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException("Invalid customer number: " + customerNumber);
            }
            return number.ToString(CultureInfo.InvariantCulture);
        }
    }
}
