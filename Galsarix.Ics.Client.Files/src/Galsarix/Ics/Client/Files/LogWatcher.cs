/*
 * Returns only the log lines written after the watcher was created. The constructor counts the
 * lines already in the file, and GetLog skips that many and returns the last 30 non-empty new
 * lines, joined by newlines. GetLog returns null when the path is empty, the file is missing or
 * reading fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;
using log4net;

namespace Galsarix.Ics.Client.Files
{
    public class LogWatcher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (LogWatcher));
        private readonly string _logFilePath;
        private readonly Encoding _encoding;
        /// <summary>
        /// Stays 0 when the file did not exist or could not be read at construction, so GetLog then
        /// reports from the start of the file.
        /// </summary>
        private readonly int _previousLines;

        /// <summary>
        /// Defaults to code page 1252 when no encoding is given.
        /// </summary>
        public LogWatcher(string logFilePath) : this(logFilePath, Encoding.GetEncoding(1252))
        {
        }

        public LogWatcher(string logFilePath, Encoding encoding)
        {
            _logFilePath = logFilePath;
            _encoding = encoding;

            // read all lines before any is added
            if (!string.IsNullOrEmpty(_logFilePath) && File.Exists(_logFilePath))
            {
                try
                {
                    var lines = File.ReadAllLines(_logFilePath, _encoding);
                    // Counts the lines before the trailing empty ones. For example, 10 lines whose
                    // last 2 are empty give 8, so text written into those blank positions is still
                    // reported later.
                    _previousLines = lines.Take(lines.Length - lines.GetTrailingEmptyLines()).Count();

                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Watching log file " + _logFilePath);
                    }
                }
                catch (IOException e)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Could not determine existing part of log file ", e);
                    }
                }
            }
        }

        public string GetLog()
        {
            if (!string.IsNullOrEmpty(_logFilePath) && File.Exists(_logFilePath))
            {
                try
                {
                    // If the file is now shorter than the recorded count, for example after it was
                    // replaced, Skip leaves nothing and the result is an empty string.
                    var additionalLines = File.ReadAllLines(_logFilePath, _encoding).Skip(_previousLines).Where(l => !string.IsNullOrEmpty(l)).TakeLast(30);
                    return string.Join(Environment.NewLine, additionalLines);
                }
                catch (IOException e)
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Failed to read log file", e);
                    }
                }
            }

            return null;
        }
    }
}
