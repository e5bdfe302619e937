namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ccQuantity", Namespace="http://www.e2b.no/XMLSchema")]
    public class CcQuantity {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("unitCode")]
        public string UnitCode {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("ChargeItemsType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.Xml.Serialization.XmlTypeAttribute("ChargeItemsType", Namespace="http://www.e2b.no/XMLSchema")]
    public class ChargeItemsType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<DetailsType> _details;
        
        [System.Xml.Serialization.XmlElementAttribute("Details")]
        [System.ComponentModel.DataAnnotations.Required()]
        public System.Collections.ObjectModel.Collection<DetailsType> Details {
            get {
                return this._details;
            }
            set {
                this._details = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("CodType", Namespace="http://www.e2b.no/XMLSchema")]
    public class CodType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<string> _documentId;
        
        [System.Xml.Serialization.XmlElementAttribute("CodType")]
        public CcCode CodTypeProperty {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("TransactionIdentifier")]
        public string TransactionIdentifier {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CodAmount")]
        public CcAmount CodAmount {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ControlDigit")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal ControlDigitValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ControlDigitValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? ControlDigit {
            get {
                if ((this.ControlDigitValueSpecified == true)) {
                    return this.ControlDigitValue;
                }
                else {
                    return null;
                }
            }
            set {
                this.ControlDigitValue = value.GetValueOrDefault();
                this.ControlDigitValueSpecified = value.HasValue;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DocumentId")]
        public System.Collections.ObjectModel.Collection<string> DocumentId {
            get {
                return this._documentId;
            }
            set {
                this._documentId = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DocumentIdSpecified {
            get {
                return ((this.DocumentId != null) 
                            && (0 != this.DocumentId.Count));
            }
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("CommercialInvoiceType", Namespace="http://www.e2b.no/XMLSchema")]
    public class CommercialInvoiceType {
        
        [System.Xml.Serialization.XmlElementAttribute("InvoiceNo")]
        public string InvoiceNo {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("InvoiceDate")]
        public string InvoiceDate {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("InvoiceAmount")]
        public CcAmount InvoiceAmount {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("CompanyType", Namespace="http://www.e2b.no/XMLSchema")]
    public class CompanyType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ContactType> _contact;
        
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PostalAddress")]
        public FlexAddressType PostalAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NoPostalAddress")]
        public NoPostalAddressType NoPostalAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StreetAddress")]
        public FlexAddressType StreetAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NoStreetAddress")]
        public NoStreetAddressType NoStreetAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("InvoiceAddress")]
        public FlexAddressType InvoiceAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NoInvoiceAddress")]
        public NoPostalAddressType NoInvoiceAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AccountNumber")]
        public string AccountNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OrganizationNumber")]
        public string OrganizationNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Contact")]
        public System.Collections.ObjectModel.Collection<ContactType> Contact {
            get {
                return this._contact;
            }
            set {
                this._contact = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ContactSpecified {
            get {
                return ((this.Contact != null) 
                            && (0 != this.Contact.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EmailAddress")]
        public string EmailAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WebAddress")]
        public string WebAddress {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ConsignmentStructureType", Namespace="http://www.e2b.no/XMLSchema")]
    public class ConsignmentStructureType {
        
        [System.Xml.Serialization.XmlElementAttribute("Consignment")]
        [System.ComponentModel.DataAnnotations.Required()]
        public ConsignmentType Consignment {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ConsignmentType", Namespace="http://www.e2b.no/XMLSchema")]
    public class ConsignmentType {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ReferenceType> _reference;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FreeTextType> _freeText;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<GoodsItemType> _goodsItem;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<PackageType> _package;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<PartType> _party;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<TransportLegType> _transportLeg;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<TermsOfDeliveryType> _termsOfDelivery;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<DateAndTimesType> _dateAndTimes;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<CodType> _cod;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<EquipmentType> _equipment;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<DangerousGoodsType> _dangerousGoods;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<ServicType> _service;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<CustomsInformationType> _customsInformation;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<OfferType> _offer;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<InsuranceType> _insurance;
        
        [System.Xml.Serialization.XmlElementAttribute("NoOfPalletFootPrints")]
        public CcQuantity NoOfPalletFootPrints {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("GoodsValue")]
        public CcAmount GoodsValue {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("GoodsDescription")]
        public string GoodsDescription {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TotalGrossWeight")]
        public CcMeasure TotalGrossWeight {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TotalVolume")]
        public CcMeasure TotalVolume {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LoadingMetres")]
        public CcMeasure LoadingMetres {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TotalPayableWeight")]
        public CcMeasure TotalPayableWeight {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Marking")]
        public string Marking {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NumberOfPackages")]
        public CcQuantity NumberOfPackages {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("consignmentId")]
        public string ConsignmentId {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute("idType")]
        public string IdType {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Reference")]
        public System.Collections.ObjectModel.Collection<ReferenceType> Reference {
            get {
                return this._reference;
            }
            set {
                this._reference = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReferenceSpecified {
            get {
                return ((this.Reference != null) 
                            && (0 != this.Reference.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public System.Collections.ObjectModel.Collection<FreeTextType> FreeText {
            get {
                return this._freeText;
            }
            set {
                this._freeText = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FreeTextSpecified {
            get {
                return ((this.FreeText != null) 
                            && (0 != this.FreeText.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GoodsItem")]
        public System.Collections.ObjectModel.Collection<GoodsItemType> GoodsItem {
            get {
                return this._goodsItem;
            }
            set {
                this._goodsItem = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GoodsItemSpecified {
            get {
                return ((this.GoodsItem != null) 
                            && (0 != this.GoodsItem.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Package")]
        public System.Collections.ObjectModel.Collection<PackageType> Package {
            get {
                return this._package;
            }
            set {
                this._package = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PackageSpecified {
            get {
                return ((this.Package != null) 
                            && (0 != this.Package.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Party")]
        public System.Collections.ObjectModel.Collection<PartType> Party {
            get {
                return this._party;
            }
            set {
                this._party = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PartySpecified {
            get {
                return ((this.Party != null) 
                            && (0 != this.Party.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TransportLeg")]
        public System.Collections.ObjectModel.Collection<TransportLegType> TransportLeg {
            get {
                return this._transportLeg;
            }
            set {
                this._transportLeg = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransportLegSpecified {
            get {
                return ((this.TransportLeg != null) 
                            && (0 != this.TransportLeg.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TermsOfDelivery")]
        public System.Collections.ObjectModel.Collection<TermsOfDeliveryType> TermsOfDelivery {
            get {
                return this._termsOfDelivery;
            }
            set {
                this._termsOfDelivery = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TermsOfDeliverySpecified {
            get {
                return ((this.TermsOfDelivery != null) 
                            && (0 != this.TermsOfDelivery.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DateAndTimes")]
        public System.Collections.ObjectModel.Collection<DateAndTimesType> DateAndTimes {
            get {
                return this._dateAndTimes;
            }
            set {
                this._dateAndTimes = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateAndTimesSpecified {
            get {
                return ((this.DateAndTimes != null) 
                            && (0 != this.DateAndTimes.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Cod")]
        public System.Collections.ObjectModel.Collection<CodType> Cod {
            get {
                return this._cod;
            }
            set {
                this._cod = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CodSpecified {
            get {
                return ((this.Cod != null) 
                            && (0 != this.Cod.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Equipment")]
        public System.Collections.ObjectModel.Collection<EquipmentType> Equipment {
            get {
                return this._equipment;
            }
            set {
                this._equipment = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EquipmentSpecified {
            get {
                return ((this.Equipment != null) 
                            && (0 != this.Equipment.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DangerousGoods")]
        public System.Collections.ObjectModel.Collection<DangerousGoodsType> DangerousGoods {
            get {
                return this._dangerousGoods;
            }
            set {
                this._dangerousGoods = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DangerousGoodsSpecified {
            get {
                return ((this.DangerousGoods != null) 
                            && (0 != this.DangerousGoods.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Service")]
        public System.Collections.ObjectModel.Collection<ServicType> Service {
            get {
                return this._service;
            }
            set {
                this._service = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ServiceSpecified {
            get {
                return ((this.Service != null) 
                            && (0 != this.Service.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomsInformation")]
        public System.Collections.ObjectModel.Collection<CustomsInformationType> CustomsInformation {
            get {
                return this._customsInformation;
            }
            set {
                this._customsInformation = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CustomsInformationSpecified {
            get {
                return ((this.CustomsInformation != null) 
                            && (0 != this.CustomsInformation.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Offer")]
        public System.Collections.ObjectModel.Collection<OfferType> Offer {
            get {
                return this._offer;
            }
            set {
                this._offer = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OfferSpecified {
            get {
                return ((this.Offer != null) 
                            && (0 != this.Offer.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Insurance")]
        public System.Collections.ObjectModel.Collection<InsuranceType> Insurance {
            get {
                return this._insurance;
            }
            set {
                this._insurance = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool InsuranceSpecified {
            get {
                return ((this.Insurance != null) 
                            && (0 != this.Insurance.Count));
            }
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ContactInformationType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - Contact-information")]
    public class ContactInformationType {
        
        [System.Xml.Serialization.XmlElementAttribute("PhoneNumber")]
        public string PhoneNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FaxNumber")]
        public string FaxNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EmailAddress")]
        public string EmailAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WebAddress")]
        public string WebAddress {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ContactPersonType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - Contact-information")]
    public class ContactPersonType {
        
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FirstName")]
        public string FirstName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LastName")]
        public string LastName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ContactInformation")]
        public ContactInformationType ContactInformation {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Function")]
        public string Function {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Department")]
        public string Department {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ContactTransportType", Namespace="http://www.e2b.no/XMLSchema")]
    public class ContactTransportType {
        
        [System.Xml.Serialization.XmlElementAttribute("PhoneNo")]
        public string PhoneNo {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TelefaxNo")]
        public string TelefaxNo {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EMailAddress")]
        public string EMailAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WebAddress")]
        public string WebAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ContactName")]
        public string ContactName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ContactFunction")]
        public string ContactFunction {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("ContactType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("Sub-type - Contact-information")]
    public class ContactType {
        
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string Name {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FirstName")]
        public string FirstName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LastName")]
        public string LastName {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TelephoneNumber")]
        public string TelephoneNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EmailAddress")]
        public string EmailAddress {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Function")]
        public string Function {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("CustomsInformationType", Namespace="http://www.e2b.no/XMLSchema")]
    public class CustomsInformationType {

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<CustomsLineType> _customsLine;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<CommercialInvoiceType> _commercialInvoice;

        [System.Xml.Serialization.XmlElementAttribute("CustomsClearanceNo")]
        public string CustomsClearanceNo {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BondedWarehouseNo")]
        public string BondedWarehouseNo {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SequenceNo")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal SequenceNoValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool SequenceNoValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? SequenceNo {
            get {
                if ((this.SequenceNoValueSpecified == true)) {
                    return this.SequenceNoValue;
                }
                else {
                    return null;
                }
            }
            set {
                this.SequenceNoValue = value.GetValueOrDefault();
                this.SequenceNoValueSpecified = value.HasValue;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SubLevelSequenceNo")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal SubLevelSequenceNoValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool SubLevelSequenceNoValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? SubLevelSequenceNo {
            get {
                if ((this.SubLevelSequenceNoValueSpecified == true)) {
                    return this.SubLevelSequenceNoValue;
                }
                else {
                    return null;
                }
            }
            set {
                this.SubLevelSequenceNoValue = value.GetValueOrDefault();
                this.SubLevelSequenceNoValueSpecified = value.HasValue;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomsValue")]
        public CcAmount CustomsValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("InsuranceAmount")]
        public CcAmount InsuranceAmount {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomsLine")]
        public System.Collections.ObjectModel.Collection<CustomsLineType> CustomsLine {
            get {
                return this._customsLine;
            }
            set {
                this._customsLine = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CustomsLineSpecified {
            get {
                return ((this.CustomsLine != null) 
                            && (0 != this.CustomsLine.Count));
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CommercialInvoice")]
        public System.Collections.ObjectModel.Collection<CommercialInvoiceType> CommercialInvoice {
            get {
                return this._commercialInvoice;
            }
            set {
                this._commercialInvoice = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CommercialInvoiceSpecified {
            get {
                return ((this.CommercialInvoice != null) 
                            && (0 != this.CommercialInvoice.Count));
            }
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("CustomsLineType", Namespace="http://www.e2b.no/XMLSchema")]
    public class CustomsLineType {
        
        [System.Xml.Serialization.XmlElementAttribute("CountryOfOrigin")]
        public CcCode CountryOfOrigin {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("StatisticalNo")]
        public CcCode StatisticalNo {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NumberOfPackages")]
        public CcQuantity NumberOfPackages {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NetWeight")]
        public CcMeasure NetWeight {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("GrossWeight")]
        public CcMeasure GrossWeight {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("QuantityOtherUnit")]
        public CcQuantity QuantityOtherUnit {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StatisticalValue")]
        public CcAmount StatisticalValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GoodsDescription")]
        public string GoodsDescription {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("DangerousGoodsType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.Xml.Serialization.XmlRootAttribute("DangerousGoodsType", Namespace="http://www.e2b.no/XMLSchema")]
    public class DangerousGoodsType {
        
        [System.Xml.Serialization.XmlElementAttribute("UNNo")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal UNNoValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool UNNoValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? UNNo {
            get {
                if ((this.UNNoValueSpecified == true)) {
                    return this.UNNoValue;
                }
                else {
                    return null;
                }
            }
            set {
                this.UNNoValue = value.GetValueOrDefault();
                this.UNNoValueSpecified = value.HasValue;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Commodity")]
        public string Commodity {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Class")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public decimal ClassValue {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public bool ClassValueSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? Class {
            get {
                if ((this.ClassValueSpecified == true)) {
                    return this.ClassValue;
                }
                else {
                    return null;
                }
            }
            set {
                this.ClassValue = value.GetValueOrDefault();
                this.ClassValueSpecified = value.HasValue;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Group")]
        public string Group {
            get;
            set;
        }
    }
}
