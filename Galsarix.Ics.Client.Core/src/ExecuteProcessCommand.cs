using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Security;
using System.Threading;
using log4net;

namespace Galsarix.Ics.Client.Core
{
	/// <summary>
	/// Executes a process
	/// </summary>
	public class ExecuteProcessCommand : CommandBase<Galsarix.Ics.ServiceContracts.ExecuteProcessCommand>
	{	
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExecuteProcessCommand));

		private readonly ICommandProcessor _commandProcessor;

		/// <summary>
		/// Initializes a new instance of <see cref="ExecuteProcessCommand"/>.
		/// </summary>
		/// <param name="errorHandling">Error handling</param>
		/// <param name="commandProcessor">Command processor</param>
		/// <exception cref="ArgumentNullException"><paramref name="errorHandling"/> is <c>null</c> or <paramref name="commandProcessor"/> is <c>null</c></exception>
		public ExecuteProcessCommand(IErrorHandling errorHandling, ICommandProcessor commandProcessor)
		{
			if (errorHandling == null)
			{
				throw new ArgumentNullException("errorHandling");
			}

			if (commandProcessor == null)
			{
				throw new ArgumentNullException("commandProcessor");
			}

			_commandProcessor = commandProcessor;
		}

		protected override void OnExecute(Client client, Galsarix.Ics.ServiceContracts.ExecuteProcessCommand clientCommand)
		{
			Execute(clientCommand.ExecutablePath, clientCommand.Arguments, clientCommand.WorkingDirectory, null, null, null, client, clientCommand.Timeout ?? clientCommand.CommandTimeout, s => Log.Debug(s), clientCommand.ScheduleId, clientCommand.CommandId);

			// Commands made by the client itself have no command id and are not finished at the server.
			if (clientCommand.CommandId != 0)
			{
				Galsarix.Ics.ServiceContracts.ClientCommand nextCommand = null;

				client.Run(c => { nextCommand = c.Service.CommandFinished(c.Session.SessionData.Id, clientCommand.ScheduleId, clientCommand.CommandId); });

				_commandProcessor.ProcessCommand(nextCommand);
			}
		}

		protected static void Execute(
			string executablePath,
			string arguments,
			string workingDirectory,
			string domain,
			string username,
			string password,
			Client client,
			TimeSpan? timeOut = null,
			Action<string> debugFunc = null,
			long? scheduleId = null,
			long? commandId = null)
		{
			debugFunc = debugFunc ?? (s => { });

			var executeTimeOut = timeOut ?? TimeSpan.FromMinutes(3);

			if (String.IsNullOrEmpty(executablePath)) throw new ArgumentNullException("executablePath");

			if (String.IsNullOrEmpty(workingDirectory)) workingDirectory = Path.GetDirectoryName(executablePath);

			string fileName = Path.GetFileName(executablePath);

			if (String.IsNullOrEmpty(workingDirectory)) throw new Exception("Failed to determine working directory");
			if (String.IsNullOrEmpty(fileName)) throw new Exception("Failed to determine file name");

			bool startedAsAnotherUser = !String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password);

			var process = new Process
				{
					StartInfo =
						new ProcessStartInfo(fileName, arguments)
							{
								WorkingDirectory = workingDirectory,
								UseShellExecute = !startedAsAnotherUser
							}
				};

			if (startedAsAnotherUser)
			{
				if (!String.IsNullOrEmpty(domain))
				{
					process.StartInfo.Domain = domain;
				}
				
				process.StartInfo.UserName = username;

				var securePassword = new SecureString();

				foreach (char c in password)
				{
					securePassword.AppendChar(c);
				}

				process.StartInfo.Password = securePassword;
			}

            debugFunc("Process was prepared, setting up separate thread for controlled execution");

            var executeThread = new Thread(Execute) { Priority = ThreadPriority.BelowNormal };

            Exception executeException = null;

            executeThread.Start(
                new ExecuteProcessInfo
                {
                    DebugFunc = debugFunc,
                    ErrorFunc = ex => executeException = ex,
                    Process = process,
                    TimeoutMilliseconds = Convert.ToInt32(executeTimeOut.TotalMilliseconds)
                });

            var waitTimeout = executeTimeOut.Add(TimeSpan.FromMinutes(1));

            if (!executeThread.Join(waitTimeout))
            {
                debugFunc("Timed out waiting for execution thread to finish after " + waitTimeout.TotalSeconds + " seconds, aborting");

                executeThread.Abort();

                throw new Exception(
                    "Timed out waiting for execution thread to finished after " +
                    waitTimeout.TotalSeconds +
                    " seconds. Process was " + (process.Responding ? "responding" : "not responding") + ", " + (process.HasExited ? "has exited" : "not exited"));
            }
            
		    if (executeException != null)
		    {
                throw new Exception("Execution thread failed", executeException);
		    }
		}

        private class ExecuteProcessInfo
        {
            public Process Process { get; set; }
            public Action<string> DebugFunc { get; set; }
            public Action<Exception> ErrorFunc { get; set; }
            public int TimeoutMilliseconds { get; set; }
        }

        public static void Execute(object state)
        {
            var info = (ExecuteProcessInfo)state;

            try
            {
                if (info.Process.Start())
                {
                    info.DebugFunc("Process was started");
                }
                else
                {
                    throw new Exception("Failed to start process '" + info.Process.StartInfo.FileName + " " + info.Process.StartInfo.Arguments);
                }

                if (!info.Process.WaitForExit(info.TimeoutMilliseconds))
                {
                    info.DebugFunc("Process execution timed out after " + info.TimeoutMilliseconds + " ms, killing process");

                    info.Process.Kill();

                    throw new Exception(
                        "Process execution timed out after " + info.TimeoutMilliseconds + " ms (" +
                        info.Process.StartInfo.FileName + " " + info.Process.StartInfo.Arguments + ")");
                }
            }
            catch (Exception ex)
            {
                info.ErrorFunc(ex);
            }
        }
	}

}
