/*
 * Extends SqlSettings with an optional invoice number length and account client id, where null
 * means unset. It also adds switches for fetching person numbers, cash sales, cash payments and
 * invoice lines.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ProfvetSettings : SqlSettings
    {
        [DataMember]
        public int? InvoiceNumberLength { get; set; }

        [DataMember]
        public int? AccountClientId { get; set; }

        [DataMember]
        public bool GetPersonNumber { get; set; }

        [DataMember]
        public bool GetCashSales { get; set; }

        [DataMember]
        public bool GetCashPayments { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }
    }
}
