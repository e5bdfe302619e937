using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Unity;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Core
{
	public class GetDirectoryInformationCommand : CommandBase<Galsarix.Ics.ServiceContracts.GetDirectoryInformationCommand>
	{
		private readonly ICommandProcessor _commandProcessor;

		public GetDirectoryInformationCommand(ICommandProcessor commandProcessor)
		{
			_commandProcessor = commandProcessor;
		}

		protected override void OnExecute(Client client, Galsarix.Ics.ServiceContracts.GetDirectoryInformationCommand cmd)
		{
			var files = GetFiles(cmd.Path, cmd.Filter, cmd.FirstModifiedDate, cmd.LastModifiedDate, cmd.MaxFileSize, cmd.MaxTotalFileSize, cmd.OpenSafely);

		    ClientCommand newCommand = null;

            client.Run(c => newCommand = c.Service.PostFileInformation(c.Session.SessionData.Id, files.ToArray()));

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

		public static List<FileInformation> GetFiles(
			string path,
			string filter,
			DateTime? firstModifiedDate = null,
			DateTime? lastModifiedDate = null,
			int? maxFileSize = null,
			int? maxTotalFileSize = null,
			bool openSafely = false)
		{
			var result = new List<FileInformation>();

			if (String.IsNullOrEmpty(path))
				throw new Exception("Path cannot be null or empty");

			path = path.Replace("%CLIENTAPPFOLDER%", AppDomain.CurrentDomain.BaseDirectory);
			path = path.Replace("%TEMP%", Path.GetTempPath());

			var files = Directory.GetFiles(path, filter);

			foreach (var file in files)
			{
				var fileInfo = new FileInfo(file);

				if (fileInfo.LastWriteTime < firstModifiedDate.GetValueOrDefault(DateTime.MinValue))
					continue;

				if (fileInfo.LastWriteTime > lastModifiedDate.GetValueOrDefault(DateTime.MaxValue))
					continue;

				var fileInformation = new FileInformation
				{
					Name = file,
					Size = (int)fileInfo.Length,
					ModifiedDate = fileInfo.LastWriteTime
				};

				if (fileInformation.Size <= maxFileSize.GetValueOrDefault(Int32.MaxValue))
				{
				    if (result.Sum(f => f.Size) <= maxTotalFileSize.GetValueOrDefault(Int32.MaxValue))
				    {
				        string tempFile = file;

				        if (openSafely)
				            tempFile = CopyFileToTempFolder(tempFile);

				        fileInformation.Data = File.ReadAllBytes(tempFile);
				    }
				}

				result.Add(fileInformation);
			}

			return result;
		}

		private static string CopyFileToTempFolder(string filePath)
		{
			if (filePath == null) 
				throw new ArgumentNullException("filePath");
			
			var fileName = Path.GetFileName(filePath);
			
			if (fileName == null) 
				throw new Exception("Failed to get file name from path " + filePath);

			var folder = Path.Combine(Path.GetTempPath(), "Galsarix ICS");

			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			var newFilePath = Path.Combine(folder, fileName);

			File.Copy(filePath, newFilePath, true);

			return newFilePath;
		}
	}
}
