using System;
using System.ServiceModel;
using Unity;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Core
{
	public class GetDatabaseObjectInformationCommand : CommandBase<Galsarix.Ics.ServiceContracts.GetDatabaseObjectInformationCommand>
	{
		private readonly IUnityContainer _unityContainer;
		private readonly IErrorHandling _errorHandling;
		private readonly ICommandProcessor _commandProcessor;

		public GetDatabaseObjectInformationCommand(
			IUnityContainer unityContainer,
			IErrorHandling errorHandling,
			ICommandProcessor commandProcessor)
		{
			_unityContainer = unityContainer;
			_errorHandling = errorHandling;
			_commandProcessor = commandProcessor;
		}

		protected override void OnExecute(Client client, Galsarix.Ics.ServiceContracts.GetDatabaseObjectInformationCommand clientCommand)
		{
			try
			{
				ExecuteInner(clientCommand, client);
			}
			catch (Exception ex)
			{
				_errorHandling.Report(ex, "Failed to get database object information");
			}
		}

		private void ExecuteInner(Galsarix.Ics.ServiceContracts.GetDatabaseObjectInformationCommand cmd, Client client)
		{
			Type implementationType;

			var implementation = GetImplementation(cmd.Settings, typeof(IExecuteSqlCommands<>), _unityContainer, out implementationType);

			var result = ExecuteDynamically<DatabaseObjectInformation>(implementation, implementationType, "GetDatabaseObjectInformation", cmd);

		    ClientCommand newCommand = null;

            client.Run(c => newCommand = c.Service.PostDatabaseObjectInformation(c.Session.SessionData.Id, result));

            _commandProcessor.ProcessCommand(newCommand);

            newCommand = null;

            client.Run(
               c =>
               {
                   newCommand = c.Service.CommandFinished(
                       c.Session.SessionData.Id,
                       commandId: cmd.CommandId);
               });

            _commandProcessor.ProcessCommand(newCommand);
		}
	}
}
