/*
 * Connects to an FTP server through FluentFTP and supplies the listing, download and delete steps
 * that the generic file server base runs. One FtpClient is held in a field: the first
 * EnsureConnection call creates it, and later calls made while it is open reuse it, so the
 * per-file connection in HandleFile shares the connection of the outer fetch. Files are handled
 * one at a time. With KeepFilesOnServer, files are left on the server and stored in the archive
 * folder under names that include a hash of their content, so unchanged files are not stored
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;
using Galsarix.Ics.ServiceContracts;
using FluentFTP;
using FluentFTP.Exceptions;
using Unity;

namespace Galsarix.Ics.Client.Files
{
    public class GenericFtpImplementation : GenericFileServerImplementationBase<GenericFtpSettings, Disposable<FtpClient>>
    {
        private FtpClient _ftp;

        public GenericFtpImplementation(GenericFtpSettings settings, IUnityContainer container)
            : base(settings, container)
        {
            // With KeepFilesOnServer, no batch folder is created and downloads go to the archive
            // folder, so reading from the batch folder would find nothing.
            if (Settings.KeepFilesOnServer && !Settings.ReadFromArchive)
            {
                throw new Exception("When KeepFilesOnServer is enabled, ReadFromArchive must be enabled too");
            }
        }

        protected override int MaxDegreeOfParallelism
        {
            // Files are handled one at a time, so they never run in parallel on the single shared
            // FtpClient.
            get { return 1; }
        }

        protected override int MaxNumberOfFiles
        {
            get { return Settings.KeepFilesOnServer ? int.MaxValue : base.MaxNumberOfFiles; }
        }

        public override IEnumerable<string> ListFiles(Disposable<FtpClient> connection)
            => ListFiles(connection.Object, Settings.ServerAddress);

        public override Disposable<FtpClient> EnsureConnection()
        {
            if (_ftp != null)
            {
                // Reuses the open client; disposing this wrapper does nothing, leaving the wrapper
                // that created the client as its only owner.
                return new Disposable<FtpClient>(_ftp, client => { return; });
            }
            _ftp = FtpUtility.CreateConnection(Settings.ServerAddress, Settings.ServerUsername, Settings.ServerPassword, Settings.UseActiveMode, Settings.Port, Settings.UseLegacyConnectionMode);
            // Disposing the owning wrapper closes the client and clears the field, so the next
            // EnsureConnection creates a new one.
            return new Disposable<FtpClient>(_ftp, client => { client.Dispose(); _ftp = null; });
        }

        public static string[] ListFiles(FtpClient ftp, string uri)
        {
            try
            {
                var folder = new Uri(uri).PathAndQuery;

                FtpListItem[] results;

                try
                {
                    results = ftp.GetListing(folder);
                }
                catch (Exception ex) when (!(ex is FtpCommandException))
                {
                    throw new Exception("Failed to list files in " + folder, ex);
                }

                // Directories and links are skipped, and the folder prefix is removed once from
                // each name.
                var files = results.Where(l => l.Type == FtpObjectType.File).Select(l => l.Name.TrimStartOnce(folder, StringComparison.CurrentCulture));

                return files.ToArray();
            }
            catch (FtpCommandException ex)
            {
                // A server that reports an empty folder with this error message yields an empty
                // list instead of an error.
                if (ex.Message == "No files found.")
                {
                    return Array.Empty<string>();
                }
                throw new Exception("FTP exception", ex);
            }
        }

        protected override string CreateBatchDirectoryPath(string archiveFolder)
        {
            return Settings.KeepFilesOnServer ? null : base.CreateBatchDirectoryPath(archiveFolder);
        }

        protected override string DownloadFile(Disposable<FtpClient> connection, string file, string targetFolder)
            => Settings.KeepFilesOnServer ?
            DownloadFileUsingFileContentHash(connection.Object, file, Settings.ArchiveFolder) :
            DownloadFileToBatchFolder(connection.Object, file, targetFolder);

        /// <summary>
        /// Writes the download to a temporary file first, because the archive name needs the hash
        /// of its content; for example inv.xml becomes inv-&lt;hash&gt;.xml in the archive folder.
        /// </summary>
        public static string DownloadFileUsingFileContentHash(FtpClient ftp, string fileName, string archiveFolder)
        {
            var tempFilePath = Path.GetTempFileName();

            File.WriteAllBytes(tempFilePath, DownloadFile(ftp, fileName));

            var archiveFilePath = Path.Combine(archiveFolder, $"{Path.GetFileNameWithoutExtension(fileName)}-{FolderSynchronizationService.GetHashOfFileContent(tempFilePath)}{Path.GetExtension(fileName)}");

            if (File.Exists(archiveFilePath))
            {
                // The same content is already archived, so the temporary copy is discarded and the
                // existing path is returned.
                File.Delete(tempFilePath);
            }
            else
            {
                if (!Directory.Exists(archiveFolder))
                {
                    Directory.CreateDirectory(archiveFolder);
                }

                File.Move(tempFilePath, archiveFilePath);
            }

            return archiveFilePath;
        }

        public static string DownloadFileToBatchFolder(FtpClient ftp, string fileName, string targetFolder)
        {
            // Leading slashes are stripped so Path.Combine joins the name under targetFolder
            // instead of treating it as a rooted path.
            var localPath = Path.Combine(targetFolder, fileName.TrimStart('/'));

            try
            {
                // Rejects names such as ../x that resolve outside the batch folder; this exception
                // is also wrapped by the catch below.
                if (!IsInsideFolder(localPath, targetFolder))
                {
                    throw new Exception("Local path " + localPath + " is outside of " + targetFolder);
                }

                File.WriteAllBytes(localPath, DownloadFile(ftp, fileName));
                return localPath;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to download file " + fileName + " to " + localPath, ex);
            }
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            // The trailing separator stops a sibling folder such as C:\batch2 from matching
            // C:\batch.
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static byte[] DownloadFile(FtpClient ftp, string fileName)
        {
            // The whole file is read into memory; GetReply then reads the reply that follows the
            // transfer before the next command.
            var response = StreamHelper.ToArray(ftp.OpenRead(fileName, FtpDataType.Binary, 0L, true));
            ftp.GetReply();
            return response;
        }

        protected override void DeleteFile(Disposable<FtpClient> innerConnection, string file)
        {
            // With KeepFilesOnServer nothing is deleted, which is why those downloads are
            // deduplicated by content hash.
            if (!Settings.KeepFilesOnServer)
            {
                Debug("Deleting " + file);
                // Uses the shared client field rather than the wrapper passed in; the two refer to
                // the same client while a connection is open.
                DeleteFile(_ftp, file);
                Debug("Deleted " + file);
            }
        }

        public static void DeleteFile(FtpClient client, string filename)
        {
            try
            {
                client.DeleteFile(filename);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to delete file " + filename, ex);
            }
        }
    }
}
