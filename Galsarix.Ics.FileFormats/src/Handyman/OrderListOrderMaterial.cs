/*
 * XmlSerializer data class for one material entry of an order in an order-list XML document. Each
 * property reads the child element of the same name unless an XmlElement attribute names a
 * different one, so renaming a property changes which element is read.
 */
namespace Galsarix.Ics.FileFormats.Handyman {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderMaterial {

        /// <summary>
        /// Read from the HSMaterialID element rather than from one named after the property.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("HSMaterialID")]
        public string HsMaterialId {
            get;
            set;
        }

        public string EmployeeNo {
            get;
            set;
        }

        public string StoreNo {
            get;
            set;
        }

        public string WholesalerNo {
            get;
            set;
        }

        public string ItemNo {
            get;
            set;
        }

        /// <summary>
        /// DataType date maps to xs:date, so only the day is read and written, with no time of day.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime Date {
            get;
            set;
        }

        public string Description {
            get;
            set;
        }

        public string Unit {
            get;
            set;
        }

        /// <summary>
        /// Price and CustomerPrice are non-nullable decimals, so a missing element leaves 0 rather
        /// than null.
        /// </summary>
        public decimal Price {
            get;
            set;
        }

        public decimal CustomerPrice {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("VATRate")]
        public decimal VatRate {
            get;
            set;
        }

        /// <summary>
        /// Unlike the decimal prices, AgreedPrice is kept as raw text and is not parsed, and so is
        /// PlannedQuantity, unlike Quantity.
        /// </summary>
        public string AgreedPrice {
            get;
            set;
        }

        public decimal Quantity {
            get;
            set;
        }

        public string PlannedQuantity {
            get;
            set;
        }

        public string Reference {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("KB1")]
        public string Kb1 {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("KB2")]
        public string Kb2 {
            get;
            set;
        }

        public string Phase {
            get;
            set;
        }

        public string Package {
            get;
            set;
        }

        public string SerialNo {
            get;
            set;
        }

        public string ItemNo2 {
            get;
            set;
        }

        public string ItemGroup {
            get;
            set;
        }

        public string Controlled {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("InstallationID")]
        public string InstallationId {
            get;
            set;
        }

        /// <summary>
        /// A bool element: xs:boolean accepts true, false, 1 or 0, and a missing element leaves
        /// false.
        /// </summary>
        public bool ExcludeFromInvoice {
            get;
            set;
        }
    }
}
