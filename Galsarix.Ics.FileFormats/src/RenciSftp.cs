/*
 * Static helpers around an SSH.NET SftpClient. CreateConnection opens a connected client; the
 * list, download and delete helpers each need that client and throw when it is null or not
 * connected. Every failure is rethrown in a new exception that names the server path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Renci.SshNet;

namespace Galsarix.Ics.FileFormats
{
	public class RenciSftp
	{
		/// <summary>
		/// Only the host part of serverAddress is used, so it must parse as an absolute Uri. The
		/// port defaults to 22. A private key file, opened with password as its passphrase when one
		/// is given, takes precedence over password login.
		/// </summary>
		public static SftpClient CreateConnection(string serverAddress, string username, string password, string privateKeyFilePath, int? port)
		{
			var portNumber = port ?? 22;
			var uri = new Uri(serverAddress);
			SftpClient client;
			if (!string.IsNullOrEmpty(privateKeyFilePath))
			{
				if (!string.IsNullOrEmpty(password))
				{
					client = new SftpClient(uri.Host, portNumber, username, new PrivateKeyFile(privateKeyFilePath, password));
				}
				else
				{
					client = new SftpClient(uri.Host, portNumber, username, new PrivateKeyFile(privateKeyFilePath));
				}
			}
			else
			{
				client = new SftpClient(uri.Host, portNumber, username, password);
			}
			client.ConnectionInfo.Timeout = TimeSpan.FromMinutes(2);
			var w = new Stopwatch();
			try
			{
				w.Start();
				client.Connect();
				w.Stop();
			}
			catch (Exception ex)
			{
				// The elapsed time in the message tells a timeout, up to the two minutes set
				// above, apart from a quick refusal.
				throw new Exception("Failed to connect to server after " + w.Elapsed.TotalSeconds.ToString("0.00") + " seconds", ex);
			}
			return client;
		}

		public static IEnumerable<string> ListFiles(SftpClient client, string uri)
		{
			if (client == null || !client.IsConnected)
			{
				throw new Exception("Not connected to server");
			}
			try
			{
				var folder = new Uri(uri).AbsolutePath;
				// Lists only regular files in the Uri's path and returns each as the local-path
				// form of the Uri with the file name appended.
				return client.ListDirectory(folder).Where(d => d.IsRegularFile).Select(d => d.Name).Select(f => new Uri(Path.Combine(uri, f)).LocalPath).ToArray();
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to list files in " + uri, ex);
			}
		}

		public static string DownloadFile(SftpClient client, string serverPath, string targetFolder)
		{
			if (client == null || !client.IsConnected)
			{
				throw new Exception("Not connected to server");
			}

			try
			{
				if (!Directory.Exists(targetFolder))
				{
					Directory.CreateDirectory(targetFolder);
				}
				var fileName = Path.GetFileName(serverPath);
				if (fileName == null)
				{
					throw new Exception("Failed to get file name for path '" + serverPath + "'");
				}
				var localPath = Path.Combine(targetFolder, fileName);
				// File.Create overwrites any file of the same name already in the target folder.
				using (var stream = File.Create(localPath))
				{
					client.DownloadFile(serverPath, stream);
				}
				return localPath;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to download file '" + serverPath + "' to '" + targetFolder + "'", ex);
			}
		}

		/// <summary>
		/// Holds the whole file in memory and returns its bytes, with nothing written to disk.
		/// </summary>
		public static byte[] DownloadFile(SftpClient client, string serverPath)
		{
			if (client == null || !client.IsConnected)
			{
				throw new Exception("Not connected to server");
			}

			try
			{
				var fileName = Path.GetFileName(serverPath);
				if (fileName == null)
				{
					throw new Exception("Failed to get file name for path '" + serverPath + "'");
				}

				var outStream = new MemoryStream();
				client.DownloadFile(serverPath, outStream);
				return outStream.ToArray();
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to download file '" + serverPath, ex);
			}
		}

		public static void DeleteFile(SftpClient client, string file)
		{
			try
			{
				// The connection check sits inside the try, so its error also arrives wrapped in
				// the delete message.
				if (client == null || !client.IsConnected)
				{
					throw new Exception("Not connected to server");
				}

				client.DeleteFile(file);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to delete file '" + file + "'", ex);
			}
		}
	}
}
