/*
 * Exports invoices from an invoicing database in which each invoice header links to a company
 * profile, an address and item rows. CreateSelectInvoicesCommand selects the headers together with
 * totals summed from their items, and GetInvoice adds a Kid to each mapped invoice.
 * CreateSelectInvoiceLinesCommand then fetches the item rows for an already loaded batch of
 * invoices, matched by invoice number.
 */
using System;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
    public class GalsarixFaktura4Implementation : SqlImplementationBase<GalsarixFaktura4Settings>
    {
        public GalsarixFaktura4Implementation(GalsarixFaktura4Settings settings) : base(settings)
        {
        }

        /// <summary>
        /// The Kid is the invoice number's decimal text followed by the check digit from
        /// Modulus10.GetLuhnCheckDigit; invoice 12345 gets a Kid that starts with 12345.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            invoice.Kid = invoice.Number.ToString() + Modulus10.GetLuhnCheckDigit(invoice.Number.ToString());

            return invoice;
        }
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            // The details subquery sums NetTotal, TaxTotal and Total per invoice; because it is an
            // inner join, an invoice without item rows is not exported. Currency is always
            // reported as NOK. WHERE 1=1 lets each filter below be appended with AND.
            var selectInvoices = @"SELECT 
i.Id SourceEntryId,
i.Number InvoiceNumber,
i.Created InvoiceDate,
i.Due DueDate,
i.Comments Text,
c.CustomerNumber, 
c.Email, 
c.Name, 
c.OrganisationNumber,
a.Address1,
a.Address2,
a.City,
a.PostalCode ZipCode,
a.Country,
'NOK' AS CurrencyCode, 
details.*
FROM [fbsiInvoice] i 
INNER JOIN (SELECT Invoice InvoiceID, SUM(NetTotal) NetAmount, SUM(TaxTotal) VatAmount, SUM(Total) Amount FROM [fbsiInvoiceItem] GROUP BY Invoice) details ON details.InvoiceID = i.ID
LEFT OUTER JOIN [fbsiCompanyProfile] c ON c.Id = i.CompanyProfile
LEFT OUTER JOIN [fbsiAddress] a ON a.Id = c.Address
WHERE 1=1";

            // Range bounds are inclusive and compare against the invoice Number.
            if (range.From.HasValue)
                selectInvoices += $" AND Number >= {range.From.Value}";
            if (range.To.HasValue)
                selectInvoices += $" AND Number <= {range.To.Value}";
            // Only invoices whose IsPaid column is 0 count as open.
            if (exportOpenOnly)
                selectInvoices += " AND IsPaid = 0";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                selectInvoices += " AND (" + Settings.SqlFilter + ") ";
            }
            // The start date is formatted as yyyy/MM/dd with the invariant culture, so the literal
            // does not change with the machine's locale.
            if (Settings.StartDate.HasValue)
                selectInvoices +=
                    $" AND i.Created >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture)}'";

            selectInvoices += " ORDER BY Number";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = selectInvoices;
            return command;
        }

        /// <summary>
        /// Lines are matched by invoice Number, the same value the range filter uses; ordering by
        /// number and then item Id keeps each invoice's lines together and in Id order.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (invoices == null)
                throw new ArgumentNullException(nameof(invoices));

            // Line text is the template name reached through the item's product license; because
            // these are left joins, a missing license or template gives a null Text instead of
            // dropping the line.
            var selectInvoiceLines = @"SELECT 
                            i.Number InvoiceNumber, 
                            l.NetTotal NetAmount, 
                            l.TaxTotal VatAmount,
                            l.Total Amount,
                            l.Quantity,
                            t.Name Text
                            FROM [fbsiInvoiceItem] l
                            LEFT OUTER JOIN [fbsiInvoice] i ON i.Id = l.Invoice
                            LEFT OUTER JOIN [fbsiLicense] p ON p.ID = l.Product
                            LEFT OUTER JOIN [fbsiLicenseTemplate] t ON t.ID = p.Template
                            WHERE " + $" i.Number IN ({string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray())})";

            selectInvoiceLines += " ORDER BY i.Number, l.Id";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = selectInvoiceLines;
            return command;
        }
    }
}
