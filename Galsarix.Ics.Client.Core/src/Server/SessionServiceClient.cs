namespace Galsarix.Ics.Client.Core.Server
{
  using System;
  using System.CodeDom.Compiler;
  using System.Diagnostics;
  using System.ServiceModel;
  using System.ServiceModel.Channels;


  [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [DebuggerStepThroughAttribute()]
  public class SessionServiceClient : ClientBase<ISessionService>, ISessionService
  {

    public SessionServiceClient()
    {
    }

    public SessionServiceClient(string endpointConfigurationName) : 
        base(endpointConfigurationName)
    {
    }

    public SessionServiceClient(string endpointConfigurationName, string remoteAddress) : 
        base(endpointConfigurationName, remoteAddress)
    {
    }

    public SessionServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
        base(endpointConfigurationName, remoteAddress)
    {
    }

    public SessionServiceClient(Binding binding, EndpointAddress remoteAddress) : 
        base(binding, remoteAddress)
    {
    }

    public global::Galsarix.Ics.ServiceContracts.SessionData CreateSession(global::Galsarix.Ics.ServiceContracts.ClientInformation clientInformation)
    {
      return base.Channel.CreateSession(clientInformation);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand KeepAliveNotification(System.Guid sessionId)
    {
      return base.Channel.KeepAliveNotification(sessionId);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand KeepAlive(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.ClientInformation clientInformation)
    {
      return base.Channel.KeepAlive(sessionId, clientInformation);
    }

    public global::Galsarix.Ics.ServiceContracts.LedgerTransactionsBatch GetLedgerTransactions(System.Guid sessionId, long batchid, System.Nullable<long> scheduleId)
    {
      return base.Channel.GetLedgerTransactions(sessionId, batchid, scheduleId);
    }

    public global::Galsarix.Ics.ServiceContracts.IcsBatch GetVouchers(System.Guid sessionId, long batchId, System.Nullable<long> scheduleId)
    {
      return base.Channel.GetVouchers(sessionId, batchId, scheduleId);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostBatch(System.Guid sessionId, string batchName, long selectionId, System.Nullable<long> scheduleId, global::Galsarix.Ics.ServiceContracts.Invoice[] invoices, global::Galsarix.Ics.ServiceContracts.Payment[] payments)
    {
      return base.Channel.PostBatch(sessionId, batchName, selectionId, scheduleId, invoices, payments);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostBatchResult(global::Galsarix.Ics.ServiceContracts.PostBatchResult result)
    {
      return base.Channel.PostBatchResult(result);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand AsyncScheduleCompleted(System.Guid sessionId, long scheduleId)
    {
      return base.Channel.AsyncScheduleCompleted(sessionId, scheduleId);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand CommandFinished(System.Guid sessionId, System.Nullable<long> scheduleId = null, System.Nullable<long> commandId = null)
    {
      return base.Channel.CommandFinished(sessionId, scheduleId, commandId);
    }

    public void ReportException(System.Guid sessionId, System.Nullable<long> scheduleId, string exception)
    {
      base.Channel.ReportException(sessionId, scheduleId, exception);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostInvoiceRangeInformationResult(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.Range[] ranges)
    {
      return base.Channel.PostInvoiceRangeInformationResult(sessionId, ranges);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostInvoiceRanges(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.Range[] ranges, System.Nullable<long> sourceId)
    {
      return base.Channel.PostInvoiceRanges(sessionId, ranges, sourceId);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostInvoiceRangesResult(global::Galsarix.Ics.ServiceContracts.InvoiceRangeInformationResult result)
    {
      return base.Channel.PostInvoiceRangesResult(result);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostFileInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.FileInformation[] fileInformation)
    {
      return base.Channel.PostFileInformation(sessionId, fileInformation);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostDirectoryInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.FileInformation[] fileInformation)
    {
      return base.Channel.PostDirectoryInformation(sessionId, fileInformation);
    }

    public global::Galsarix.Ics.ServiceContracts.NumberSeriesSelectionInfo GetNumberSeriesSelectionInfo(System.Guid sessionId, long selectionId)
    {
      return base.Channel.GetNumberSeriesSelectionInfo(sessionId, selectionId);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostDriveInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.FileManager.Drive[] drives)
    {
      return base.Channel.PostDriveInformation(sessionId, drives);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostFolderInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.FileManager.Folder folders)
    {
      return base.Channel.PostFolderInformation(sessionId, folders);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostServiceInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.Service[] services)
    {
      return base.Channel.PostServiceInformation(sessionId, services);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostDatabaseServerInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.DatabaseServer server, System.Nullable<long> sourceId)
    {
      return base.Channel.PostDatabaseServerInformation(sessionId, server, sourceId);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostDatabaseObjectInformation(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.DatabaseObjectInformation info)
    {
      return base.Channel.PostDatabaseObjectInformation(sessionId, info);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand PostDatabaseQueryResult(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.DatabaseQueryResultInfo result)
    {
      return base.Channel.PostDatabaseQueryResult(sessionId, result);
    }

    public global::Galsarix.Ics.ServiceContracts.DownloadFileInformation DownloadFile(System.Guid sessionId, global::Galsarix.Ics.ServiceContracts.DownloadFileRequest request)
    {
      return base.Channel.DownloadFile(sessionId, request);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand RegisterBookPaymentResult(System.Guid sessionId, long batchId, long sourceId, global::Galsarix.Ics.ServiceContracts.BookPaymentsResult result, System.Nullable<long> scheduleId, System.Nullable<long> commandId)
    {
      return base.Channel.RegisterBookPaymentResult(sessionId, batchId, sourceId, result, scheduleId, commandId);
    }

    public global::Galsarix.Ics.ServiceContracts.ClientCommand ScheduleNow(System.Guid sessionId, long scheduleId)
    {
      return base.Channel.ScheduleNow(sessionId, scheduleId);
    }
  }
}
