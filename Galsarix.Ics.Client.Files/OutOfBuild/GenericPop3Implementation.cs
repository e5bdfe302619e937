/*
 * Fetches invoice vouchers from a POP3 mailbox and cleans the mailbox up afterwards.
 * FetchInvoiceRanges connects and downloads every message addressed to the configured recipients.
 * It then either parses their attachments from a temporary folder, or archives them first and
 * parses the whole archive; extenders can take over either reading step. The open client, the
 * attachment list and the file reader stay in fields until OnBatchFetched runs, so the two calls
 * must come in that order. OnBatchFetched deletes the fetched messages once the batch is far
 * enough along, closes the connection and lets the reader persist its data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using log4net;
using Microsoft.Practices.Unity;
using OpenPop.Mime;
using OpenPop.Mime.Header;
using OpenPop.Pop3;
using OpenPop.Pop3.Exceptions;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Files
{
    public class GenericPop3Implementation : IInvoiceRangeFetcher<GenericPop3Settings>, IReceiveBatchFetchedNotification, IExtendable
    {
        protected static ILog Log = LogManager.GetLogger(typeof(GenericPop3Implementation));

        /// <summary>
        /// One attachment of a matched message. MessageNumber is the 1-based POP3 index used for
        /// grouping and deletion, and Message is kept so the whole message can be saved raw when it
        /// is deleted.
        /// </summary>
        public class AttachmentInfo
        {
            public int MessageNumber { get; set; }
            public Message Message { get; set; }
            public string To { get; set; }
            public byte[] Body { get; set; }
            public string FileName { get; set; }
        }

        private readonly IUnityContainer _container;
        public const string OperationTimestampFormat = "yyyyMMddHHmmss";
        /// <summary>
        /// Computed once per instance, with one-second resolution. It prefixes raw message files,
        /// archive folders and temp folders, so everything written by one instance shares the same
        /// prefix.
        /// </summary>
        private readonly string _operationTimestamp = GenerateOperationTimestamp();
        /// <summary>
        /// Set by FetchInvoiceRanges and cleared by OnBatchFetched; a null value tells
        /// OnBatchFetched there is no session to close.
        /// </summary>
        private Pop3Client _client;
        private List<AttachmentInfo> _attachments;
        private IInvoiceFileReader _invoiceFileReader;
        /// <summary>
        /// Set only in archive mode, after the attachments have been written to the archive. It
        /// lets OnBatchFetched delete messages even before the commit position.
        /// </summary>
        private bool _archivingCompleted;

        public object[] Extenders { get; set; }

        public GenericPop3Implementation(GenericPop3Settings settings, IUnityContainer container)
        {
            _container = container;
            Settings = settings;
            // An empty array lets the OfType lookups in FetchInvoiceRanges run when no extenders
            // were assigned.
            Extenders = new object[] {};
        }

        protected GenericPop3Settings Settings { get; private set; }

        public static string GenerateOperationTimestamp()
        {
            return DateTime.Now.ToString(OperationTimestampFormat);
        }
        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            _client = Connect(Settings.Pop3ServerName, Settings.Pop3PortNumber, Settings.Pop3UseSsl,
                    Settings.Pop3Username, Settings.Pop3Password);
            
            var vouchers = new List<IVoucher>();

            // Scanning has side effects: matching messages without attachments are saved raw and
            // deleted during this call.
            _attachments = GetParsableAttachments(_client, Settings.RecipientAddressFilter, Settings.AttachmentArchivePath, _operationTimestamp);
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Fetching invoices to " + Settings.RecipientAddressFilter + ", " + _attachments.Count + " matching attachments");
            }
            
            // Null when no reader implementation is configured. The built-in read paths then throw
            // ArgumentNullException, while extenders receive null.
            _invoiceFileReader = (Settings.FileReaderImplementation.IsNullOrEmpty() ? null : FileInvoiceReader.CreateFileReader(_container, Settings.FileReaderImplementation, Settings.CodePage, Settings.EnableDeduplication, Settings.FileReaderSettings));

            // If any read extender is present, it replaces the built-in reading completely, and
            // the results of all extenders are concatenated.
            var readFromAttachmentsExtension = Extenders.OfType<IGenericPop3ReadAttachmentsExtender>().ToCollection();
            if (Settings.ReadFromArchive == false)
            {
                if (readFromAttachmentsExtension.Any())
                {
                    foreach (var extension in readFromAttachmentsExtension)
                    {
                        vouchers.AddRange(extension.ReadAttachments(_attachments, _operationTimestamp));
                    }
                }
                else
                {
                    // Only this built-in path drops unparsable attachments such as images or PDFs;
                    // extenders receive every attachment.
                    vouchers.AddRange(ReadInvoicesFromAttachment(_attachments.Where(a => IsParsable(a.FileName)), _invoiceFileReader, Settings.FileNameFilter, Settings.ZipPassword));
                }

                // Archiving happens after reading here. A blank archive path throws only when
                // there are attachments to archive.
                ArchiveEmailAttachments(_attachments, Settings.AttachmentArchivePath, Settings.ZipPassword);
            }
            else
            {
                if (string.IsNullOrEmpty(Settings.AttachmentArchivePath))
                {
                    throw new NotSupportedException("Archive Path is required to get invoices from archive");
                }
                // In archive mode the attachments are written first, so that this run's files are
                // part of the archive read below.
                ArchiveEmailAttachments(_attachments, Settings.AttachmentArchivePath, Settings.ZipPassword);
                _archivingCompleted = true;

                if (readFromAttachmentsExtension.Any())
                {
                    foreach (var extension in readFromAttachmentsExtension)
                    {
                        vouchers.AddRange(extension.ReadInvoicesFromArchive(_invoiceFileReader));
                    }
                }
                else
                {
                    // Reads everything under the archive path, not only this run's files, limited
                    // by the file-date and start-date settings.
                    vouchers.AddRange(ReadInvoicesFromArchive(Settings.AttachmentArchivePath, _invoiceFileReader, Settings.FileNameFilter, Settings.FilesFromDate, Settings.StartDate));
                }
            }
            if (Settings.StartDate.HasValue)
            {
                // Applies to vouchers from extenders as well as from the built-in readers.
                vouchers = vouchers.Where(v => v.Date >= Settings.StartDate.Value).ToList();
            }

            //Filter out invoices already in client db
            if (ranges != null)
            {
                // Keeps a voucher only if some range contains its number. An empty list therefore
                // returns nothing, while null keeps everything.
                vouchers = vouchers.Where(i => ranges.Any(r => r.InRange(i.Number, i.NumberFormatted))).ToList();
            }

            return vouchers;
        }

        public void OnBatchFetched(ClientCommand clientCommand, FetchingPosition position)
        {
            if (_client != null)
            {
                Exception postponedException = null;

                // Relies on the order of the FetchingPosition values. Below AfterCommit, and
                // outside completed archive mode, messages stay on the server for a later run.
                if (position >= FetchingPosition.AfterCommit || (Settings.ReadFromArchive && _archivingCompleted))
                {
                    try
                    {
                        DeleteMessages(_client, _attachments);
                    }
                    catch (Exception exception)
                    {
                        // Held back so the connection is still disposed and the fields are reset
                        // before the error surfaces.
                        postponedException = exception;
                    }
                }
                try
                {
                    // Under POP3 (RFC 1939), messages marked with DELE are removed only when the
                    // session ends with QUIT; a dropped session leaves them on the server.
                    _client.Dispose();
                }
                catch (ObjectDisposedException) { }
                _client = null;
                _attachments = null;

                // Runs on every cleanup of an open client, including when an exception is about to
                // be rethrown.
                Thread.Sleep(2000); //Wait for the server to recover
                //Throw any postponed exception after we have tried to clean up
                if (postponedException != null)
                {
                    throw postponedException;
                }
            }

            // Data is persisted only at or after AfterRead, but the reader field is cleared in
            // every case, so the next fetch creates a new reader.
            if (_invoiceFileReader != null && position >= FetchingPosition.AfterRead)
            {
                var persistData = _invoiceFileReader as IPersistData;
                if (persistData != null)
                {
                    persistData.PersistData();
                }
            }
            _invoiceFileReader = null;
        }

        /// <summary>
        /// Returns an authenticated client; connection and authentication exceptions from OpenPop
        /// propagate to the caller.
        /// </summary>
        public static Pop3Client Connect(string serverName, int portNumber, bool useSsl, string userName, string password)
        {
            var client = new Pop3Client();
            client.Connect(serverName, portNumber, useSsl);
            client.Authenticate(userName, password);

            return client;
        }

        /// <summary>
        /// Despite the name, it returns every attachment of each matching message; IsParsable
        /// filtering happens later. POP3 numbers run from 1 to the message count, and each message
        /// is downloaded in full. Non-matching messages are left untouched. The recipient filter is
        /// checked only when there is at least one message.
        /// </summary>
        public static List<AttachmentInfo> GetParsableAttachments(Pop3Client client, string recipientAddressFilter, string attachmentArchivePath, string operationTimestamp)
        {
            if (client == null) { throw new ArgumentNullException("client"); }

            var attachments = new List<AttachmentInfo>();
            var messageCount = client.GetMessageCount();
            for (var i = 1; i <= messageCount; i++)
            {
                var message = client.GetMessage(i);
                if (ApplyRecipientFilter(message, recipientAddressFilter))
                {
                    var foundAttachments = message.FindAttachments();
                    if (foundAttachments.Any())
                    {
                        // AddRange enumerates the Select at once, so the loop variable i is read
                        // while it still holds this message's number. Two recipients a and b give
                        // To = "a; b".
                        attachments.AddRange(foundAttachments.Select(attachment => new AttachmentInfo
                        {
                            Message = message,
                            MessageNumber = i,
                            To = string.Join("; ", message.Headers.To.Select(t => t.Address).ToArray()),
                            Body = attachment.Body,
                            FileName = attachment.FileName,
                        }));
                    }
                    else
                    {
                        // The archive path is needed here even when archive mode is off, because
                        // the raw copy is always written before deletion.
                        RawArchiveAndDeleteMessage(client, i, message, attachmentArchivePath, operationTimestamp);
                    }
                }
            }
            return attachments;
        }

        /// <summary>
        /// Group all attachments per message and delete the entire messages.
        /// </summary>
        /// <param name="client">Pop3Client</param>
        protected void DeleteMessages(Pop3Client client, List<AttachmentInfo> attachments)
        {
            if (client == null) { throw new ArgumentNullException("client"); }
            if (attachments == null) { throw new ArgumentNullException("attachments"); }

            // A message with several attachments appears several times in the list, so grouping
            // makes each message number get one raw save and one delete.
            var attachmentsPerMessage = attachments.GroupBy(a => a.MessageNumber);

            foreach (var attachmentPerMessage in attachmentsPerMessage)
            {
                // All attachments in a group share the same Message, so the first one is enough.
                RawArchiveAndDeleteMessage(client, attachmentPerMessage.Key, attachmentPerMessage.First().Message, Settings.AttachmentArchivePath, _operationTimestamp);
            }
        }

        #region Helpers

        protected static void RawArchiveAndDeleteMessage(Pop3Client client, int messageNumber, Message message, string attachmentArchivePath, string operationTimestamp)
        {
            // The raw copy is written before DeleteMessage, so a failed write leaves the message
            // unmarked on the server.
            using (var fileStream = File.Create(GetRawFilePath(message, messageNumber, attachmentArchivePath, operationTimestamp)))
            {
                message.Save(fileStream);
            }
            client.DeleteMessage(messageNumber);
        }

        private static string GetRawFilePath(Message message, int messageNumber, string attachmentArchivePath, string operationTimestamp)
        {
            if (message == null) { throw new ArgumentNullException("message"); }
            var path = Path.Combine(attachmentArchivePath, "_Raw");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Only letters of the subject are kept. Timestamp T, message 3 and subject "Invoice
            // #12 ok" give "T-3_Invoiceok.rawmessage", and a null subject gives "T-3_.rawmessage".
            var filename = operationTimestamp + "-" + messageNumber + "_" + new string((message.Headers.Subject ?? "").Where(Char.IsLetter).ToArray()) + ".rawmessage";
            return Path.Combine(path, filename);
        }

        /// <summary>
        /// Rejects by extension and accepts everything else, including .zip and names without an
        /// extension. The .rawmessage check is case-sensitive; the others ignore case, so "a.PDF"
        /// is rejected and "a.xml" is accepted. It also filters the archive read, which keeps the
        /// raw message files out.
        /// </summary>
        private static bool IsParsable(string filename)
        {
            if (filename.EndsWith(".rawmessage"))
            {
                return false;
            }
            if (filename.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".bmp", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (filename.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".html", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (filename.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase)) //Don't know how to parse them yet
            {
                return false;
            }
            if (filename.EndsWith(".vcf", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            return true;
        }

        private static bool ApplyRecipientFilter(Message message, string filter)
        {
            // Any message fails this check when the filter is empty, so fetching aborts if the
            // mailbox has any messages.
            if (string.IsNullOrEmpty(filter)) { throw new Exception("Recipient address filter must be specified"); }
            // The filter is split on commas and semicolons, and blank parts are ignored. A message
            // matches if any part equals a To, Cc or Bcc address. Each part is also tried in a
            // form with æ, ø, å, Æ, Ø and Å replaced by "?", so "bjørn@x" is tried as "bj?rn@x"
            // too.
            return filter
                .Split(new[] { ',', ';' })
                .Where(f => !f.IsNullOrWhiteSpace())
                .Any(f => RecipientFilterPartMatches(message, f) || RecipientFilterPartMatches(message, f.Replace(new[] { "æ", "ø", "å", "Æ", "Ø", "Å" }, "?")));
        }

        private static bool RecipientFilterPartMatches(Message message, string recipientFilterPart)
        {
            return message.Headers.To.Concat(message.Headers.Bcc).Concat(message.Headers.Cc).Any(r => r.Address.EqualText(recipientFilterPart));
        }

        /// <summary>
        /// Only one unique fileFormat should be set in clientSettings for this method to work
        /// </summary>
        private IEnumerable<IVoucher> ReadInvoicesFromAttachment(IEnumerable<AttachmentInfo> attachments, IInvoiceFileReader fileReader, string fileNameFilter, string zipPassword)
        {
            if (fileReader == null) { throw new ArgumentNullException("fileReader"); }

            if (attachments.Any())
            {
                var directoryRoot = CreateDirectory(); // Will create a folder in temp folder

                foreach (var attachment in attachments)
                {
                    SaveFile(CreateDirectory(directoryRoot, attachment.MessageNumber.ToString()), attachment.FileName, attachment.Body, zipPassword);
                }

                return FileInvoiceReader.FetchInvoices(fileReader, directoryRoot, fileNameFilter, true);
            }

            return new IVoucher[] { };
        }

        /// <summary>
        /// A missing archive directory yields an empty list rather than an error. IsParsable is
        /// passed as the file filter.
        /// </summary>
        public static IEnumerable<IVoucher> ReadInvoicesFromArchive(string archivePath, IInvoiceFileReader fileReader, string fileNameFilter, DateTime? filesFromDate, DateTime? startDate)
        {
            if (fileReader == null) { throw new ArgumentNullException("fileReader"); }
            if (string.IsNullOrEmpty(archivePath)) { throw new ArgumentNullException("archivePath"); }

            var invoices = new List<IVoucher>();
            if (Directory.Exists(archivePath))
            {
                invoices.AddRange(FileInvoiceReader.FetchInvoiceRanges(null, fileReader, archivePath, fileNameFilter, true, IsParsable, filesFromDate, startDate));
            }
            
            return invoices;
        }

        /// <summary>
        /// Creates one folder per message, named timestamp_number: timestamp T and message 4 give
        /// "T_4". That folder already exists when the same instance archives the same message
        /// number again, and a GUID subfolder is then used inside it. Invalid path characters are
        /// stripped only after the existence checks.
        /// </summary>
        private void ArchiveEmailAttachments(List<AttachmentInfo> attachments, string path, string zipPassword)
        {
            if (attachments == null || !attachments.Any()) { return; }
            if (path.IsNullOrWhiteSpace()) { throw new ArgumentNullException("path"); }

            var attachmentsPerMessage = attachments.GroupBy(a => a.MessageNumber);

            foreach (var attachmentPerMessage in attachmentsPerMessage)
            {
                var dir = Path.Combine(path, _operationTimestamp + "_" + attachmentPerMessage.Key);
                if (Directory.Exists(dir))
                {
                    dir = Path.Combine(dir, "_" + Guid.NewGuid());
                }
                if (Directory.Exists(dir))
                {
                    throw new Exception("Path '" + dir + "' already exists");
                }

                foreach (var invalidChar in Path.GetInvalidPathChars())
                {
                    dir = dir.Replace(invalidChar.ToString(), string.Empty);
                }
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception exception)
                {
                    throw new Exception("Failed to create directory '" + dir + "'", exception);
                }

                foreach (var attachment in attachmentPerMessage)
                {
                    SaveFile(dir, attachment.FileName, attachment.Body, zipPassword);
                }
            }
        }

        /// <summary>
        /// Strips invalid file-name characters before building the path. Wrapped exceptions carry
        /// the file and directory for context.
        /// </summary>
        private static void SaveFile(string directory, string fileName, byte[] file, string zipPassword)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Saving " + fileName + " in " + directory);
            }

            string path;
            try
            {
                foreach (var invalidChar in Path.GetInvalidFileNameChars())
                {
                    fileName = fileName.Replace(invalidChar.ToString(), string.Empty);
                }
                path = Path.Combine(directory, fileName);
            }
            catch (Exception exception)
            {
                throw new Exception("Failed to generate path for file '" + fileName + "' in directory '" + directory + "'", exception);
            }

            // The extraction target is a folder named like the zip file, for example
            // ".../inv.zip". If that folder exists, a "zip-" subfolder named with a 32-character
            // hex GUID is used instead.
            if (fileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                //Unzip directly to directory
                try
                {
                    if (Directory.Exists(path))
                    {
                        path = Path.Combine(path, "zip-" + Guid.NewGuid().ToString().Replace("-", ""));
                    }
                    Zip.Extract(file, zipPassword, path);
                }
                catch (Exception exception)
                {
                    throw new Exception("Failed to unzip file " + fileName + " to " + path, exception);
                }
            }
            else
            {
                try
                {
                    // Existing files are never overwritten; a numbered name is chosen instead.
                    if (File.Exists(path))
                    {
                        path = MakeUniqueFileName(path);
                    }
                    File.WriteAllBytes(path, file);
                }
                catch (Exception exception)
                {
                    throw new Exception("Failed to write file '" + path + "'", exception);
                }
            }
        }

        /// <summary>
        /// Returns the path unchanged if no such file exists. Otherwise it appends _2, _3 and so on
        /// before the extension: if "a.xml" and "a_2.xml" exist, the result is "a_3.xml".
        /// </summary>
        protected static string MakeUniqueFileName(string fullpath)
        {
            var directory = Path.GetDirectoryName(fullpath);
            if (directory == null) { throw new Exception("Failed to get directory for path '" + fullpath + "'"); }
            var fileName = Path.GetFileNameWithoutExtension(fullpath);
            var extension = Path.GetExtension(fullpath);
            int i = 2;

            while (File.Exists(fullpath))
            {
                var tmpFileName = fileName + "_" + i + extension;
                fullpath = Path.Combine(directory, tmpFileName);
                i++;
            }
            return fullpath;
        }

        /// <summary>
        /// Without a root, creates a new unique folder under the temp path's GalsarixIcsGenericPop3
        /// folder, named timestamp-GUID. With a subFolder, it appends that folder to the path.
        /// Directory.CreateDirectory does nothing for existing folders, so reusing a root is
        /// harmless.
        /// </summary>
        private string CreateDirectory(string rootFolder = null, string subFolder = null)
        {
            string directory = rootFolder;

            if (string.IsNullOrEmpty(directory))
            {
                directory = Path.Combine(Path.Combine(Path.GetTempPath(), "GalsarixIcsGenericPop3"), _operationTimestamp + "-" + Guid.NewGuid().ToString().Replace("-", ""));
            }

            if (!string.IsNullOrEmpty(subFolder))
            {
                directory = Path.Combine(directory, subFolder);
            }

            Directory.CreateDirectory(directory);
            return directory;
        }

        #endregion


        /// <summary>
        /// Open invoices are not supported
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns></returns>
        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            throw new NotSupportedException("Open invoices are not supported");
        }
    }
}
