/*
 * Reads invoices from a Galsarix Faktura 4 database using two queries. The header query returns
 * one row per invoice, with totals summed from its items. The line query then fetches the items
 * for a batch of invoices by number. GetInvoice gives every invoice a KID made from its number
 * followed by a modulus-10 check digit.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Data;
    using System.Linq;
    using FileFormats;
    using Library;
    using ServiceContracts;

    /// <summary>
    /// Represents a Galsarix Faktura version 4 (Interbase) database importer
    /// </summary>
    public class GalsarixFaktura4Implementation : SqlImplementationBase<GalsarixFaktura4Settings>
    {
        public GalsarixFaktura4Implementation(GalsarixFaktura4Settings settings)
            : base(settings)
        { }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range);

            // The KID is the invoice number's digits with the single check digit appended, so it
            // is always one digit longer than the number.
            invoice.Kid = invoice.Number.ToString() + Modulus10.GetLuhnCheckDigit(invoice.Number.ToString());
            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection,
            IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");

            // The details subquery sums NetTotal, TaxTotal and Total per invoice, and the INNER
            // JOIN leaves out invoices that have no items. The currency is always 'NOK', and
            // details.* also adds an InvoiceID column.
            string sql = @"SELECT 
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

            // The bounds are inclusive on the invoice Number and are written without a table
            // prefix.
            if (range.From.HasValue)
                sql += string.Format(" AND Number >= {0}", range.From.Value);
            if (range.To.HasValue)
                sql += string.Format(" AND Number <= {0}", range.To.Value);
            // Open-only export keeps invoices with IsPaid = 0.
            if (exportOpenOnly)
                sql += " AND IsPaid = 0";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " AND (" + Settings.SqlFilter + ") ";
            if (Settings.StartDate.HasValue)
                sql += string.Format(" AND i.Created >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));

            sql += " ORDER BY Number";

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = sql;

            return command;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection,
            IDbTransaction transaction, Invoice[] invoices)
        {
            if (invoices == null) throw new ArgumentNullException("invoices");

            // The invoices are matched by number in one IN list, for example numbers 10 and 11
            // give "i.Number IN (10,11)". Text comes from the license template name through two
            // outer joins, so it is NULL when no product or template matches.
            var sql = @"SELECT 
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
                            WHERE " + string.Format(" i.Number IN ({0})", string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));


            // Sorting by invoice number and then item Id keeps each invoice's lines together and
            // in Id order.
            sql += " ORDER BY i.Number, l.Id";

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = sql;

            return command;
        }
    }
}
