/*
 * Keeps the set of active folder synchronizations, starting each registered item and mirroring it
 * into the persisted settings. On construction it restores the items from the settings service and
 * subscribes to session creation. Each new session opens a ten-minute window: the settings list is
 * emptied and saved later, and items registered again inside the window get a fresh Date. A
 * one-shot timer then stops every item whose Date is older than the start of the window. Access to
 * the item list goes through a lock on that list, and the static helpers build the hashed
 * destination names the items use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using FluentFTP;
using log4net;
using Galsarix.Ics.Client.Core;

namespace Galsarix.Ics.Client.Files
{
    public class FolderSynchronizationService : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderSynchronizationService));

        private readonly FolderSynchronizationSettingsService _localSettings;
        private readonly ISynchronizedClient _client;
        private readonly IErrorHandling _errorHandling;
        private readonly ICommandProcessor _commandProcessor;

        private readonly List<FolderSynchronizationItem> _items = new List<FolderSynchronizationItem>();
        /// <summary>
        /// Length of the re-registration window after a session is created; the settings save is
        /// delayed one minute longer so that it runs after cleanup.
        /// </summary>
        private readonly TimeSpan _persistDelay = TimeSpan.FromMinutes(10);
        private DateTime? _clearDate;
        /// <summary>
        /// Kept in a field so the one-shot timer stays referenced until it fires.
        /// </summary>
        private Timer _clearTimer;

        public FolderSynchronizationService(FolderSynchronizationSettingsService localSettings, ISynchronizedClient client, IErrorHandling errorHandling, ICommandProcessor commandProcessor)
        {
            _localSettings = localSettings;

            _client = client ?? throw new ArgumentNullException("client");
            _errorHandling = errorHandling;
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException("commandProcessor");

            client.Session.OnSessionCreatedEvent += OnSessionCreated;

            try
            {
                // Iterates over a snapshot because RegisterItem calls back into the settings
                // service, which owns the underlying list.
                foreach (var item in _localSettings.GetItems().ToArray())
                {
                    // The per-item try means that one item whose folder or start fails does not
                    // keep the rest from being registered.
                    try
                    {
                        RegisterItem(item);
                    }
                    catch (Exception ex)
                    {
                        _errorHandling.Report(ex, "Failed to register folder synchronization item" + item?.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _errorHandling.Report(ex, "Failed to register folder synchronization items");
            }
        }

        public void OnSessionCreated(object sender, EventArgs e)
        {
            // A later session cancels any pending cleanup and restarts the window from now.
            _clearTimer?.Dispose();
            _clearDate = DateTime.Now;
            // An infinite period makes the timer fire only once, after the delay.
            _clearTimer = new Timer(CleanupCallback, null, _persistDelay, TimeSpan.FromMilliseconds(-1));
            _localSettings.ClearAndPersistLater(_persistDelay.Add(TimeSpan.FromMinutes(1)));
        }

        public void CleanupCallback(object state)
        {
            try
            {
                if (_clearDate.HasValue)
                {
                    // Example: a session created at 10:00 sets the clear date; an item registered
                    // again at 10:04 has Date 10:04 and stays, while one untouched since 09:30 is
                    // stopped at 10:10.
                    Remove(_items.Where(i => i.Date < _clearDate.Value));
                }
                _clearTimer = null;
                _clearDate = null;
            }
            catch (Exception ex)
            {
                _errorHandling.Report(ex, "Failed to clean up folder synchronizations");
            }
        }

        public void RegisterItem(FolderSynchronizationItem item)
        {
            // If either folder cannot be found or created, the item is dropped; EnsureFolder has
            // already logged why.
            if(!EnsureFolder(item.SourceFolder) || !EnsureFolder(item.DestinationFolder))
            {
                return;
            }

            lock (_items)
            {
                // Added to the settings first; Add ignores an equal item that is already present,
                // and after a session clear this call puts the item back.
                _localSettings.Add(item);

                // When an equal item is already running, the new instance is discarded and the
                // running one is refreshed instead.
                var existing = _items.FirstOrDefault(i => i.Equals(item));
                if (existing != null)
                {
                    // Already synchronizing the source folder with the destination folder with the same filter
                    // Process any files already present in the source folder
                    existing.Date = DateTime.Now;
                    if (existing.CopyExistingFiles())
                    {
                        Log.Info("Re-initialized synchronization of " + item);
                        return;
                    }
                    Log.Info("Synchronization verified: " + item);
                }
                else
                {
                    // This is a new item
                    _items.Add(item);
                    item.Start();
                    Log.Info("Synchronizing " + item);
                }
            }
        }

        public void RegisterItem(string sourceFolder, string destinationFolder, string fileFilter, bool deleteSourceFile, long? scheduleId)
        {
            var item = new FolderSynchronizationItem(_client, _commandProcessor, sourceFolder, destinationFolder, fileFilter, deleteSourceFile, scheduleId);
            RegisterItem(item);
        }

        /// <summary>
        /// Copies the sequence before removing anything, because callers pass _items itself or a
        /// lazy query over it, and changing the list during enumeration would throw. A failure on
        /// one item is rethrown wrapped and leaves the remaining items in place.
        /// </summary>
        private void Remove(IEnumerable<FolderSynchronizationItem> items)
        {
            lock (_items)
            {
                foreach (var item in new List<FolderSynchronizationItem>(items))
                {
                    try
                    {
                        if (item != null)
                        {
                            item.Dispose();
                            Log.Info("Stopped synchronizing " + item);
                        }
                        _items.Remove(item);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Failed to remove item " + item, ex);
                    }
                }
            }
        }

        public void Clear()
        {
            Remove(_items);
        }

        public void Dispose()
        {
            Clear();
        }
        
        /// <summary>
        /// Appends a dash and the content hash before the extension, unless the source path already
        /// ends with that suffix. Example: report.csv with hash h becomes report-h.csv in
        /// targetFolder, while report-h.csv keeps its name, so synchronizing an already hashed file
        /// again does not lengthen its name.
        /// </summary>
        public static string ComputeFileNameWithHash(string sourceFile, string targetFolder)
        {
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFile);
            var extension = Path.GetExtension(sourceFile);
            var stringToAppend = "-" + GetHashOfFileContent(sourceFile) + extension;
            var newFilename = sourceFile.EndsWith(stringToAppend) ? filenameWithoutExtension + extension : filenameWithoutExtension + stringToAppend;
            return Path.Combine(targetFolder, newFilename);
        }

        /// <summary>
        /// Reads the whole file and returns its SHA-1 as 40 lowercase hex characters; File.OpenRead
        /// throws if the file cannot be opened.
        /// </summary>
        public static string GetHashOfFileContent(string filePath)
        {
            using (var fs = File.OpenRead(filePath))
            using (var sha1 = new SHA1Managed())
                return sha1.ComputeHash(fs).Aggregate("", (s, b) => s + b.ToString("x2"));
        }

        /// <summary>
        /// Creates the folder, including any missing parents, when it is absent; on failure it logs
        /// and returns false instead of throwing.
        /// </summary>
        private static bool EnsureFolder(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to ensure directory " + path, ex);
                return false;
            }
        }


    }
}
