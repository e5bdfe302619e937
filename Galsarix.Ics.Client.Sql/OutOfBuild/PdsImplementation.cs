using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using System.Data.Odbc;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Represents PDS implementation.
    /// </summary>
    public class PdsImplementation : SqlImplementationBase<ServiceContracts.PdsSettings>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdsImplementation"/> class.
        /// </summary>
        /// <param name="settings">
        /// The implementation settings.
        /// </param>
        public PdsImplementation(ServiceContracts.PdsSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Creates the database connection.
        /// </summary>
        /// <returns>
        /// A none-opened database connection.
        /// </returns>
        protected override IDbConnection CreateConnection()
        {           
            return new OdbcConnection(this.Settings.ConnectionString);
        }

        /// <summary>
        /// Gets a new instance of the <see cref="Invoice"/> class mapping columns of the provided <paramref name="reader"/>.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <param name="debtor">
        /// Ther term debtor.
        /// </param>
        /// <returns>
        /// A new instance of the <see cref="Invoice"/> class.
        /// </returns>
        protected override ServiceContracts.Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            // Invoice number, formatted number and invoice number text all come from the same
            // integer column, so they never disagree.
            var number = ReadInt(reader, "InvoiceNumber");
            invoice.Number = number;
            invoice.NumberFormatted = number.ToString("0");
            invoice.InvoiceNumber = number.ToString("0");
            // Text starts empty and is built up line by line below; each part that is present ends
            // with a newline.
            invoice.Text = "";

            var bookingNumber = ReadString(reader, "BookingNumber");
            if (bookingNumber != null && !String.IsNullOrEmpty(bookingNumber)) {
                // The KID is generated from the booking number alone, so invoices without a
                // booking number keep whatever KID the base mapping set.
                invoice.Kid = FileFormats.Kid.GenerateStandardKid("{I:6}{M10}", String.Empty, bookingNumber, null);
                invoice.Text += "Booking no. " + bookingNumber + Environment.NewLine;
            }

            var productName = ReadString(reader, "TripName");
            var tripDeparture = ReadDate(reader, "TripDeparture");

            if (productName != null && !String.IsNullOrEmpty(productName)) {
                invoice.Text += productName;

                if (tripDeparture != null) {
                    // ToShortDateString follows the current thread culture, so the departure date
                    // format depends on the machine running the export.
                    invoice.Text += " " + tripDeparture.Value.ToShortDateString();
                }
                invoice.Text += Environment.NewLine;
            }

            return invoice;
        }

        /// <summary>
        /// Creates a command to select all open invoices.
        /// </summary>
        /// <param name="connection">
        /// An opened database connection.
        /// </param>
        /// <param name="transaction">
        /// An active database transaction.
        /// </param>
        /// <param name="exportOpenOnly">
        /// Flag indication whether to export open invoices only.
        /// </param>
        /// <returns>
        /// The created IDbCommand.
        /// </returns>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The range is read unconditionally below, so a null range would otherwise fail later
            // with a less useful error.
            if (range == null) {
                throw new ArgumentNullException("range");
            }
            // Only the full export is supported by this query; open-only export is rejected rather
            // than silently ignored.
            if (exportOpenOnly) {
                throw new NotSupportedException("exportOpenOnly==true is not supported");
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Both ledger records and booking records are merged by the UNION; ledger rows have no
            // booking number and trip number 0, so their trip join finds nothing. The trailing
            // "where 1=1" lets every filter below be appended with "and".
            var sql = @"SELECT r.*, k.Navn Name, k.adresse_1 Address1, k.adresse_2 Address2, k.postnr ZipCode, z.poststed City, k.Telefon Phone, k.mobil CellPhone, k.e_post_adresse Email, k.foretaksnr OrganisationNumber, t.beskrivelse TripName, t.avreisedato TripDeparture, 'NO' LanguageCode, 'NOK' CurrencyCode FROM (select 'LedgerRecord' InvoiceType, NULL BookingNumber, nr CustomerNumber, bilagsnr InvoiceNumber, belop Amount, tekst RecordType, dato InvoiceDate, forfall DueDate, 0 TripNumber from reskontro rk where bilagstype=1 UNION select 'BookingRecord' InvoiceType, bookingnr BookingNumber, kundenr CustomerNumber, bilagsnr InvoiceNumber, belop Amount, tekst RecordType, dato InvoiceDate, forfall DueDate, turnr TripNumber from reskontro_booking b ) r INNER JOIN kunde k ON r.CustomerNumber = k.kundenr LEFT OUTER JOIN poststed z ON z.postnr = k.postnr LEFT OUTER JOIN tur_booking t ON t.turnr = r.TripNumber where 1=1 ";
            if (!String.IsNullOrEmpty(this.Settings.SqlFilter)) {
                // The configured filter is wrapped in parentheses so an OR inside it cannot escape
                // the other conditions.
                sql += " and (" + this.Settings.SqlFilter + ")";
            }

            if (range.From != null) {
                sql += " and InvoiceNumber >= " + range.From.Value;
            }

            if (range.To != null) {
                sql += " and InvoiceNumber <= " + range.To.Value;
            }

            if (this.Settings.StartDate.HasValue) {
                // The date is formatted with the invariant culture so the literal reads the same
                // on any machine, e.g. 2015-03-01.
                sql += string.Format(" AND r.InvoiceDate >= '{0}'", this.Settings.StartDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }   

            command.CommandText = sql;
            return command;
        }

        protected override System.Data.IDbCommand CreateSelectPaymentsCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, Galsarix.Ics.ServiceContracts.Range range)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// An empty database query yields null instead of asking the base class to run it.
        /// </summary>
        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (String.IsNullOrEmpty(databaseQuery)) {
                return null;
            }
            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
