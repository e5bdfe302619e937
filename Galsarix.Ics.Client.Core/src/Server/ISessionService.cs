namespace Galsarix.Ics.Client.Core.Server
{
  using System.CodeDom.Compiler;
  using System.ServiceModel;

  /// <summary>
  /// Client side of the server's session service (Galsarix.Ics.ServiceContracts.ISessionService), in the form of the
  /// service reference "Server" that SessionServiceClient is generated from.
  /// </summary>
  [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [ServiceContractAttribute(ConfigurationName = "Server.ISessionService")]
  public interface ISessionService
  {
    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.SessionData CreateSession(global::Galsarix.Ics.ServiceContracts.ClientInformation clientInformation);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand KeepAliveNotification(System.Guid sessionId);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand KeepAlive(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.ClientInformation clientInformation);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.LedgerTransactionsBatch GetLedgerTransactions(System.Guid sessionId, long batchid, System.Nullable<long> scheduleId);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.IcsBatch GetVouchers(System.Guid sessionId, long batchId, System.Nullable<long> scheduleId);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostBatch(System.Guid sessionId, string batchName, long selectionId, System.Nullable<long> scheduleId, global::Galsarix.Ics.ServiceContracts.Invoice[] invoices, global::Galsarix.Ics.ServiceContracts.Payment[] payments);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostBatchResult(global::Galsarix.Ics.ServiceContracts.PostBatchResult result);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand AsyncScheduleCompleted(System.Guid sessionId, long scheduleId);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand CommandFinished(System.Guid sessionId, System.Nullable<long> scheduleId, System.Nullable<long> commandId);

    [OperationContractAttribute]
    void ReportException(System.Guid sessionId, System.Nullable<long> scheduleId, string exception);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostInvoiceRangeInformationResult(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.Range[] ranges);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostInvoiceRanges(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.Range[] ranges, System.Nullable<long> sourceId);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostInvoiceRangesResult(global::Galsarix.Ics.ServiceContracts.InvoiceRangeInformationResult result);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostFileInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.FileInformation[] fileInformation);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostDirectoryInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.FileInformation[] fileInformation);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.NumberSeriesSelectionInfo GetNumberSeriesSelectionInfo(System.Guid sessionId, long selectionId);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostDriveInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.FileManager.Drive[] drives);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostFolderInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.FileManager.Folder folders);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostServiceInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.Service[] services);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostDatabaseServerInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.DatabaseServer server, System.Nullable<long> sourceId);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostDatabaseObjectInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.DatabaseObjectInformation info);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand PostDatabaseQueryResult(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.DatabaseQueryResultInfo result);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.DownloadFileInformation DownloadFile(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.DownloadFileRequest request);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand RegisterBookPaymentResult(System.Guid sessionId, long batchId, long sourceId, global::Galsarix.Ics.ServiceContracts.BookPaymentsResult result, System.Nullable<long> scheduleId, System.Nullable<long> commandId);

    [OperationContractAttribute]
    global::Galsarix.Ics.ServiceContracts.ClientCommand ScheduleNow(System.Guid sessionId, long scheduleId);
  }
}
