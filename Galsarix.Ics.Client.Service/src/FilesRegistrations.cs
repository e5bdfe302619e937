using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.ServiceContracts;
using Unity;
using Unity.Lifetime;

namespace Galsarix.Ics.Client.Service
{
    public static class FilesRegistrations
    {
        /// <summary>
        /// Registers every Files connector under the interfaces it implements, and the folder synchronisation as one
        /// instance each: SyncFolderContentCommand is given the running service, whose items share one settings file.
        /// </summary>
        public static void Register(IUnityContainer container)
        {
            container.RegisterType<IInvoiceRangeFetcher<GenericFileSettings>, GenericFileImplementation>();
            container.RegisterType<IBookTransactions<GenericFileSettings>, GenericFileImplementation>();
            container.RegisterType<IDeliverVouchers<GenericFileSettings>, GenericFileImplementation>();
            container.RegisterType<IInvoiceRangeFetcher<GenericFtpSettings>, GenericFtpImplementation>();
            container.RegisterType<IInvoiceRangeFetcher<GenericSftpSettings>, GenericSftpImplementation>();
            container.RegisterType<IInvoiceRangeFetcher<GenericPop3Settings>, GenericPop3Implementation>();
            container.RegisterType<IInvoiceRangeFetcher<GenericExecutionSettings>, GenericExecutionImplementation>();
            container.RegisterType<IPaymentRangeFetcher<GenericExecutionSettings>, GenericExecutionImplementation>();
            container.RegisterType<FolderSynchronizationSettingsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<FolderSynchronizationService>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Creates the one FolderSynchronizationService, which starts watching the folders saved before. The container
        /// disposes it when the service stops.
        /// </summary>
        public static FolderSynchronizationService StartFolderSynchronization(IUnityContainer container)
        {
            return container.Resolve<FolderSynchronizationService>();
        }
    }
}
