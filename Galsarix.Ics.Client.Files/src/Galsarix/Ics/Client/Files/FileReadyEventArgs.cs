/*
 * Event data that carries the name of a file.
 */
using System;

namespace Galsarix.Ics.Client.Files
{
    public class FileReadyEventArgs : EventArgs
    {
        public FileReadyEventArgs(string fileName)
        {
            this.FileName = fileName;
        }
        public string FileName { get; private set; }
    }
}
