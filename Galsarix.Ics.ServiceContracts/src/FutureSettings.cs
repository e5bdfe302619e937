/*
 * SQL connection settings extended with options for reading from the Future system: which invoice
 * data to fetch, a cutoff for open entries, an invoice path, the system currency and the cash
 * payment method ids.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class FutureSettings : SqlSettings
    {
        /// <summary>
        /// DisplayName and Description are System.ComponentModel metadata for tools that display
        /// these properties; the data contract serializer ignores them.
        /// </summary>
        [DataMember]
        [DisplayName("Produktnummer for arbeidsmateriell")]
        public string WorkshopEquipmentProductNumber { get; set; }

        [DataMember]
        public DateTime? OpenEntriesToDate { get; set; }

        [DataMember]
        public string InvoicePath { get; set; }

        [DataMember]
        public bool GetInternalInvoices { get; set; }

        [DataMember]
        public bool GetInvoiceLines { get; set; }

        [DataMember]
        public bool GetCashAccountNumberForInvoices { get; set; }

        [DataMember]
        public string SystemCurrency { get; set; }

        [DataMember]
        [Description("Requires access to the MotorvognDB database in addition to the Future database. The information that is currently fetched is chassis number.")]
        public bool GetVehicleInformation { get; set; }

        [DataMember]
        public string CashPaymentMethodIds { get; set; }
    }
}
