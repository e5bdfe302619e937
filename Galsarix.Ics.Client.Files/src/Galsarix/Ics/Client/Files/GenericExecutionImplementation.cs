/*
 * Fetches vouchers by running a configured external executable once per requested range and
 * reading the files it writes with the configured invoice file reader. Each run gets its own
 * emptied temporary folder, and its arguments are built by substituting placeholders for the
 * range, the output file and the start date. A range counts as successful only when files appear
 * in its folder. Failures are collected, thrown when every range failed, and otherwise reported
 * together with the watched log file content. Open invoice and payment fetches run the same
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Unity;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using ExecuteProcessCommand = Galsarix.Ics.ServiceContracts.ExecuteProcessCommand;

namespace Galsarix.Ics.Client.Files
{
    public class GenericExecutionImplementation : IInvoiceRangeFetcher<GenericExecutionSettings>, IPaymentRangeFetcher<GenericExecutionSettings>
    {
        protected GenericExecutionSettings Settings { get; }
        public IInvoiceFileReader Reader { get; }

        private readonly ICommandProcessor _commandProcessor;
        private readonly IErrorHandling _errorHandling;

        private static readonly ILog Log = LogManager.GetLogger(typeof(GenericExecutionImplementation));

        public GenericExecutionImplementation(GenericExecutionSettings settings, IUnityContainer container, ICommandProcessor commandProcessor, IErrorHandling errorHandling)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _commandProcessor = commandProcessor;
            _errorHandling = errorHandling;
            // The reader is built once from the settings through the container and reused for
            // every range.
            Reader = FileInvoiceReader.CreateFileReader(container, Settings.FileReaderImplementation, Settings.CodePage, Settings.FileReaderSettings);
        }

        private void Debug(string message)
        {
            Log.DebugFormat("Generic Execution - {0}", message);
        }

        /// <summary>
        /// The default root is a timestamped folder under the temp path, precise to the second;
        /// Directory.CreateDirectory does nothing when the folder already exists.
        /// </summary>
        private static string CreateDirectory(string rootFolder = null, string subFolder = null)
        {
            var folder = rootFolder;
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.Combine(Path.GetTempPath(), "melvilio", "GenericExecution"), DateTime.Now.ToString("yyyyMMddHHmmss"));
            }

            if (!string.IsNullOrEmpty(subFolder))
            {
                folder = Path.Combine(folder, subFolder);
            }

            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Null when no log path is configured; the [ExecutableFolder] token becomes the directory
        /// of ExecutablePath.
        /// </summary>
        private string GetLogFilePath()
        {
            if (string.IsNullOrEmpty(Settings.LogFilePath)) return null;
            if (Settings.LogFilePath.Contains("[ExecutableFolder]"))
            {
                return Settings.LogFilePath.Replace("[ExecutableFolder]", Path.GetDirectoryName(Settings.ExecutablePath));
            }
            return Settings.LogFilePath;
        }

        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            // Checked up front because every range is run through the command processor.
            if (_commandProcessor == null)
            {
                throw new Exception("CommandProcessor is required");
            }

            Debug("Fetching range(s) " + string.Join(", ", ranges.Select(r => r.GetFormattedRange())));

            LogWatcher logWatcher = new LogWatcher(GetLogFilePath(), Encoding.GetEncoding(Settings.LogFileEncoding));
            List<IVoucher> invoices = new List<IVoucher>();
            try
            {
                Debug("Initialized log watcher");
                var mainDirectory = CreateDirectory();
                Debug("Created directory " + mainDirectory);
                var exceptions = new List<Exception>();
                // Ranges run in ascending From order and are numbered from 1 in that order for
                // their folder names.
                foreach (var rangeWithOrder in ranges.OrderBy(r => r.From).Select((r, i) => new { Range = r, Number = i + 1 }))
                {
                    var range = rangeWithOrder.Range;
                    // Create directory
                    var directory = mainDirectory;
                    // With several ranges, each one gets a subfolder, for example 2_(101_to_200);
                    // a single range uses the main folder.
                    if (ranges.Count > 1)
                    {
                        directory = CreateDirectory(mainDirectory, rangeWithOrder.Number + "_(" + range.From + "_to_" + range.To + ")");
                    }
                    Debug("Range " + range.GetFormattedRange() + ", directory " + directory);
                    // Emptied first so that files left from an earlier run are not read as this
                    // run's output.
                    DeleteFilesInDirectory(directory);
                    Debug("Prepared directory");
                    // Create arguments
                    var arguments = CreateArguments(Settings.ExecutableArguments, range, directory, Settings.StartDate);
                    Debug("Prepared command arguments");
                    // Execute
                    Debug("Executing executable");
                    var exceptionList = new LogExceptionsErrorReporting();
                    // The timeout is configured in seconds, and without it no timeout is passed;
                    // errors are gathered into exceptionList, and only the first becomes the inner
                    // exception of a failed range.
                    _commandProcessor.ProcessCommand(
                        new ExecuteProcessCommand(Settings.ExecutablePath, arguments, Settings.ExecutableWorkingDirectory, Settings.Timeout == null ? (TimeSpan?)null : TimeSpan.FromSeconds(Settings.Timeout.Value)), exceptionList);
                    var exception = exceptionList.FirstOrDefault();
                    // Fetch invoices
                    if (DirectoryHasFiles(directory))
                    {
                        Debug("Execution finished, file was created");
                        var fetchedInvoices = FileInvoiceReader.FetchInvoiceRanges(new List<Range> { range }, Reader, directory, null, false, null, null, Settings.StartDate).ToArray();
                        invoices.AddRange(fetchedInvoices);
                        Debug(fetchedInvoices.Length + " invoices were read");
                    }
                    else
                    {
                        exceptions.Add(new Exception("No invoice file was exported for range " + range + " using the following path and arguments: " + Environment.NewLine + Settings.ExecutablePath + " " + arguments, exception));
                        Debug("Range " + range + " failed" + Environment.NewLine + exception);
                    }
                }
                if (exceptions.Any())
                {
                    var errorMessage = string.Join(Environment.NewLine + Environment.NewLine, exceptions);
                    // When every range failed, the error is thrown and then wrapped by the catch
                    // below together with the log content; otherwise the partial result is kept
                    // and the failures are reported with the log appended.
                    if (exceptions.Count == ranges.Count)
                    {
                        throw new Exception(errorMessage);
                    }
                    var log = logWatcher.GetLog();
                    if (!string.IsNullOrEmpty(log))
                    {
                        log = Environment.NewLine + Environment.NewLine + "Content from log file: " + Environment.NewLine + log;
                    }
                    _errorHandling.Report(null, errorMessage + log);
                }
                Debug("Finished fetching " + invoices.Count + " invoices");
            }
            catch (Exception ex)
            {
                // Any failure, including the case where every range failed, is wrapped again with
                // the current log content.
                throw new Exception("Failed to fetch invoices" + Environment.NewLine + logWatcher.GetLog(), ex);
            }

            // When a printed document path format is set, the vouchers pass through
            // GetPrintedDocuments before they are returned.
            return Settings.PrintedDocumentPathFormat.IsNullOrEmpty() ? invoices : FileInvoiceReader.GetPrintedDocuments(invoices, Settings.PrintedDocumentPathFormat);
        }

        private static bool DirectoryHasFiles(string directory)
        {
            return Directory.GetFiles(directory).Length != 0;
        }

        /// <summary>
        /// Files that cannot be deleted are skipped silently.
        /// </summary>
        private static void DeleteFilesInDirectory(string path)
        {
            foreach (var file in Directory.GetFiles(path))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns null for empty arguments. The start is From minus one when From exceeds 1, and 1
        /// otherwise. Example: From 101 and To 200 give 100 for [From] and [FromOrMin] and 200 for
        /// [To] and [ToOrMax]; a From of null or 2 gives an empty [From] and a [FromOrMin] of 1.
        /// Without To, [To] is empty, and [ToOrMax] and [ToOrMaxInt64] get int.MaxValue and
        /// long.MaxValue. No token contains another, so the order of the replacements does not
        /// matter.
        /// </summary>
        public static string CreateArguments(string arguments, Range range, string directory, DateTime? startDate)
        {
            if (arguments.IsNullOrEmpty()) return null;
            var cbasRangeStart = range.From.HasValue && range.From.Value > 1 ? range.From.Value - 1 : 1;
            var rangeFromString = cbasRangeStart > 1 ? cbasRangeStart.ToString() : "";
            var rangeToString = range.To.HasValue ? range.To.Value.ToString() : "";
            var fromOrMin = cbasRangeStart.ToString();
            var toOrMax = (range.To ?? int.MaxValue).ToString();
            var toOrMaxInt64 = (range.To ?? long.MaxValue).ToString();
            // [OutFile] is a unique path in the range folder, named with a GUID without hyphens.
            var outFilePath = Path.Combine(directory, "Invoices_" + Guid.NewGuid().ToString().Replace("-", "") + ".txt");
            // [StartDate:yyyyMMdd] falls back to three years before today when no start date is
            // given.
            return arguments.Replace("[From]", rangeFromString).Replace("[To]", rangeToString).Replace("[FromOrMin]", fromOrMin).Replace("[ToOrMax]", toOrMax)
                .Replace("[ToOrMaxInt64]", toOrMaxInt64).Replace("[OutFile]", outFilePath).Replace("[StartDate:yyyyMMdd]", (startDate ?? DateTime.Today.AddYears(-3)).ToString("yyyyMMdd"));
        }

        /// <summary>
        /// Open invoices and payments are fetched with the same executable run and reader as
        /// invoice ranges.
        /// </summary>
        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            return FetchInvoiceRanges(ranges);
        }

        public IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            return FetchInvoiceRanges(ranges);
        }
    }
}
