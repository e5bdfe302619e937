/*
 * Describes one folder pairing to keep synchronized: files matching a filter in a source folder
 * are copied or moved into a destination folder under content-hashed names, and a server job can
 * be scheduled after each transfer. Start watches the source through a FileGrabber and then sweeps
 * the files already present, and both paths end in ProcessFile. The settings are data members, so
 * the item can be saved to and restored from the configuration file. The client and command
 * processor are supplied again through SetDependencies. Equality ignores Date, which the service
 * uses to find duplicates and to expire stale items.
 */
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.ServiceContracts;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using log4net;

namespace Galsarix.Ics.Client.Files
{
    [DataContract]
    public class FolderSynchronizationItem : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderSynchronizationService));
        /// <summary>
        /// Ten-minute limit handed to each FileGrabber and quoted in the warning that FileFailed
        /// writes.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// The client and command processor are not data members, so a saved item does not carry
        /// them; SetDependencies puts them back on items read from the settings file.
        /// </summary>
        private ISynchronizedClient _client;
        private ICommandProcessor _commandProcessor;

        /// <summary>
        /// Set by Start and cleared by Dispose; null means the folder is not being watched.
        /// </summary>
        private FileGrabber _grabber;

        public FolderSynchronizationItem(ISynchronizedClient client, ICommandProcessor commandProcessor, string sourceFolder, string destinationFolder, string fileFilter, bool deleteSourceFile, long? scheduleId)
        {
            SetDependencies(client, commandProcessor);
            SourceFolder = sourceFolder;
            DestinationFolder = destinationFolder;
            FileFilter = fileFilter;
            DeleteSourceFile = deleteSourceFile;
            ScheduleId = scheduleId;
            Date = DateTime.Now;
        }

        /// <summary>
        /// Throws ArgumentNullException for either null argument, so every item that passes through
        /// here has both dependencies that ScheduleNow needs.
        /// </summary>
        public void SetDependencies(ISynchronizedClient client, ICommandProcessor commandProcessor)
        {
            _client = client ?? throw new ArgumentNullException("client");
            _commandProcessor = commandProcessor ?? throw new ArgumentNullException("commandProcessor");
        }

        [DataMember]
        public string SourceFolder { get; set; }
        [DataMember]
        public string FileFilter { get; set; }
        [DataMember]
        public string DestinationFolder { get; set; }
        [DataMember]
        public bool DeleteSourceFile { get; set; }
        /// <summary>
        /// Set at construction and refreshed when an equal item is registered again;
        /// FolderSynchronizationService stops items whose Date is older than the clear date it
        /// records when a session is created.
        /// </summary>
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public long? ScheduleId { get; set; }

        /// <summary>
        /// Compares every setting except Date, so an item registered again later still matches the
        /// one already running; the service's list lookup and the settings list's Contains both
        /// rely on this.
        /// </summary>
        public bool Equals(FolderSynchronizationItem other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other.SourceFolder, SourceFolder)
                && Equals(other.FileFilter, FileFilter)
                && Equals(other.DestinationFolder, DestinationFolder)
                && other.DeleteSourceFile == DeleteSourceFile
                && other.ScheduleId == ScheduleId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact type, so an instance of a derived class never equals a
            // FolderSynchronizationItem.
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
                // Mixes the three strings and ScheduleId with multiply-by-397 and XOR, letting
                // overflow wrap under unchecked; DeleteSourceFile is left out, which still gives
                // equal items equal hashes.
                return (((SourceFolder != null ? SourceFolder.GetHashCode() : 0) * 397 ^ (FileFilter != null ? FileFilter.GetHashCode() : 0)) * 397 ^ (DestinationFolder != null ? DestinationFolder.GetHashCode() : 0)) * 397 ^ (ScheduleId.HasValue ? ScheduleId.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Disposing the grabber stops watching; setting it to null makes a second call do nothing,
        /// and a later Start creates a new grabber.
        /// </summary>
        public void Dispose()
        {
            _grabber?.Dispose();
            _grabber = null;
        }

        /// <summary>
        /// Watching starts before existing files are processed, so files that arrived while nothing
        /// was watching, or arrive during that scan, are not lost.
        /// </summary>
        public void Start()
        {
            _grabber = new FileGrabber(SourceFolder, FileFilter, Timeout);
            _grabber.FileReady += GrabberOnFileReady;
            _grabber.FileFailed += GrabberOnFileFailed;
            _grabber.IsEnabled = true;
            CopyExistingFiles();
        }

        /// <summary>
        /// Runs ProcessFile on each file matching FileFilter in SourceFolder and returns true if at
        /// least one file was moved or copied, or was removed in move mode as already present; the
        /// service uses this result to tell a re-initialization from a plain check.
        /// </summary>
        public bool CopyExistingFiles()
        {
            bool copied = false;
            foreach (string file in Directory.GetFiles(SourceFolder, FileFilter))
            {
                if (ProcessFile(file)) copied = true;
            }
            return copied;
        }

        private void GrabberOnFileFailed(object sender, FileFailedEventArgs fileFailedEventArgs)
        {
            FileFailed(fileFailedEventArgs.FileName);
        }

        private void GrabberOnFileReady(object sender, FileReadyEventArgs fileReadyEventArgs)
        {
            ProcessFile(fileReadyEventArgs.FileName);
        }

        /// <summary>
        /// The target name carries the SHA-1 of the file content, so an existing target means the
        /// same content already arrived. Returns true when the file reached the destination or, in
        /// move mode, when the duplicate source was deleted. Returns false when the file is skipped
        /// or on any error; errors are logged, not thrown, so neither the grabber callback nor the
        /// folder scan sees an exception.
        /// </summary>
        public bool ProcessFile(string sourceFile)
        {
            string targetFile = null;
            try
            {
                targetFile = FolderSynchronizationService.ComputeFileNameWithHash(sourceFile, DestinationFolder);

                if (!File.Exists(targetFile))
                {
                    if (DeleteSourceFile)
                    {
                        // Move mode removes the source as part of the transfer; copy mode keeps
                        // it, and the false overwrite flag makes File.Copy throw if the target
                        // appeared in the meantime.
                        File.Move(sourceFile, targetFile);
                    }
                    else
                    {
                        File.Copy(sourceFile, targetFile, false);
                    }

                    // The job is scheduled once per file that actually reached the destination,
                    // never for one that was skipped; if scheduling fails the file still counts
                    // as moved or copied.
                    if (ScheduleId.HasValue)
                    {
                        try
                        {
                            ScheduleNow(_client, _commandProcessor, ScheduleId.Value);
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Failed to schedule job " + ScheduleId.Value + " for file " + targetFile, ex);
                        }
                    }
                    return true;
                }
                
                // The same content is already at the destination, so move mode drops the source to
                // keep it from being picked up again.
                if (DeleteSourceFile)
                {
                    File.Delete(sourceFile);
                    Log.Debug("File " + sourceFile + " has already been moved and was deleted.");
                    return true;
                }

                Log.Debug("File " + targetFile + " already exists. Not " + (DeleteSourceFile ? "moved" : "coped") + ".");
                return false;
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to " + (DeleteSourceFile ? "move" : "copy") + " file " + sourceFile + (targetFile != null ? " to " + targetFile : null), ex);
                return false;
            }
        }

        /// <summary>
        /// Rejects a non-positive schedule id, asks the service inside client.Run to schedule the
        /// job for the current session, and hands the resulting command to the command processor.
        /// Throws when the session has no id; ProcessFile catches and logs that.
        /// </summary>
        private static void ScheduleNow([NotNull] ISynchronizedClient client, [NotNull] ICommandProcessor commandProcessor, long scheduleId)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            if (commandProcessor == null) throw new ArgumentNullException(nameof(commandProcessor));
            if (scheduleId <= 0) throw new ArgumentOutOfRangeException(nameof(scheduleId));

            ClientCommand newCommand = null;
            client.Run(c =>
            {
                var sessionId = c.Session?.SessionData?.Id;
                if (!sessionId.HasValue) throw new Exception("Failed to get SessionId");

                newCommand = c.Service.ScheduleNow(sessionId.GetValueOrDefault(), scheduleId);
            });

            commandProcessor.ProcessCommand(newCommand);
        }

        /// <summary>
        /// Called when the grabber raises FileFailed; it only writes a warning naming the file and
        /// the timeout.
        /// </summary>
        public void FileFailed(string fileName)
        {
            Log.Warn("Failed to read file " + fileName + " (timeout after " + Timeout.TotalMinutes + " minutes)");
        }

        public override string ToString()
        {
            return (DeleteSourceFile ? "Move " : "Copy") + " " + FileFilter + " from " + SourceFolder + " to " + DestinationFolder;
        }

    }
}
