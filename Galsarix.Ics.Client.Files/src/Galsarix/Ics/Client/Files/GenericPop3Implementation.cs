/*
 * Fetches invoice vouchers from a POP3 mailbox by turning the attachments of matching messages
 * into files that an invoice file reader or a registered extender parses. FetchInvoiceRanges
 * connects, scans every message through the sender and recipient filters, and keeps the decoded
 * attachments together with the open client and the chosen file reader in instance fields. Either
 * the attachments are parsed from a temporary folder and then archived, or, in archive mode, they
 * are archived first and the whole archive folder is parsed. OnBatchFetched must follow a fetch:
 * depending on the fetching position it deletes the handled messages, disconnects, and persists
 * reader data. One timestamp per instance prefixes every archive folder, raw message file and
 * temporary folder written during the operation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using MailKit;
using MailKit.Net.Pop3;
using MimeKit;
using Newtonsoft.Json;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Unity;

namespace Galsarix.Ics.Client.Files
{
    public class GenericPop3Implementation : IInvoiceRangeFetcher<GenericPop3Settings>, IReceiveBatchFetchedNotification, IExtendable
    {
        /// <summary>
        /// Second-resolution local timestamp, so two instances created in the same second get equal
        /// prefixes; the archive and save code below handles the folder and file collisions this
        /// can cause.
        /// </summary>
        public const string OperationTimestampFormat = "yyyyMMddHHmmss";
        private readonly IUnityContainer _container;
        /// <summary>
        /// Fixed when the instance is built, so every folder and file written by one fetch and its
        /// later OnBatchFetched call shares this prefix.
        /// </summary>
        private readonly string          _operationTimestamp = GenerateOperationTimestamp();
        /// <summary>
        /// Open connection from FetchInvoiceRanges, kept until OnBatchFetched deletes messages
        /// through it and disposes it.
        /// </summary>
        private Pop3Client                  _client;
        /// <summary>
        /// Attachments of the last scan; OnBatchFetched uses their message numbers to pick which
        /// messages to delete.
        /// </summary>
        private IReadOnlyCollection<AttachmentInfo>      _attachments;
        private IInvoiceFileReader          _invoiceFileReader;
        /// <summary>
        /// Set only in archive mode once attachments are on disk, which lets OnBatchFetched delete
        /// messages even before the Processing position.
        /// </summary>
        private bool                        _archivingCompleted;
        public GenericPop3Implementation(GenericPop3Settings settings, IUnityContainer container)
        {
            _container = container;

            Settings = settings;
            // With no extenders, FetchInvoiceRanges falls back to the built-in attachment and
            // archive readers.
            Extenders = new object[0];
        }
        protected GenericPop3Settings Settings { get; private set; }

        public static string GenerateOperationTimestamp()
        {
            return DateTime.Now.ToString(OperationTimestampFormat);
        }

        /// <summary>
        /// Runs the whole fetch and leaves the client open, so OnBatchFetched must be called
        /// afterwards to delete messages and disconnect. A null ranges list returns every voucher
        /// that passes the start date filter.
        /// </summary>
        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            _client = Connect(Settings.Pop3ServerName, Settings.Pop3PortNumber, Settings.Pop3UseSsl, Settings.Pop3Username, Settings.Pop3Password);

            List<IVoucher> result = new List<IVoucher>();

            // Messages without attachments are raw-archived and deleted during this scan, so they
            // never reach the attachment list.
            _attachments = GetParsableAttachments(_client, Settings.SenderAddressFilter, Settings.RecipientAddressFilter, Settings.AttachmentArchivePath, _operationTimestamp).ToReadOnlyCollection();

            if (Log.IsDebugEnabled)
                Log.Debug("Fetching invoices to " + Settings.RecipientAddressFilter + ", " + _attachments.Count + " matching attachments");

            // With no reader configured this stays null; the built-in readers then throw, so only
            // extenders can work without one.
            _invoiceFileReader = !Settings.FileReaderImplementation.IsNullOrEmpty() ? FileInvoiceReader.CreateFileReader(_container, Settings.FileReaderImplementation, Settings.CodePage, Settings.FileReaderSettings) : null;

            var extenders = Extenders.OfType<IGenericPop3ReadAttachmentsExtender>().ToCollection();

            if (!Settings.ReadFromArchive)
            {
                if (extenders.Any())
                {
                    foreach (var extender in extenders)
                    {
                        result.AddRange(extender.ReadAttachments(_attachments, _operationTimestamp));
                    }
                }
                else
                {
                    // Must run after the reader is assigned above, because IsParsable accepts PDF
                    // files only when that reader is a PrintedInvoiceFileReader.
                    result.AddRange(ReadInvoicesFromAttachment(_attachments.Where(a => IsParsable(a.FileName)).ToReadOnlyCollection(), _invoiceFileReader, Settings.FileNameFilter, Settings.ZipPassword));
                }
                // Archiving comes after parsing here, so a parse failure leaves nothing archived
                // for this batch.
                ArchiveEmailAttachments(_attachments, Settings.AttachmentArchivePath, Settings.ZipPassword, _operationTimestamp);
            }
            else
            {
                // Archive mode reads back from this folder, so it cannot work without one.
                if (string.IsNullOrEmpty(Settings.AttachmentArchivePath))
                    throw new NotSupportedException("Archive Path is required to get invoices from archive");
                
                // Archive first so the attachments just received are on disk before the archive
                // folder is read.
                ArchiveEmailAttachments(_attachments, Settings.AttachmentArchivePath, Settings.ZipPassword, _operationTimestamp);
                _archivingCompleted = true;

                if (extenders.Any())
                {
                    foreach (var extender in extenders)
                    {
                        result.AddRange(extender.ReadInvoicesFromArchive(_invoiceFileReader));
                    }
                }
                else
                {
                    result.AddRange(ReadInvoicesFromArchive(Settings.AttachmentArchivePath, _invoiceFileReader, Settings.FileNameFilter, Settings.FilesFromDate, Settings.StartDate));
                }
            }

            // Applied to the vouchers from every source, including extenders, which may ignore the
            // start date themselves.
            if (Settings.StartDate.HasValue)
                result = result.Where(v => v.Date >= Settings.StartDate.Value).ToList();

            // A voucher is kept when any range accepts its number or formatted number.
            if (ranges != null)
                result = result.Where(i => ranges.Any(r => r.InRange(i.Number, i.NumberFormatted))).ToList();

            return FileInvoiceReader.GetPrintedDocuments(result, Settings.PrintedDocumentPathFormat);
        }

        /// <summary>
        /// Cleans up after a fetch. Deletion failures are held back until the client is closed, so
        /// the connection is released either way, and reader data is persisted only at or past the
        /// Downloaded position in the enum's order.
        /// </summary>
        public void OnBatchFetched(ClientCommand clientCommand, FetchingPosition position)
        {
            if (Settings == null)
            {
                throw new ArgumentNullException("Settings");
            }

            if (_client != null)
            {
                Exception deleteMessagesFailure = null;

                // Messages are deleted once the batch has reached Processing, or earlier in
                // archive mode because their attachments are already on disk.
                if ((position >= FetchingPosition.Processing) || (_archivingCompleted && Settings.ReadFromArchive))
                {
                    try
                    {
                        DeleteMessages(_client, _attachments);
                    }
                    catch (Exception ex)
                    {
                        deleteMessagesFailure = ex;
                    }
                }

                try
                {
                    // Passing true sends the POP3 QUIT command; POP3 removes messages marked for
                    // deletion only at that point, so the deletions above take effect here.
                    _client.Disconnect(true);
                    _client.Dispose();
                }
                catch (ObjectDisposedException) // ignore
                { }
                catch (NullReferenceException) // ignore
                { }
                catch (Exception ex)
                {
                    throw new Exception("Failed to disconnect and dispose POP3 client", ex);
                }
                _client = null;

                _attachments = null;

                // The pause runs whenever a client was open, including before a deletion failure
                // is rethrown below.
                Thread.Sleep(2000);

                if (deleteMessagesFailure != null)
                {
                    throw new Exception("Deleting messages failed", deleteMessagesFailure);
                }
            }

            var persistable = _invoiceFileReader as IPersistData;
            // Without a client, for example when called twice, this step still runs.
            if ((persistable != null) && (position >= FetchingPosition.Downloaded))
            {
                try
                {
                    persistable.PersistData();
                }
                catch (Exception persistFailure)
                {
                    throw new Exception("Failed to persist data", persistFailure);
                }
            }

            // Cleared so a later call does not persist the same reader again.
            _invoiceFileReader = null;
        }

        [SuppressMessage("Microsoft.Security", "CA2000:Dispose objects before losing scope", Justification = "Client is disposed later on")]
        public static Pop3Client Connect(string serverName, int portNumber, bool useSsl, string userName, string password)
        {
            var client = new Pop3Client();

            client.Connect(serverName, portNumber, useSsl);
            client.Authenticate(userName, password);

            return client;
        }

        /// <summary>
        /// Walks messages by index from 0 to count - 1; a message is taken when it matches either
        /// filter. Its MIME attachments become AttachmentInfo items tagged with the index, and a
        /// matching message with no attachments is written to the raw folder and marked deleted at
        /// once. The sender filter is tried first, so an empty recipient filter throws only for
        /// messages the sender filter did not accept.
        /// </summary>
        public static IEnumerable<AttachmentInfo> GetParsableAttachments(Pop3Client client, string senderAddressFilter, string recipientAddressFilter, string attachmentArchivePath, string operationTimestamp)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            var   attachments = new List<AttachmentInfo>();
            int count = client.GetMessageCount();

            for (int i = 0; i < count; i++)
            {
                MimeMessage message = client.GetMessage(i);
                try
                {
                    if (ApplySenderFilter(message, senderAddressFilter) || ApplyRecipientFilter(message, recipientAddressFilter))
                    {
                        List<MimeEntity> mimeEntities = MimeKitExtensions.FindAttachments(message);
   
                        if (mimeEntities.Any())
                        {
                            // The lambda captures the loop variable, but Select runs right away
                            // inside AddRange, so each item gets the current index.
                            attachments.AddRange(mimeEntities.Select(attachment => ToAttachmentInfo(attachment, message, i)));
                        }
                        else
                        {
                            RawArchiveAndDeleteMessage(client, i, message, attachmentArchivePath, operationTimestamp);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Wraps any failure with the message's sender, recipients, date and subject so
                    // the problem mail can be found in the mailbox.
                    throw new Exception(string.Format("Failed to handle e-mail message from {0} to {1} with date {2} and subject {3}", message.From, message.To, message.Date, message.Subject), ex);
                }
            }

            return attachments;
        }

        /// <summary>
        /// Only MimePart attachments are supported; the content is decoded from its transfer
        /// encoding into a byte array. To joins the raw values of every To header with "; ".
        /// </summary>
        public static AttachmentInfo ToAttachmentInfo(MimeEntity attachment, MimeMessage message, int i)
        {
            if (!(attachment is MimePart part))
            {
                throw new NotSupportedException("Unsupported attachment of type " + attachment.GetType().GetDisplayName());
            }

            using (var ms = new MemoryStream())
            {
                part.Content.DecodeTo(ms);

                return new AttachmentInfo
                       {
                           Message       = message,
                           MessageNumber = i,
                           To            = string.Join("; ", message.Headers.Where(h => h.Id == HeaderId.To).Select(t => t.Value).ToArray()),
                           Body          = ms.ToArray(),
                           FileName      = part.FileName
                       };
            }
        }

        /// <summary>
        /// One decoded attachment; attachments from the same message share MessageNumber and
        /// Message, which the archive and delete code groups by.
        /// </summary>
        public class AttachmentInfo
        {
            public int         MessageNumber { get; set; }
            public MimeMessage Message       { get; set; }
            public string      To            { get; set; }
            public byte[]      Body          { get; set; }
            public string      FileName      { get; set; }
        }

        /// <summary>
        /// Each message is raw-archived and deleted once, however many attachments it had, because
        /// attachments are grouped by message number first.
        /// </summary>
        protected void DeleteMessages(Pop3Client client, IEnumerable<AttachmentInfo> attachments)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            if (attachments == null)
                throw new ArgumentNullException("attachments");

            var attachmentGroupedByMessage = attachments.GroupBy(a => a.MessageNumber);

            foreach (var group in attachmentGroupedByMessage)
            {
                RawArchiveAndDeleteMessage(client, group.Key, group.First().Message, Settings.AttachmentArchivePath, _operationTimestamp);
            }
        }

        /// <summary>
        /// The raw copy is written before deletion, so a write failure throws and the message stays
        /// on the server.
        /// </summary>
        protected static void RawArchiveAndDeleteMessage(Pop3Client client, int messageNumber, MimeMessage message, string attachmentArchivePath, string operationTimestamp)
        {
            using (var file = File.Create(GetRawFilePath(message, messageNumber, attachmentArchivePath, operationTimestamp)))
            {
                message.WriteTo(file);
            }
            client.DeleteMessage(messageNumber);
        }

        /// <summary>
        /// Raw copies go into an "_Raw" folder under the archive path, named from the timestamp,
        /// message number and only the letters of the subject. For example, message 3 with subject
        /// "Re: Invoice 42" becomes "&lt;timestamp&gt;-3_ReInvoice.rawmessage"; a null subject
        /// leaves only "&lt;timestamp&gt;-3_.rawmessage".
        /// </summary>
        private static string GetRawFilePath(MimeMessage message, int messageNumber, string attachmentArchivePath, string operationTimestamp)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            var rawFolderPath = Path.Combine(attachmentArchivePath, "_" + "Raw");
            if (!Directory.Exists(rawFolderPath))
            {
                Directory.CreateDirectory(rawFolderPath);
            }

            return Path.Combine(rawFolderPath, operationTimestamp + "-" + messageNumber + "_" + new String((message.Subject ?? "").Where(Char.IsLetter).ToArray()) + ".rawmessage");
        }

        /// <summary>
        /// Used as the file filter both for fresh attachments and for files read back from the
        /// archive, so the same skip rules hold in both modes. It returns true for any extension
        /// not listed.
        /// </summary>
        private bool IsParsable(string filename)
        {
            // Skip MIME-generated files
            if (filename.EndsWith(".rawmessage"))
                return false;

            // Skip images (often set by exchange server - signature)
            if (filename.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".bmp", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase))
                return false;

            // Skip web page documents 
            if (filename.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase) ||
                filename.EndsWith(".html", StringComparison.InvariantCultureIgnoreCase))
                return false;

            // ignore PDF unless reading PDFs
            if (filename.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase) && !(_invoiceFileReader is PrintedInvoiceFileReader))
                return false;

            // Skip virtual business cards
            if (filename.EndsWith(".vcf", StringComparison.InvariantCultureIgnoreCase))  // Virtual BusinessCard
                return false;

            // Everything else, including XML and zip files, is handed to the reader.
            return true;
        }

        /// <summary>
        /// Tries to determine if a configured recipient address matches the email.
        /// </summary>
        private static bool ApplyRecipientFilter(MimeMessage message, string filter)
        {
            // Unlike the sender filter, an empty recipient filter is an error.
            if (string.IsNullOrEmpty(filter))
                throw new Exception("Recipient address filter must be specified");

            // Multiple filters may exist
            var filterParts = filter.Split(',', ';').Where(f => !f.IsNullOrWhiteSpace());

            // Each part is tried as written and again after the Replace extension swaps the listed
            // letters for "?".
            return filterParts.Any(f => RecipientFilterPartMatches(message, f) ||
                                        RecipientFilterPartMatches(message, f.Replace(new[] { "æ", "ø", "å", "Æ", "Ø", "Å" }, "?")));
        }

        private static bool RecipientFilterPartMatches(MimeMessage message, string recipientFilterPart)
        {
            // Matches against the To, Cc and Bcc mailboxes; group addresses are expanded by
            // Mailboxes.
            return message.To.Mailboxes.Union(message.Cc.Mailboxes).Union(message.Bcc.Mailboxes).Any(r => r.Address.EqualText(recipientFilterPart));
        }

        /// <summary>
        /// Tries to determine if configured sender address or name matches the email.
        /// </summary>
        /// <remarks>Required in old exchange servers where senders email is the only way to collect emails.</remarks>
        private static bool ApplySenderFilter(MimeMessage message, string filter)
        {
            // An empty sender filter never matches, which leaves the recipient filter to decide.
            if (string.IsNullOrEmpty(filter))
                return false;

            // Multiple filters may exist
            var filterParts = filter.Split(',', ';').Where(f => !f.IsNullOrWhiteSpace());

            return filterParts.Any(f => SenderFilterPartMatches(message, f) ||
                                        SenderFilterPartMatches(message, f.Replace(new[] { "æ", "ø", "å", "Æ", "Ø", "Å" }, "?")));
        }

        private static bool SenderFilterPartMatches(MimeMessage message, string senderFilterPart)
        {
            try
            {
                // Single throws when From lists more than one mailbox; the exception is wrapped
                // with the From list serialized as JSON.
                return message.From.Mailboxes.Any() && message.From.Mailboxes.Single().Address.EqualText(senderFilterPart);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to filter by sender with the following sender" + Environment.NewLine + JsonConvert.SerializeObject(message.From), ex);
            }
        }

        /// <summary>
        /// Writes each attachment into a fresh temporary folder, one subfolder per message number,
        /// then lets the reader parse the whole folder. An empty list returns no vouchers without
        /// creating folders.
        /// </summary>
        private IEnumerable<IVoucher> ReadInvoicesFromAttachment(IReadOnlyCollection<AttachmentInfo> attachments, IInvoiceFileReader fileReader, string fileNameFilter, string zipPassword)
        {
            if (fileReader == null)
                throw new ArgumentNullException("fileReader");

            if (attachments.Any())
            {
                // The root is unique per call, so files from earlier fetches are never read again
                // here.
                string archivePath = CreateDirectory();

                foreach (var attachment in attachments)
                {
                    string directory = CreateDirectory(archivePath, attachment.MessageNumber.ToString());

                    SaveFile(directory, attachment.FileName, attachment.Body, zipPassword);
                }

                return FileInvoiceReader.FetchInvoices(fileReader, archivePath, fileNameFilter, true, null);
            }
            else
            {
                return new IVoucher[0];
            }
        }

        /// <summary>
        /// A missing archive folder gives an empty result instead of an error.
        /// </summary>
        public IEnumerable<IVoucher> ReadInvoicesFromArchive(string archivePath, IInvoiceFileReader fileReader, string fileNameFilter, DateTime? filesFromDate, DateTime? startDate)
        {
            if (fileReader == null)
                throw new ArgumentNullException("fileReader");

            if (String.IsNullOrEmpty(archivePath))
                throw new ArgumentNullException("archivePath");

            List<IVoucher>   result = new List<IVoucher>();

            if (Directory.Exists(archivePath))
            {
                // IsParsable filters the archived files, so image, web page, card, raw message
                // and, for non-PDF readers, PDF files are skipped.
                result.AddRange(FileInvoiceReader.FetchInvoiceRanges(null, fileReader, archivePath, fileNameFilter, true, IsParsable, filesFromDate, startDate, null));
            }
            return result;
        }

        public static void ArchiveEmailAttachments(IReadOnlyCollection<AttachmentInfo> attachments, string path, string zipPassword, string operationTimestamp)
        {
            // Nothing is done for an empty list, so the path is checked only when there is
            // something to write.
            if (attachments == null || !attachments.Any())
                return;

            if (path.IsNullOrWhiteSpace())
                throw new ArgumentNullException("path");

            var attachmentGroupedByMessage = attachments.GroupBy(a => a.MessageNumber);

            foreach (var group in attachmentGroupedByMessage)
            {
                // For example timestamp T and message 5 give the folder "T_5" under the archive
                // path.
                var directory = Path.Combine(path, operationTimestamp + "_" + group.Key);

                // A folder that already exists, for example from an instance started in the same
                // second, gets a new "_<guid>" subfolder inside it.
                if (Directory.Exists(directory))
                {
                    directory = Path.Combine(directory, "_" + Guid.NewGuid());
                }

                if (Directory.Exists(directory))
                {
                    throw new Exception("Path '" + directory + "' already exists");
                }

                // Remove invalid characters from path
                foreach (char c in Path.GetInvalidPathChars())
                {
                    // ReSharper disable once NotResolvedInText
                    directory = directory.Replace(c.ToString(), String.Empty);
                }

                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to create directory '" + directory + "'", ex);
                }

                foreach (var attachment in group)
                {
                    SaveFile(directory, attachment.FileName, attachment.Body, zipPassword);
                }
            }
        }

        /// <summary>
        /// Zip files are extracted into a folder named after the zip file; other files are written
        /// as they are and renamed when the name is taken. Every failure is rethrown with the file
        /// and directory in the message.
        /// </summary>
        private static void SaveFile(string directory, string fileName, byte[] file, string zipPassword)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Saving " + fileName + " in " + directory);

            string fullPathFile;

            try
            {
                // Remove invalid characters from filename
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    // ReSharper disable once NotResolvedInText
                    fileName = fileName.Replace(c.ToString(), String.Empty);
                }

                fullPathFile = Path.Combine(directory, fileName);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to generate path for file '" + fileName + "' in directory '" + directory + "'", ex);
            }

            // The check uses the name after invalid characters are stripped.
            if (fileName.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Handle existing file (zip folder), e.g. by adding uniqueness to the path
                    if (Directory.Exists(fullPathFile))
                        fullPathFile = Path.Combine(fullPathFile, "zip-" + Guid.NewGuid().ToString().Replace("-", ""));

                    Zip.Extract(file, zipPassword, fullPathFile);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to unzip file " + fileName + " to " + fullPathFile, ex);
                }
            }
            else
            {
                try
                {
                    if (File.Exists(fullPathFile))
                        fullPathFile = MakeUniqueFileName(fullPathFile);

                    File.WriteAllBytes(fullPathFile, file);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to write file '" + fullPathFile + "'", ex);
                }
            }
        }

        /// <summary>
        /// Adds the lowest free counter, starting at 2, before the extension. For example, when
        /// "inv.xml" and "inv_2.xml" exist, the result is "inv_3.xml".
        /// </summary>
        protected static string MakeUniqueFileName(string fullpath)
        {
            string directory = Path.GetDirectoryName(fullpath);
            if (directory == null)
            {
                throw new Exception("Failed to get directory for path '" + fullpath + "'");
            }
            string filename = Path.GetFileNameWithoutExtension(fullpath);
            string extension = Path.GetExtension(fullpath);

            int i = 2;

            while (File.Exists(fullpath))
            {
                string tempFileName = filename + "_" + i + extension;
                fullpath = Path.Combine(directory, tempFileName);
                i++;
            }

            return fullpath;
        }

        /// <summary>
        /// With a root, the subfolder is added under it; CreateDirectory also creates missing
        /// parents and does nothing when the folder exists, so the call can repeat for a message
        /// number.
        /// </summary>
        private string CreateDirectory(string rootFolder = null, string subFolder = null)
        {
            string directory = rootFolder;
            if (string.IsNullOrEmpty(directory))
            {
                // Without a root the folder is "<temp>/melvilio/POP3/<timestamp>-<guid>", unique
                // per call.
                directory = Path.Combine(Path.Combine(Path.GetTempPath(), "melvilio", "POP3"), _operationTimestamp + "-"+ Guid.NewGuid().ToString().Replace("-",""));
            }
            if (!string.IsNullOrEmpty(subFolder))
            {
                directory = Path.Combine(directory, subFolder);
            }
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// Open invoices cannot be fetched from a mailbox; callers get NotSupportedException.
        /// </summary>
        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// FetchInvoiceRanges uses only the IGenericPop3ReadAttachmentsExtender items in this
        /// array, and any such item replaces the built-in reading.
        /// </summary>
        public object[] Extenders { get; set; }

        protected static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GenericPop3Implementation));
    }
}
