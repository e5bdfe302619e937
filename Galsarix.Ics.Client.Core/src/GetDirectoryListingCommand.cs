using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Unity;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.ServiceContracts.FileManager;
using File = Galsarix.Ics.ServiceContracts.FileManager.File;

namespace Galsarix.Ics.Client.Core
{
	public class GetDirectoryListingCommand : CommandBase<Galsarix.Ics.ServiceContracts.GetDirectoryListingCommand>
	{
		private readonly ICommandProcessor _commandProcessor;

		public GetDirectoryListingCommand(ICommandProcessor commandProcessor)
		{
			_commandProcessor = commandProcessor;
		}

		protected override void OnExecute(Client client, Galsarix.Ics.ServiceContracts.GetDirectoryListingCommand cmd)
		{
			var folder = GetFolder(client, cmd.Path, cmd.MaxRecursiveLevels, cmd.MaxFolders, cmd.MaxFiles);

		    ClientCommand newCommand = null;

            client.Run(
                c =>
                    {
                        newCommand = c.Service.PostFolderInformation(c.Session.SessionData.Id, folder);
                    });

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

		public static Folder GetFolder(Client client, string path, int maxLevels, int maxFolders, int maxFiles)
		{
			if (String.IsNullOrEmpty(path))
				throw new Exception("Path cannot be null or empty");

			int folderCount = 0, fileCount = 0;

			Folder result;

			if (Directory.Exists(path))
			{
				result = GetFolderInfoRecursive(path, maxLevels, maxFolders, maxFiles, 0, ref folderCount, ref fileCount);
			}
			else
			{
				var dir = new DirectoryInfo(path);

				result = new Folder
				{
					Files = new File[] { },
					Incomplete = false,
					Name = dir.Name,
					Path = path,
					SubFolders = new Folder[] { },
					DoesNotExist = true,
					DriveLetter = dir.FullName[0].ToString()
				};
			}

			return result;
		}

		public static Folder GetFolderInfoRecursive(string path, int maxLevels, int maxFolders, int maxFiles, int level, ref int folders, ref int files)
		{
			level++;
			folders++;

			var dir = new DirectoryInfo(path);

			if (dir == null)
				throw new Exception("Failed to create DirectoryInfo from path '" + path + "'");

			var result = new Folder
			{
				DriveLetter = dir.FullName[0].ToString(),
				Path = path,
				Name = dir.Name
			};

			var fileList = new List<File>();

			if (files <= maxFiles)
			{
				FileInfo[] sourceFiles = null;

				try
				{
					sourceFiles = dir.GetFiles();
				}
				catch (UnauthorizedAccessException)
				{
				}
				catch (DirectoryNotFoundException)
				{
					result.DoesNotExist = true;
				}

				if (sourceFiles != null)
				{
					foreach (var f in sourceFiles)
					{
						if (level > 1 && files >= maxFiles)
						{
							result.Incomplete = true;
							continue;
						}

						files++;

						fileList.Add(new File
						             	{
						             		Created = f.CreationTime,
						             		Modified = f.LastWriteTime,
						             		Name = f.Name,
						             		Size = f.Length
						             	});
					}
				}
			}
			else
			{
				result.Incomplete = true;
			}

			result.Files = fileList.ToArray();

			if (level <= maxLevels && folders < maxFolders)
			{
				var folderList = new List<Folder>();

				DirectoryInfo[] sourceFolders = null;

				try
				{
					sourceFolders = dir.GetDirectories();
				}
				catch (UnauthorizedAccessException)
				{
				}

				if (sourceFolders != null)
				{
					foreach (var sourceFolder in sourceFolders)
					{
						if (level > 1 && folders >= maxFolders)
						{
							result.Incomplete = true;
							continue;
						}

						folderList.Add(
							GetFolderInfoRecursive(sourceFolder.FullName, maxLevels, maxFolders, maxFiles, level, ref folders, ref files)
							);
					}
				}

				result.SubFolders = folderList.ToArray();
			}
			else
			{
				result.Incomplete = true;
			}

			return result;
		}
	}
}
