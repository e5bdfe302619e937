/*
 * Mirrors files that match a filter from a source folder into a destination folder, copying them
 * or, when DeleteSourceFile is set, moving them. Start creates a FileGrabber on the source folder,
 * wires its ready and failed events to ProcessFile and FileFailed, and then sends the files
 * already present through the same ProcessFile path. The folder settings and Date are serialized
 * data members, while the grabber is runtime state that Dispose releases.
 */
using System;
using System.Runtime.Serialization;
using System.IO;

namespace Galsarix.Ics.Client.Files
{
	[DataContract]
	public class FolderSynchronizationItem : IDisposable
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FolderSynchronizationService));

		/// <summary>
		/// Passed to the grabber as its wait limit and quoted in minutes by FileFailed, so changing
		/// it also changes the warning text.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(10);
		private FileGrabber _grabber;

		public FolderSynchronizationItem(string sourceFolder, string destinationFolder, string fileFilter, bool deleteSourceFile)
		{
			SourceFolder = sourceFolder;
			DestinationFolder = destinationFolder;
			FileFilter = fileFilter;
			DeleteSourceFile = deleteSourceFile;
			// Records the creation time only; Equals and GetHashCode ignore it.
			Date = DateTime.Now;
		}

		[DataMember]
		public string SourceFolder { get; set; }
		[DataMember]
		public string FileFilter { get; set; }
		[DataMember]
		public string DestinationFolder { get; set; }
		[DataMember]
		public bool DeleteSourceFile { get; set; }
		[DataMember]
		public DateTime Date { get; set; }

		public bool Equals(FolderSynchronizationItem other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return Equals(other.SourceFolder, SourceFolder) &&
				   Equals(other.FileFilter, FileFilter) &&
				   Equals(other.DestinationFolder, DestinationFolder) &&
				   other.DeleteSourceFile == DeleteSourceFile;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Requires an exact type match, so an instance of a derived type never equals one of
			// this type, even with matching fields.
			if (obj.GetType() != typeof(FolderSynchronizationItem))
			{
				return false;
			}
			return Equals((FolderSynchronizationItem)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Inside unchecked, multiplying by 397 wraps on overflow instead of throwing, and
				// a null member adds 0, so all-null fields give 0. DeleteSourceFile is left out,
				// which still agrees with Equals because equal items hash alike.
				var result = (SourceFolder != null ? SourceFolder.GetHashCode() : 0);
				result = (result*397) ^ (FileFilter != null ? FileFilter.GetHashCode() : 0);
				result = (result*397) ^ (DestinationFolder != null ? DestinationFolder.GetHashCode() : 0);
				return result;
			}
		}

		public void Dispose()
		{
			if (_grabber != null)
				_grabber.Dispose();
			// Clearing the field makes a second Dispose do nothing.
			_grabber = null;
		}

		public void Start()
		{
			// The grabber is enabled before files already present are handled, so files arriving
			// in the meantime are reported by it.
			_grabber = new FileGrabber(SourceFolder, FileFilter, Timeout);
			_grabber.FileReady += GrabberOnFileReady;
			_grabber.FileFailed += GrabberOnFileFailed;
			_grabber.IsEnabled = true;
			CopyExistingFiles();
		}

		public bool CopyExistingFiles()
		{
			// True when at least one file was copied or moved or had its source deleted; an empty
			// folder yields false.
			bool ready = false;
			string[] files = System.IO.Directory.GetFiles(SourceFolder, FileFilter);
			foreach (var file in files)
			{
				if (ProcessFile(file, DestinationFolder))
					ready = true;
			}
			return ready;
		}

		private void GrabberOnFileFailed(object sender, FileFailedEventArgs fileFailedEventArgs)
		{
			FileFailed(fileFailedEventArgs.FileName);
		}

		private void GrabberOnFileReady(object sender, FileReadyEventArgs fileReadyEventArgs)
		{
			ProcessFile(fileReadyEventArgs.FileName, DestinationFolder);
		}

		public bool ProcessFile(string sourceFile, string destinationFolder)
		{
			// Neither the copy nor the move overwrites, so whether this destination already exists
			// decides the branch below.
			var destinationFile=FolderSynchronizationService.ComputeFileNameWithHash(sourceFile, destinationFolder);
			try
			{
				if (!File.Exists(destinationFile))
				{
					if (DeleteSourceFile)
						File.Move(sourceFile, destinationFile);
					else
						File.Copy(sourceFile, destinationFile, false);
					return true;
				}
				// In move mode an existing destination counts as done: the source is deleted and
				// success is reported, so the source does not stay behind.
				if (DeleteSourceFile)
				{
					File.Delete(sourceFile);
					Log.Debug("File " + sourceFile + " has already been moved and was deleted.");
					return true;
				}
				Log.Debug("File " + destinationFile + " already exists. Not " + (DeleteSourceFile ? "moved" : "coped") + ".");
				return false;
			}
			catch (Exception e)
			{
				Log.Warn("Failed to " + (DeleteSourceFile ? "move" : "copy") + " file " + sourceFile + " to " + destinationFile, e);
				return false;
			}
		}
		public void FileFailed(string fileName)
		{
			Log.Warn("Failed to read file " + fileName + " (timeout after " + Timeout.TotalMinutes + " minutes)");
		}


		public override string ToString()
		{
			return (DeleteSourceFile?"Move":"Copy") + " " + FileFilter + " from " + SourceFolder + " to " + DestinationFolder;
		}
	}
}
