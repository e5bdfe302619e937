/*
 * Attaches a printed-invoice PDF to vouchers that lack one, by looking in the folder of each
 * voucher's SourceFileName property. When that folder holds exactly one PDF, its bytes are set on
 * the object returned by AsVoucher, and that object is yielded in place of the voucher. Vouchers
 * that already have a printed invoice, or whose folder holds zero or several PDFs, pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Files
{
    public class GetPrintedDocumentFromSameFolderExtender : IFetchInvoiceRangesFromFilesExtender
    {
        public IEnumerable<IVoucher> FetchInvoiceRanges(IEnumerable<IVoucher> vouchers, List<Range> ranges)
        {
            // Runs as an iterator, so the folder lookups and any exceptions below happen during
            // enumeration, not when the method is called.
            foreach (var invoice in vouchers)
            {
                if (invoice.PrintedInvoice != null)
                {
                    yield return invoice;
                    continue;
                }

                var fileName = invoice.Properties.TryGet("SourceFileName");
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    throw new Exception("SourceFileName property must be set on invoices");
                }
                var directoryName = Path.GetDirectoryName(fileName);
                if (directoryName == null)
                {
                    throw new Exception("Failed to get directory name from " + fileName);
                }
                // Searches only the top directory. Several invoices from the same folder each get
                // the same PDF.
                var pdfs = Directory.GetFiles(directoryName, "*.pdf");

                if (pdfs.Length == 1)
                {
                    var pdf = pdfs.Single();
                    var mutuableInvoice = invoice.AsVoucher(true, true, true, true);
                    mutuableInvoice.PrintedInvoice = new Attachment
                    {
                        Name = Path.GetFileName(pdf),
                        File = File.ReadAllBytes(pdf),
                        ContentType = "application/pdf"
                    };
                    yield return mutuableInvoice;
                    continue;
                }

                yield return invoice;
            }
        }
    }
}
