using System;
using Unity;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Core
{
	public class GetDatabaseServerInformationCommand : CommandBase<Galsarix.Ics.ServiceContracts.GetDatabaseServerInformationCommand>
	{
		private readonly IUnityContainer _unityContainer;
		private readonly IErrorHandling _errorHandling;
		private readonly ICommandProcessor _commandProcessor;

		public GetDatabaseServerInformationCommand(
			IUnityContainer unityContainer,
			IErrorHandling errorHandling,
			ICommandProcessor commandProcessor)
		{
			_unityContainer = unityContainer;
			_errorHandling = errorHandling;
			_commandProcessor = commandProcessor;
		}

		protected override void OnExecute(Client client, Galsarix.Ics.ServiceContracts.GetDatabaseServerInformationCommand clientCommand)
		{
			try
			{
				ExecuteInner(clientCommand, client);
			}
			catch (Exception ex)
			{
				_errorHandling.Report(ex, "Failed to get database server information");
			}
		}

		private void ExecuteInner(Galsarix.Ics.ServiceContracts.GetDatabaseServerInformationCommand clientCommand, Client client)
		{
			Type implementationType;

			var implementation = GetImplementation(clientCommand.Settings, typeof(IExecuteSqlCommands<>), _unityContainer, out implementationType);

			var result = ExecuteDynamically<DatabaseServer>(implementation, implementationType, "GetDatabaseServerInformation", clientCommand.DatabaseQuery);

		    ClientCommand newCommand = null;

            client.Run(c => newCommand = c.Service.PostDatabaseServerInformation(c.Session.SessionData.Id, result, clientCommand.SourceId));

            _commandProcessor.ProcessCommand(newCommand);

            newCommand = null;

            client.Run(
               c =>
               {
                   newCommand = c.Service.CommandFinished(
                       c.Session.SessionData.Id,
                       commandId: clientCommand.CommandId);
               });

            _commandProcessor.ProcessCommand(newCommand);
		}
	}
}
