/*
 * Event data naming the full path of a file ready to open exclusively.
 */
using System;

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
}
