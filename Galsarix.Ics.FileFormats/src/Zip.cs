using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;
using ICSharpCode.SharpZipLib.Zip;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Zips and unzips attachments held in memory or on disk.
    /// </summary>
    public static class Zip
    {
        /// <summary>
        /// Zips the files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="zipFileName">Name of the zip file.</param>
        /// <returns></returns>
        public static IAttachment ZipFiles(IEnumerable<IAttachment> files, string zipFileName)
        {
            return new Attachment
            {
                Name = zipFileName,
                File = ZipFiles(files),
                ContentType = "application/zip"
            };
        }

        /// <summary>
        /// Unzips the memory.
        /// </summary>
        /// <param name="zipFilePath">The zip file path.</param>
        /// <param name="password">The password.</param>
        /// <param name="fileFilter">The expected file extensions (including leading dot).</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">zipFilePath</exception>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        public static IEnumerable<IAttachment> UnzipInMemory(
            [NotNull] string zipFilePath,
            string password,
            Regex fileFilter)
        {
            if (zipFilePath == null) throw new ArgumentNullException(nameof(zipFilePath));
            // Fails before any reading so a missing path gives a file-not-found error.
            if (!File.Exists(zipFilePath)) throw new FileNotFoundException(zipFilePath);
            // The archive file name is kept so unzipped attachments can record where they came
            // from.
            return UnzipInMemory(File.ReadAllBytes(zipFilePath), password, fileFilter, Path.GetFileName(zipFilePath));
        }

        /// <summary>
        /// Unzips the memory.
        /// </summary>
        /// <param name="zipFile">The zip file.</param>
        /// <param name="password">The password.</param>
        /// <param name="fileFilter">The file filter.</param>
        /// <param name="sourceFileName">Name of the source file.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">zipFile</exception>
        public static IEnumerable<IAttachment> UnzipInMemory(
            [NotNull] byte[] zipFile, 
            [MaybeNull] string password,
            [MaybeNull] Regex fileFilter,
            [MaybeNull] string sourceFileName)
        {
            if (zipFile == null) throw new ArgumentNullException(nameof(zipFile));
            // An empty byte array yields no attachments instead of failing as an invalid archive.
            if (zipFile.Length == 0) yield break;


            // Declared outside the try so the finally block can close it even when opening the
            // archive throws.
            ZipFile zf = null;
            try
            {
                using (var ms = new MemoryStream(zipFile))
                {
                    zf = new ZipFile(ms);
                    if (!string.IsNullOrEmpty(password))
                        zf.Password = password;

                    foreach (ZipEntry zipEntry in zf)
                    {
                        if (zipEntry.IsFile)
                        {
                            // A null filter takes every file entry; directory entries are always
                            // skipped.
                            if (fileFilter == null || fileFilter.IsMatch(zipEntry.Name))
                            {
                                using (var zipEntryStream = zf.GetInputStream(zipEntry))
                                {
                                    var data = zipEntryStream.ToArray();
                                    
                                    var attachment = new Attachment
                                    {
                                        Name = zipEntry.Name,
                                        File = data,
                                        ContentType = data.TryGetMimeType()
                                    };
                                    // The source id combines the given file name, or "archive.zip"
                                    // when none is given, with the entry name; the timestamp
                                    // uses the sortable "s" format.
                                    attachment.Properties = attachment.Properties
                                        .AddOrCreate("Attachment.SourceEntryId", sourceFileName.GetValueOrDefault("archive.zip") + "/" + zipEntry.Name)
                                        .AddOrCreate("Attachment.ModifiedTimestamp", zipEntry.DateTime.ToInvariantCultureString("s"));
                                    // Items are produced lazily, so the archive stays open until
                                    // enumeration ends or is abandoned.
                                    yield return attachment;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    // Marks the archive as owning the memory stream so closing it also releases
                    // the stream.
                    zf.IsStreamOwner = true;
                    zf.Close();
                }
                GC.Collect();
            }
        }

        /// <summary>
        /// Zip multiple files into one zip file
        /// </summary>
        /// <param name="files">The files to put in the zip</param>
        public static byte[] ZipFiles([NotNull] IEnumerable<IAttachment> files)
        {
            if (files == null) throw new ArgumentNullException(nameof(files));

            using (var memoryStream = new MemoryStream())
            {

                // Entries are added in input order; duplicate names are not checked here.
                var zos = new ZipOutputStream(memoryStream);

                // default compression level - set specific if needed
                zos.SetLevel(5);
                
                foreach (var file in files)
                {
                    var zippedFile = new ZipEntry(file.Name);
                    
                    zos.PutNextEntry(zippedFile);

                    using (var xmlStream = new MemoryStream(file.File))
                    {
                        xmlStream.CopyTo(zos);
                    }

                    zos.CloseEntry();
                }

                // Keeps the memory stream open after closing the zip stream, so its bytes can
                // still be read below.
                zos.IsStreamOwner = false;
                // Closing writes the central directory; reading the bytes before this would return
                // an incomplete archive.
                zos.Close();

                return memoryStream.ToArray();
            }
        }

        /// <summary>Basic method for extracting zip files with the option of a password protected zip</summary>
        /// <param name="zipFilePath">The zip file to be read from</param>
        /// <param name="password">Set to null to not use a password</param>
        /// <param name="outFolder">The folder to place the extracted zip stream</param>
        public static void Extract( string zipFilePath, string password, string outFolder )
        {
            Extract( File.ReadAllBytes( zipFilePath ), password, outFolder );
        }

        /// <summary>Extracts an array of bytes of a zipped file and writes it the given folder.</summary>
        /// <param name="zipFile">The zipped stream to be read from</param>
        /// <param name="password">Set to null to not use a password</param>
        /// <param name="outFolder">The folder to place the extracted zip stream</param>
        /// <example>Extracting zipped log files if needed; Also useful for creating backups where older backups aren't of much use</example>
        public static void Extract( byte[] zipFile, string password, string outFolder )
        {
            ZipFile zf = null;
            try
            {
                zf = new ZipFile(new MemoryStream(zipFile));
                if (!string.IsNullOrEmpty(password))
                    zf.Password = password;

                foreach (ZipEntry zipEntry in zf)
                {
                    if (zipEntry.IsFile)
                    {
                        var buffer = new byte[4096]; // 4K is optimum
                        
                        var entryFileName = zipEntry.Name;
                        var fullZipToPath = Path.Combine(outFolder, entryFileName);
                        // Entry names with ".." or rooted paths are rejected before anything is
                        // written, so extraction stays inside the output folder.
                        if (!IsInsideFolder(outFolder, fullZipToPath))
                            throw new Exception($"Zip entry {entryFileName} resolves to a path outside the folder {outFolder}");
                        var directoryName = Path.GetDirectoryName(fullZipToPath);
                        if (directoryName == null)
                            throw new Exception($"Failed to get directory path for file {fullZipToPath}");
                        // Creates every missing parent folder for nested entry paths.
                        Directory.CreateDirectory(directoryName); // Will create all directories
                        
                        var zipStream = zf.GetInputStream(zipEntry);

                        // Unzip file in buffered chunks
                        using (var unzippedStreamWriter = File.Create(fullZipToPath))
                        {
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy( zipStream, unzippedStreamWriter, buffer );
                        }
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true;
                    zf.Close();
                }
            }
        }

        /// <summary>
        /// Compares full paths; the separator is appended so "out" does not also accept
        /// "output/...".
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            // An empty or null folder means the current directory.
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            // Ordinal comparison is case-sensitive, so on a case-insensitive file system a path
            // that differs only in case is treated as outside.
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }
    }
}
