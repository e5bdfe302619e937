/*
 * Downloads invoice files from a remote file server into a local batch folder, then reads vouchers
 * from that folder or from the archive folder. FetchInvoiceRanges opens a connection, lists at
 * most MaxNumberOfFiles files and passes each one to HandleFile, which downloads it, extracts .zip
 * files and deletes the remote file. Subclasses supply the listing, download, delete and
 * connection steps. The reader built during a fetch is kept in a field, so OnBatchFetched can
 * persist its data only after a fetch has created it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;
using Galsarix.Ics.ServiceContracts;
using log4net;
using Unity;

namespace Galsarix.Ics.Client.Files
{
    /// <summary>
    /// Base for file server sources; TConnection is disposed after each use, and subclasses decide
    /// whether nested EnsureConnection calls share one underlying connection.
    /// </summary>
    public abstract class GenericFileServerImplementationBase<TSettings, TConnection> : IInvoiceRangeFetcher<TSettings>, IReceiveBatchFetchedNotification, IExtendable
        where TSettings : GenericFileServerSettings
        where TConnection : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GenericFileServerImplementationBase<TSettings, TConnection>));
        private IInvoiceFileReader _invoiceFileReader;

        protected GenericFileServerImplementationBase(TSettings settings, IUnityContainer container)
        {
            Container = container;
            Settings = settings;
            // Starts empty so ApplyFetchInvoiceRangesFromFilesExtenders can enumerate it without a
            // null check.
            Extenders = new object[0];
        }

        protected IUnityContainer Container { get; private set; }

        protected TSettings Settings { get; private set; }

        public object[] Extenders { get; set; }

        /// <summary>
        /// Caps how many listed files one fetch downloads; the rest stay on the server for a later
        /// fetch.
        /// </summary>
        protected virtual int MaxNumberOfFiles { get { return 100; } }
        protected abstract int MaxDegreeOfParallelism { get; }

        public abstract IEnumerable<string> ListFiles(TConnection connection);

        protected abstract string DownloadFile(TConnection connection, string file, string targetFolder);

        protected abstract void DeleteFile(TConnection connection, string file);

        public abstract TConnection EnsureConnection();

        /// <summary>
        /// Writes only when debug logging is enabled, and prefixes each message with the archive
        /// folder so output from several configured servers can be told apart.
        /// </summary>
        protected void Debug(string message, Exception ex = null)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug($"Generic file server - {Settings.ArchiveFolder} - {message}", ex);
            }
        }

        public virtual IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            // Passing true makes a failed lookup throw here, before any file is downloaded or
            // deleted.
            var type = Type.GetType(Settings.FileReaderImplementation, true);

            if (type == null)
            {
                throw new Exception("Failed to get type " + Settings.FileReaderImplementation);
            }

            string batchPath = null;

            using (var connection = EnsureConnection())
            {
                // Take is applied before ToList, so at most MaxNumberOfFiles names are
                // materialised.
                var localFiles = ListFiles(connection).Take(MaxNumberOfFiles).ToList();

                if (localFiles.Any())
                {
                    // Created only when there is something to download, so an empty listing leaves
                    // no empty batch folder.
                    batchPath = CreateBatchDirectoryPath(Settings.ArchiveFolder);

                    // Parallelism is used only for more than 10 files and only when a subclass
                    // allows it; with 10 or fewer files they are handled one by one even if
                    // parallelism is allowed.
                    if (MaxDegreeOfParallelism > 1 && localFiles.Count > 10)
                    {
                        // An exception thrown by HandleFile on any file surfaces from
                        // Parallel.ForEach and ends the fetch.
                        Parallel.ForEach(localFiles, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism }, file => HandleFile(file, batchPath));
                    }
                    else
                    {
                        foreach (var file in localFiles)
                        {
                            HandleFile(file, batchPath);
                        }
                    }
                }
            }

            // batchPath is still null when no files were listed, so without ReadFromArchive the
            // method returns no vouchers.
            var folder = Settings.ReadFromArchive ? Settings.ArchiveFolder : batchPath;

            if (string.IsNullOrEmpty(folder))
            {
                return Array.Empty<Voucher>();
            }

            DirectoryHelper.EnsureDirectory(folder, false);

            // Stored in the field that OnBatchFetched later reads.
            _invoiceFileReader = FileInvoiceReader.CreateFileReader(Container, Settings.FileReaderImplementation, Settings.CodePage, Settings.FileReaderSettings);

            var vouchers = FileInvoiceReader.FetchInvoiceRanges(ranges, _invoiceFileReader, folder, Settings.FileNameFilter, true, filesFromDate: Settings.FilesFromDate, startDate: Settings.StartDate);
            var printedDocuments = FileInvoiceReader.GetPrintedDocuments(vouchers, Settings.PrintedDocumentPathFormat);

            return ApplyFetchInvoiceRangesFromFilesExtenders(printedDocuments, ranges);
        }

        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens its own connection per file, so under Parallel.ForEach each worker can have one; a
        /// failure is logged and rethrown unchanged.
        /// </summary>
        private void HandleFile(string file, string batchPath)
        {
            try
            {
                Debug("Downloading " + file);

                using (var connection = EnsureConnection())
                {
                    var localPath = DownloadFile(connection, file, batchPath);

                    if (localPath != null)
                    {
                        Debug("Unzipping " + file);
                        // A null path from DownloadFile skips extraction, but the remote file is
                        // still deleted.
                        Unzip(localPath);
                    }

                    DeleteFile(connection, file);
                }
            }
            catch (Exception ex)
            {
                Debug($"Failed to handle file {file}", ex);
                throw;
            }
        }

        /// <summary>
        /// Extenders run in array order; each receives the list produced by the one before it.
        /// </summary>
        private IEnumerable<IVoucher> ApplyFetchInvoiceRangesFromFilesExtenders(IEnumerable<IVoucher> vouchers, List<Range> ranges)
        {
            var result = vouchers.ToList();
            var extenders = Extenders.OfType<IFetchInvoiceRangesFromFilesExtender>();

            foreach (var extender in extenders)
            {
                result = extender.FetchInvoiceRanges(result, ranges).ToList();
            }

            return result;
        }

        private void Unzip(string localPath)
        {
            // Only paths ending in .zip, in any letter case, are extracted; other files are left
            // as downloaded.
            if (!string.IsNullOrWhiteSpace(localPath) && localPath.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                var targetFolder = localPath.TrimEnd(".zip", StringComparison.InvariantCultureIgnoreCase) + "-zip";

                // When the derived folder already exists, extraction goes into a new GUID-named
                // subfolder so earlier contents are not overwritten.
                if (Directory.Exists(targetFolder))
                {
                    targetFolder = Path.Combine(targetFolder, Guid.NewGuid().ToString());
                }

                Zip.Extract(localPath, Settings.ZipPassword, targetFolder);

                // The archive is removed after extraction so the reader sees only the extracted
                // files.
                File.Delete(localPath);
            }
        }

        /// <summary>
        /// Names the folder after the local time down to the second; a second batch started in the
        /// same second gets a GUID-named folder nested inside the first one.
        /// </summary>
        protected virtual string CreateBatchDirectoryPath(string archiveFolder)
        {
            var batchFolderName = DateTime.Now.ToString("yyyyMMddHHmmss");
            var batchFolderPath = Path.Combine(archiveFolder, batchFolderName);

            if (Directory.Exists(batchFolderPath))
            {
                batchFolderPath = Path.Combine(batchFolderPath, "_" + Guid.NewGuid());
            }

            if (Directory.Exists(batchFolderPath))
            {
                throw new Exception("Path '" + batchFolderPath + "' already exists");
            }

            try
            {
                Directory.CreateDirectory(batchFolderPath);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create directory '" + batchFolderPath + "'", ex);
            }

            return batchFolderPath;
        }

        /// <summary>
        /// Persists reader data only once fetching has reached AfterInvoicesFetched or a later
        /// position, and only if the reader implements IPersistData.
        /// </summary>
        public void OnBatchFetched(ClientCommand clientCommand, FetchingPosition position)
        {
            if (_invoiceFileReader != null && position >= FetchingPosition.AfterInvoicesFetched)
            {
                (_invoiceFileReader as IPersistData)?.PersistData();
            }
        }
    }
}
