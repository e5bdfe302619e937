/*
 * Handles the folder-sync command. It registers the source and destination folders with
 * FolderSynchronizationService, reports the command as finished to the service within the client
 * session, and hands the command the service returns to the command processor.
 */
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Files
{
    public class SyncFolderContentCommand : CommandBase<ServiceContracts.SyncFolderContentCommand>
    {
        private readonly FolderSynchronizationService _folderSynchronizationService;
        private readonly ICommandProcessor _commandProcessor;

        public SyncFolderContentCommand(FolderSynchronizationService folderSynchronizationService, ICommandProcessor commandProcessor)
        {
            _folderSynchronizationService = folderSynchronizationService;
            _commandProcessor = commandProcessor;
        }

        protected override void OnExecute(Core.Client client, ServiceContracts.SyncFolderContentCommand clientCommand)
        {
            // Registration happens before the finish report, so the folder pair is already
            // registered when the service sends the next command.
            _folderSynchronizationService.RegisterItem(clientCommand.SourceFolder, clientCommand.DestinationFolder, clientCommand.FileFilter, clientCommand.DeleteSourceFile, clientCommand.WatchScheduleId);

            ClientCommand nextCommand = null;

            // nextCommand is set inside the delegate; it stays null unless the delegate runs, and
            // it is passed to ProcessCommand either way.
            client.Run(c =>
            {
                nextCommand = c.Service.CommandFinished(c.Session.SessionData.Id, null, clientCommand.CommandId);
            });

            _commandProcessor.ProcessCommand(nextCommand);
        }
    }
}
