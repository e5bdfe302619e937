namespace Galsarix.Ics.Client.Core
{
    using System;

    using Galsarix.Ics.ServiceContracts;

    /// <summary>The service's error handling: logs each error and reports it to the server.</summary>
    public class ErrorReporting : IErrorHandling
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ErrorReporting));

        /// <summary>How long a report waits for a session; errors are often reported while the server is away.</summary>
        private static readonly TimeSpan ReportTimeout = TimeSpan.FromMinutes(1);

        private readonly Client _client;

        public ErrorReporting(Client client)
        {
            this._client = client;
        }

        /// <summary>Logs an error on this machine only, with the account and machine it happened for.</summary>
        public static void LogErrorLocally(Exception exception, string message, ClientInformation clientInformation)
        {
            Log.Error(message + " (user " + clientInformation?.ClientCredentials?.Name + " on " + clientInformation?.ComputerName + ")", exception);
        }

        public void Report(Exception exception, string message, long? scheduleId = null)
        {
            Log.Error(message, exception);
            try
            {
                this._client.Run(
                    c => c.Service.ReportException(c.Session.SessionData.Id, scheduleId, message + Environment.NewLine + exception),
                    ReportTimeout);
            }
            catch (Exception reportException)
            {
                Log.Warn("Failed to report the error to the server", reportException);
            }
        }
    }
}
