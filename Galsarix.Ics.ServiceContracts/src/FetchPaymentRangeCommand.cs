/*
 * Adds no fields of its own; it gives the shared fetch fields a payment-specific command type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class FetchPaymentRangeCommand : FetchCommand
    {
        public FetchPaymentRangeCommand() { }
        /// <summary>
        /// Takes ranges before batchName, as the invoice command does, and passes them to the base
        /// constructor in the base's own order.
        /// </summary>
        public FetchPaymentRangeCommand(long selectionId, long? scheduleId, SystemSettings systemSettings, IEnumerable<Range> ranges, string batchName)
            : base(selectionId, scheduleId, systemSettings, batchName, ranges)
        {
            SelectionId = selectionId;
            ScheduleId = scheduleId;
            SystemSettings = systemSettings;
            BatchName = batchName;
            Ranges = new List<Range>(ranges);
        }
    }
}
