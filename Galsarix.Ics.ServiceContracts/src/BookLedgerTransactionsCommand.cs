/*
 * ClientCommand carrying a batch id, an optional schedule id and system settings, all serialized
 * as data members.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class BookLedgerTransactionsCommand : ClientCommand
    {
        /// <summary>
        /// This constructor leaves BatchId at 0 and ScheduleId and SystemSettings null.
        /// </summary>
        public BookLedgerTransactionsCommand()
        {
        }

        public BookLedgerTransactionsCommand(SystemSettings systemSettings, long batchId, long? scheduleId)
        {
            this.SystemSettings = systemSettings;
            this.BatchId = batchId;
            this.ScheduleId = scheduleId;
        }

        [DataMember]
        public long BatchId { get; set; }

        [DataMember]
        public long? ScheduleId { get; set; }

        [DataMember]
        public SystemSettings SystemSettings { get; set; }
    }
}
