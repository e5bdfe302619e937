/*
 * Exports orders from a collection ledger as invoices. GetOrderHeadQuery supplies one row per
 * order header, and GetInvoice adds the creditor number and an optional settlement PDF. When
 * GetInvoiceLines is set, GetOrderLinesQuery fetches the lines for the invoices just read, and
 * AddLinesToInvoice then replaces the header totals with the line sums. Both queries compare order
 * numbers after stripping leading zeros, so lines are found only when an invoice's Number equals
 * that stripped form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

namespace Galsarix.Ics.Client.Sql
{
    public class PredatorSqlImplementation : SqlImplementationBase<PredatorSettings>
    {
        public PredatorSqlImplementation(PredatorSettings settings)
            : base(settings)
        {
        }

        protected override Invoice GetInvoice(
            IDataReader reader,
            Debtor debtor,
            Range range,
            bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            var creditorNumber = reader.ReadString("CreditorNumber");

            if (!string.IsNullOrEmpty(Settings.SettlementDocumentPath))
            {
                // The pattern is the settlement folder plus "Settlement_", the creditor number, an
                // underscore, the invoice date as yyMMdd and six '?' characters before ".pdf".
                // When a document is returned it replaces the attachments rather than being
                // appended.
                var attachmentPath = Path.Combine(Settings.SettlementDocumentPath, "Settlement_" + creditorNumber + "_" + invoice.Date.ToString("yyMMdd") + "??????.pdf");
                var printedDocument = FileInvoiceReader.GetPrintedDocument(invoice, attachmentPath, out var _);
                if (printedDocument != null)
                {
                    invoice.Attachments = new[] { printedDocument.AsWcfAttachment() };
                }
            }
            // The creditor number is stored in the properties whether or not a settlement document
            // was found.
            invoice.Properties = invoice.Properties.AddOrCreate("Predator.CreditorNumber", creditorNumber);
            return invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            if(range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = GetOrderHeadQuery(connection.Database, Settings, range);
            return command;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            Invoice[] invoices)
        {
            // Returning null means no line query is built. A null or empty invoice array is
            // rejected with ArgumentNullException only when lines are enabled.
            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            if(invoices.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(invoices));
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var orderNumbers = invoices.Select(i => i.Number).ToReadOnlyCollection();
            if (orderNumbers.IsNullOrEmpty())
            {
                return null;
            }
            command.CommandText = GetOrderLinesQuery(connection.Database, Settings, orderNumbers);
            return command;
        }

        public static string GetOrderHeadQuery(
            string databaseName,
            [NotNull] PredatorSettings settings,
            [NotNull] Range range)
        {
            if(settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            if(range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            // REPLACE(LTRIM(REPLACE(x,'0',' ')),' ','0') strips leading zeros: '000120' becomes '
            // 12 ', then '12 ', then '120'. Dates are yyyyMMdd numbers; DueDate and DeliveryDate
            // below the fixed cutoff become NULL, and orders dated before it are excluded. Postal
            // numbers are left-padded to four characters, so '123' becomes '0123'.
            // OrganisationNumber is kept only when it is at most nine characters long. The inner
            // joins drop orders with no matching relation or creditor row.
            return $@"
    SELECT {AddIfNotNull(settings.MaximumRows, "TOP " + settings.MaximumRows)}
        REPLACE(LTRIM(REPLACE(o.OrderNo,'0',' ')),' ','0') VoucherNumber,
        o.ClientNo PredatorClientNumber,
        o.CreditorOrderNo CustomerOrderNumber,
        o.DebtorNo CustomerNumber,
        IIF(o.DueDate >= 20200101, CONVERT(DATETIME,CONVERT(CHAR(10), o.DueDate, 120)),NULL) DueDate,
        CONVERT(DATETIME,CONVERT(CHAR(10), o.OrderDate, 120)) InvoiceDate,
        o.InvoiceName2 [Name],
        o.InvoiceAddress1 Address1,
        o.InvoiceAddress2 Address2,
        o.InvoiceLocation City,
        RIGHT('0000' + o.InvoicePostalNo, 4) ZipCode,
        o.AccountNo Account,
        o.CurrencyCode,
        o.InvoiceContact YourReference,
        (o.DeliveryName + ' ' + o.DeliveryName2 + ' ' + o.DeliveryContact) DeliveryName,
        o.DeliveryAddress DeliveryAddress1,
        o.DeliveryAddress2,
        RIGHT('0000' + o.DeliveryPostalNo, 4) DeliveryZipCode,
        o.DeliveryLocation DeliveryCity,
        o.OrderType,
        o.DeliveryCountry DeliveryCountryCode,
        o.InvoiceCountry CountryCode,
        IIF(o.DeliveryDate >= 20200101, CONVERT(DATETIME,CONVERT(CHAR(10), o.DeliveryDate, 120)), NULL) DeliveryDate,
        r.Email,
        (CASE WHEN LEN(k.Kreditor_Identitet) <= 9 THEN k.Kreditor_Identitet ELSE NULL END) AS OrganisationNumber,
        k.Kreditor_Nr CreditorNumber 
    FROM [{databaseName}].[{settings.ObjectOwner}].AROrder o
    INNER JOIN [{databaseName}].[{settings.ObjectOwner}].ARrelation r ON r.ClientDebtor = o.CreditorDebtor
    INNER JOIN [{databaseName}].[{settings.ObjectOwner}].Kreditor k ON k.Kreditor_Debitornr = r.DebtorNo 
    WHERE o.OrderDate >= 20200101  
        {AddIfNotNullOrEmpty(settings.SqlFilter, " AND (" + settings.SqlFilter + ") ")}
        {AddIfNotNull(range?.From, string.Format("AND ({0} >= {1})", "REPLACE(LTRIM(REPLACE(o.OrderNo,'0',' ')),' ','0')", range.From))}
        {AddIfNotNull(range?.To, string.Format("AND ({0} <= {1})", "REPLACE(LTRIM(REPLACE(o.OrderNo,'0',' ')),' ','0')", range.To))}
        {AddIfNotNull(settings.StartDate, $"AND o.OrderDate >= {settings.StartDate:yyyyMMdd}")}
    order by o.OrderNo";
        }

        public static string GetOrderLinesQuery(
            string databaseName,
            PredatorSettings settings,
            IReadOnlyCollection<long> orderNumbers)
        {
            // The amounts depend on Paid. With Total 125, VATAmount 25 and Paid 0, a line gives
            // NetAmount 100, VatAmount 25 and Amount 125; with Paid 50 it gives 75, 0 and 75. Text
            // appends part of Name1 to fit beside Name2 within a 25-character budget, and adds
            // nothing of Name1 when Name2 is 25 characters or longer. Lines are matched through
            // the IN list of stripped order numbers.
            return $@"
    SELECT REPLACE(LTRIM(REPLACE(OrderNo,'0',' ')),' ','0') InvoiceNumber,
        RecordNo SourceEntryId,
        'Saksnr: ' + l.CaseNo + ' | Skyldner: ' + d.Name2 + IIF(d.Name1 IS NOT NULL, SUBSTRING(' ' + d.Name1, 0, IIF((25 - LEN(d.Name2)) < 0, 0, (25-LEN(d.Name2)))), '') [Text],
        (CASE WHEN Paid <> 0 THEN l.Total - l.Paid ELSE l.Total - l.VATAmount END) NetAmount,
        (CASE WHEN Paid <> 0 THEN 0 ELSE l.VATAmount END) VatAmount,
        l.Total - l.Paid Amount,
        l.Amount Quantity,
        l.ArticleNo ProductNumber,
        l.ArticleName ProductName
    FROM [{databaseName}].[{settings.ObjectOwner}].AROrderLine l
        LEFT OUTER JOIN [{databaseName}].[{settings.ObjectOwner}].sreg sr ON sr.Sak_Nr = l.CaseNo 
        LEFT OUTER JOIN [{databaseName}].[{settings.ObjectOwner}].Debtor d ON sr.Sak_DebNr = d.DebtorNo 
    WHERE REPLACE(LTRIM(REPLACE(OrderNo,'0',' ')),' ','0') IN ({string.Join(",", orderNumbers)})
    order by l.OrderNo, l.RecordNo";
        }

        protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
        {
            base.AddLinesToInvoice(lines, invoice);
            // The header's NetAmount, VatAmount and Amount are overwritten with line sums, with
            // null line values counting as 0, so an empty line list sets all three to 0.
            invoice.NetAmount = lines.Sum(l => l.NetAmount ?? 0);
            invoice.VatAmount = lines.Sum(l => l.VatAmount ?? 0);
            invoice.Amount = lines.Sum(l => l.Amount ?? 0);
        }
    }
}
