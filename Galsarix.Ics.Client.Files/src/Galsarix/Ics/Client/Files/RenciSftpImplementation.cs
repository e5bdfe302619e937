/*
 * Holds one SftpClient, created by EnsureConnection through RenciSftp.CreateConnection from the
 * settings. ListFiles, DownloadFile and DeleteFile pass that client to the RenciSftp helpers, so
 * EnsureConnection must run first. Dispose releases the client and clears it, so a later
 * EnsureConnection creates a new one.
 */
using System.Collections.Generic;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Renci.SshNet;

namespace Galsarix.Ics.Client.Files
{
    public class RenciSftpImplementation : IGenericSftpImplementation
    {
        private SftpClient _sftp;

        public GenericSftpSettings Settings { get; }

        public RenciSftpImplementation(GenericSftpSettings settings)
        {
            Settings = settings ?? throw new System.ArgumentNullException(nameof(settings));
        }

        public IGenericSftpImplementation EnsureConnection()
        {
            // Once a client exists it is reused as is; only a null field triggers a new
            // connection.
            if (_sftp == null)
            {
                _sftp = RenciSftp.CreateConnection(Settings.ServerAddress, Settings.ServerUsername, Settings.ServerPassword, Settings.PrivateKeyPath, Settings.Port);
            }
            return this;
        }

        public IEnumerable<string> ListFiles()
        {
            return RenciSftp.ListFiles(_sftp, Settings.ServerAddress);
        }

        public string DownloadFile(string file, string targetFolder)
        {
            return RenciSftp.DownloadFile(_sftp, file, targetFolder);
        }

        public void DeleteFile(string file)
        {
            RenciSftp.DeleteFile(_sftp, file);
        }

        /// <summary>
        /// Setting the field to null after disposing is what lets EnsureConnection build a fresh
        /// client instead of reusing a disposed one.
        /// </summary>
        public void Dispose()
        {
            _sftp?.Dispose();
            _sftp = null;
        }
    }
}
