using System.IO;

namespace Galsarix.Ics.Library.Utilities.IO
{
    public static class StreamHelper
    {
        /// <summary>
        /// Reads the stream to its end into an array. The stream is left open.
        /// </summary>
        public static byte[] ToArray(Stream stream)
        {
            if (stream is MemoryStream memoryStream)
                return memoryStream.ToArray();

            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
