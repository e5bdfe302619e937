/*
 * Data contract for one total line, implementing ITotalLine. It carries amounts, a ledger account
 * with its name, project and department codes, an optional date span, and a VAT class and tax
 * code.
 */
using System;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class TotalLine : ITotalLine
    {
        /// <summary>
        /// Amounts are nullable, so a missing value stays distinct from zero.
        /// </summary>
        [DataMember]
        public decimal? VatAmount { get; set; }

        [DataMember]
        public decimal? NetAmount { get; set; }

        [DataMember]
        public decimal? Rounding { get; set; }

        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames",
            Justification = "Decided to use identifier")]
        public string GeneralLedgerAccount { get; set; }

        [DataMember]
        public string GeneralLedgerAccountName { get; set; }

        [DataMember]
        public string ProjectCode { get; set; }

        [DataMember]
        public string DepartmentCode { get; set; }

        /// <summary>
        /// FromDate and ToDate are independent and optional; either may be set without the other.
        /// </summary>
        [DataMember]
        public DateTime? FromDate { get; set; }

        [DataMember]
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Nullable, so a line may carry no VAT class.
        /// </summary>
        [DataMember]
        public VatClass? VatClass { get; set; }

        [DataMember]
        public string TaxCode { get; set; }
    }
}
