/*
 * Unwraps an XML envelope and passes its payload to an inner reader that handles both invoices and
 * creditor payments. The base64 Content element is decoded and, if Compressed is true,
 * GZIP-decompressed. The resulting stream goes to the inner reader's creditor-payment Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public abstract class SecureEnvelopeFileReader<T> : IInvoiceFileReader, ICreditorPaymentFileReader
        where T : IInvoiceFileReader, ICreditorPaymentFileReader
    {
        private readonly T _inner;
        /// <summary>
        /// Namespace of the Content, Compressed and CompressionMethod elements.
        /// </summary>
        private readonly System.Xml.Linq.XNamespace _ns = "http://bxd.fi/xmldata/";

        protected SecureEnvelopeFileReader(
            [System.Diagnostics.CodeAnalysis.NotNull] T inner)
        {
            if (inner == null) throw new ArgumentNullException(nameof(inner));
            _inner = inner;
        }

        public IEnumerable<ICreditorPayment> Read(Stream stream)
        {
            using (var xmlReader = System.Xml.XmlReader.Create(stream))
            {
                var xml = System.Xml.Linq.XElement.Load(xmlReader);

                // A missing Content element stops parsing with an exception.
                var content = xml.GetElementValue("Content", _ns) ?? throw new Exception("Found no Content element");
                var data = Convert.FromBase64String(content);
                Stream contentStream;
                if (xml.GetElementValue("Compressed", _ns).ToBoolean())
                {
                    var compressionMethod = xml.GetElementValue("CompressionMethod", _ns);
                    // Only GZIP is accepted; any other method throws NotSupportedException.
                    if (!compressionMethod.EqualText("GZIP")) throw new NotSupportedException("Unsupported compression method: " + compressionMethod);
                    contentStream = GZip.Decompress(data);
                    // Rewinds the stream so the inner reader starts at the first decompressed
                    // byte.
                    contentStream.Position = 0;
                }
                else
                {
                    contentStream = new MemoryStream(data);
                }

                return ((ICreditorPaymentFileReader)_inner).Read(contentStream);
            }
        }

        /// <summary>
        /// Invoice reads go through the same envelope unwrapping.
        /// </summary>
        System.Collections.Generic.IEnumerable<IVoucher> IInvoiceFileReader.Read(Stream stream)
        {
            return Read(stream);
        }
    }
}
