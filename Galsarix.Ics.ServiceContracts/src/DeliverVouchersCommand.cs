/*
 * Command telling the client to deliver vouchers for one batch. It carries the batch and source
 * ids, an optional schedule id and the system settings to use. The parameterless constructor
 * leaves every member at its default, while the other constructor fills all four.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DeliverVouchersCommand : ClientCommand
    {
        public DeliverVouchersCommand()
        {

        }

        public DeliverVouchersCommand(SystemSettings systemSettings, long batchId, long? scheduleId, long sourceId)
        {
            this.SystemSettings = systemSettings;
            BatchId = batchId;
            ScheduleId = scheduleId;
            SourceId = sourceId;
        }

        [DataMember]
        public long BatchId { get; set; }

        [DataMember]
        public long? ScheduleId { get; set; }

        [DataMember]
        public long SourceId { get; set; }

        [DataMember]
        public SystemSettings? SystemSettings { get; set; }
    }
}
