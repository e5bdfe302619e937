/*
 * Reads a JSON batch from a stream and yields its vouchers: each invoice first, then the voucher
 * held by each outbox entry.
 */
using Galsarix.Ics.FileFormats;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Resources;
using System.Text;

namespace Galsarix.Ics.ServiceContracts
{
    [FileFormatType(FileFormatType.IcsInvoiceBatch_JSON)]
    [DisplayName("iizy JSON Batch")]
    public class GalsarixIcsInvoiceBatchJsonFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// An iterator: nothing is read until enumeration starts, so the stream must stay open and
        /// positioned until then; a batch with neither collection yields nothing.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            string result = reader.ReadToEnd();
            // Json.NET honours the DataContract attributes, so only DataMember properties are
            // filled; a JSON null deserializes to null and is turned into an exception here.
            InternalIcsBatch batch = JsonConvert.DeserializeObject<InternalIcsBatch>(result) ?? throw new Exception("The JSON object was null");

            if (batch.Invoices is not null)
            {
                foreach (Invoice i in batch.Invoices)
                {
                    yield return i;
                }
            }
            if (batch.OutboxVouchers is not null)
            {
                foreach (OutboxVoucher p in batch.OutboxVouchers)
                {
                    yield return p.Voucher;
                }
            }
        }
    }
}
