/*
 * Writes ledger transactions and debtors to a text file stamped with the current time in a folder
 * under the temp path, then runs the executable named in the settings to import that file. The
 * file path, user name and password from the settings are passed as arguments. Any failure while
 * writing the file or running the command is rethrown as a new exception that carries the original
 * as inner exception and appends the text returned by the log watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using ExecuteProcessCommand = Galsarix.Ics.ServiceContracts.ExecuteProcessCommand;

namespace Galsarix.Ics.Client.Api.VismaBusiness
{
    // Implements Visma Business via importing files using executable

    public class VismaBusinessFileImportImplementation : IBookTransactions<VismaBusinessFileImportSettings>
    {
        /// <summary>
        /// Runs the import executable. The constructor rejects null here but not for the other two
        /// dependencies.
        /// </summary>
        private readonly ICommandProcessor _commandProcessor;

        public VismaBusinessFileImportSettings Settings { get; }

        /// <summary>
        /// Passed on to the file writer, which receives it even when null.
        /// </summary>
        private readonly ICurrencyRateProvider _currencyRates;

        public VismaBusinessFileImportImplementation(
            VismaBusinessFileImportSettings settings,
            ICommandProcessor commandProcessor,
            ICurrencyRateProvider currencyRates)
        {
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException(nameof(commandProcessor));
            _currencyRates = currencyRates;

            this.Settings = settings;
        }

        public void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
        {            
            // Write data file
            var fileName = GetFileName();

            // Created before the try block so that the catch block can still read the log when
            // writing or importing fails.
            var logWatcher = new LogWatcher(Path.Combine(fileName, ".log"));

            try
            {
                var writer = new VismaBusinessFileWriter(_currencyRates)
                {
                    UpdateBundle = true,
                    ClientNumber = Settings.ClientNumber
                };

                // The using block closes the stream before the executable starts, so the import
                // sees the complete file.
                using (var stream = File.Create(fileName))
                {
                    writer.WriteTransactions(stream, transactions, debtors);
                }

                // The file path is quoted because the folder built in GetFileName contains a
                // space.
                var arguments = $"/R\"{fileName}\" /U{Settings.Username} /P{Settings.Password}";

                _commandProcessor.ProcessCommand(new ExecuteProcessCommand
                {
                    ExecutablePath = Settings.ExecutablePath,
                    Arguments = arguments
                });
            }
            catch (Exception exception)
            {
                throw new Exception("Failed to book transactions in Visma Business" + Environment.NewLine + logWatcher.GetLog(), exception);
            }
        }

        /// <summary>
        /// The name has a 14-digit stamp precise to the second, so two calls within the same second
        /// return the same path, and File.Create then overwrites the earlier file.
        /// </summary>
        private static string GetFileName()
        {
            var tempPath = Path.GetTempPath();
            if (string.IsNullOrEmpty(tempPath))
                throw new Exception("Failed to get temp folder");

            var folder = Path.Combine(tempPath, "iizy", "Visma Business");
            // CreateDirectory also creates any missing parent folder in the two-level path.
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            var dateStamp = DateTime.Now.ToString("yyyyMMddHHmmss");

            return Path.Combine(folder, "iizy_VismaBusiness_" + dateStamp + ".txt");
        }
    }
}
