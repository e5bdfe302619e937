/*
 * Describes a run of vouchers of one type by size, first and last formatted number, and first and
 * last date, exposed through INumberFormattedRange.
 */
using System;
using Galsarix.Ics.Contracts;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Library;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class VoucherRange : INumberFormattedRange
    {
        [DataMember]
        public long Size { get; set; }

        /// <summary>
        /// Numbers are strings, so a range keeps formatting such as leading zeros.
        /// </summary>
        [DataMember]
        public string FromNumber { get; set; }

        [DataMember]
        public string ToNumber { get; set; }

        [DataMember]
        public DateTime FirstDate { get; set; }

        [DataMember]
        public DateTime LastDate { get; set; }

        [DataMember]
        public VoucherType VoucherType { get; set; }
    }
}
