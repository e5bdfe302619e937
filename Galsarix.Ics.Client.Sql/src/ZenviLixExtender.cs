/*
 * Extends a Dynamics NAV SQL invoice export with invoice e-mail addresses and stored PDF copies.
 * GetFetchInvoiceCommand rewrites the base invoice query text to add e-mail and file data columns
 * and two left joins to company-specific file tables. GetInvoice and GetDebtor then read those
 * added columns from each row. Open-only exports keep the base query unchanged.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;

namespace Galsarix.Ics.Client.Sql
{
    public class ZenviLixExtender
        : IFetchInvoiceCommandExtender,
        IGetInvoiceExtender, IGetDebtorExtender
    {
        public DynamicsNavSqlSettings Settings { get; }

        public ZenviLixExtender([NotNull] DynamicsNavSqlSettings settings)
        {
            Settings = settings ?? throw new System.ArgumentNullException(nameof(settings));
        }

        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range)
        {
            if (exportOpenOnly) return original;

            // This relies on the base text containing "FROM " and "WHERE " and using table aliases
            // c and i. Replace changes every occurrence, so a second FROM or WHERE would also be
            // rewritten. Left joins keep invoices that have no file, and table names take the form
            // [database].[owner].[Company$File Relation].
            original.CommandText = original.CommandText.Replace("FROM ", ", c.[Faktura Epostadresse] AS InvoiceEmail, rsaFile.[FileData] FROM ")
                    .Replace("WHERE ", "\r\nLEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[" + Settings.CompanyName + "$File Relation] rsaFileRelation ON rsaFileRelation.[DocumentType] = 1 AND rsaFileRelation.[DocumentNo] = i.[No_] "
                        + "\r\nLEFT OUTER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].[" + Settings.CompanyName + "$Files] rsaFile ON rsaFile.[ID] = rsaFileRelation.[FileId] " +
                        "\r\nWHERE ");
            return original;
        }

        public Invoice GetInvoice(Invoice invoice, IDataReader reader, ServiceContracts.Debtor debtor, Range range)
        {
            // Retrieve pdf-sample of invoice, if any found.
            var fileData = reader.ReadBytes("FileData");
            // The attachment is set only when file bytes are present, and its name is the invoice
            // name followed by .pdf.
            if (fileData.IsNotNullOrEmpty())
                invoice.PrintedInvoice = new Attachment()
                {
                    File = fileData,
                    Name = invoice.GetName() + ".pdf",
                    ContentType = "application/pdf"
                };
            return invoice;
        }

        public ServiceContracts.Debtor GetDebtor(ServiceContracts.Debtor debtor, IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            // A null debtor is returned as null without reading from the row.
            if(debtor == null)
            {
                return null;
            }

            var invoiceEmail = reader.ReadString("InvoiceEmail");
            // A non-empty invoice e-mail replaces the debtor's Email; otherwise the existing value
            // is kept.
            if (invoiceEmail.IsNotNullOrEmpty())
                debtor.Email = invoiceEmail;

            return debtor;
        }
    }
}
