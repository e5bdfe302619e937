// A stand-in for the ICS server (not the real server). It accepts one account, hands out the client commands that
// it finds as DataContract XML files in its commands folder (one per answer, in name order), serves the batches,
// selections and files that commands fetch from files in that folder, writes every object posted to it as
// DataContract XML to its output folder and prints one line per call.
//
// Files in the commands folder:
//   <any name>.xml                             a ClientCommand, root element the command's type (e.g. GetDriveInformationCommand)
//   GetVouchers.<batchId>.xml                   IcsBatch
//   GetLedgerTransactions.<batchId>.xml         LedgerTransactionsBatch
//   GetNumberSeriesSelectionInfo.<selectionId>.xml  NumberSeriesSelectionInfo
//   DownloadFile.<batchFileId>                  the file's bytes
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.ServiceContracts.Exceptions;
using Galsarix.Ics.ServiceContracts.FileManager;
using File = System.IO.File;

namespace IcsServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class SessionService : ISessionService
    {
        private static readonly string[] DataFilePrefixes = { "GetVouchers.", "GetLedgerTransactions.", "GetNumberSeriesSelectionInfo.", "DownloadFile." };

        private readonly object _lock = new object();
        private readonly HashSet<Guid> _sessions = new HashSet<Guid>();
        private readonly HashSet<string> _handedOut = new HashSet<string>();
        private readonly HashSet<long> _commandIds = new HashSet<long>();
        private readonly string _username;
        private readonly string _password;
        private int _outputCount;

        public SessionService(string commandsFolder, string outputFolder, string username, string password)
        {
            CommandsFolder = Path.GetFullPath(commandsFolder);
            OutputFolder = Path.GetFullPath(outputFolder);
            Directory.CreateDirectory(CommandsFolder);
            Directory.CreateDirectory(OutputFolder);
            _outputCount = Directory.GetFiles(OutputFolder).Length;
            _username = username;
            _password = password;
        }

        public string CommandsFolder { get; }

        public string OutputFolder { get; }

        public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(5);

        public TimeSpan KeepAliveIntervalWhenActive { get; set; } = TimeSpan.FromSeconds(1);

        public TimeSpan IncreaseIntervalWhenInactive { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>Hosts the service with BasicHttpBinding at the address.</summary>
        public ServiceHost Open(string address)
        {
            var host = new ServiceHost(this, new Uri(address));
            host.AddServiceEndpoint(typeof(ISessionService), CreateBinding(), "");
            host.Open();
            return host;
        }

        /// <summary>BasicHttpBinding with quotas for files and batches.</summary>
        public static BasicHttpBinding CreateBinding()
        {
            return new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max,
            };
        }

        public SessionData CreateSession(ClientInformation clientInformation)
        {
            var credentials = clientInformation.ClientCredentials;
            if (credentials == null || credentials.Name != _username || credentials.Password != _password)
            {
                Print("CreateSession", "rejected user " + credentials?.Name);
                // With IncludeExceptionDetailInFaults the client gets a FaultException<ExceptionDetail> of this type.
                throw new InvalidCredentialsException("Invalid username or password");
            }

            var sessionData = new SessionData(Guid.NewGuid(), KeepAliveInterval, KeepAliveIntervalWhenActive, IncreaseIntervalWhenInactive);
            lock (_lock)
            {
                _sessions.Add(sessionData.Id);
            }

            Write("CreateSession", clientInformation);
            Print("CreateSession", "user " + credentials.Name + ", machine " + credentials.MachineId + " -> session " + sessionData.Id);
            return sessionData;
        }

        public ClientCommand KeepAliveNotification(Guid sessionId) => Answer("KeepAliveNotification", sessionId, null);

        // The client information comes with every keep-alive: only the line is printed.
        public ClientCommand KeepAlive(Guid sessionId, ClientInformation clientInformation) =>
            Answer("KeepAlive", sessionId, null, "interval " + clientInformation.CurrentKeepAliveInterval);

        public LedgerTransactionsBatch GetLedgerTransactions(Guid sessionId, long batchid, long? scheduleId) =>
            Serve<LedgerTransactionsBatch>("GetLedgerTransactions", sessionId, batchid);

        public IcsBatch GetVouchers(Guid sessionId, long batchId, long? scheduleId) => Serve<IcsBatch>("GetVouchers", sessionId, batchId);

        public ClientCommand PostBatch(Guid sessionId, string batchName, long selectionId, long? scheduleId, List<Invoice> invoices, List<Payment> payments)
        {
            Write("PostBatch", invoices ?? new List<Invoice>());
            return Answer("PostBatch", sessionId, payments, batchName + ", selection " + selectionId + ", schedule " + scheduleId);
        }

        public ClientCommand PostBatchResult(PostBatchResult result) =>
            Answer("PostBatchResult", result.SessionId, result, "command " + result.CommandId + ", " + result.Invoices?.Length + " vouchers");

        public ClientCommand AsyncScheduleCompleted(Guid sessionId, long scheduleId) => Answer("AsyncScheduleCompleted", sessionId, null, "schedule " + scheduleId);

        public ClientCommand CommandFinished(Guid sessionId, long? scheduleId, long? commandId) =>
            Answer("CommandFinished", sessionId, null, "command " + commandId + ", schedule " + scheduleId);

        public void ReportException(Guid sessionId, long? scheduleId, string exception)
        {
            Write("ReportException", exception);
            Print("ReportException", "schedule " + scheduleId + ": " + exception?.Split('\n')[0]);
        }

        public ClientCommand PostInvoiceRangeInformationResult(Guid sessionId, Range[] ranges) => Answer("PostInvoiceRangeInformationResult", sessionId, ranges);

        public ClientCommand PostInvoiceRanges(Guid sessionId, Range[] ranges, long? sourceId) => Answer("PostInvoiceRanges", sessionId, ranges, "source " + sourceId);

        public ClientCommand PostInvoiceRangesResult(InvoiceRangeInformationResult result) =>
            Answer("PostInvoiceRangesResult", result.SessionId, result, "command " + result.CommandId);

        public ClientCommand PostFileInformation(Guid sessionId, FileInformation[] fileInformation) =>
            Answer("PostFileInformation", sessionId, fileInformation, fileInformation?.Length + " files");

        public ClientCommand PostDirectoryInformation(Guid sessionId, FileInformation[] fileInformation) =>
            Answer("PostDirectoryInformation", sessionId, fileInformation, fileInformation?.Length + " files");

        public NumberSeriesSelectionInfo GetNumberSeriesSelectionInfo(Guid sessionId, long selectionId) =>
            Serve<NumberSeriesSelectionInfo>("GetNumberSeriesSelectionInfo", sessionId, selectionId);

        public ClientCommand PostDriveInformation(Guid sessionId, Drive[] drives) => Answer("PostDriveInformation", sessionId, drives, drives?.Length + " drives");

        public ClientCommand PostFolderInformation(Guid sessionId, Folder folders) => Answer("PostFolderInformation", sessionId, folders, folders?.Path);

        public ClientCommand PostServiceInformation(Guid sessionId, Galsarix.Ics.ServiceContracts.Service[] services) =>
            Answer("PostServiceInformation", sessionId, services, services?.Length + " services");

        public ClientCommand PostDatabaseServerInformation(Guid sessionId, DatabaseServer server, long? sourceId) =>
            Answer("PostDatabaseServerInformation", sessionId, server, "source " + sourceId);

        public ClientCommand PostDatabaseObjectInformation(Guid sessionId, DatabaseObjectInformation info) => Answer("PostDatabaseObjectInformation", sessionId, info);

        public ClientCommand PostDatabaseQueryResult(Guid sessionId, DatabaseQueryResultInfo result) => Answer("PostDatabaseQueryResult", sessionId, result);

        public DownloadFileInformation DownloadFile(Guid sessionId, DownloadFileRequest request)
        {
            var file = Path.Combine(CommandsFolder, "DownloadFile." + request.Command?.BatchFileId);
            Print("DownloadFile", file);
            CheckSession(sessionId);
            return new DownloadFileInformation { File = File.ReadAllBytes(file) };
        }

        public ClientCommand RegisterBookPaymentResult(Guid sessionId, long batchId, long sourceId, BookPaymentsResult result, long? scheduleId, long? commandId) =>
            Answer("RegisterBookPaymentResult", sessionId, result, "batch " + batchId + ", source " + sourceId + ", command " + commandId);

        public ClientCommand ScheduleNow(Guid sessionId, long scheduleId) => Answer("ScheduleNow", sessionId, null, "schedule " + scheduleId);

        /// <summary>Records the call and answers with the next command.</summary>
        private ClientCommand Answer(string operation, Guid sessionId, object posted, string details = null)
        {
            if (posted != null)
            {
                Write(operation, posted);
            }

            var next = NextCommand(sessionId);
            Print(operation, details + " -> " + (next?.ToString() ?? "no command"));
            return next;
        }

        /// <summary>The next command file not handed out yet, or InvalidSessionCommand for a session this server did not open.</summary>
        private ClientCommand NextCommand(Guid sessionId)
        {
            lock (_lock)
            {
                if (!_sessions.Contains(sessionId))
                {
                    return new InvalidSessionCommand();
                }

                var file = Directory.GetFiles(CommandsFolder, "*.xml")
                    .Where(f => !DataFilePrefixes.Any(Path.GetFileName(f).StartsWith) && !_handedOut.Contains(f))
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .FirstOrDefault();
                if (file == null)
                {
                    return null;
                }

                _handedOut.Add(file);
                var command = (ClientCommand)Read(file, typeof(ClientCommand));
                if (command.CommandId <= 0 || _commandIds.Contains(command.CommandId))
                {
                    command.CommandId = _commandIds.Count == 0 ? 1 : _commandIds.Max() + 1;
                }

                _commandIds.Add(command.CommandId);
                return command;
            }
        }

        private T Serve<T>(string operation, Guid sessionId, long id)
        {
            var file = Path.Combine(CommandsFolder, operation + "." + id + ".xml");
            Print(operation, file);
            CheckSession(sessionId);
            return (T)Read(file, typeof(T));
        }

        private void CheckSession(Guid sessionId)
        {
            lock (_lock)
            {
                if (!_sessions.Contains(sessionId))
                {
                    throw new FaultException("Unknown session " + sessionId);
                }
            }
        }

        /// <summary>Reads DataContract XML; the root element names the type when it is a subclass of the expected one.</summary>
        private static object Read(string file, Type type)
        {
            using (var reader = XmlReader.Create(file))
            {
                reader.MoveToContent();
                var rootType = typeof(ClientCommand).Assembly.GetType("Galsarix.Ics.ServiceContracts." + reader.LocalName);
                if (rootType != null && type.IsAssignableFrom(rootType))
                {
                    type = rootType;
                }

                return new DataContractSerializer(type).ReadObject(reader);
            }
        }

        private void Write(string operation, object posted)
        {
            var file = Path.Combine(OutputFolder, Interlocked.Increment(ref _outputCount).ToString("0000") + "-" + operation + ".xml");
            // Written under another name and then renamed, so a file of the output folder is always whole.
            using (var writer = XmlWriter.Create(file + ".part", new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(posted.GetType()).WriteObject(writer, posted);
            }

            File.Move(file + ".part", file);
        }

        private static void Print(string operation, string details)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + operation + " " + details);
        }
    }
}
