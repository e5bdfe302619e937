/*
 * Holds the fields shared by the range fetch commands: a selection id, an optional schedule id,
 * the source system's settings, a batch name and the ranges to fetch, all serialized as data
 * members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public abstract class FetchCommand : ClientCommand
    {
        protected FetchCommand() { }

        protected FetchCommand(long selectionId, long? scheduleId, SystemSettings systemSettings, string batchName, IEnumerable<Range> ranges)
        {
            SelectionId = selectionId;
            ScheduleId = scheduleId;
            SystemSettings = systemSettings;
            BatchName = batchName;
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not reach the command; a null ranges argument throws here.
            Ranges = new List<Range>(ranges);
        }

        [DataMember]
        public long SelectionId { get; set; }

        [DataMember]
        public long? ScheduleId { get; set; }

        [DataMember]
        public SystemSettings? SystemSettings { get; set; }

        [DataMember]
        public string? BatchName { get; set; }

        [DataMember]
        public List<Range>? Ranges { get; set; }
    }
}
