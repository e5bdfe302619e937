/*
 * Extends the batch with a batch file id, a batch type and outbox vouchers; the JSON batch reader
 * deserializes this type and yields those vouchers after the invoices.
 */
using Galsarix.Ics.Library;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class InternalIcsBatch : IcsBatch
    {
        [DataMember]
        public long? BatchFileId { get; set; }

        [DataMember]
        public BatchType? BatchType { get; set; }


        [DataMember]
        public OutboxVoucher[]? OutboxVouchers { get; set; }
    }
}
