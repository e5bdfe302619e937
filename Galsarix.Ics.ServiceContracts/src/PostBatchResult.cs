/*
 * Command result for posting a batch. It reports the batch name, the selection id, an optional
 * schedule id and the invoices involved.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class PostBatchResult : CommandResult
    {
        [DataMember]
        public string BatchName { get; set; }

        [DataMember]
        public long SelectionId { get; set; }

        [DataMember]
        public long? ScheduleId { get; set; }

        [DataMember]
        public Invoice[] Invoices { get; set; }
    }
}
