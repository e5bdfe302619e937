/*
 * Returns the bytes unchanged unless they start with a fixed four-byte header; otherwise inflates
 * everything after that header as a raw Deflate stream and returns the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Galsarix.Ics.Client.Sql
{
    public static class Dynamics365BusinessCentralBlobDecompressor
    {
        private static readonly byte[] BlobMagic = new byte[] { 2, 69, 125, 91 };

        public static byte[] Decompress(byte[] inBytes)
        {
            // Null input, or input shorter than the header, comes back as is.
            if (inBytes == null || inBytes.Length < BlobMagic.Length)
                return inBytes;
            if (!BlobMagicOk(inBytes.Take(BlobMagic.Length).ToArray()))
                return inBytes;
            using (Stream input = new MemoryStream(inBytes))
            {
                input.Position = BlobMagic.Length; // Microsoft har hardkodet at det alltid er 4 byte med prefix-data.
                var output = new MemoryStream();
                // Disposing the DeflateStream also closes the input stream; output is copied out
                // before that.
                using (var deflateStream = new DeflateStream(input, CompressionMode.Decompress))
                {
                    deflateStream.CopyTo(output);
                    return output.ToArray();
                }
            }
        }

        private static bool BlobMagicOk(IEnumerable<byte> checkMagic)
        {
            return checkMagic.SequenceEqual(BlobMagic);
        }
    }
}
