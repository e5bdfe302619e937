namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Globalization;
    using System.Reflection;

    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.ServiceContracts;

    /// <summary>
    /// Runs a command on the calling thread, in the culture it carries, with the handler the factory gives for its type.
    /// A failure goes to the error handling and is not thrown: handlers pass on every command the server returns, also
    /// from their own try blocks. Only a command that a handler or connector runs for itself (no command id) within
    /// another command's run gets its failure back. A null command (nothing more to do) is ignored.
    /// </summary>
    public class CommandProcessor : ICommandProcessor
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CommandProcessor));
        private static readonly MethodInfo GetHandlerMethod = typeof(ICommandFactory).GetMethod(nameof(ICommandFactory.Get));
        private readonly ICommandFactory _commandFactory;
        private readonly Client _client;
        private readonly IErrorHandling _errorHandling;

        /// <summary>Whether this thread is within a command's run.</summary>
        [ThreadStatic]
        private static bool _running;

        public CommandProcessor(ICommandFactory commandFactory, Client client, IErrorHandling errorHandling)
        {
            this._commandFactory = commandFactory;
            this._client = client;
            this._errorHandling = errorHandling;
        }

        public void ProcessCommand(ClientCommand command)
        {
            this.ProcessCommand(command, this._errorHandling);
        }

        public void ProcessCommand(ClientCommand command, IErrorHandling errorHandling)
        {
            if (command == null)
            {
                return;
            }

            var nested = _running;
            try
            {
                _running = true;
                using var culture = new ThreadCultureOverride(command.CultureName == null ? null : new CultureInfo(command.CultureName));
                Log.Info("Processing " + command);
                ICommand handler;
                try
                {
                    handler = (ICommand)GetHandlerMethod.MakeGenericMethod(command.GetType()).Invoke(this._commandFactory, null);
                }
                catch (TargetInvocationException exception)
                {
                    throw exception.InnerException;
                }

                handler.Execute(this._client, command);
                Log.Info("Processed " + command);
            }
            catch (Exception exception) when (!nested || command.CommandId != 0 || errorHandling != this._errorHandling)
            {
                // Commands that belong to a schedule carry its id, so the server can tie the error to the schedule.
                var scheduleId = command.GetType().GetProperty("ScheduleId")?.GetValue(command) as long?;
                errorHandling.Report(exception, "Failed to execute " + command, scheduleId);
            }
            finally
            {
                _running = nested;
            }
        }
    }
}
