/*
 * Reads and writes voucher batches as XML through IcsBatch. The reader deserializes the whole
 * stream into an IcsBatch and hands back its Invoices. The writer converts vouchers to their WCF
 * form, wraps them in a new IcsBatch and serializes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.ServiceContracts.Serialization;

namespace Galsarix.Ics.ServiceContracts.Serialization
{
    [DisplayName("iizy XML Batch")]
    [FileFormatType(FileFormatType.Xml)]
    public class iizyXmlBatchFileReader : IInvoiceFileReader
    {
        public System.Collections.Generic.IEnumerable<IVoucher> Read(Stream stream)
        {
            // Only the Invoices of the batch are returned; no other batch data reaches the caller.
            var batch = stream.DeserializeXml<IcsBatch>();
            return batch.Invoices;
        }              
    }


    [DisplayName("iizy XML Batch")]
    [FileFormatType(FileFormatType.Xml)]
    public class iizyXmlBatchFileWriter : IVoucherFileWriter
    {
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // A null sequence throws before anything is written to the stream.
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // ToArray runs the conversion once, so the batch holds a fixed array rather than a
            // lazy sequence.
            var invoices = vouchers.AsWcfVouchers(true, true).ToArray();
            var batch = new IcsBatch { Invoices = invoices };
            stream.SerializeXml(batch, false);
        }
    }
}
