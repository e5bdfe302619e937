/*
 * Reads invoices from Invoice, Contact and ContactAddress tables and drops repeated invoice rows.
 * FetchInvoices creates a fresh set of seen invoice numbers before handing over to the base fetch,
 * and GetInvoice checks and fills that set for each row it maps, returning null for a number
 * already seen. FetchInvoices therefore has to run before GetInvoice in each fetch. Since the
 * query sorts by number and then date, the row kept for a repeated number is the one with the
 * earliest invoice date.
 */
using System;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using System.Collections.Generic;
using System.Data;
using Galsarix.Ics.FileFormats;
using System.Globalization;

namespace Galsarix.Ics.Client.Sql
{
    public class JobOfficeImplementation : SqlImplementationBase<JobOfficeSettings>
    {
        /// <summary>
        /// Null until FetchInvoices runs; calling GetInvoice before that would throw a
        /// NullReferenceException on Contains.
        /// </summary>
        private HashSet<string> _invoiceNumbers;

        public JobOfficeImplementation(JobOfficeSettings settings) : base(settings)
        {}

        protected override IEnumerable<IVoucher> FetchInvoices(ServiceContracts.Range range, bool exportOpenOnly)
        {
            // A new set on each fetch keeps numbers seen in an earlier run from suppressing
            // invoices in this one.
            _invoiceNumbers = new HashSet<string>();
            return base.FetchInvoices(range, exportOpenOnly);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, ServiceContracts.Range range)
        {
            var voucher = base.GetInvoice(reader, debtor, range);
            // Example: if two rows both map to NumberFormatted "1001", the first is returned and
            // recorded, and the second returns null.
            if(_invoiceNumbers.Contains(voucher.NumberFormatted)) {
                return null;
            } else {
                _invoiceNumbers.Add(voucher.NumberFormatted);
            }
            
            // When EqualText reports both address lines match, Address2 is cleared so the address
            // does not carry the same line twice.
            if(voucher.Debtor.Address.Address1.EqualText(voucher.Debtor.Address.Address2)) {
                voucher.Debtor.Address.Address2 = null;
            }
            return voucher;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, ServiceContracts.Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Optional columns come first: CashInvoice is 1 or 0 depending on the configured SQL
            // condition, and Remainder is selected only for open-only exports.
            var commandPattern =
                "SELECT ";
            if(!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                commandPattern += "CASE WHEN ("+ Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            if(exportOpenOnly)
                commandPattern +="i.RemainingAmount Remainder, ";
// InvoiceNo <> '0' excludes rows numbered '0'; {0} and {1} are later filled with the connection's
// database and the object owner.
commandPattern +="i.InvoiceNo InvoiceNumber, i.CustomerRef Reference, i.Description Text, i.InvoiceDate, i.InvoiceDueDate DueDate, i.NetAmount, i.Amount, i.KidNo KID, i.RoundingValue Rounding, c.Name Name, c.ContactNo CustomerNumber, c.OrgNo OrganisationNumber, a.Address1, a.Address2, a.PostalCode ZipCode, a.PostalSite City, a.Country, a.PhoneNo Phone FROM [{0}].[{1}].Invoice i INNER JOIN [{0}].[{1}].Contact c ON c.GContactID = i.GCustomerID INNER JOIN [{0}].[{1}].ContactAddress a ON a.GAddressID = i.GInvoiceAddressID WHERE i.InvoiceNo <> '0' ";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                commandPattern += " AND (" + Settings.SqlFilter + ") ";
            if (range.From.HasValue)
                commandPattern += " AND i.InvoiceNo >= " + range.From.Value;
            if (range.To.HasValue)
                commandPattern += " AND i.InvoiceNo <= " + range.To.Value;
            // Keeps any invoice whose remaining amount is not zero, including negative remainders.
            if (exportOpenOnly)
                commandPattern += " AND i.RemainingAmount <> 0";
            if (Settings.StartDate.HasValue)
                commandPattern += string.Format(" AND i.InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            commandPattern += " ORDER BY i.InvoiceNo, i.InvoiceDate";

            var formattedCommandText = string.Format(commandPattern, command.Connection.Database, Settings.ObjectOwner);
            command.CommandText = formattedCommandText;

            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, ServiceContracts.Range range)
        {
            throw new NotImplementedException();
        }
    }
}
