/*
 * Reads invoices from an Extensor database with one SQL query over the [Regnskap] table, whose
 * column aliases are the names the base importer reads. GetInvoice lets the base class build each
 * invoice and its debtor. It then replaces the debtor's address with one parsed from the
 * pipe-separated PayerInformation column. The address extractor is passed in by the caller and is
 * required.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Data;
    using System.Linq;
    using Library;
    using ServiceContracts;

    /// <summary>
    /// Represents an Extensor database importer
    /// </summary>
    public class ExtensorImplementation : SqlImplementationBase<ExtensorSettings>
    {
        /// <summary>
        /// Turns free-form multi-line text into an address; the constructor rejects null, so it is
        /// always set.
        /// </summary>
        private readonly FileFormats.AddressExtractor _addressExtractor;

        public ExtensorImplementation(ExtensorSettings settings, FileFormats.AddressExtractor addressExtractor)
            : base(settings)
        {
            if (addressExtractor == null)
            {
                throw new ArgumentNullException("addressExtractor");
            }

            _addressExtractor = addressExtractor;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            // The parsed address is assigned onto invoice.Debtor below, so a missing debtor fails
            // here with a message that names the invoice.
            if (invoice.Debtor == null)
            {
                throw new Exception("Debtor was not set on " + invoice);
            }

            var nameAndAddress = ReadString(reader, "PayerInformation") ?? "";
            // Trimming removes outer spaces and commas before splitting on "|". For example
            // "Name|Street 1|1234 Town," gives the name "Name", and the extractor receives "Street
            // 1" and "1234 Town" on two lines. An empty column yields one empty segment, so the
            // name is "" and the extractor gets an empty string.
            var lines = nameAndAddress.Trim(' ', ',').Split("|");
            var address = _addressExtractor.Extract(string.Join(Environment.NewLine, lines.Skip(1))).AsWcfAddress();
            // The name is set after extraction, so the first segment always wins over anything the
            // extractor put in Name.
            address.Name = lines.First();
            invoice.Debtor.Address = address;

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection,
            IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var sql =
@"SELECT 
t.RegId SourceEntryId,
t.KID, 
t.BilagsNr VoucherNumber,
t.Fritekst Text, 
t.BetaltAv PayerInformation, 
t.Belop Amount, 
t.Mva VatAmount, 
t.Dato InvoiceDate, 
t.Frist DueDate, 
ISNULL(c.RegID, p.PasientID) CustomerNumber,
ISNULL(c.Navn, p.Fornavn + ' ' + p.Etternavn) Name,
ISNULL(c.Epost, p.Epost) Email,
c.OrgNr OrganisationNumber,
p.TelefonnrHjemme PrivatePhone, 
p.TelefonnrJobb Phone,
p.TelefonnrMobil CellPhone,
t.KreditNotaTil CreditInvoiceNumber
";

            // Remainder is the amount minus what has been paid, and it is selected only when
            // exporting open items.
            if (exportOpenOnly)
                sql += ", t.Belop-t.Betalt Remainder ";

            // We set CashInvoice here based on CashInvoiceCriteria, or use the built in field if not present.
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                sql += ", CASE WHEN t.Kontant = 1 OR (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice";
            else
                sql += ", t.Kontant CashInvoice";

            // Each monitoring flag is 1 when its configured SQL predicate holds, otherwise 0; the
            // column is left out entirely when the setting is empty.
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                sql += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring";
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                sql += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring";

            sql += " FROM [Regnskap] t ";
            // For a credit note, i is the invoice row named by KreditNotaTil; for any other row
            // ISNULL falls back to t's own BilagsNr, so i is normally t itself. Either way, the
            // customer is looked up through the original invoice's company or person.
            sql += "LEFT OUTER JOIN [Regnskap] i ON i.EnhetID = t.EnhetID AND i.BilagsNr = ISNULL(t.KreditNotaTil, t.BilagsNr) ";
            // ISNULL prefers the company over the person for number, name and email, and the WHERE
            // clause drops rows that match neither.
            sql += 
@"LEFT OUTER JOIN [Bedrifter] c ON c.RegID = i.BedriftID
             LEFT OUTER JOIN [Pasientinformasjon] p ON p.PasientID = i.PersonID
             WHERE ISNULL(c.RegID, p.PasientID) IS NOT NULL AND t.EnhetID = " + Settings.CompanyId;

            if (exportOpenOnly)
                sql += " and t.Belop-t.Betalt <> 0";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " and (" + Settings.SqlFilter + ") ";
            // Range bounds are inclusive and apply to BilagsNr.
            if (range.From.HasValue)
                sql += " AND t.BilagsNr >= " + range.From.Value;
            if (range.To.HasValue)
                sql += " AND t.BilagsNr <= " + range.To.Value;
            // The start date is written as an eight-digit year-month-day literal using the
            // invariant culture, so the machine's regional settings do not change it.
            if (Settings.StartDate.HasValue)
                sql += string.Format(" AND t.Dato >= '{0}'", Settings.StartDate.Value.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));

            command.CommandText = sql;

            return command;
        }
    }
}
