/*
 * Reads data out of a DI-Business installation by running its export routines into temporary files
 * and parsing those files back into vouchers. Initialize runs first: it makes sure the client disk
 * letter points at the installation, mapping it to ProgramPath with net.exe when needed, and then
 * opens the exchange session. ExportCustomers and ExportVoucherKinds must then run, because the
 * debtor and voucher-kind dictionaries they fill are handed to the open-transactions or
 * transactions reader. OnBatchFetched undoes the setup: it disposes the session, resets terminal
 * server mode and removes every net use mapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.DiBusinessExchange;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using log4net;
using Microsoft.Win32;

namespace Galsarix.Ics.Client.Files.DiBusiness
{
    public class DiBusinessImplementation  :
        IInvoiceRangeFetcher<DiBusinessSettings>,
        IPaymentRangeFetcher<DiBusinessSettings>,
        IReceiveBatchFetchedNotification,
        IExtendable
    {
        /// <summary>
        /// Only the settings are stored, plus the four file readers that turn exported files into
        /// objects; no disk or session work happens until a fetch calls Initialize. ClientDisk must
        /// be exactly one character, such as "K", or construction fails.
        /// </summary>
        public DiBusinessImplementation(
            DiBusinessSettings settings,
            DiBusinessExchangeCustomersFileReader customersFileReader,
            DiBusinessExchangeOpenTransactionsFileReader openTransactionsFileReader,
            DiBusinessExchangeVoucherKindsFileReader voucherKindsFileReader,
            DiBusinessExchangeTransactionsFileReader transactionsFileReader)
        {
            if (settings == null) { throw new ArgumentNullException("settings"); }
            if (customersFileReader == null) { throw new ArgumentNullException("customersFileReader"); }
            if (openTransactionsFileReader == null) { throw new ArgumentNullException("openTransactionsFileReader"); }
            if (voucherKindsFileReader == null) { throw new ArgumentNullException("voucherKindsFileReader"); }
            if (transactionsFileReader == null) { throw new ArgumentNullException("transactionsFileReader"); }

            Extenders = new object[0];

            Settings = settings;

            _customersFileReader = customersFileReader;
            _openTransactionsFileReader = openTransactionsFileReader;
            _voucherKindsFileReader = voucherKindsFileReader;
            _transactionsFileReader = transactionsFileReader;

            if(string.IsNullOrEmpty(Settings.ClientDisk))
            {
                throw new Exception("ClientDisk must be specified");
            }
            if (Settings.ClientDisk.Length != 1)
            {
                throw new Exception("ClientDisk invalid. Must be specified as a single letter, normally either C (locally) or K (network drive)");
            }
        }

        /// <summary>
        /// A letter that DriveInfo rejects comes back as Unknown rather than throwing. Unknown is
        /// not Fixed, so Initialize then treats a missing root as one that needs mapping.
        /// </summary>
        private static DriveType TryGetDriveType(string diskLetter)
        {
            try
            {
                return new DriveInfo(diskLetter).DriveType;
            }
            catch (Exception)
            {
                return DriveType.Unknown;
            }
        }

        /// <summary>
        /// Writes TerminalServerMode as a DWORD of 1 or 0 under the DI client key opened for
        /// writing. Any failure, including the key chain yielding null, is wrapped with the
        /// requested value in the message.
        /// </summary>
        public static void SetTerminalServerMode(bool value)
        {
            try
            {
                var regDiRoot = Registry.LocalMachine.OpenSubKey("Software")
                    .TryGet(s => s.OpenSubKey("DI Systemer"))
                    .TryGet(s => s.OpenSubKey("DI-Business Klient", true));
                if (regDiRoot == null) { throw new Exception("Registry key not found"); }
                regDiRoot.SetValue("TerminalServerMode", value ? 1 : 0, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to set terminal server mode to " + value, ex);
            }
        }
        /// <summary>
        /// Runs net.exe without the shell, waits up to 60000 ms for it to exit, then returns its
        /// redirected standard output. Failing to start or timing out throws instead of returning.
        /// </summary>
        private static string ExecuteNetCommand(string arguments)
        {
            var process = new Process { StartInfo = new ProcessStartInfo("net.exe", arguments) { UseShellExecute = false, RedirectStandardOutput = true } };
            if (!process.Start()) { throw new Exception("Failed to start net " + arguments); }
            if (!process.WaitForExit(60000)) { throw new Exception("Timed out: net " + arguments); }
            var output = process.StandardOutput.ReadToEnd();
            Debug(() => "DiBusinessImplementation" + Environment.NewLine + "net " + arguments + Environment.NewLine + output);
            return output;
        }

        /// <summary>
        /// A network drive is always remapped, and so is a root that is missing on a non-fixed
        /// drive. Example: ClientDisk "K" with ProgramPath " \\srv\di\ " deletes all mappings, runs
        /// use K: "\\srv\di", then requires K:\ to exist as a Network drive. A fixed C:\ that
        /// exists skips mapping entirely.
        /// </summary>
        private void Initialize()
        {
            var diskRoot = string.Format("{0}:\\", Settings.ClientDisk);
            var driveType = DiBusinessImplementation.TryGetDriveType(Settings.ClientDisk);
            Debug(() => diskRoot + " is a drive of type " + driveType);

            if ((!Directory.Exists(diskRoot)
                && driveType != DriveType.Fixed)
                || driveType == DriveType.Network)
            {
                if (string.IsNullOrEmpty(Settings.ProgramPath))
                { throw new Exception(diskRoot + " does not exist and ProgramPath is not specified"); }

                ExecuteNetCommand("use * /delete /y");

                var programPath = Settings.ProgramPath.Trim().TrimEnd('\\');
                var netOutput = ExecuteNetCommand(string.Format("use {0}: \"{1}\"", Settings.ClientDisk, programPath.Replace("\"", string.Empty)));

                driveType = TryGetDriveType(Settings.ClientDisk);
                if (!Directory.Exists(diskRoot) || driveType != DriveType.Network)
                {
                    throw new Exception("Failed to map network disk " + diskRoot + " to " + programPath + ". Drive type is now " + driveType + Environment.NewLine + netOutput);
                }
            }

            // The installation is expected to contain a DI folder at the root of the disk, whether
            // local or mapped.
            var diPath = Path.Combine(diskRoot, "DI");
            if (!Directory.Exists(diPath))
            { throw new Exception("DI path was not found or not accessible: " + diPath); }

            if (Settings.SetTerminalServerMode)
            {
                SetTerminalServerMode(true);
            }

            // Session stays null until this runs, and every export step reads its temp file names
            // from it.
            DataSession = DiBusinessExchangeSession.Create(Settings);
        }

        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            if (ranges == null) { throw new ArgumentNullException("ranges"); }
            
            foreach (var range in ranges)
            {
                Session.GetTempFileName("Range " + range);
                throw new NotSupportedException("Fetching invoice ranges is not supported");
            }

            throw new NotSupportedException("Fetching invoice ranges is not supported");
        }

        /// <summary>
        /// The only ranges accepted are "everything" ranges: no NumberFormat, From null or 1, and
        /// To null. For example, From=1 with no To passes, while From=5 throws. A null list also
        /// passes.
        /// </summary>
        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            if (ranges != null && ranges.Any(r => r.NumberFormat != null || r.From.GetValueOrDefault(1) != 1 || r.To.HasValue))
            {
                throw new Exception("Ranges can not be used in combination with getting open entries");
            }

            Initialize();

            ExportCustomers();
            ExportVoucherKinds();

            return ExportOpenTransactions();
        }


        /// <summary>
        /// As an iterator, this body runs only when the result is enumerated, so Initialize and the
        /// exports happen then, not at call time. Payments are exported from 1 January of the
        /// previous year through today, then kept only if some range contains them. A run in year Y
        /// starts at 1 January Y-1.
        /// </summary>
        public IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {

            Initialize();
            ExportCustomers();
            ExportVoucherKinds();

            var now = DateTime.Now;
            foreach (var payment in ExportPayments(new DateTime(now.Year - 1, 1, 1))
                .Where(p => ranges.Any(r => r.InRange(p))))
            {
                yield return payment;
            }
        }
        /// <summary>
        /// Fills _voucherKinds keyed by Number; duplicate numbers make ToDictionary throw.
        /// </summary>
        private void ExportVoucherKinds()
        {
            var voucherKindsExportFile = Session.GetTempFileName("VoucherKinds");
            DiBusiness.ExportVoucherKinds(Session, voucherKindsExportFile);
            using (var voucherKindsFile = File.OpenRead(voucherKindsExportFile))
            {
                
                _voucherKinds = _voucherKindsFileReader.Read(voucherKindsFile).ToDictionary(v => v.Number);
            }
        }
        /// <summary>
        /// Fills _debtors keyed by Number, which the transaction readers use to resolve customers;
        /// duplicate numbers throw.
        /// </summary>
        private void ExportCustomers()
        {
            var customerFile = Session.GetTempFileName("Customers");
            Debug(() =>"Exporting customers to "+ customerFile);
            DiBusiness.ExportCustomers(Session, customerFile);

            Debug(() => "Reading customers");
            using (var customersFile = File.OpenRead(customerFile))
            {
                _debtors = _customersFileReader.Read(customersFile).ToDictionary(d => d.Number);
            }
        }
        /// <summary>
        /// Depends on ExportCustomers and ExportVoucherKinds having run first, since it passes
        /// their dictionaries to the reader. ToArray materialises every voucher while the file is
        /// still open.
        /// </summary>
        private IEnumerable<IVoucher> ExportOpenTransactions()
        {
            _openTransactionsFileReader.VoucherKinds = _voucherKinds;
            _openTransactionsFileReader.Debtors = _debtors;

            if (!string.IsNullOrEmpty(Settings.CustomerLedgerAccountNumber))
            {
                _openTransactionsFileReader.CustomerLedgerAccount = Settings.CustomerLedgerAccountNumber;
            }

            var transactionsFile = Session.GetTempFileName("OpenTransactions");
            Debug(() => "Exporting open transactions to " + transactionsFile);
            DiBusiness.ExportOpenTransactions(Session, transactionsFile);

            Debug(() => "Reading open transactions");
            using (var openTransactionsFile = File.OpenRead(transactionsFile))
            {
                return _openTransactionsFileReader.Read(openTransactionsFile).ToArray();
            }
        }


        /// <summary>
        /// When the setting does not parse, the customer ledger account falls back to 1500. That
        /// single account is passed as both the lower and upper bound of the export. ReadPayments
        /// switches the shared reader to payment mode before reading.
        /// </summary>
        private IEnumerable<IVoucher> ExportPayments(DateTime fromDate)
        {
            var customerLedgerAccount = Settings.CustomerLedgerAccountNumber.ToInt32Nullable() ?? 1500;

            _transactionsFileReader.VoucherKinds = _voucherKinds;
            _transactionsFileReader.Debtors = _debtors;
            _transactionsFileReader.ReadPayments = true;

            var transactionsFile = Session.GetTempFileName("Payments");
            Debug(() => "Exporting payments to " + transactionsFile
                + " (account " + customerLedgerAccount + ", from " + fromDate.ToShortDateString() + ")");
            DiBusiness.ExportTransactions(Session, transactionsFile, customerLedgerAccount, customerLedgerAccount, fromDate, DateTime.Today);

            Debug(() => "Reading payments");
            using (var paymentsFile = File.OpenRead(transactionsFile))
            {
                return _transactionsFileReader.Read(paymentsFile).ToArray();
            }
        }

        /// <summary>
        /// An ObjectDisposedException is ignored, so repeated calls still finish. Any other dispose
        /// failure is held back until terminal server mode and drive mappings are cleaned up, then
        /// thrown.
        /// </summary>
        public void OnBatchFetched(ClientCommand clientCommand, FetchingPosition position)
        {
            Exception exception = null;
            if (Session != null)
            {
                try { DataSession.Dispose(); }
                catch (ObjectDisposedException) { }
                catch (Exception ex) { exception = ex; }
            }

            if(Settings.SetTerminalServerMode)
            {
                SetTerminalServerMode(false);
            }
            ExecuteNetCommand("use * /delete /y");
            
            if (exception != null) { throw exception; }
        }

        protected DiBusinessSettings Settings { get; private set; }
        protected Disposable<DiBusinessExchangeSession> DataSession { get; private set; }
        /// <summary>
        /// Null before Initialize has run.
        /// </summary>
        protected DiBusinessExchangeSession Session { get { return DataSession != null ? DataSession.Object : null; } }

        private readonly DiBusinessExchangeCustomersFileReader _customersFileReader;
        private readonly DiBusinessExchangeOpenTransactionsFileReader _openTransactionsFileReader;
        private readonly DiBusinessExchangeVoucherKindsFileReader _voucherKindsFileReader;
        private readonly DiBusinessExchangeTransactionsFileReader _transactionsFileReader;

        /// <summary>
        /// Null until ExportVoucherKinds runs.
        /// </summary>
        private IDictionary<string, ICustomVoucherType> _voucherKinds;
        /// <summary>
        /// Null until ExportCustomers runs.
        /// </summary>
        private IDictionary<string, Contracts.IDebtor> _debtors;

        private static readonly ILog Log = LogManager.GetLogger(typeof(DiBusinessImplementation));
        /// <summary>
        /// The message lambda is invoked only when debug logging is enabled, so the string is never
        /// built otherwise.
        /// </summary>
        private static void Debug(Func<string> debug)
        {
            if (debug == null) { throw new ArgumentNullException("debug"); }
            if (Log.IsDebugEnabled) { Log.Debug("DiBusinessImplementation " + debug.Invoke()); }
        }
        public object[] Extenders { get; set; }
    }

    /// <summary>
    /// The numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum DiProduct
    {
        DiRegnskap = 1,
        DiFakturering = 2,
        DiLønn = 3,
    }
}
