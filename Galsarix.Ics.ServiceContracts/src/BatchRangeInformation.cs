/*
 * Serializable container holding an array of voucher ranges and an array of duplicate ranges.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class BatchRangeInformation
    {
        [DataMember]
        public VoucherRange[] Ranges { get; set; }

        [DataMember]
        public DuplicateRange[] Duplicates { get; set; }
    }
}
