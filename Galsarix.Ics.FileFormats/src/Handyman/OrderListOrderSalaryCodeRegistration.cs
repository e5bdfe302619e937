/*
 * XmlSerializer data classes for one time or salary-code registration on an order, with its
 * optional travel log. Element names follow property names except where XmlElement attributes
 * rename them; notably, Quantity is read from Amount. StartTime and EndTime use the XmlSerializer
 * Specified pattern: each has a matching bool property that is set when its element is present and
 * that decides whether the element is written.
 */
namespace Galsarix.Ics.FileFormats.Handyman {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderSalaryCodeRegistration {

        /// <summary>
        /// A decimal read from HSSalaryCodeID, unlike the text IDs in the other order classes.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("HSSalaryCodeID")]
        public decimal HsSalaryCodeId {
            get;
            set;
        }

        public string EmployeeNo {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime Date {
            get;
            set;
        }

        /// <summary>
        /// Bound to the Amount element, not to one called Quantity; changing the attribute changes
        /// which element feeds this value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Amount")]
        public decimal Quantity {
            get;
            set;
        }

        public string SalaryCode {
            get;
            set;
        }

        public string Unit {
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

        public decimal Price {
            get;
            set;
        }

        public string Info {
            get;
            set;
        }

        public string RegistrationEmployeeNo {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a missing element leaves null instead of DateTime.MinValue.
        /// </summary>
        public System.Nullable<System.DateTime> RegistrationDate {
            get;
            set;
        }

        public bool ExternalVoucher {
            get;
            set;
        }

        public string Rate {
            get;
            set;
        }

        public System.Nullable<System.DateTime> StartTime {
            get;
            set;
        }

        /// <summary>
        /// Set to true on reading when StartTime is present; on writing, StartTime is emitted only
        /// while this is true, so set the two together. EndTimeSpecified works the same way for
        /// EndTime.
        /// </summary>
        public bool StartTimeSpecified {
            get;
            set;
        }

        public System.Nullable<System.DateTime> EndTime {
            get;
            set;
        }

        public bool EndTimeSpecified {
            get;
            set;
        }

        /// <summary>
        /// The actual times are text, unlike the nullable StartTime and EndTime.
        /// </summary>
        public string RealStartTime {
            get;
            set;
        }

        public string RealEndTime {
            get;
            set;
        }

        public string StartMileage {
            get;
            set;
        }

        public string EndMileage {
            get;
            set;
        }

        public string HoursType {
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

        public decimal CustomerPrice {
            get;
            set;
        }

        /// <summary>
        /// CustomerPrice, CostPrice and PriceBasis are decimals that stay 0 when their elements are
        /// missing; PriceOrigin and CostOrigin are free text.
        /// </summary>
        public decimal CostPrice {
            get;
            set;
        }

        public string PriceOrigin {
            get;
            set;
        }

        public string CostOrigin {
            get;
            set;
        }

        public decimal PriceBasis {
            get;
            set;
        }

        public bool ExcludeFromInvoice {
            get;
            set;
        }

        /// <summary>
        /// Null when the registration has no TravelLog element.
        /// </summary>
        public OrderListOrderSalaryCodeRegistrationTravelLog TravelLog {
            get;
            set;
        }
    }

    /// <summary>
    /// Travel details for a registration. Every field, including those whose names end in Km, is
    /// text and is not parsed.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderSalaryCodeRegistrationTravelLog {

        public string Purpose {
            get;
            set;
        }

        public string PersonVisited {
            get;
            set;
        }

        public string FromAddress {
            get;
            set;
        }

        public string ToAddress {
            get;
            set;
        }

        public string Passengers {
            get;
            set;
        }

        public string Trailer {
            get;
            set;
        }

        public string BadRoad {
            get;
            set;
        }

        public string ExtraInfo {
            get;
            set;
        }

        public string PassengersNameKm {
            get;
            set;
        }

        public string TrailerKm {
            get;
            set;
        }

        public string TrailerComment {
            get;
            set;
        }

        public string BadRoadKm {
            get;
            set;
        }
    }
}
