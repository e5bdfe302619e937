using System;
using System.Linq;
using System.ServiceModel;
using Unity;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.ServiceContracts.FileManager;

namespace Galsarix.Ics.Client.Core
{
	public class GetDriveInformationCommand : CommandBase<Galsarix.Ics.ServiceContracts.GetDriveInformationCommand>
	{
		private readonly IErrorHandling _errorHandling;
		private readonly ICommandProcessor _commandProcessor;

		public GetDriveInformationCommand(IErrorHandling errorHandling, ICommandProcessor commandProcessor)
		{
			_errorHandling = errorHandling;
			_commandProcessor = commandProcessor;
		}

		protected override void OnExecute(Client client, Galsarix.Ics.ServiceContracts.GetDriveInformationCommand clientCommand)
		{
			try
			{
				var drives = GetDrives();

			    ClientCommand newCommand = null;

                client.Run(c => newCommand = c.Service.PostDriveInformation(c.Session.SessionData.Id, drives));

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
			catch (Exception ex)
			{
				_errorHandling.Report(ex, "Failed to get drive information");
			}
		}

		public static Drive[] GetDrives()
		{
			var result = new System.Collections.Generic.List<Drive>();
			
			var drives = System.IO.DriveInfo.GetDrives();
			
			foreach (var d in drives)
			{
				var drive = new Drive { Letter = d.Name[0].ToString(), Type = d.DriveType.ToString() };

				try
				{
					drive.Name = d.VolumeLabel;
					drive.Format = d.DriveFormat;
					drive.FreeSpace = d.TotalFreeSpace;
					drive.TotalSize = d.TotalSize;
					drive.Available = true;
				}
				catch (Exception ex)
				{
					if (ex is System.IO.IOException || ex is UnauthorizedAccessException)
					{
					}
					else
					{
						throw;
					}
				}
				
				result.Add(drive);
			}

			return result.ToArray();
		}
	}
}
