/*
 * Watches a folder for created or changed files and signals when each one can be opened
 * exclusively. The watcher callback filters out missing paths and directories, then records the
 * lower-cased path in a shared locked list so that overlapping notifications for the same file are
 * handled once. It polls every 500 ms until the file opens or RetryTimeout passes, then raises
 * FileReady or FileFailed on the watcher's thread. Nothing is raised until IsEnabled is set to
 * true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Galsarix.Ics.Client.Files
{
	public class FileGrabber : IDisposable
	{
		private readonly FileSystemWatcher _watcher;
		private readonly List<string> _filesBeingHandled = new List<string>();
		private bool _isDisposed;

		public FileGrabber(string folder, string fileFilter, TimeSpan retryTimeout)
		{
			_watcher = new FileSystemWatcher(folder, fileFilter);
			_watcher.NotifyFilter = (NotifyFilters.LastWrite | NotifyFilters.FileName);
			_watcher.Created += OnFileCreatedOrChanged;
			_watcher.Changed += OnFileCreatedOrChanged;

			RetryTimeout = retryTimeout;
		}

		/// <summary>
		/// Both events start with an empty handler, so they can be raised without a null check.
		/// </summary>
		public event EventHandler<FileReadyEventArgs> FileReady = (a, b) => { };
		public event EventHandler<FileFailedEventArgs> FileFailed = (a, b) => { };

		public TimeSpan RetryTimeout { get; set; }

		public bool IsEnabled
		{
			get
			{
				return _watcher.EnableRaisingEvents;
			}
			set
			{
				_watcher.EnableRaisingEvents = value;
			}
		}

		public bool IncludeSubdirectories
		{
			get
			{
				return _watcher.IncludeSubdirectories;
			}
			set
			{
				_watcher.IncludeSubdirectories = value;
			}
		}

		private void OnFileCreatedOrChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
		{
			var path = fileSystemEventArgs.FullPath;

			// if the file doesn't exist or if it's a directory and not a file, then pass the event
			if (!File.Exists(path)
				|| (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
			{
				return;
			}

			// Lower-casing makes "A.TXT" and "a.txt" count as the same file in the handled list.
			var fileId = path.ToLower();

			lock (_filesBeingHandled)
			{
				// don't handle the same file more than once
				if (_filesBeingHandled.Contains(fileId))
				{
					return;
				}
				_filesBeingHandled.Add(fileId);
			}
			try
			{
				// With a 10 s timeout, the loop makes about 20 half-second attempts before
				// FileFailed is raised.
				var timeout = DateTime.Now.Add(RetryTimeout);
				while (true)
				{
					if (_isDisposed)
					{
						// After Dispose, a pending wait ends quietly and neither event is raised.
						return;
					}
					if (DateTime.Now > timeout)
					{
						FileFailed(this, new FileFailedEventArgs(path));
						return;
					}
					if (FileIsAccessible(path))
					{
						break;
					}
					Thread.Sleep(500);
				}
				
				FileReady(this, new FileReadyEventArgs(path));
			}
			finally
			{
				lock (_filesBeingHandled)
				{
					_filesBeingHandled.Remove(fileId);
				}
			}
		}

		private static bool FileIsAccessible(string filename)
		{
			try
			{
				// FileShare.None fails while any other process still holds the file open.
				using (File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					return true; // file is unlocked!
				}
			}
			catch (IOException)
			{
				return false; // file is still locked
			}
		}

		public void Dispose()
		{
			if (_watcher != null)
			{
				_watcher.Dispose();
			}
			_isDisposed = true;
		}
	}
}
