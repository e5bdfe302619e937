using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;
using Galsarix.Ics.ServiceContracts;
using Microsoft.Practices.Unity;
using Galsarix.Ics.Contracts;
using System.Net;
using FtpMode = System.Net.FtpClient.FtpDataConnectionType;

namespace Galsarix.Ics.Client.Files
{
    /// <summary>
    /// Implementation to support generic FTP server
    /// </summary>
    public class GenericFtpImplementation : GenericFileServerImplementationBase<GenericFtpSettings, Disposable<System.Net.FtpClient.FtpClient>>
    {
        private System.Net.FtpClient.FtpClient _ftp;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericFtpImplementation"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="container">The container.</param>
        /// <exception cref="System.Exception">When KeepFilesOnServer is enabled, ReadFromArchive must be enabled too</exception>
        public GenericFtpImplementation(GenericFtpSettings settings, IUnityContainer container)
            : base(settings, container)
        {
            // Kept files are never deleted on the server, so every run lists them again; only the
            // content-hash archive lets repeated downloads be recognised and skipped.
            if (Settings.KeepFilesOnServer && !Settings.ReadFromArchive)
            {
                throw new Exception("When KeepFilesOnServer is enabled, ReadFromArchive must be enabled too");
            }
        }

        protected override int MaxDegreeOfParallelism
        {
            // All transfers share the single _ftp client, so work runs one file at a time.
            get { return 1; }
        }

        /// <summary>
        /// Lists the files.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        public override IEnumerable<string> ListFiles(Disposable<System.Net.FtpClient.FtpClient> connection)
        {
            return ListFiles(connection.Object, Settings.ServerAddress);
        }

        public override Disposable<System.Net.FtpClient.FtpClient> EnsureConnection()
        {
            // Once created, the client is reused until the first wrapper is disposed. Later wrappers get
            // a no-op dispose so that releasing them does not close the shared client.
            if (_ftp != null)
            {
                return new Disposable<System.Net.FtpClient.FtpClient>(_ftp, client => { });
            }

            _ftp = CreateConnection(Settings.ServerAddress, Settings.ServerUsername, Settings.ServerPassword, Settings.UseActiveMode, Settings.Port);
            // Only the first wrapper disposes the client, and _ftp is cleared so that a later
            // request creates a new one.
            return new Disposable<System.Net.FtpClient.FtpClient>(_ftp, client =>
            {
                client.Dispose();
                if (_ftp == client)
                {
                    _ftp = null;
                }
            });
        }

        /// <summary>
        /// Creates the connection.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="useActiveMode">if set to <c>true</c> [use active mode].</param>
        /// <param name="port">The port.</param>
        /// <returns></returns>
        public static System.Net.FtpClient.FtpClient CreateConnection(string address, string username, string password, bool useActiveMode, int? port)
        {
            var uri = new Uri(address);
            var ftp = new System.Net.FtpClient.FtpClient 
            { 
                Credentials = new NetworkCredential(username, password), 
                Host = uri.Host,
                DataConnectionType = useActiveMode ? FtpMode.PORT : FtpMode.AutoPassive,
                Port = port ?? 0,
            };
           
            // The path part of the address becomes the working directory, so file names from the
            // listing resolve relative to it.
            ftp.SetWorkingDirectory(uri.LocalPath);
            return ftp;
        }

        /// <summary>
        /// Lists the files.
        /// </summary>
        /// <param name="ftp">The FTP instance.</param>
        /// <param name="uri">The URI.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">FTP exception</exception>
        public static string[] ListFiles(System.Net.FtpClient.FtpClient ftp, string uri)
        {
            try
            {
                var folder = new Uri(uri).PathAndQuery;
                return ftp.GetListing(folder)
                    .Where(l => l.Type == System.Net.FtpClient.FtpFileSystemObjectType.File)
                    .Select(l => l.Name.TrimStartOnce(folder, StringComparison.CurrentCulture)).ToArray();
            }
            catch (System.Net.FtpClient.FtpCommandException ex)
            {
                // The listing signals an empty folder by throwing with this exact message text,
                // which is treated as zero files rather than as a failure.
                if (ex.Message == "No files found.")
                {
                    return new string[] { };
                }

                throw new Exception("FTP exception", ex);
            }
        }

        protected override string CreateBatchDirectoryPath(string archiveFolder)
        {
            // With files kept on the server, downloads go straight to the archive folder, so no
            // batch directory is created.
            if (Settings.KeepFilesOnServer)
            {
                return null;
            }

            return base.CreateBatchDirectoryPath(archiveFolder);
        }

        protected override string DownloadFile(Disposable<System.Net.FtpClient.FtpClient> connection, string file, string targetFolder)
        {
            if (Settings.KeepFilesOnServer)
            {
                return DownloadFileUsingFileContentHash(connection.Object, file, Settings.ArchiveFolder);
            }

            return DownloadFileToBatchFolder(connection.Object, file, targetFolder);
        }

        /// <summary>
        /// Downloads the file to archive folder instead of batch directory
        /// </summary>
        /// <param name="ftp">The FTP instance.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="archiveFolder">The archive folder.</param>
        /// <returns></returns>
        public static string DownloadFileUsingFileContentHash(System.Net.FtpClient.FtpClient ftp, string fileName, string archiveFolder)
        {
            //This file will be removed if the file content hash indicate a duplicated file already exist the archive folder
            var tempFilename = Path.GetTempFileName();
            File.WriteAllBytes(tempFilename, DownloadFile(ftp, fileName));

            // The archive name is the remote base name, a dash, the content hash, then the
            // original extension, for example "orders.csv" becomes "orders-<hash>.csv". Equal
            // content under the same name maps to the same path.
            var filenameWithHash = Path.Combine(archiveFolder, Path.GetFileNameWithoutExtension(fileName) + "-" + FolderSynchronizationService.GetHashOfFileContent(tempFilename) + Path.GetExtension(fileName));

            // A matching archive file means this content was already downloaded, so the temp copy
            // is dropped and the existing path is returned as it is.
            if (File.Exists(filenameWithHash))
            {
                File.Delete(tempFilename);
            }
            else
            {
                if (!Directory.Exists(archiveFolder))
                {
                    Directory.CreateDirectory(archiveFolder);
                }

                File.Move(tempFilename, filenameWithHash);
            }

            return filenameWithHash;
        }

        /// <summary>
        /// Downloads the file to batch folder.
        /// </summary>
        /// <param name="ftp">The FTP instance.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="targetFolder">The target folder.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public static string DownloadFileToBatchFolder(System.Net.FtpClient.FtpClient ftp, string fileName, string targetFolder)
        {
            // The leading slash is removed first, because Path.Combine would otherwise return the
            // rooted name and ignore targetFolder.
            var filenameWithUsedPath = Path.Combine(targetFolder, fileName.TrimStart('/'));

            try
            {
                if (!IsInsideFolder(filenameWithUsedPath, targetFolder))
                {
                    throw new Exception("File name " + fileName + " resolves outside of " + targetFolder);
                }

                File.WriteAllBytes(filenameWithUsedPath, DownloadFile(ftp, fileName));

                return filenameWithUsedPath;
            }
            catch (Exception exc)
            {
                // Wraps every failure, including the outside-folder check, with both the remote
                // name and the local path.
                throw new Exception("Failed to download file " + fileName + " to " + filenameWithUsedPath, exc);
            }
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            // An empty folder stands for the current directory. The trailing separators are
            // normalised to exactly one.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            // Comparison ignores case, and the base path always ends in a separator, so a sibling
            // folder such as "batch2" is not taken as lying inside "batch". Names with ".." that
            // climb out of the target folder fail this check.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static byte[] DownloadFile(System.Net.FtpClient.FtpClient ftp, string fileName)
        {
            return StreamHelper.ToArray(ftp.OpenRead(fileName, System.Net.FtpClient.FtpDataType.Binary));
        }

        protected override void DeleteFile(Disposable<System.Net.FtpClient.FtpClient> innerConnection, string file)
        {
            if (!Settings.KeepFilesOnServer)
            {
                // Deletes through the shared _ftp field, not through the wrapper that was passed
                // in; only the shared client is ever used.
                DeleteFile(_ftp, file);
            }
        }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="client">The FTP client.</param>
        /// <param name="filename">The filename.</param>
        /// <exception cref="System.Exception"></exception>
        public static void DeleteFile(System.Net.FtpClient.FtpClient client, string filename)
        {
            try
            {
                client.DeleteFile(filename);
            }
            catch (Exception exc)
            {
                throw new Exception("Failed to delete file " + filename, exc);
            }
        }
    }
}
