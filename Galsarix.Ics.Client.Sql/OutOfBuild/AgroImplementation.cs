/*
 * Reads invoices from Firebird with one of two queries chosen by export mode: all invoices, or
 * open entries that union unpaid invoices with unallocated payments. The mode is saved in
 * _openOnly when the select command is built and read while each row is mapped. The command must
 * therefore be created before rows are read, and concurrent exports on one instance would share
 * the flag. Mapping adds Norwegian codes and, in open-only mode, takes the voucher date and
 * classifies rows as interest-and-fees invoices or payments.
 */
using System;
using System.Data;
using System.Globalization;

using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class AgroImplementation : SqlImplementationBase<AgroSettings>
    {
        /// <summary>
        /// Written by CreateSelectInvoicesCommand and read by GetInvoice; false until a command is
        /// built.
        /// </summary>
        private bool _openOnly;

        public AgroImplementation(AgroSettings settings) : base(settings) { }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range);
            //The address has been read already - just need to add country Norway
            invoice.Debtor.Address.CountryCode = "NO";
            invoice.Debtor.Address.Country = "Norge";
            invoice.Currency = "NOK";
            invoice.LanguageCode = "NO";

            // If exporting open only the invoice date should be the original invoice date - it's neat to have the number of days
            // since the voucher
            if (_openOnly)
            {
                // The date is parsed from VoucherDate followed by VoucherYear against ddMMyyyy, so
                // VoucherDate is expected to supply day and month and VoucherYear four digits.
                invoice.Date = (ReadString(reader, "VoucherDate") + ReadString(reader, "VoucherYear")).ParseDateExact(
                    "ddMMyyyy");
                // When exporting invoices that already are in the system (because they have been invoiced previously)
                // this check shows that they are actually payments or credit memos and not a new invoices as you might expect.
                // We also make sure that the Voucher number and date are shown as the invoice number and date to avoid
                // problems with due date not being after invoice date.

                bool isPayment = ReadBoolean(reader, "IsPayment") == true;

                string number;
                string kid;
                // Interest-and-fees text takes precedence over the payment flag, and its parsed
                // number and KID replace the invoice number and synchronization reference. A NULL
                // IsPayment is not equal to true, so it counts as not a payment.
                if (invoice.Text.IsInterestAndFees(out number, out kid))
                {
                    invoice.InvoiceNumber = number;
                    invoice.SynchronizationReference = kid;
                    invoice.VoucherType = VoucherType.InterestAndFeesInvoice;

                }
                else if (isPayment)
                {
                    invoice.VoucherType = VoucherType.Payment;
                    // Year followed by the voucher number padded to six digits: voucher 123 gives
                    // the year then 000123.
                    invoice.NumberFormatted = invoice.Date.Year + ReadString(reader, "VoucherNumber").PadLeft(6, '0');
                    // An unset due date read as DateTime.MinValue becomes null, and the "0"
                    // invoice number that unlinked payments carry becomes null too.
                    if (invoice.DateDue == DateTime.MinValue)
                        invoice.DateDue = null;
                    if (invoice.InvoiceNumber == "0")
                        invoice.InvoiceNumber = null;

                }

            }

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // Recorded before anything else so GetInvoice sees the mode for the rows this command
            // returns.
            _openOnly = exportOpenOnly;
            if (range == null) throw new ArgumentNullException("range");
            if (exportOpenOnly) return CreateSelectOpenEntriesCommand(connection, transaction, range);
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // Inner joins drop any invoice lacking a customer, address or order row. Name joins
            // first and last name, with COALESCE turning a missing part into an empty string and
            // TRIM removing the extra space. WHERE 1=1 lets every optional clause start with AND.
            var queryFormat = "SELECT i.FAKTURANR InvoiceNumber, i.FakturaDato InvoiceDate, i.Forfallsdato DueDate, (i.AvgGrl + i.AvgFri) NetAmount, i.Mva VatAmount, i.Fakturasum Amount, i.KID Kid, i.KUNDENR CustomerNumber, TRIM(COALESCE(c.Fornavn,'') || ' ' || COALESCE(c.Etternavn,'')) AS Name, a.ADRESSE1 Address1, a.ADRESSE2 Address2, a.POSTNR ZipCode, a.POSTSTED City, c.PRIVATTELEFON AS PrivatePhone, c.TELEFON1 AS Phone, c.EPOST AS Email, c.ORGANISASJONSNR OrganisationNumber, o.DERESREF Reference FROM AG_FAKTURA i INNER JOIN AG_RESKONTRO c ON c.KONTONR = i.KUNDENR INNER JOIN AG_RESKONTRO_ADR a ON a.KONTONR = i.KUNDENR INNER JOIN AG_ORDRE o ON o.FAKTURANR = i.FAKTURANR WHERE 1=1 ";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                queryFormat += " AND (" + Settings.SqlFilter + ") ";
            if (range.From.HasValue)
                queryFormat += " AND i.FAKTURANR >= " + range.From.Value;
            if (range.To.HasValue)
                queryFormat += " AND i.FAKTURANR <= " + range.To.Value;
            // Written as an invariant yyyy/MM/dd literal so the text does not vary with machine
            // culture.
            if (Settings.StartDate.HasValue)
                queryFormat += string.Format(" AND i.Fakturadato >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            queryFormat += " ORDER BY i.Fakturanr";
            command.CommandText = queryFormat;
            return command;
        }

        public string CreateSelectOpenEntriesQuery(Range range)
        {

            // The inner union has open invoices with a nonzero remainder (IsPayment 0) and
            // payments with a nonzero used amount linked to no invoice or credit note (IsPayment
            // 1). For payments, the used amount is negated into Amount and Remainder. Each row
            // joins its voucher by year and number for date, number and text. The order join is
            // outer and skipped for invoice number 0 or NULL.
            var queryFormat =
                @"SELECT t.*, b.AAR VoucherYear, b.DATO VoucherDate, b.BILAGSNR VoucherNumber, b.TEKST Text, TRIM(COALESCE(c.Fornavn,'') || ' ' || COALESCE(c.Etternavn,'')) AS Name, a.ADRESSE1 Address1, a.ADRESSE2 Address2, a.POSTNR ZipCode, a.POSTSTED City, c.PRIVATTELEFON AS PrivatePhone, c.TELEFON1 AS Phone, c.EPOST AS Email, c.ORGANISASJONSNR OrganisationNumber, o.DERESREF Reference FROM (SELECT    0 AS IsPayment, AAR tYear, KONTONR CustomerNumber, FORFALLSDATO DueDate, FAKTURANR InvoiceNumber, BILAGSNR VoucherNumber, BELOP Amount, REST Remainder, KID Kid FROM AG_PMP_FAKTURA i WHERE i.REST <> 0 UNION SELECT 1 AS IsPayment, ARSTALL tYear, KONTONR CustomerNumber, FORFALLSDATO DueDate, FAKTURANR InvoiceNumber, BILAGSNR VoucherNumber, -BRUKT Amount, -BRUKT Remainder, NULL Kid FROM AG_PMP_BETALING b WHERE b.BRUKT <> 0 AND (b.FAKTURANR = 0 OR b.FAKTURANR IS NULL) AND (b.KREDITNOTANR = 0 OR b.KREDITNOTANR IS NULL)) AS t INNER JOIN AG_BILAG b ON b.AAR = t.tYear AND b.BILAGSNR = t.VoucherNumber INNER JOIN AG_RESKONTRO c ON c.KONTONR = t.CustomerNumber INNER JOIN AG_RESKONTRO_ADR a ON a.KONTONR = t.CustomerNumber LEFT OUTER JOIN AG_ORDRE o ON o.FAKTURANR = t.InvoiceNumber AND t.InvoiceNumber <> 0 AND t.InvoiceNumber IS NOT NULL WHERE t.Remainder <> 0";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                queryFormat += " AND (" + Settings.SqlFilter + ") ";
            // Payment rows carry 0 or NULL in InvoiceNumber, so a From bound above 0 leaves them
            // out.
            if (range.From.HasValue)
                queryFormat += " AND t.InvoiceNumber >= " + range.From.Value;
            if (range.To.HasValue)
                queryFormat += " AND t.InvoiceNumber <= " + range.To.Value;
            // Only StartDate's year is compared with the voucher year, so earlier entries from
            // that same year stay included.
            if (Settings.StartDate.HasValue)
                queryFormat += string.Format(" AND b.AAR >= {0} ", Settings.StartDate.Value.Year);

            queryFormat += " ORDER BY t.InvoiceNumber";


            return queryFormat;
        }

        protected IDbCommand CreateSelectOpenEntriesCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = CreateSelectOpenEntriesQuery(range);
            return command;
        }

        protected override IDbConnection CreateConnection()
        {
            return new FirebirdSql.Data.FirebirdClient.FbConnection(Settings.ConnectionString);
        }

        protected override System.Collections.Generic.IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (string.IsNullOrEmpty(databaseQuery)) return null;
            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
