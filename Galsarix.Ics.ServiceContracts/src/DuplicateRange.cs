/*
 * Implements INumberFormattedRange with a size and string from and to numbers. None of these carry
 * DataMember, so DataContract serialization sends none of them.
 */
using Galsarix.Ics.Contracts;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class DuplicateRange : INumberFormattedRange
    {
        public long Size { get; set; }

        public string FromNumber { get; set; } = null!;

        public string ToNumber { get; set; } = null!;
    }
}
