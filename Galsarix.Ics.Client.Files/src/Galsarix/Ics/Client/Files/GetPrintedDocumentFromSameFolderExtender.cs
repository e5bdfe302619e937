/*
 * For each voucher that has no printed invoice, looks in the folder of its "SourceFileName"
 * property. If that folder holds exactly one PDF, it returns a copy of the voucher with that PDF
 * attached. Vouchers that already have a printed invoice, and vouchers whose folder has zero or
 * several PDFs, are passed on unchanged. The method is lazy, so its exceptions surface while the
 * caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.FileFormats.Attachment;

namespace Galsarix.Ics.Client.Files
{
    [Description("If there is only one PDF file in the folder that the invoice was read from, this is used as printed document")]
    public class GetPrintedDocumentFromSameFolderExtender : IFetchInvoiceRangesFromFilesExtender
    {
        public IEnumerable<IVoucher> FetchInvoiceRanges(IEnumerable<IVoucher> vouchers, List<Range> ranges)
        {
            foreach (var invoice in vouchers)
            {
                if (invoice.PrintedInvoice != null)
                {
                    yield return invoice;
                    continue;
                }

                // Every voucher without a printed invoice must carry this property. A missing or
                // blank value throws and stops the enumeration.
                var sourceFile = invoice.Properties.TryGet("SourceFileName");

                if (string.IsNullOrWhiteSpace(sourceFile))
                {
                    throw new Exception("SourceFileName property must be set on invoices");
                }

                var folder = Path.GetDirectoryName(sourceFile);

                if (folder == null)
                {
                    throw new Exception("Failed to get directory name from " + sourceFile);
                }

                // Searches only the folder itself, not its subfolders.
                var files = Directory.GetFiles(folder, "*.pdf");

                if (files.Length == 1)
                {
                    var file = files.Single();

                    // Works on a copy, so the caller's voucher object is left unmodified.
                    var newInvoice = invoice.AsVoucher(true, true, true, true, true);
                    newInvoice.PrintedInvoice = new Attachment { Name = Path.GetFileName(file), File = File.ReadAllBytes(file), ContentType = "application/pdf" };

                    yield return newInvoice;
                }
                else
                {
                    yield return invoice;
                }
            }
        }
    }
}
