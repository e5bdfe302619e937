namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Threading;

    using Galsarix.Ics.ServiceContracts;

    public class KeepAlive : IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(KeepAlive));
        private readonly Client _client;
        private readonly ICommandProcessor _commandProcessor;
        private readonly IErrorHandling _errorHandling;
        private readonly Timer _keepAliveTimer;
        private int _failedConnectionsCounter;
        private bool _isRunning;
        private bool _intervalSet;

        public KeepAlive(Client client, ICommandProcessor commandProcessor, IErrorHandling errorHandling)
        {
            this._client = client;
            this._commandProcessor = commandProcessor;
            this._errorHandling = errorHandling;
            // The first keep-alive fires immediately, then at the current interval.
            this._keepAliveTimer = new Timer(this.OnKeepAlive, null, TimeSpan.Zero, client.ClientInformation.CurrentKeepAliveInterval);
        }

        /// <summary>Sets the interval for the delay between sending the keep alive messages.</summary>
        /// <param name="timeSpan">The interval to set as interval between sending new keep alive messages.</param>
        public void SetKeepAliveInterval(TimeSpan timeSpan)
        {
            // Zero or negative would disable or break the timer period, so it is rejected.
            if (timeSpan <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(timeSpan), "Must be a positive value");
            }

            this._client.ClientInformation.CurrentKeepAliveInterval = timeSpan;
            this._keepAliveTimer.Change(timeSpan, timeSpan);
            this._intervalSet = true;
        }

        public DateTime? StoppedUntil { get; private set; }

        /// <summary>
        /// Backs off while idle: for example with current 10s, increase 10s and maximum 60s, the
        /// intervals go 20s, 30s up to 60s; a received command drops the interval to the active
        /// value.
        /// </summary>
        private void OnKeepAlive(object state)
        {
            // Don't run the keep alive if there is already a keep alive action ongoing or if it has been stopped
            if (this._isRunning || this.StoppedUntil.GetValueOrDefault() > DateTime.Now)
            {
                return;
            }

            this._isRunning = true;
            try
            {
                TimeSpan? newInterval;
                var clientInfo = this._client.ClientInformation;
                ClientCommand command = null;
                newInterval = null;
                // Used only when a command arrives; it stays at one second unless the session
                // supplied its active value.
                TimeSpan keepAliveIntervalWhenActive = TimeSpan.FromSeconds(1);
                this._client.Run(
                    synchronized =>
                        {
                            var sessionData = synchronized.Session.SessionData;
                            // Once the maximum interval is reached, newInterval stays null and the
                            // interval is left unchanged.
                            if (clientInfo.CurrentKeepAliveInterval < sessionData.KeepAliveInterval)
                            {
                                // This is a smart way to automatically see if the client is active or inactive within Galsarix ICS and lighten server load
                                // When the client is inactive, the keep alive signal is sent less and less often if no commands are due.
                                // Increasing the interval every time the client is inactive should lighten the server load substantially.
                                keepAliveIntervalWhenActive = sessionData.KeepAliveIntervalWhenActive;
                                var increase = sessionData.IncreaseIntervalWhenInactive;
                                newInterval = clientInfo.CurrentKeepAliveInterval.Add(increase) < sessionData.KeepAliveInterval
                                    ? clientInfo.CurrentKeepAliveInterval.Add(increase)
                                    : sessionData.KeepAliveInterval;
                            }

                            command = synchronized.Service.KeepAlive(sessionData.Id, clientInfo);
                        },
                    TimeSpan.FromMinutes(30));

                if (command != null)
                {
                    this._intervalSet = false;
                    this._commandProcessor.ProcessCommand(command);

                    // Make the keep alive interval shorter since we just found a command because there might be more,
                    // unless the command (SetOperationModeCommand) has set the interval.
                    if (!this._intervalSet)
                    {
                        this.SetKeepAliveInterval(keepAliveIntervalWhenActive);
                    }
                }
                else if (newInterval.HasValue)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("No command to process, increasing interval to " + newInterval.Value);
                    }

                    this.SetKeepAliveInterval(newInterval.Value);
                }

                if (this._failedConnectionsCounter > 0)
                {
                    Log.Info("Reestablished connection to server");
                    this._failedConnectionsCounter = 0;
                }
            }
            catch (Exception exception)
            {
                // checked makes an overflow throw instead of wrapping to a negative count.
                this._failedConnectionsCounter = checked(this._failedConnectionsCounter + 1);
                string message = "Failed to do keep alive call " + this._failedConnectionsCounter + " times";
                // Reports through error handling only on every 20th failure, logs the full
                // exception on the first, and logs a short warning otherwise.
                if (this._failedConnectionsCounter % 20 == 0)
                {
                    this._errorHandling.Report(exception, message);
                }
                else if (this._failedConnectionsCounter == 1)
                {
                    Log.Warn("Failed to keep alive call", exception);
                }
                else
                {
                    Log.Warn(message);
                }
            }
            finally
            {
                this._isRunning = false;
            }
        }

        public void StopUntil(DateTime date)
        {
            Log.Info("KeepAlive stopped until " + date);
            this.StoppedUntil = date;
        }

        public void Dispose()
        {
            this._keepAliveTimer.Dispose();
        }
    }
}
