using System;
using System.ServiceModel;
using Unity;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Core
{
	public class ExecuteSqlCommand : CommandBase<Galsarix.Ics.ServiceContracts.ExecuteSqlCommand>
	{
		private readonly IUnityContainer _unityContainer;
		private readonly IErrorHandling _errorHandling;
		private readonly ICommandProcessor _commandProcessor;

		public ExecuteSqlCommand(
			IUnityContainer unityContainer,
			IErrorHandling errorHandling,
			ICommandProcessor commandProcessor)
		{
			_unityContainer = unityContainer;
			_errorHandling = errorHandling;
			_commandProcessor = commandProcessor;
		}

		protected override void OnExecute(Client client, Galsarix.Ics.ServiceContracts.ExecuteSqlCommand clientCommand)
		{
			try
			{
				ExecuteInner(clientCommand, client);
			}
			catch (Exception ex)
			{
				_errorHandling.Report(ex, "Failed to execute SQL command '" + clientCommand.CommandText);
			}

		    ClientCommand nextCommand = null;

            client.Run(
                c =>
                    {
                        nextCommand = c.Service.CommandFinished(
                            c.Session.SessionData.Id,
                            commandId: clientCommand.CommandId);
                    });

            _commandProcessor.ProcessCommand(nextCommand);
		}

		private void ExecuteInner(Galsarix.Ics.ServiceContracts.ExecuteSqlCommand clientCommand, Client client)
		{
			Type implementationType;

			var implementation = GetImplementation(clientCommand.Settings, typeof(IExecuteSqlCommands<>), _unityContainer, out implementationType);

			var result = ExecuteDynamically<DatabaseQueryResultInfo>(implementation, implementationType, "ExecuteSqlCommand", clientCommand);

			if (result.DatabaseQueryResultId > 0)
			{
			    ClientCommand newCommand = null;

                client.Run(c => { newCommand = c.Service.PostDatabaseQueryResult(c.Session.SessionData.Id, result); });

                _commandProcessor.ProcessCommand(newCommand);
			}
		}
	}
}
