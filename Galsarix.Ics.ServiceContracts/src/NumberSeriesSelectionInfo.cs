/*
 * Describes a selection made of one or more number ranges, with a flag that limits it to unpaid
 * items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class NumberSeriesSelectionInfo
    {
        [DataMember]
        public bool UnpaidOnly { get; set; }

        [DataMember]
        public List<Range> Ranges { get; set; }
    }
}
