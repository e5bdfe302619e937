/*
 * Connects the base file-server workflow to SFTP by delegating to one RenciSftpImplementation
 * created in the constructor. EnsureConnection returns that object, and the base class then passes
 * it back as the connection argument to ListFiles, DownloadFile and DeleteFile.
 */
using System.Collections.Generic;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.ServiceContracts;
using Unity;

namespace Galsarix.Ics.Client.Files
{
    public class GenericSftpImplementation : GenericFileServerImplementationBase<GenericSftpSettings, IGenericSftpImplementation>
    {
        private readonly IGenericSftpImplementation _implementation;

        public GenericSftpImplementation(GenericSftpSettings settings, IUnityContainer container) : base(settings, container)
        {
            _implementation = new RenciSftpImplementation(settings);
        }

        public override IGenericSftpImplementation EnsureConnection()
        {
            return _implementation.EnsureConnection();
        }

        /// <summary>
        /// Returns 1 to the base class, so any work that the base class bounds by this value runs
        /// one item at a time over the single shared SFTP client.
        /// </summary>
        protected override int MaxDegreeOfParallelism => 1;

        public override IEnumerable<string> ListFiles(IGenericSftpImplementation connection)
        {
            return connection.ListFiles();
        }

        protected override string DownloadFile(IGenericSftpImplementation connection, string file, string targetFolder)
        {
            return connection.DownloadFile(file, targetFolder);
        }

        protected override void DeleteFile(IGenericSftpImplementation connection, string file)
        {
            Debug("Deleting " + file);
            connection.DeleteFile(file);
            Debug("Deleted" + file);
        }
    }
}
