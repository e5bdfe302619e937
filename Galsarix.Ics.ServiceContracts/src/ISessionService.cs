/*
 * Defines the WCF operations a client calls during a session. CreateSession turns
 * ClientInformation into SessionData, and most other operations identify the session by a Guid.
 * Most calls post data or report progress and return a ClientCommand, so each answer can carry an
 * instruction back to the client. Obsolete operations name their replacements; two of those take
 * one result object in place of loose parameters.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Galsarix.Ics.ServiceContracts
{
    [ServiceContract]
    public interface ISessionService
    {
        [OperationContract]
        SessionData CreateSession(ClientInformation clientInformation);

        /// <summary>
        /// KeepAliveNotification sends only the session id, while KeepAlive also resends
        /// ClientInformation; both return a ClientCommand.
        /// </summary>
        [OperationContract]
        ClientCommand KeepAliveNotification(Guid sessionId);

        [OperationContract]
        ClientCommand KeepAlive(Guid sessionId, ClientInformation clientInformation);

        /// <summary>
        /// scheduleId is nullable here and in several later operations, so a call need not be tied
        /// to a schedule.
        /// </summary>
        [OperationContract]
        LedgerTransactionsBatch GetLedgerTransactions(Guid sessionId, long batchid, long? scheduleId);

        [OperationContract]
        IcsBatch GetVouchers(Guid sessionId, long batchId, long? scheduleId);

        /// <summary>
        /// Takes invoices and payments as separate loose lists, whereas PostBatchResult receives
        /// everything in one result object.
        /// </summary>
        [Obsolete("Use PostBatchResult")]
        [OperationContract]
        ClientCommand PostBatch(Guid sessionId, string batchName, long selectionId, long? scheduleId, List<Invoice> invoices, List<Payment> payments);

        [OperationContract]
        ClientCommand PostBatchResult(PostBatchResult result);

        [Obsolete("Use AsyncScheduleCommandCompleted instead")]
        [OperationContract]
        ClientCommand AsyncScheduleCompleted(Guid sessionId, long scheduleId);

        /// <summary>
        /// scheduleId and commandId are both optional, so a finish can be reported with either,
        /// both or neither.
        /// </summary>
        [OperationContract]
        ClientCommand CommandFinished(Guid sessionId, long? scheduleId, long? commandId);

        /// <summary>
        /// The exception arrives as text, and this is the only operation in the contract returning
        /// void.
        /// </summary>
        [OperationContract]
        void ReportException(Guid sessionId, long? scheduleId, string exception);

        [Obsolete("Use PostInvoiceRangesResult instead")]
        [OperationContract]
        ClientCommand PostInvoiceRangeInformationResult(Guid sessionId, Range[] ranges);

        [Obsolete("Use PostInvoiceRangesResult instead")]
        [OperationContract]
        ClientCommand PostInvoiceRanges(Guid sessionId, Range[] ranges, long? sourceId);

        [OperationContract]
        ClientCommand PostInvoiceRangesResult(InvoiceRangeInformationResult result);

        [OperationContract]
        ClientCommand PostFileInformation(Guid sessionId, FileInformation[] fileInformation);

        /// <summary>
        /// Has the same parameters as PostFileInformation, which the Obsolete message names as its
        /// replacement.
        /// </summary>
        [Obsolete("Use PostFileInformation instead")]
        [OperationContract]
        ClientCommand PostDirectoryInformation(Guid sessionId, FileInformation[] fileInformation);

        [OperationContract]
        NumberSeriesSelectionInfo GetNumberSeriesSelectionInfo(Guid sessionId, long selectionId);

        [OperationContract]
        ClientCommand PostDriveInformation(Guid sessionId, FileManager.Drive[] drives);

        /// <summary>
        /// Only one Folder is sent; nested folders travel in its SubFolders array.
        /// </summary>
        [OperationContract]
        ClientCommand PostFolderInformation(Guid sessionId, FileManager.Folder folders);

        [OperationContract]
        ClientCommand PostServiceInformation(Guid sessionId, Service[] services);

        [OperationContract]
        ClientCommand PostDatabaseServerInformation(Guid sessionId, DatabaseServer server, long? sourceId);

        [OperationContract]
        ClientCommand PostDatabaseObjectInformation(Guid sessionId, DatabaseObjectInformation info);

        [OperationContract]
        ClientCommand PostDatabaseQueryResult(Guid sessionId, DatabaseQueryResultInfo result);

        [OperationContract]
        DownloadFileInformation DownloadFile(Guid sessionId, DownloadFileRequest request);

        /// <summary>
        /// Pairs the result with batch and source ids, plus optional schedule and command ids.
        /// </summary>
        [OperationContract]
        ClientCommand RegisterBookPaymentResult(Guid sessionId, long batchId, long sourceId, BookPaymentsResult result, long? scheduleId, long? commandId);

        [OperationContract]
        ClientCommand ScheduleNow(Guid sessionId, long scheduleId);
    }
}
