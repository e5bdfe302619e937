/*
 * Command asking for invoice range information from a source system, with its settings, optional
 * source and number series set ids, the ranges and a compact flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class GetInvoiceRangeInformationCommand : ClientCommand
    {
        [DataMember]
        public SystemSettings SystemSettings { get; set; }


        [DataMember]
        public long? SourceId { get; set; }


        [DataMember]
        public long? NumberSeriesInformationSetId { get; set; }

        [DataMember]
        public List<Range> Ranges { get; set; }


        [DataMember]
        public bool Compact { get; set; }
    }
}
