/*
 * Watches a folder for created or changed files that match a filter, and reports each file once it
 * can be opened exclusively. Each watcher event is first narrowed to existing files. Its path is
 * then recorded in a shared, locked list of paths in progress, so duplicate events for the same
 * file are ignored. The handler polls the file every 500 ms until it opens or RetryTimeout
 * expires, raises FileReady or FileFailed, and finally removes the path from the list. Events are
 * raised only after IsEnabled is set true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Galsarix.Ics.Client.Files
{
    public class FileReadyEventArgs : EventArgs
    {
        public FileReadyEventArgs(string fileName)
        {
            FileName = fileName;
        }
        public string FileName { get; private set; }
    }

    public class FileFailedEventArgs : EventArgs
    {
        public FileFailedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }


    public class FileGrabber : IDisposable
    {
        readonly FileSystemWatcher _watcher;

        public TimeSpan RetryTimeout { get; set; }

        readonly List<string> _filesBeingHandled = new List<string>();

        bool _isDisposed;

        /// <summary>
        /// Both events start with empty handlers, so raising them never needs a null check, even
        /// when nothing is subscribed.
        /// </summary>
        public event EventHandler<FileReadyEventArgs> FileReady = (a, b) => { };
        public event EventHandler<FileFailedEventArgs> FileFailed = (a, b) => { };

        public FileGrabber(string folder, string fileFilter, TimeSpan retryTimeout)
        {
            _watcher = new FileSystemWatcher(folder, fileFilter);
            _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            _watcher.Created += OnFileCreatedOrChanged;
            _watcher.Changed += OnFileCreatedOrChanged;
            RetryTimeout = retryTimeout;
        }

        public bool IsEnabled
        {
            get { return _watcher.EnableRaisingEvents; }
            set { _watcher.EnableRaisingEvents = value; }
        }

        public bool IncludeSubdirectories
        {
            get { return _watcher.IncludeSubdirectories; }
            set { _watcher.IncludeSubdirectories = value; }
        }

        void OnFileCreatedOrChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            string fullPath = fileSystemEventArgs.FullPath;

            // Don't try to handle directories, only existing files.
            if (!File.Exists(fullPath) || (File.GetAttributes(fullPath) & FileAttributes.Directory) == FileAttributes.Directory)
            {
                return;
            }

            // Lowercasing makes paths that differ only by case share one entry in the in-progress
            // list.
            var caseInsensitiveFullPath = fullPath.ToLower();

            lock (_filesBeingHandled)
            {
                //Each create save will create 2 created events and change events, ensure no duplicate handling occurr
                if (_filesBeingHandled.Contains(caseInsensitiveFullPath))
                {
                    return;
                }

                _filesBeingHandled.Add(caseInsensitiveFullPath);
            }

            try
            {
                // The deadline is fixed when handling starts. With a five-second timeout, the file
                // is tried about ten times before FileFailed is raised.
                var timeOut = DateTime.Now.Add(RetryTimeout);
                while (true)
                {
                    // Dispose sets this flag, so a pending wait ends without raising either event.
                    if (_isDisposed)
                        return;
                    if (DateTime.Now > timeOut)
                    {
                        FileFailed(this, new FileFailedEventArgs(fullPath));
                        return;
                    }
                    if (FileIsAccessible(fullPath))
                        break;
                    Thread.Sleep(500);
                }
                FileReady(this, new FileReadyEventArgs(fullPath));
            }
            finally
            {
                // Removing the path in finally lets a later change to the same file be handled
                // again, even if a subscriber throws.
                lock (_filesBeingHandled)
                    _filesBeingHandled.Remove(caseInsensitiveFullPath);
            }
        }

        static bool FileIsAccessible(string filename)
        {
            // FileShare.None fails while any other handle to the file is open, so success means
            // the writer has finished. Only IOException counts as not ready.
            try
            {
                // Do nothing. Just try to open the file.
                using (File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                    return true;
            }
            catch (IOException)
            {
                //the file is unavailable because it is still being written to
                return false;
            }
        }

        public void Dispose()
        {
            if (_watcher != null)
                _watcher.Dispose();
            _isDisposed = true;
        }
    }
}
