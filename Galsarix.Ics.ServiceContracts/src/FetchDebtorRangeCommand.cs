/*
 * Adds an optional modified-since cutoff to the shared fetch fields, which the constructor hands
 * on to the base constructor unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class FetchDebtorRangeCommand : FetchCommand
    {
        public FetchDebtorRangeCommand() { }
        public FetchDebtorRangeCommand(long selectionId, long? scheduleId, SystemSettings settings, string batchName, IEnumerable<Range> ranges, DateTime? modifiedSince) : base(selectionId, scheduleId, settings, batchName, ranges)
        {
            ModifiedSince = modifiedSince;
        }

        /// <summary>
        /// Null leaves the cutoff unset.
        /// </summary>
        [DataMember]
        public DateTime? ModifiedSince { get; set; }
    }
}
