/*
 * SFTP connection contract. EnsureConnection yields a usable connection, on which files are
 * listed, downloaded into a local folder and deleted. It is disposable.
 */
using System;
using System.Collections.Generic;
using Galsarix.Ics.FileFormats;

namespace Galsarix.Ics.Client.Files
{
    public interface IGenericSftpImplementation : IDisposable
    {
        IGenericSftpImplementation EnsureConnection();

        IEnumerable<string> ListFiles();

        string DownloadFile(string serverPath, string targetFolder);

        void DeleteFile(string file);
    }
}
