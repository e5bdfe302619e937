/*
 * Runs work defined in the LocalSettings.config file in the application directory. At construction
 * it assigns missing schedule ids, starts a timer for each enabled schedule and runs overdue ones
 * at once, then queues a range information command for each source flagged to run on startup. A
 * schedule run asks the server for the selection's number series and, when it has ranges,
 * processes a fetch command for them. Settings, running flags and timers are static, so every
 * instance shares them, and schedule changes are saved through the shared settings object.
 */
namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;

    using Galsarix.Ics.Client.Core.LocalSettings;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    public class LocalScheduling
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LocalScheduling));
        /// <summary>
        /// Loaded at most once per process; while the file is missing this stays null and the file
        /// is checked again on each call.
        /// </summary>
        private static Settings _settings;
        /// <summary>
        /// Keyed by schedule UniqueId and true while a run of that schedule is in progress. Entries
        /// are only added during setup, so setting up the same ids a second time throws the
        /// not-unique exception.
        /// </summary>
        private static readonly Dictionary<string, bool> IsScheduleRunning = new Dictionary<string, bool>();
        private static readonly List<Timer> Timers = new List<Timer>();
        private readonly ICommandProcessor _commandProcessor;
        private readonly IErrorHandling _errorHandling;
        private readonly Client _client;

        /// <summary>
        /// Both steps are attempted separately and their failures are reported rather than thrown,
        /// so a setup failure does not stop the startup range requests.
        /// </summary>
        public LocalScheduling(Client client, ICommandProcessor commandProcessor, IErrorHandling errorHandling)
        {
            this._commandProcessor = commandProcessor;
            this._errorHandling = errorHandling;
            this._client = client;
            try
            {
                this.SetUpLocalSchedules();
            }
            catch (Exception e)
            {
                this._errorHandling.Report(e, "Failed to set up local schedules");
            }

            try
            {
                this.RunLocalGetRanges();
            }
            catch (Exception e)
            {
                this._errorHandling.Report(e, "Failed to run local get ranges");
            }
        }

        private static Settings GetLocalSettings()
        {
            if (_settings == null)
            {
                var configFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LocalSettings.config");
                if (File.Exists(configFilename))
                {
                    _settings = Settings.Deserialize(configFilename);
                }
            }

            if (_settings == null)
            {
                Log.Debug("No local settings configuration file was found");
            }

            return _settings;
        }

        private void SetUpLocalSchedules()
        {
            var settings = GetLocalSettings();
            if (settings != null)
            {
                var saveChanged = false;
                foreach (var schedule in settings.Schedules.Where(s => string.IsNullOrEmpty(s.UniqueId)).ToArray())
                {
                    // Example: two schedules without UniqueId share SourceKey 'A'; the first takes
                    // 'A' as its id, then the second finds 'A' already used and gets a new GUID.
                    if (string.IsNullOrEmpty(schedule.SourceKey) || settings.Schedules.Any(s => s.UniqueId == schedule.SourceKey))
                    {
                        schedule.UniqueId = Guid.NewGuid().ToString();
                    }
                    else
                    {
                        // Previously the UniqueId was not implemented and regenerated every time TaxEdit was started. The SourceKey was used instead. Until we are sure that all clients have been updated we must use the SourceKey in case of the UniqueId is missing (regeneratedy everytime TaxEdit is started) and only if it is unique
                        schedule.UniqueId = schedule.SourceKey;
                    }

                    saveChanged = true;
                }

                if (saveChanged)
                {
                    settings.Save();
                }

                foreach (var schedule in settings.Schedules.Where(s => s.Enabled))
                {
                    // A duplicate id among enabled schedules throws out of the loop, so the
                    // schedules after it get no timer.
                    if (IsScheduleRunning.ContainsKey(schedule.UniqueId))
                    {
                        throw new Exception("Schedule UniqueId '" + schedule.UniqueId + "' is not unique");
                    }

                    IsScheduleRunning[schedule.UniqueId] = false;

                    var now = DateTime.Now;
                    // An overdue schedule runs once straight away on the thread pool. A repeating
                    // one then has NextRun moved forward in whole intervals: NextRun 08:00,
                    // interval 1 hour and now 10:30 give 11:00. A one-off overdue schedule gets no
                    // timer below.
                    if (schedule.NextRun < now)
                    {
                        Log.Info("Executing schedule " + schedule + " which should have been run on " + schedule.NextRun + " immediately");
                        ThreadPool.QueueUserWorkItem(this.ExecuteScheduleCallback, schedule);
                        if (schedule.Interval != null)
                        {
                            saveChanged = false;
                            while (schedule.NextRun < now)
                            {
                                schedule.NextRun = schedule.NextRun.Add(schedule.Interval.Value);
                                saveChanged = true;
                            }

                            if (saveChanged)
                            {
                                settings.Save();
                            }
                        }
                    }

                    if (schedule.Interval != null || schedule.NextRun >= now)
                    {
                        // Never negative for a repeating schedule, because NextRun was moved past
                        // now above.
                        TimeSpan sleepTime = schedule.NextRun - now;
                        Log.Info("Setting up schedule " + schedule + " to run on " + schedule.NextRun + (schedule.Interval != null ? " and then repeat " + schedule.Interval : null));
                        var maxTimeout = TimeSpan.FromMilliseconds(uint.MaxValue - 1); // Maximum value allowed by System.Threading.Timer
                        // Both the first delay and the period must stay under the Timer limit;
                        // otherwise the schedule is only warned about and never runs from a timer.
                        if (sleepTime < maxTimeout && (schedule.Interval == null || schedule.Interval < maxTimeout))
                        {
                            // A period of -1 ms makes a one-off schedule fire once. The schedule
                            // object passed as state belongs to the cached settings, so the
                            // callback changes the same objects that are saved.
                            Timers.Add(new Timer(this.ExecuteScheduleCallback, schedule, sleepTime, schedule.Interval ?? TimeSpan.FromMilliseconds(-1)));

                            // The class variable Timer is used to ensure the variable is not garbage collected and thus stopping the timer. DO NOT remove the variable or Timer
                        }
                        else
                        {
                            Log.Warn("Failed to set up schedule because intervals of more than " + maxTimeout.TotalDays + " days are not supported.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used both by the timers and by the immediate runs of overdue schedules. Each failure
        /// inside is reported through the error handling rather than thrown.
        /// </summary>
        private void ExecuteScheduleCallback(object state)
        {
            var schedule = (Schedule)state;
            if (schedule != null)
            {
                var started = false;
                try
                {
                    Log.Info("Running schedule " + schedule);
                    if (schedule.SelectionId <= 0)
                    {
                        throw new Exception("SelectionId must be specfied");
                    }

                    var settings = GetLocalSettings();
                    if (settings == null)
                    {
                        throw new Exception("Settings could not be loaded in schedule callback");
                    }

                    var source = settings.Sources.FirstOrDefault(s => s.Key == schedule.SourceKey);
                    if (source == null)
                    {
                        throw new Exception("Source information was not found in settings");
                    }

                    // A run that overlaps an earlier run of the same schedule returns here without
                    // fetching.
                    if (IsScheduleRunning[schedule.UniqueId])
                    {
                        Log.Info("Schedule " + schedule + " is already running");
                        return;
                    }

                    IsScheduleRunning[schedule.UniqueId] = true;
                    started = true;

                    NumberSeriesSelectionInfo numberSeries = null;
                    // The selection's number series is read from the server under the current
                    // session id; only a non-empty range list leads to a fetch command.
                    this._client.Run(c => { numberSeries = c.Service.GetNumberSeriesSelectionInfo(c.Session.SessionData.Id, schedule.SelectionId); });
                    LogRangeInfo(numberSeries?.Ranges);

                    if (numberSeries != null && numberSeries.Ranges.Any())
                    {
                        this._commandProcessor.ProcessCommand(
                            new ServiceContracts.FetchInvoiceRangeCommand
                            {
                                SystemSettings = source.Settings,
                                BatchName = "Local schedule",
                                Ranges = numberSeries.Ranges,
                                SelectionId = schedule.SelectionId,
                                ScheduleId = null,
                                UnpaidOnly = numberSeries.UnpaidOnly
                            });
                    }

                    // A repeating schedule's NextRun is moved past the current time and saved; a
                    // one-off schedule is disabled and saved so the next start does not run it
                    // again.
                    if (schedule.Interval != null)
                    {
                        bool saveChanged = false;
                        while (schedule.NextRun < DateTime.Now)
                        {
                            schedule.NextRun = schedule.NextRun + schedule.Interval.Value;
                            saveChanged = true;
                        }

                        if (saveChanged)
                        {
                            settings.Save();
                        }
                    }
                    else
                    {
                        schedule.Enabled = false;
                        settings.Save();
                    }

                    Log.Info("Successfully executed schedule " + schedule);
                }
                catch (Exception e)
                {
                    this._errorHandling.Report(e, "Schedule " + schedule + " failed");
                }
                finally
                {
                    // Only the run that set the flag clears it.
                    if (started)
                    {
                        IsScheduleRunning[schedule.UniqueId] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one log line listing each range's formatted text, separated by CRLF, or a note
        /// that there is nothing to fetch.
        /// </summary>
        private static void LogRangeInfo(ICollection<Range> ranges)
        {
            if (ranges == null || !ranges.Any())
            {
                Log.Info("No invoices to fetch");
            }
            else
            {
                var rangesAsString = new StringBuilder();
                foreach (var range in ranges)
                {
                    if (rangesAsString.Length > 0)
                    {
                        rangesAsString.Append("\r\n");
                    }

                    rangesAsString.Append(range.GetFormattedRange());
                }

                Log.Info("Fetching invoices: " + rangesAsString);
            }
        }

        /// <summary>
        /// The startup flag is cleared and saved as soon as the command is queued, before it runs,
        /// so a failed run is not repeated on the next start. Settings are saved once per source.
        /// </summary>
        private void RunLocalGetRanges()
        {
            var settings = GetLocalSettings();
            if (settings != null)
            {
                var localSources = settings.Sources.Where(s => s.GetRangesOnStartup).ToList();
                if (localSources.Any())
                {
                    Log.Info("Running GetInvoiceRangeInformationCommand" + (localSources.Count > 1 ? " for " + localSources.Count + " sources" : ""));
                    foreach (var source in localSources)
                    {
                        var command = new ServiceContracts.GetInvoiceRangeInformationCommand { SystemSettings = source.Settings };
                        ThreadPool.QueueUserWorkItem(this.ExecuteCommandCallback, command);
                        source.GetRangesOnStartup = false;
                        settings.Save();
                    }
                }
                else
                {
                    Log.Debug("No local sources to run GetInvoiceRangeInformationCommand for");
                }
            }
        }

        /// <summary>
        /// The success message is logged only when ProcessCommand returns normally.
        /// </summary>
        private void ExecuteCommandCallback(object state)
        {
            var command = (ClientCommand)state;
            if (command != null)
            {
                this._commandProcessor.ProcessCommand(command);
                Log.Info(command.GetType() + " was successfully executed");
            }
        }
    }
}
