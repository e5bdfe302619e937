/*
 * Decompresses GZip bytes fully into a new in-memory stream, which the caller then owns and must
 * dispose.
 */
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    public static class GZip
    {
        /// <summary>
        /// Decompresses a GZip formatted file
        /// </summary>
        public static Stream Decompress(byte[] file)
        {
            using (var originalFileStream = new MemoryStream(file))
            {
                var uncompressedStream = new MemoryStream();

                ICSharpCode.SharpZipLib.GZip.GZip.Decompress(originalFileStream, uncompressedStream, false);
                // The output is rewound so the caller reads from its start.
                uncompressedStream.Position = 0;

                return uncompressedStream;
            }
        }
    }
}
