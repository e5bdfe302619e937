/*
 * Event data naming the full path of a file that FileGrabber stopped waiting on.
 */
using System;

namespace Galsarix.Ics.Client.Files
{
    public class FileFailedEventArgs : EventArgs
    {
        public FileFailedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
