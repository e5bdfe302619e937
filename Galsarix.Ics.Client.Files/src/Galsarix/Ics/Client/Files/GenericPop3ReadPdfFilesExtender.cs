/*
 * Turns PDF attachments into vouchers, either from attachments just fetched from mail or by
 * rescanning the attachment archive folder. Both paths filter to PDFs, group the files by message
 * and pass each group to GetVouchers. GetVouchers numbers the files within their message and
 * derives each voucher's number and date from the operation timestamp. The archive path expects
 * the first folder below the archive root to be named "<timestamp>_<messageNumber>". All results
 * are produced lazily with yield, so no file is read and no folder-format error is thrown until
 * the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.FileFormats.Attachment;

namespace Galsarix.Ics.Client.Files
{
    public class GenericPop3ReadPdfFilesExtender : IGenericPop3ReadAttachmentsExtender
    {

        public GenericPop3Settings Settings { get; }

        public GenericPop3ReadPdfFilesExtender(GenericPop3Settings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            Settings = settings;
        }

        public IEnumerable<IVoucher> ReadAttachments(IEnumerable<GenericPop3Implementation.AttachmentInfo> attachments, string operationTimestamp)
        {
            // The extension test ignores case, so ".PDF" also passes. Grouping by MessageNumber
            // makes the attachment numbering in GetVouchers restart at 1 for each message.
            foreach (var group in attachments.Where(a => a.FileName.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase)).GroupBy(a => a.MessageNumber))
            {
                var attachmentList = group.Select(m => new Attachment { Name = m.FileName, File = m.Body, ContentType = "application/pdf" });

                var vouchers = GetVouchers(attachmentList, operationTimestamp, group.Key);

                foreach (var v in vouchers)
                {
                    yield return v;
                }
            }
        }

        public IEnumerable<IVoucher> ReadInvoicesFromArchive(IInvoiceFileReader fileReader)
        {
            foreach (var group in Directory.GetFiles(Settings.AttachmentArchivePath, "*.pdf", SearchOption.AllDirectories)
                                                        .Select(p =>
                                                                {
                                                                    // Strips the archive root and any leading
                                                                    // separators, then keeps only the first folder name.
                                                                    // For example, "<root>/T_7/x.pdf" gives "T_7", so
                                                                    // files in deeper subfolders still belong to that
                                                                    // top folder.
                                                                    var folder = p.TrimStart(Settings.AttachmentArchivePath, StringComparison.CurrentCulture).TrimStart('\\', '/').Split('\\', '/').First();
                                                                    var parts = folder.Split("_");
                                                                    // The folder name must split into exactly two parts
                                                                    // on "_". A name with no underscore or with several
                                                                    // throws, and the exception ends the whole
                                                                    // enumeration.
                                                                    if (parts.Length != 2)
                                                                    {
                                                                        throw new NotSupportedException("Unsupported folder format " + folder);
                                                                    }

                                                                    return new
                                                                    {
                                                                        OperationTimestamp = parts[0],
                                                                        MessageNumber = parts[1].ToInt32(),
                                                                        Path = p
                                                                    };
                                                                })
                                                        .GroupBy(a => new
                                                        {
                                                            a.OperationTimestamp,
                                                            a.MessageNumber
                                                        }))
            {
                // The lazy Select reads each whole file into memory only when GetVouchers
                // enumerates it.
                var attachmentList = group.Select(m => new Attachment { Name = Path.GetFileName(m.Path), File = File.ReadAllBytes(m.Path), ContentType = "application/pdf" });

                var vouchers = GetVouchers(attachmentList, group.Key.OperationTimestamp, group.Key.MessageNumber);

                foreach (var v in vouchers)
                {
                    yield return v;
                }
            }
        }

        /// <summary>
        /// Builds one voucher of type Unknown per attachment, numbered from 1 in enumeration order.
        /// NumberFormatted drops the first character of the timestamp, then appends the message
        /// number padded to three digits and the attachment index padded to two, and finally strips
        /// leading zeros. For example, "T..." with message 7 and the first attachment gives
        /// "...00701". Padding never truncates, so message numbers above 999 or more than 99
        /// attachments make longer numbers, which can collide with others. The date is parsed with
        /// the format "yyyyMMddHHmmss".
        /// </summary>
        private static IEnumerable<IVoucher> GetVouchers(IEnumerable<IAttachment> attachments, string operationTimestamp, int messageNumber)
        {
            return attachments.Select((a, i) => new
            {
                Attachment = a,
                MessageAttachmentNumber = i + 1
            })
                                                      .Select(a => new Voucher()
                                                      {
                                                          VoucherType = VoucherType.Unknown,
                                                          NumberFormatted = (operationTimestamp.Substring(1) + messageNumber.ToString().PadLeft(3, '0') + a.MessageAttachmentNumber.ToString().PadLeft(2, '0')).TrimStart('0'),
                                                          PrintedInvoice = a.Attachment.AsAttachment(),
                                                          Date = operationTimestamp.ParseDateExact("yyyyMMddHHmmss")
                                                      });
        }
    }
}
