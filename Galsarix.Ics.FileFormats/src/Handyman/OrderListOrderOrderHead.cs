/*
 * XmlSerializer data classes for the head of an order in an order-list XML document.
 * OrderListOrderOrderHead holds the order's dates, names, contact data and settings, and nests a
 * category list, an elements block, a location and a department, all defined here. Property names
 * match element names except where an XmlElement or XmlArrayItem attribute says otherwise. Most
 * values are kept as text; only the three dates and InternalOrder are typed, so callers must parse
 * the other fields themselves.
 */
namespace Galsarix.Ics.FileFormats.Handyman {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderOrderHead {

        /// <summary>
        /// A non-nullable DateTime read as xs:dateTime; a missing element leaves DateTime.MinValue,
        /// and the same holds for StartDate and FinishDate.
        /// </summary>
        public System.DateTime OrderDate {
            get;
            set;
        }

        public string OrderType {
            get;
            set;
        }

        public string OrderName {
            get;
            set;
        }

        /// <summary>
        /// The only bool in the head; a missing element leaves false.
        /// </summary>
        public bool InternalOrder {
            get;
            set;
        }

        public string FreeOrder {
            get;
            set;
        }

        public string OrderFinishedRule {
            get;
            set;
        }

        public string OrderDelay {
            get;
            set;
        }

        public string Category {
            get;
            set;
        }

        public string Requsition {
            get;
            set;
        }

        public string MainOrder {
            get;
            set;
        }

        public string CustomerReference {
            get;
            set;
        }

        /// <summary>
        /// Read from a CategoryList wrapper whose children are Category elements. IsNullable lets
        /// an entry marked xsi:nil arrive as a null slot in the array, so code that walks the array
        /// must allow nulls.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Category", IsNullable=true)]
        public OrderListOrderOrderHeadCategory[] CategoryList {
            get;
            set;
        }

        public OrderListOrderOrderHeadElements Elements {
            get;
            set;
        }

        public string Message {
            get;
            set;
        }

        public string Workplace {
            get;
            set;
        }

        public string ContactName {
            get;
            set;
        }

        public string Telephone1 {
            get;
            set;
        }

        public string Telephone2 {
            get;
            set;
        }

        public string ContactEmail {
            get;
            set;
        }

        public string Quote {
            get;
            set;
        }

        public string FixedPrice {
            get;
            set;
        }

        /// <summary>
        /// Held as text here, whereas material entries hold VATRate as a decimal.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("VATRate")]
        public string VatRate {
            get;
            set;
        }

        public string Completed {
            get;
            set;
        }

        public System.DateTime StartDate {
            get;
            set;
        }

        public System.DateTime FinishDate {
            get;
            set;
        }

        public string EstimatedHours {
            get;
            set;
        }

        public string Priority {
            get;
            set;
        }

        public string Manager {
            get;
            set;
        }

        public string RouteSequence {
            get;
            set;
        }

        public string ParticipantFinderStatus {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("UseKB1")]
        public string UseKb1 {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("UseKB2")]
        public string UseKb2 {
            get;
            set;
        }

        public string UsePhase {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("KBInputRequired")]
        public string KbInputRequired {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Def_KB1")]
        public string DefKb1 {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Def_KB2")]
        public string DefKb2 {
            get;
            set;
        }

        /// <summary>
        /// Bound to the element Def_Phrase; because the property name differs, the XML name must
        /// stay as written in the attribute.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Def_Phrase")]
        public string DefPhase {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("KB_ValueList")]
        public string KbValueList {
            get;
            set;
        }

        public string Controlled {
            get;
            set;
        }

        public OrderListOrderOrderHeadLocation Location {
            get;
            set;
        }

        public OrderListOrderOrderHeadDepartment Department {
            get;
            set;
        }
    }

    /// <summary>
    /// One entry of CategoryList: a type and an ID read from CategoryID, both held as text.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderOrderHeadCategory {

        public string CategoryType {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("CategoryID")]
        public string CategoryId {
            get;
            set;
        }
    }

    /// <summary>
    /// Department of the order, with two IDs read from HSDepartmentID and DepartmentID, plus a
    /// name.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderOrderHeadDepartment {

        [System.Xml.Serialization.XmlElementAttribute("HSDepartmentID")]
        public string HsDepartmentId {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("DepartmentID")]
        public string DepartmentId {
            get;
            set;
        }

        public string DepartmentName {
            get;
            set;
        }
    }

    /// <summary>
    /// Each child element is read as plain text; none is parsed into a flag or a number.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderOrderHeadElements {

        public string General {
            get;
            set;
        }

        public string CustomerAddress {
            get;
            set;
        }

        public string Descriptions {
            get;
            set;
        }

        public string Material {
            get;
            set;
        }

        public string Hours {
            get;
            set;
        }

        public string Checklists {
            get;
            set;
        }

        public string Documents {
            get;
            set;
        }

        public string Message {
            get;
            set;
        }
    }

    /// <summary>
    /// Address of the order's location; Longitude and Latitude are text, so no numeric check is
    /// applied to them.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class OrderListOrderOrderHeadLocation {

        public string Address1 {
            get;
            set;
        }

        public string StreetNo {
            get;
            set;
        }

        public string Address2 {
            get;
            set;
        }

        public string PostalCode {
            get;
            set;
        }

        public string PostalArea {
            get;
            set;
        }

        public string AddressName {
            get;
            set;
        }

        public string Longitude {
            get;
            set;
        }

        public string Latitude {
            get;
            set;
        }

        public string Country {
            get;
            set;
        }
    }
}
