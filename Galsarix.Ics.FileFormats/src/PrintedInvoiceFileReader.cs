/*
 * Builds one voucher from a printed invoice file, with the invoice number taken from the file's
 * name and the whole file attached as the printed invoice. Read needs a FileStream, because the
 * stream's name is the only place the number comes from. It splits the name, without its
 * extension, on spaces, hyphens and underscores and picks the first word that holds a digit. It
 * can strip the non-digits from that word, then yields a single voucher dated today, or nothing
 * when no word has a digit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;

namespace Galsarix.Ics.FileFormats
{
    [DisplayName("Printed Invoice")]
    [Description("Used to read only printed invoice files. The file name should have the invoice number as the first numeric word.")]
    [FileFormatType(FileFormatType.Report)]
    public class PrintedInvoiceFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// When set, a picked word such as "No123A" becomes "123"; otherwise the word is kept as
        /// found.
        /// </summary>
        public bool RemoveNonNumericCharacters { get; set; }

        #region Implementation of IInvoiceFileReader
        /// <summary>
        /// Read is an iterator, so nothing in it runs, not even the FileStream check, until the
        /// result is enumerated.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var fileStream = stream as FileStream;
            if (fileStream == null)
            {
                throw new Exception("The stream must be of type FileStream in order to be able to read the filename.");
            }

            // Despite its name this is the bare file name without extension, used only to find the
            // number; fileName keeps the extension for the attachment's name and content type.
            var filePath = Path.GetFileNameWithoutExtension(fileStream.Name);
            var fileName = Path.GetFileName(fileStream.Name);
            // get first word which has any number in it
            var invoiceNumber = filePath.Split(' ', '-', '_').FirstOrDefault(word => word.Any(char.IsNumber));
            if (string.IsNullOrEmpty(invoiceNumber))
            {
                // An empty sequence, not an error, signals a name with no numeric word, e.g.
                // "invoice.pdf".
                yield break;
            }
            if (RemoveNonNumericCharacters)
            {
                invoiceNumber = new string(invoiceNumber.Where(char.IsNumber).ToArray());
            }

            var voucher = new Voucher
                          {
                              NumberFormatted = invoiceNumber,
                              Date = DateTime.Today,
                              PrintedInvoice = new Attachment
                                               {
                                                   ContentType = MimeContentType.GetContentType(fileName),
                                                   Name = fileName,
                                                   File = stream.ToArray()
                                               }
                          };

            yield return voucher;
        }
        #endregion Implementation of IInvoiceFileReader
    }
}
