using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Base class for commands sent to the client
    /// </summary>
    [DataContract]
    [KnownType(typeof(SetOperationModeCommand))]
    [KnownType(typeof(DisableServiceCommand))]
    [KnownType(typeof(UpgradeServiceCommand))]
    [KnownType(typeof(FetchInvoiceRangeCommand))]
    [KnownType(typeof(FetchPaymentRangeCommand))]
    [KnownType(typeof(BookLedgerTransactionsCommand))]
    [KnownType(typeof(InvalidSessionCommand))]
    [KnownType(typeof(SyncFolderContentCommand))]
    [KnownType(typeof(GetInvoiceRangeInformationCommand))]
    [KnownType(typeof(GetDirectoryInformationCommand))]
    [KnownType(typeof(GetDirectoryListingCommand))]
    [KnownType(typeof(GetDriveInformationCommand))]
    [KnownType(typeof(ExecuteSqlCommand))]
    [KnownType(typeof(ExecuteBatchScriptCommand))]
    [KnownType(typeof(DetectServicesCommand))]
    [KnownType(typeof(ManageServiceCommand))]
    [KnownType(typeof(DownloadFileCommand))]
    [KnownType(typeof(GetDatabaseServerInformationCommand))]
    [KnownType(typeof(GetDatabaseObjectInformationCommand))]
    [KnownType(typeof(FetchCommand))]
    [KnownType(typeof(ExecuteProcessCommand))]
    [KnownType(typeof(DeliverVouchersCommand))]
    [KnownType(typeof(DownloadBatchFileCommand))]
    [KnownType(typeof(RecreateMachineIdCommand))]
    [KnownType(typeof(FetchDebtorRangeCommand))]
    public abstract class ClientCommand
    {
        /// <summary>
        /// Culture of the request.
        /// </summary>
        [DataMember]
        public string? CultureName { get; set; }

        /// <summary>
        /// Information about the request for logs etc.
        /// </summary>
        [DataMember]
        public long CommandId { get; set; }

        /// <summary>
        /// Timeout specified by the service, used by the client to refine value used in command execution.
        /// </summary>
        [DataMember]
        public TimeSpan? CommandTimeout { get; set; }

        /// <summary>
        /// Yields the concrete type name and id, e.g. "FetchCommand 42", so log lines identify a
        /// command without serializing it.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + " " + CommandId;
        }
    }
}
