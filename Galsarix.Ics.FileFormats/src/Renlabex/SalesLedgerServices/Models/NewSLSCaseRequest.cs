#pragma warning disable 1591

namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models {
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Galsarix.Ics.Library;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerAccommodationSetAccommodation", AnonymousType = true)]
    public class NewSLSCaseLedgerAccommodation
    {
        [System.Xml.Serialization.XmlAttributeAttribute("ContractNumber")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
        public string ContractNumber
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EstateDesignation")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(25)]
        public string EstateDesignation
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ApartmentNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(25)]
        public string ApartmentNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("TenantAssociation")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string TenantAssociation
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Municipal")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(25)]
        public string Municipal
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ContactPerson")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string ContactPerson
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address1")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address1
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address2")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address2
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address3")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address3
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ZipCode")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string ZipCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("City")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(40)]
        public string City
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CountryCode")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(2)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(2)]
        public string CountryCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("SquareMeter")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public long SquareMeterValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool SquareMeterValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? SquareMeter
        {
            get
            {
                if (!SquareMeterValueSpecified)
                    return null;

                return SquareMeterValue;
            }
            set
            {
                SquareMeterValue = value.GetValueOrDefault();
                SquareMeterValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Description")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string Description
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ActivationCode")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string ActivationCode
        {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerClient", AnonymousType = true)]
    public class NewSLSCaseLedgerClient
    {
        [System.Xml.Serialization.XmlElementAttribute("ClientDetails")]
        public NewSLSCaseLedgerClientDetails ClientDetails
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CompanyId")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(18)]
        public string CompanyId
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("VATNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(18)]
        public string VATNo
        {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerClientClientDetails", AnonymousType = true)]
    public class NewSLSCaseLedgerClientDetails
    {
        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Name
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ReferenceName")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string ReferenceName
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address1")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address1
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address2")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address2
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ZipCode")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string ZipCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("City")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(40)]
        public string City
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PhoneNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string PhoneNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MobilePhoneNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string MobilePhoneNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EmailAddress")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(50)]
        public string EmailAddress
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BankAccountNo")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(50)]
        public string BankAccountNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("BankAccountType")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(50)]
        public string BankAccountType
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Bic")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(50)]
        public string Bic
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Iban")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(50)]
        public string Iban
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Claim")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(50)]
        public string Claim
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("InterestInvoiceLimit")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(50)]
        public string InterestInvoiceLimit
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Logo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(50)]
        public string Logo
        {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerCustomerSetCustomer", AnonymousType = true)]
    public class NewSLSCaseLedgerCustomer
    {
        [System.Xml.Serialization.XmlAttributeAttribute("No")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string No
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Name")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Name
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("FirstName")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string FirstName
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("LastName")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string LastName
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ReferenceName")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string ReferenceName
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ReferenceName2")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string ReferenceName2
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("HeadCustomerNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string HeadCustomerNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address1")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address1
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address2")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address2
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address3")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address3
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address4")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address4
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Address5")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(60)]
        public string Address5
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ZipCode")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string ZipCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("City")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(40)]
        public string City
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CountryCode")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(2)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(2)]
        public string CountryCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("LanguageCode")]
        [System.ComponentModel.DataAnnotations.RequiredAttribute()]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(3)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(3)]
        public string LanguageCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("VATNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(18)]
        public string VatOrPersonalNumber
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("OrgNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(18)]
        public string OrgNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("MobilePhoneNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string MobilePhoneNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PhoneNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string PhoneNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("FaxNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string FaxNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EmailAddress")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(120)]
        public string EmailAddress
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Category")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string Category
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("Region")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string Region
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("District")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string District
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("TypeCode")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("B|C|A")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string TypeCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PaymentTerms")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public long PaymentTermsValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool PaymentTermsValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? PaymentTerms
        {
            get
            {
                if (!PaymentTermsValueSpecified)
                    return null;

                return PaymentTermsValue;
            }
            set
            {
                PaymentTermsValue = value.GetValueOrDefault();
                PaymentTermsValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ReferenceNo")]
        public string ReferenceNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DirectDebet")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string DirectDebet
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DirectDebetNoBG")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public long DirectDebetNoBGValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool DirectDebetNoBGValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? DirectDebetNoBG
        {
            get
            {
                if (!DirectDebetNoBGValueSpecified)
                    return null;

                return DirectDebetNoBGValue;
            }
            set
            {
                DirectDebetNoBGValue = value.GetValueOrDefault();
                DirectDebetNoBGValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DirectDebetNoPG")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public long DirectDebetNoPGValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool DirectDebetNoPGValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? DirectDebetNoPG
        {
            get
            {
                if (!DirectDebetNoPGValueSpecified)
                    return null;

                return DirectDebetNoPGValue;
            }
            set
            {
                DirectDebetNoPGValue = value.GetValueOrDefault();
                DirectDebetNoPGValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DirectDebetBankAccountNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string DirectDebetBankAccountNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DirectDebetBankAccountPidNo")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(8)]
        public string DirectDebetBankAccountPidNo
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EInvoice")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string EInvoice
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EInvoiceBankCode")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(10)]
        public string EInvoiceBankCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EmailInvoice")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string EmailInvoice
        {
            get;
            set;
        }

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("CreditLimit")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
        public string CreditLimitValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool CreditLimitValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? CreditLimit
        {
            get
            {
                if (!this.CreditLimitValueSpecified)
                    return null;

                return this.CreditLimitValue.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.CreditLimitValue = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.CreditLimitValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("CreditLimit2")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
        public string CreditLimit2Value
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool CreditLimit2ValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? CreditLimit2
        {
            get
            {
                if (!this.CreditLimit2ValueSpecified)
                    return null;

                return this.CreditLimit2Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.CreditLimit2Value = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.CreditLimit2ValueSpecified = value.HasValue;
            }
        }

        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute("CreditLimit3")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(-?[0-9]{1,16}\\.[0-9]{2,2})?")]
        public string CreditLimit3Value
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool CreditLimit3ValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public decimal? CreditLimit3
        {
            get
            {
                if (!this.CreditLimit3ValueSpecified)
                    return null;

                return this.CreditLimit3Value.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this.CreditLimit3Value = value.HasValue ? value.GetValueOrDefault().ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) : null;
                this.CreditLimit3ValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PrintReminders")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string PrintReminders
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CreateInterestInvoice")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string CreateInterestInvoice
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EdiInvoice")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("Y|N")]
        [System.ComponentModel.DataAnnotations.MinLengthAttribute(1)]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string EdiInvoice
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("PersonalCode")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(20)]
        public string PersonalCode
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EANCode")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public long EANCodeValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool EANCodeValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? EANCode
        {
            get
            {
                if (!EANCodeValueSpecified)
                    return null;

                return EANCodeValue;
            }
            set
            {
                EANCodeValue = value.GetValueOrDefault();
                EANCodeValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CustomerEDIOperator")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(21)]
        public string CustomerEDIOperator
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CustomerEDIId")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string CustomerEDIId
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EUVAT")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public long EUVATValue
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
        public bool EUVATValueSpecified
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public long? EUVAT
        {
            get
            {
                if (!EUVATValueSpecified)
                    return null;

                return EUVATValue;
            }
            set
            {
                EUVATValue = value.GetValueOrDefault();
                EUVATValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("EDIFormat")]
        [System.ComponentModel.DataAnnotations.RegularExpressionAttribute("(mm_D96AABB_223401003_10_FC_11)|(mm_D96ASKA_223401007_172_FC_10)|(mm_D96ASWE_000000001" +
            "_001_FC_10)|(mm_INVD96APROCEEDO_271_FC_10)|(mm_INVD96ASELSWEDB_001_FC_10)|(mm_INVD" +
            "96ASWEDBANK_001_FC_10)|(mm_SVEFAKT_000000001_10_FC_10)|(mm_SVEFAKT_216501001_10_F" +
            "C_10)|(mm_SVEFAKT_223401002_10_FC_11)|(mm_SVEFAKT_223401004_10_FC_15)|(mm_SVEFAKT" +
            "_223401005_10_FC_14)|(mm_SVEFAKT_223401008_10_FC_10)|(mm_SVEFAKT_230401001_10_FC_" +
            "10)|(mm_SVEFAKT_230401002_10_FC_10)|(mm_SVEFAKT_230401003_10_FC_10)|(E2B)|(EHF)")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(30)]
        public string EDIFormat
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute("SendNotDueInvDirectlyDC")]
        [System.ComponentModel.DataAnnotations.MaxLengthAttribute(1)]
        public string SendNotDueInvoiceDirectlyToDebtCollection
        {
            get;
            set;
        }
    }
}
