/*
 * Loads, holds and saves the folder synchronization items in FolderSynchronization.config in the
 * application's base directory. Load runs at construction. Add saves at once unless a delayed save
 * is pending, so the list rebuilt after ClearAndPersistLater is written once, when its timer
 * fires. Restored items get their client and command processor back before they are used.
 */
using Galsarix.Ics.Client.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.Client.Files
{
    public class FolderSynchronizationSettingsService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderSynchronizationSettingsService));
        private readonly IErrorHandling _errorHandling;
        private readonly ISynchronizedClient _client;
        private readonly ICommandProcessor _commandProcessor;

        private FolderSynchronizationSettings _settings;
        private readonly string _path;
        /// <summary>
        /// Referenced from a field so the pending one-shot timer is not collected before it fires.
        /// </summary>
        private Timer _persistTimer;
        /// <summary>
        /// True between PersistLater and the delayed save; while it is set, changes made by Add
        /// stay in memory.
        /// </summary>
        private bool _persistPending;

        public FolderSynchronizationSettingsService(IErrorHandling errorHandling, [NotNull] ISynchronizedClient client, [NotNull] ICommandProcessor commandProcessor)
        {
            _errorHandling = errorHandling;
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException(nameof(commandProcessor));
            _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FolderSynchronization.config");
            Load();
        }

        /// <summary>
        /// Uniqueness uses FolderSynchronizationItem.Equals, so differences in Date are ignored; a
        /// duplicate returns false without saving.
        /// </summary>
        public bool Add(FolderSynchronizationItem item)
        {
            if (!_settings.Items.Contains(item))
            {
                _settings.Items.Add(item);
                Persist();
                return true;
            }
            return false;
        }

        public System.Collections.Generic.IEnumerable<FolderSynchronizationItem> GetItems()
        {
            // A read-only wrapper over the live list, not a copy, so later adds and clears show
            // through it.
            return _settings.Items.AsReadOnly();
        }

        public void ClearAndPersistLater(TimeSpan delay)
        {
            _settings.Items.Clear();
            PersistLater(delay);
        }

        /// <summary>
        /// Timer callback; errors that Save itself lets through are reported here rather than left
        /// to escape on the timer thread.
        /// </summary>
        private void Save(object state)
        {
            try
            {
                Save();
            }
            catch (Exception ex)
            {
                _errorHandling.Report(ex, "Failed to save synchronization configuration");
            }
        }

        private void Save()
        {
            // Skips writing when there is no file and nothing to save, so no empty configuration
            // file is created; an existing file is still overwritten, even with an empty list.
            if (File.Exists(_path) || _settings.Items.Any())
            {
                try
                {
                    _settings.SerializeToFile(_path);
                    Log.Info("Saved folder synchronization configuration");
                }
                catch (UnauthorizedAccessException ex)
                {
                    // A denied access is only logged at info level; any other failure propagates
                    // to the caller.
                    Log.Info("Failed to save folder synchronization configuration", ex);
                }
            }

            // Clears the pending state so that Add saves immediately again.
            _persistPending = false;
            _persistTimer = null;
        }

        private void Persist()
        {
            if (!_persistPending)
            {
                Save();
            }
        }

        private void PersistLater(TimeSpan delay)
        {
            _persistTimer = new Timer(Save, null, delay, TimeSpan.FromMilliseconds(-1));
            _persistPending = true;
        }

        /// <summary>
        /// A missing file, a failed deserialization or an empty item list all end in a fresh empty
        /// settings object; deserialization errors are reported, not thrown.
        /// </summary>
        public void Load()
        {
            try
            {
                if (File.Exists(_path))
                {
                    var settings = _path.DeserializeFile<FolderSynchronizationSettings>();
                    if (settings.Items != null)
                    {
                        foreach (var item in settings.Items)
                        {
                            item.SetDependencies(_client, _commandProcessor);
                        }
                    }
                    _settings = settings;
                }
            }
            catch (Exception ex)
            {
                _errorHandling.Report(ex, "Failed to deserialize folder synchronization settings file, will rebuild");
            }

            if (_settings?.Items != null && _settings.Items.Any())
            {
                Log.Info("Loaded " + _settings.Items.Count + " items from folder synchronization configuration");
                return;
            }

            _settings = new FolderSynchronizationSettings();
        }

    }
}
