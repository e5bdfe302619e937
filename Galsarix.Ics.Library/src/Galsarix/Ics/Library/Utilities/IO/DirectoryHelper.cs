using System.IO;

namespace Galsarix.Ics.Library.Utilities.IO
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Creates the directory that a path names, or for the path of a file (a name with an
        /// extension) the directory it lies in. A path ending in a separator, or any path when
        /// isDirectory is set, is taken as a directory.
        /// </summary>
        public static void EnsureDirectory(string path, bool isDirectory = false)
        {
            if (string.IsNullOrEmpty(path))
                return;

            var endsWithSeparator = path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString());
            var directory = isDirectory || endsWithSeparator || !Path.HasExtension(path) ? path : Path.GetDirectoryName(path);

            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }
    }
}
