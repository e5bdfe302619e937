/*
 * Fetches files over SFTP through GenericFileServerImplementationBase, passing every operation to
 * one of two backends chosen from settings.Implementation in the constructor. EnsureConnection
 * hands the backend's connection object to the base, and the list, download and delete overrides
 * then act on that object.
 */
using System;
using System.Collections.Generic;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Library;
using Microsoft.Practices.Unity;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Files
{
    public class GenericSftpImplementation : GenericFileServerImplementationBase<GenericSftpSettings, IGenericSftpImplementation>
    {
        private readonly IGenericSftpImplementation _implementation;

        public GenericSftpImplementation(GenericSftpSettings settings, IUnityContainer container)
            : base(settings, container)
        {
            // An exact, case-sensitive comparison, checked before the Renci branch.
            if (settings.Implementation == "Tamir")
            {
                _implementation = new TamirSftp(settings);
                return;
            }

            // Uses an ordinal comparison with "Renci" as the default name.
            if (settings.Implementation.IsNullOrDefault("Renci", StringComparison.Ordinal))
            {
                _implementation = new RenciSftp(settings);
                return;
            }

            // Any other value stops construction, and the message includes the value.
            throw new Exception("Unknown implementation: " + settings.Implementation);
        }

        /// <summary>
        /// The other overrides call the object returned here, not _implementation directly.
        /// </summary>
        public override IGenericSftpImplementation EnsureConnection()
        {
            return _implementation.EnsureConnection();
        }

        protected override int MaxDegreeOfParallelism
        {
            // Always reports 1 to the base class.
            get { return 1; }
        }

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
            connection.DeleteFile(file);
        }
    }
}
