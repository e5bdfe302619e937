/*
 * Builds the SQL text that selects invoices and invoice lines from the Handyman tables, using the
 * schema in Settings.ObjectOwner, and adds Handyman fields to what the base class reads from each
 * row. The invoice query supplies aliases that GetInvoice and GetDeliveryAddress read by name,
 * such as Phone2, DeliveryAddressFormatted and Rekvisisjon. The line query supplies the equipment
 * columns, which GetInvoiceLine stores as line properties. AddLinesToInvoice reads those line
 * properties back and copies them onto the invoice. Delivery addresses are parsed from one
 * formatted text column by the injected AddressExtractor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Sql
{
    public class HandymanImplementation : SqlImplementationBase<HandymanSettings>
    {
        private readonly Galsarix.Ics.FileFormats.AddressExtractor _addressExtractor;

        public HandymanImplementation(HandymanSettings settings, Galsarix.Ics.FileFormats.AddressExtractor addressExtractor) : base(settings)
        {
            _addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));
        }

        /// <summary>
        /// Lets the base class build the invoice and debtor first. The reader must be on a row of
        /// the CreateSelectInvoicesCommand query, because Phone2, DeliveryAddressFormatted and
        /// Rekvisisjon are aliases defined only there.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            // Phone2 is used only when Phone is null or empty, so a non-empty Phone is never
            // replaced.
            if (string.IsNullOrEmpty(invoice.Debtor.Phone))
            {
                invoice.Debtor.Phone = reader.ReadString("Phone2");
            }

            // These keys are written as literals but equal
            // HandymanCustomProperty.DeliveryAddressFormatted and OrderRequisition, so renaming a
            // constant does not change them here.
            invoice.Properties = invoice.Properties
                                        .AddArray("Handyman.DeliveryAddressFormatted", reader.ReadString("DeliveryAddressFormatted"))
                                        .AddArray("Handyman.Order.Requisition", reader.ReadString("Rekvisisjon"));

            return invoice;
            
        }
        
        protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
        {
            base.AddLinesToInvoice(lines, invoice);

            invoice.Properties = invoice.Properties
                .AddArray(HandymanCustomProperty.EquipmentNumber, lines.Select(l => l.PropertiesDictionary.TryGet(HandymanCustomProperty.EquipmentNumber)).FirstOrDefault(en => en.IsNotNullOrEmpty()))
                .AddArray(HandymanCustomProperty.EquipmentExternalNumber, lines.Select(l => l.PropertiesDictionary.TryGet(HandymanCustomProperty.EquipmentExternalNumber)).FirstOrDefault(en => en.IsNotNullOrEmpty()))
                .AddArray(HandymanCustomProperty.EquipmentName, lines.Select(l => l.PropertiesDictionary.TryGet(HandymanCustomProperty.EquipmentName)).FirstOrDefault(en => en.IsNotNullOrEmpty()));
        }

        protected override Address GetDeliveryAddress(IDataReader reader)
        {
            var deliveryAddressFormatted = reader.ReadString("DeliveryAddressFormatted");
            // Parses with the flag set to true and keeps that address if it is not empty under the
            // same flag's test. Otherwise it parses the same text again with the flag false and
            // returns that result, whatever it holds.
            var address = _addressExtractor.Extract(deliveryAddressFormatted, true).AsWcfAddress();

            if (!Galsarix.Ics.FileFormats.AddressExtensions.IsNullOrEmpty(address, true))
            {
                return address;
            }

            return _addressExtractor.Extract(deliveryAddressFormatted, false).AsWcfAddress();
        }

        /// <summary>
        /// A null array is rejected. An empty array still produces a command.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, params Invoice[] invoices)
        {
            if (invoices == null)
            {
                throw new ArgumentNullException(nameof(invoices));
            }

            // When line fetching is switched off, null is returned instead of a command.
            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            var query = GetSelectInvoiceLinesQuery(invoices);

            var lineCommand = connection.CreateCommand();
            lineCommand.Transaction = transaction;
            lineCommand.CommandText = query;
            return lineCommand;
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            // The equipment aliases are filled only in the product half of
            // GetSelectInvoiceLinesQuery and are NULL for description rows.
            var line = base.GetInvoiceLine(reader);
            // Add line.Properties to be used in AddLinesToInvoice implementation
            line.Properties = line.Properties
                .AddArray(HandymanCustomProperty.EquipmentNumber, reader.ReadString("EquipmentNumber"))
                .AddArray(HandymanCustomProperty.EquipmentExternalNumber, reader.ReadString("EquipmentExternalNumber"))
                .AddArray(HandymanCustomProperty.EquipmentName, reader.ReadString("EquipmentName"));
            return line;
        }

        /// <summary>
        /// Returns two kinds of rows in one result. Description rows have IsProductLine 0, text and
        /// NULL amounts. Product rows have IsProductLine 1 and carry amounts, quantity, product
        /// number and equipment data. For product rows, the equipment name and external number come
        /// from an optional installation join.
        /// </summary>
        public string GetSelectInvoiceLinesQuery(IEnumerable<Galsarix.Ics.FileFormats.IVoucher> invoices)
        {
            // Description rows come from the descriptions of the order an invoice was made from,
            // and rows with Intern set are skipped. Product rows skip excluded lines and invoices
            // whose number is empty or null. Product Amount is VAT plus net, so MVA 25 and SUMPRIS
            // 100 give 125. UNION drops rows that are identical in every column.
            var query = "SELECT * FROM \r\n                            (\r\n                            SELECT \r\n                            0 AS IsProductLine, \r\n                            f.Fakturanummer InvoiceNumber, \r\n                            d.IdBeskr LineId, \r\n                            NULL AS Amount, \r\n                            NULL AS VatAmount, \r\n                            NULL AS NetAmount, \r\n                            d.Tekst AS [Text],\r\n                            NULL AS DiscountPercentage, \r\n                            NULL AS UnitCode, \r\n                            NULL AS Quantity, \r\n                            NULL AS ProductNumber,\r\n                            NULL AS EquipmentNumber,\r\n\t\t                    NULL AS EquipmentName,\r\n                            NULL AS EquipmentExternalNumber \r\n                            FROM [" + Settings.ObjectOwner + "].Beskrivelse d \r\n                            INNER JOIN [" + Settings.ObjectOwner + "].Ordre o ON d.IdOrdre = o.IdOrdre\r\n                            INNER JOIN [" + Settings.ObjectOwner + "].Faktura f ON f.FR_Ordre = o.IdOrdre\r\n                            WHERE d.Intern = 0\r\n\r\n                            UNION SELECT \r\n                            1 AS IsProductLine, \r\n                            f.Fakturanummer InvoiceNumber, \r\n                            l.ID_Fakturalinje LineId, \r\n                            (l.MVA + l.SUMPRIS) Amount, \r\n                            l.MVA VatAmount, \r\n                            l.SumPris NetAmount, \r\n                            l.Beskrivelse [Text],\r\n                            l.Rabatt DiscountPercentage, \r\n                            l.[Enhet] UnitCode,\r\n                            l.[Antall] Quantity,\r\n                            l.[Varenummer] ProductNumber,\r\n                            l.[FR_Installation] EquipmentNumber,\r\n                            i.[Name] EquipmentName,\r\n                            i.IdBackoffice EquipmentExternalNumber \r\n                            FROM [" + Settings.ObjectOwner + "].[Fakturalinje] l\r\n                            INNER JOIN [" + Settings.ObjectOwner + "].[Faktura] f ON f.ID_Faktura = l.FR_Faktura\r\n                            LEFT OUTER JOIN [" + Settings.ObjectOwner + "].[Installation] i ON i.ID_Installation = l.FR_Installation\r\n                            WHERE l.Ekskluder = 0 AND f.Fakturanummer <> '' AND f.Fakturanummer is NOT NULL) AS s ";

            // Single quotes in each number are doubled inside the quoted IN list, so O'B becomes
            // 'O''B'. A null NumberFormatted joins as an empty string.
            query += "WHERE s.InvoiceNumber IN ('" + string.Join("','", invoices.Select(i => i.NumberFormatted?.Replace("'", "''")).ToArray()) + "')";

            // Description rows sort ahead of all product rows, then rows group by invoice number
            // and line id.
            query += " ORDER BY s.IsProductLine, s.InvoiceNumber, s.LineId";

            return query;
        }

        /// <summary>
        /// Every optional filter below is appended with AND after the fixed not-null condition, and
        /// ORDER BY is added last so it stays at the end of the text.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            var invoicesCommand = connection.CreateCommand();
            invoicesCommand.Transaction = transaction;

            invoicesCommand.CommandText = "SELECT ";
            invoicesCommand.CommandText += (Settings.UseExternalCustomerNumber ? "k.IdBaksystem" : "k.KundeNr") + " CustomerNumber, ";

            invoicesCommand.CommandText += (Settings.UseExternalOrderNumber ? "o.IdBaksystem" : "o.IdOrdre") + " OrderNumber, ";

            // The left joins keep an invoice even when its customer, address, order or department
            // row is missing; those columns are then NULL. NetAmount adds the rounding back and
            // Rounding flips its sign. With FakturaBelop 1000, MVA 200 and Avrunding 0.40, the row
            // gets NetAmount 800.40 and Rounding -0.40.
            invoicesCommand.CommandText += @" 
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
-f.Avrunding Rounding, 
f.KID,
f.VaarReferanse OurReference,
f.DeresReferanse Reference,
f.LevertDato DeliveryDate,
f.Leveringssted DeliveryAddressFormatted,
o.Rekvisisjon,
o.FR_Avdeling DepartmentCode, 
dep.Navn Department 
FROM " + Settings.ObjectOwner + @".Faktura f
left join " + Settings.ObjectOwner + @".Kunde k on k.KundeNr = f.FR_Kunde
left join " + Settings.ObjectOwner + @".Adresse a on a.ID_Adresse = k.FR_Adresse
left join " + Settings.ObjectOwner + @".Ordre o on o.IdOrdre = f.FR_Ordre
left join " + Settings.ObjectOwner + @".Avdeling dep on dep.ID_Avdeling = o.FR_Avdeling 
where f.Fakturanummer is not null";


            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                // The parentheses keep an OR inside the configured filter from escaping the AND
                // chain.
                invoicesCommand.CommandText += " and (" + Settings.SqlFilter + ")";
            }

            // Bounds are inserted as bare numbers, not quoted text, and either bound may be given
            // alone. For example, From 100 with To 200 adds >= 100 and <= 200.
            if (range.From.HasValue)
            {
                invoicesCommand.CommandText += " and f.Fakturanummer >= " + range.From.Value.ToString();
            }

            if (range.To.HasValue)
            {
                invoicesCommand.CommandText += " and f.Fakturanummer <= " + range.To.Value.ToString();
            }

            if (exportOpenOnly)
            {
              // Only unpaid invoices with a positive amount are kept, so unpaid zero or negative
              // amounts are left out.
              invoicesCommand.CommandText += " and (f.BetaltDato IS NULL AND f.FakturaBelop > 0)";
            }

            if (Settings.StartDate.HasValue)
            {
                // The invariant culture keeps the yyyy/MM/dd literal using slashes regardless of
                // the machine's culture.
                invoicesCommand.CommandText += " AND f.Fakturadato >= '" + Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture) + "'";
            }

            invoicesCommand.CommandText += " order by f.Fakturanummer";

            return invoicesCommand;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// GetInvoiceLine writes the three equipment keys on each line, and AddLinesToInvoice reads
        /// them back to copy onto the invoice.
        /// </summary>
        public static class HandymanCustomProperty
        {
            public const string EquipmentNumber = "Handyman.EquipmentNumber";
            public const string EquipmentExternalNumber = "Handyman.EquipmentExternalNumber";
            public const string DeliveryAddressFormatted = "Handyman.DeliveryAddressFormatted";
            public const string EquipmentName = "Handyman.EquipmentName";
            public const string OrderRequisition = "Handyman.Order.Requisition";
        }
    }
}
