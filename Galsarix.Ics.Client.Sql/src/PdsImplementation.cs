/*
 * Reads invoices for one accounting source over ODBC, using the connection string from the
 * settings. CreateSelectInvoicesCommand builds one SQL text that merges ledger and booking records
 * with customer, postal and trip data. GetInvoice then turns each result row into an invoice, on
 * top of what the base class reads. Only full invoice exports are served: open-items-only requests
 * and payments both throw NotSupportedException. The query's column aliases, such as
 * InvoiceNumber, BookingNumber, TripName and TripDeparture, are the names GetInvoice reads, so
 * renaming one side means renaming the other.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
    public class PdsImplementation : SqlImplementationBase<PdsSettings>
    {
        public PdsImplementation(PdsSettings settings)
            : base(settings)
        {
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OdbcConnection(Settings.ConnectionString);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // The integer read here overrides the number the base reader set, and format "0" gives
            // plain digits with no group separators, so 1234 becomes "1234".
            var invoiceNumber = reader.ReadInt("InvoiceNumber");
            invoice.Number = invoiceNumber;
            invoice.NumberFormatted = invoiceNumber.ToString("0");
            invoice.InvoiceNumber = invoiceNumber.ToString("0");
            // Text is rebuilt from scratch: first a booking line, then a trip line, each ended
            // with Environment.NewLine.
            invoice.Text = "";
            var bookingNumber = reader.ReadString("BookingNumber");
            if (!string.IsNullOrEmpty(bookingNumber))
            {
                // A KID is produced only for rows that carry a booking number; ledger rows select
                // NULL BookingNumber and keep whatever KID the base reader gave them.
                invoice.Kid = Kid.GenerateStandardKid("{I:6}{M10}", "", bookingNumber, null);
                invoice.Text += "Booking no. " + bookingNumber + Environment.NewLine;
            }

            var tripName = reader.ReadString("TripName");
            var tripDeparture = ReadDate(reader, "TripDeparture");
            // The trip line needs a trip name, so a departure date without a name is dropped; the
            // date is written in the current culture's short date format.
            if (!string.IsNullOrEmpty(tripName))
            {
                invoice.Text += tripName;
                if (tripDeparture.HasValue)
                {
                    invoice.Text += " " + tripDeparture.Value.ToShortDateString();
                }
                invoice.Text += Environment.NewLine;
            }

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }
            if (exportOpenOnly)
            {
                throw new NotSupportedException("exportOpenOnly==true is not supported");
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // The inner UNION gives both record kinds the same column list, with 0 as TripNumber
            // and NULL as BookingNumber for ledger rows, and UNION removes identical rows. The
            // INNER JOIN on kunde drops records whose customer number has no match, while the
            // outer joins leave City and the trip columns NULL. The closing "where 1=1" lets each
            // later filter be appended with a leading "and".
            var query =
                "SELECT" +
                " r.*," +
                " k.Navn Name," +
                " k.adresse_1 Address1," +
                " k.adresse_2 Address2," +
                " k.postnr ZipCode," +
                " z.poststed City," +
                " k.Telefon Phone," +
                " k.mobil CellPhone," +
                " k.e_post_adresse Email," +
                " k.foretaksnr OrganisationNumber," +
                " t.beskrivelse TripName," +
                " t.avreisedato TripDeparture," +
                " 'NO' LanguageCode," +
                " 'NOK' CurrencyCode" +
                " FROM (" +
                "select 'LedgerRecord' InvoiceType," +
                " NULL BookingNumber," +
                " nr CustomerNumber," +
                " bilagsnr InvoiceNumber," +
                " belop Amount," +
                " tekst RecordType," +
                " dato InvoiceDate," +
                " forfall DueDate," +
                " 0 TripNumber" +
                " from reskontro rk where bilagstype=1" +
                " UNION" +
                " select 'BookingRecord' InvoiceType," +
                " bookingnr BookingNumber," +
                " kundenr CustomerNumber," +
                " bilagsnr InvoiceNumber," +
                " belop Amount," +
                " tekst RecordType," +
                " dato InvoiceDate," +
                " forfall DueDate," +
                " turnr TripNumber" +
                " from reskontro_booking b" +
                " ) r" +
                " INNER JOIN kunde k ON r.CustomerNumber = k.kundenr" +
                " LEFT OUTER JOIN poststed z ON z.postnr = k.postnr" +
                " LEFT OUTER JOIN tur_booking t ON t.turnr = r.TripNumber" +
                " where 1=1 ";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query += " and (" + Settings.SqlFilter + ")";
            }

            if (range.From.HasValue)
            {
                // The range limits apply to the InvoiceNumber alias from the inner query and
                // include both ends.
                query += " and InvoiceNumber >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                query += " and InvoiceNumber <= " + range.To.Value;
            }

            if (Settings.StartDate.HasValue)
            {
                // The start date is quoted as an invariant yyyy-MM-dd literal, so the local
                // culture cannot change its form.
                query += string.Format($" AND r.InvoiceDate >= " +
                    "'{0}'", Settings.StartDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }

            command.CommandText = query;
            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            throw new NotSupportedException("Payments are not supported");
        }

        protected override System.Collections.Generic.IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            // A null or empty database query yields null rather than an empty sequence.
            return String.IsNullOrEmpty(databaseQuery) ? null : base.FetchDatabases(connection, databaseQuery);
        }
    }
}
