/*
 * Adds an unpaid-only flag to the shared fetch fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class FetchInvoiceRangeCommand : FetchCommand
    {
        public FetchInvoiceRangeCommand() { }
        /// <summary>
        /// Takes ranges before batchName, and assigns the base fields itself after the
        /// parameterless base constructor runs; ranges is copied into a new list and must not be
        /// null.
        /// </summary>
        public FetchInvoiceRangeCommand(long selectionId, long? scheduleId, SystemSettings systemSettings, IEnumerable<Range> ranges, string batchName, bool unpaidOnly)
        {
            SelectionId = selectionId;
            ScheduleId = scheduleId;
            SystemSettings = systemSettings;
            BatchName = batchName;
            UnpaidOnly = unpaidOnly;
            Ranges = new List<Range>(ranges);
        }

        [DataMember]
        public bool UnpaidOnly { get; set; }
    }
}
