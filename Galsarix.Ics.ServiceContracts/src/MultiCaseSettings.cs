/*
 * Extends SqlSettings with the options for one integration. These are a creditor number, the view
 * to read from, account numbers for freight and invoice fees, a path format for printed documents
 * and an extra SQL filter for lines. It also holds switches for cash settlements, bundle lines,
 * currency handling, shipments and marking bundles as exported, along with shipment line
 * attributes and an optional import service id.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class MultiCaseSettings : SqlSettings
    {
        [DataMember]
        public string CreditorNumber { get; set; }

        [DataMember]
        public string ViewName { get; set; }
        [DataMember]
        public string FreightAccountNumber { get; set; }
        [DataMember]
        public string InvoiceFeeAccountNumber { get; set; }
        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }
        [DataMember]
        public string LineSqlFilter { get; set; }
        [DataMember]
        public bool GetCashSettlements { get; set; }
        [DataMember]
        public bool GetBundleLines { get; set; }
        [DataMember]
        [Description("Use posting date instead of invoice date when getting bundle lines")]
        public bool UsePostingDate { get; set; }
        [DataMember]
        public bool DisableCurrencyHandling { get; set; }
        [DataMember]
        public bool GetShipments { get; set; }
        [DataMember]
        public string ShipmentLineAttributes { get; set; }
        [DataMember]
        public int? ImportServiceId { get; set; }
        [DataMember]
        public bool MarkBundlesAsExported { get; set; }
    }
}
