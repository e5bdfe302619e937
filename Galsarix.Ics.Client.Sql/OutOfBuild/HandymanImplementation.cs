/*
 * Adapts the shared SQL invoice exporter to a Handyman database. It builds the SELECT statements
 * for invoices and invoice lines against tables under the configured object owner, and patches a
 * missing debtor phone while reading invoice rows. The Phone2 column read in GetInvoice comes from
 * the invoice query built here. Payment export is not supported.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Locates an invoice to resend or export, and exports from a Handyman SQL Server
    /// </summary>
    public class HandymanImplementation : SqlImplementationBase<HandymanSettings>
    {
        #region Constructors

        /// <summary>
        /// Creates a new SQL executor from the given settings
        /// </summary>
        /// <param name="settings">The settings of the SQL  job</param>
        public HandymanImplementation(HandymanSettings settings)
            : base(settings)
        {
        }

        #endregion

        /// <summary>
        /// Keeps the base result and fills the phone from the Phone2 column only when it is null or
        /// empty, so the reader must carry that alias.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            if (string.IsNullOrEmpty(invoice.Debtor.Phone))
            {
                invoice.Debtor.Phone = reader.ReadString("Phone2");
            }

            return invoice;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (invoices == null)
            {
                throw new ArgumentNullException("invoices");
            }

            // With invoice lines disabled no command is built and null is returned.
            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            // Amount adds VAT to the line sum, so MVA 25 and SumPris 100 give 125. Lines whose
            // Ekskluder is nonzero are left out.
            var commandText = string.Format(
                @"SELECT 
                            i.Fakturanummer InvoiceNumber, 
                            (l.MVA + l.SUMPRIS) Amount, 
                            l.MVA VatAmount, 
                            l.SumPris NetAmount, 
                            l.Beskrivelse [Text],
                            l.Rabatt DiscountPercentage, 
                            l.[Enhet] UnitCode,
                            l.[Antall] Quantity,
                            l.[Varenummer] ProductNumber
                            FROM [{0}].[Fakturalinje] l
                            INNER JOIN [{0}].[Faktura] i ON i.ID_Faktura = l.FR_Faktura
                            WHERE l.Ekskluder = 0",
                Settings.ObjectOwner);

            // Numbers are quoted with single quotes doubled, so 101 and 10'2 give IN
            // ('101','10''2'). A null number becomes '', which the <> '' test never matches, and
            // an empty array yields IN ('') with no rows.
            commandText += string.Format(
                @" AND i.Fakturanummer <> '' AND i.Fakturanummer IS NOT NULL 
                    AND i.Fakturanummer IN ('{0}')",
                string.Join("','", invoices.Select(i => (i.NumberFormatted ?? string.Empty).Replace("'", "''")).ToArray()));

            // Sorting by invoice number, then line id, keeps each invoice's lines together and in
            // their stored order.
            commandText += " ORDER BY i.Fakturanummer, l.ID_Fakturalinje";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;

            return command;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection, 
            IDbTransaction transaction, 
            bool exportOpenOnly,
            Range range)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "SELECT ";
            // Either customer number source is aliased CustomerNumber, so readers see the same
            // column name.
            command.CommandText += Settings.UseExternalCustomerNumber ? "k.IdBaksystem" : "k.KundeNr";
            // NetAmount strips VAT and adds rounding, so 1250 - 250 + 0.4 gives 1000.4. The left
            // joins keep invoices with no customer or address, leaving those columns null.
            command.CommandText += string.Format(@" CustomerNumber, 
f.ID_Faktura SourceEntryId, 
k.KundeNavn Name,
RTRIM(a.Adresse1 + ' ' + a.Gatenummer) Address1,
a.Adresse2 Address2,
a.Postnummer ZipCode,
a.Poststed City,
k.Tlf1 Phone,
k.Tlf2 Phone2,
k.ePostAdresse Email, 
k.OrgNummer OrganisationNumber, 
f.Fakturanummer InvoiceNumber,
f.Fakturadato InvoiceDate,
f.Beskrivelse Text,
f.Forfallsdato DueDate,
f.FakturaBelop Amount,
f.MVA VatAmount,
f.FakturaBelop - f.MVA + f.Avrunding NetAmount,
f.KID,
f.DeresReferanse Reference,
f.LevertDato DeliveryDate
FROM {0}.Faktura f
left join {0}.Kunde k on k.KundeNr = f.FR_Kunde
left join {0}.Adresse a on a.ID_Adresse = k.FR_Adresse
where f.Fakturanummer is not null", this.Settings.ObjectOwner);

            // The parentheses keep any OR inside the custom filter from escaping the surrounding
            // AND conditions.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                command.CommandText += " and (" + this.Settings.SqlFilter + ")";
            }

            // Bounds are inclusive and added as bare numbers, so From 100 and To 200 select
            // invoice numbers 100 through 200.
            if (range.From.HasValue)
            {
                command.CommandText += " and f.Fakturanummer >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                command.CommandText += " and f.Fakturanummer <= " + range.To.Value;
            }

            if (exportOpenOnly)
            {
                // Open means no payment date and a positive amount, which excludes zero invoices
                // and credit notes.
                command.CommandText += " and (f.BetaltDato IS NULL AND f.FakturaBelop > 0)";
            }

            if(Settings.StartDate != null)
            { 
                // The invariant culture keeps the date literal in yyyy/MM/dd whatever the current
                // culture's separators are.
                command.CommandText += string.Format(" AND f.Fakturadato >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            command.CommandText += " order by f.Fakturanummer";
            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            // Payments cannot be selected from this source, so any call throws.
            throw new NotSupportedException();
        }
    }
}
