/*
 * Writes the #PROGRAM line with the program name and its version as two space-separated values.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Describes the name of the program that stores the file, and the program's version number.
    /// </summary>
    public class SieProgramItem : SieValuesItem
    {
        public SieProgramItem(string programName, string version)
        {
            // The name must be non-empty, but a null or empty Version is still emitted, as the
            // empty quoted field "".
            if (string.IsNullOrEmpty(programName))
            {
                throw new ArgumentNullException(nameof(programName));
            }

            ProgramName = programName;
            Version = version;
        }

        public string ProgramName { get; set; }
        public string Version { get; set; }

        public override string Label
        {
            get
            {
                return "PROGRAM";
            }
        }

        protected override IEnumerable<object> Values
        {
            get
            {
                // Names with spaces are quoted by WriteValues, so My App and 1.0 give #PROGRAM "My
                // App" 1.0.
                yield return ProgramName;
                yield return Version;
            }
        }
    }
}
