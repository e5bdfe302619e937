/*
 * Reads invoices for one company from an accounting database and turns each row into an Invoice,
 * using the base class for the shared mapping. CreateSelectInvoicesCommand builds the SQL text
 * from the settings and the requested voucher-number range. GetInvoice then post-processes each
 * row the base has mapped, replacing the debtor's address with one parsed from the free-text payer
 * column. The injected AddressExtractor is the only state kept besides the settings.
 */
using System;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
    public class ExtensorImplementation : SqlImplementationBase<ExtensorSettings>
    {
        private readonly AddressExtractor _addressExtractor;

        public ExtensorImplementation(ExtensorSettings settings, AddressExtractor addressExtractor) : base(settings)
        {
            _addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));
        }

        /// <summary>
        /// Relies on the base mapping to create the Debtor; the payer text then replaces the
        /// address on that debtor.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            if (invoice.Debtor == null)
                throw new Exception($"Debtor was not set on {invoice}");

            // The payer column holds pipe-separated parts with the name first; for example
            // "Name|Street 1|1234 Town," loses its trailing comma and splits into three parts. A
            // null column becomes "", which splits into one empty part, so First() below never
            // throws.
            var debtorInformationRows = (reader.ReadString("PayerInformation") ?? "").Trim(' ', ',').Split("|");
            // Every part after the name goes to the extractor as a separate line; when no address
            // comes back, an empty Address is used so the Name assignment below still has a
            // target.
            var debtorAddress = _addressExtractor.Extract(string.Join(Environment.NewLine, debtorInformationRows.Skip(1)), false).AsWcfAddress() ?? new Address();
            debtorAddress.Name = debtorInformationRows.First();
            invoice.Debtor.Address = debtorAddress;

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Aliases such as PayerInformation and CreditInvoiceNumber name the values read back
            // per row; each customer field comes from the company row when one is joined and
            // otherwise from the patient row.
            var select = @"SELECT 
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

            // Remainder is the outstanding amount, Belop minus Betalt, and is selected only when
            // open vouchers are requested.
            if (exportOpenOnly)
                select += ", t.Belop-t.Betalt Remainder";
            
            // CashInvoice is 1 when the row's Kontant flag is set or the configured SQL condition
            // holds; without a condition the raw flag is returned.
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                select +=
                    $", CASE WHEN t.Kontant = 1 OR ({Settings.CashInvoiceCriteria}) THEN 1 ELSE 0 END CashInvoice";
            }
            else
                select += ", t.Kontant CashInvoice";
            // The two monitoring flag columns exist in the result only when their criteria are
            // configured.
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                select +=
                    $", CASE WHEN ({Settings.NoInvoiceMonitoringCriteria}) THEN 1 ELSE 0 END NoMonitoring";
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                select +=
                    $", CASE WHEN ({Settings.NoDebtorMonitoringCriteria}) THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            select += " FROM [Regnskap] t ";
            // Self-join: for a credit note, i is the voucher named in KreditNotaTil, so the
            // customer comes from the credited invoice; for other rows ISNULL falls back to the
            // row's own BilagsNr and i is the row itself.
            select += "LEFT OUTER JOIN [Regnskap] i ON i.EnhetID = t.EnhetID AND i.BilagsNr = ISNULL(t.KreditNotaTil, t.BilagsNr) ";
            // Rows with neither a company nor a patient customer are dropped, and only vouchers
            // whose EnhetID equals the configured CompanyId are read.
            select +=
                $@"LEFT OUTER JOIN [Bedrifter] c ON c.RegID = i.BedriftID
             LEFT OUTER JOIN [Pasientinformasjon] p ON p.PasientID = i.PersonID
             WHERE ISNULL(c.RegID, p.PasientID) IS NOT NULL AND t.EnhetID = {Settings.CompanyId}";

            // Any non-zero remainder counts as open, including a negative balance.
            if (exportOpenOnly)
                select += " and t.Belop-t.Betalt <> 0";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                select += " and (" + Settings.SqlFilter + ") ";
            }
            // Both bounds are inclusive and apply to BilagsNr; a range with neither bound adds no
            // voucher-number filter.
            if (range.From.HasValue)
            {
                select += " AND t.BilagsNr >= " + range.From.Value;
            }
            if (range.To.HasValue)
            {
                select += " AND t.BilagsNr <= " + range.To.Value;
            }
            // Vouchers dated before StartDate are skipped; the date is written as an eight-digit
            // yyyyMMdd literal with the invariant culture, so the text does not depend on the
            // machine's locale.
            if (Settings.StartDate.HasValue)
                select += $@" AND t.Dato >= '{Settings.StartDate.Value.ToString("yyyyMMdd",
                              System.Globalization.CultureInfo.InvariantCulture)}'";

            command.CommandText = select;
            return command;
        }
    }
}
