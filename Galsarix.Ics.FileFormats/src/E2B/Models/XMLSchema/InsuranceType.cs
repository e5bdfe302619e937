using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("InsuranceDetailsType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - Insurance-details")]
    public class InsuranceDetailsType
    {
        [XmlElementAttribute("CarHire")]
        public CarHireType CarHire
        {
            get;
            set;
        }

        [XmlElementAttribute("CarRescue")]
        public CarRescueType CarRescue
        {
            get;
            set;
        }

        [XmlElementAttribute("GlassDamage")]
        public GlassDamageType GlassDamage
        {
            get;
            set;
        }

        [XmlElementAttribute("InsuranceTravel")]
        public InsuranceTravelType InsuranceTravel
        {
            get;
            set;
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("InsuranceHeaderType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - Insurance Header Information")]
    public class InsuranceHeaderType
    {
        [XmlElementAttribute("ClaimNumber")]
        public string ClaimNumber
        {
            get;
            set;
        }

        [XmlElementAttribute("Claimtype")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string Claimtype
        {
            get;
            set;
        }

        [XmlElementAttribute("ClaimDate", DataType="date")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public DateTime ClaimDateValue
        {
            get;
            set;
        }

        [XmlIgnore()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool ClaimDateValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore()]
        public DateTime? ClaimDate
        {
            get
            {
                if (this.ClaimDateValueSpecified)
                {
                    return this.ClaimDateValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.ClaimDateValue = value.GetValueOrDefault();
                this.ClaimDateValueSpecified = value.HasValue;
            }
        }

        [XmlElementAttribute("InsuranceType")]
        public string InsuranceType
        {
            get;
            set;
        }

        [XmlElementAttribute("PolicyNumber")]
        public string PolicyNumber
        {
            get;
            set;
        }

        [XmlElementAttribute("PolicyHolder")]
        public string PolicyHolder
        {
            get;
            set;
        }

        [XmlElementAttribute("TypeOfCar")]
        public string TypeOfCar
        {
            get;
            set;
        }

        [XmlElementAttribute("RegistrationNumber")]
        public string RegistrationNumber
        {
            get;
            set;
        }

        [XmlElementAttribute("CauseOfClaim")]
        public string CauseOfClaim
        {
            get;
            set;
        }

        [XmlElementAttribute("BranchCode")]
        public string BranchCode
        {
            get;
            set;
        }

        [XmlElementAttribute("SocialNumber")]
        public string SocialNumber
        {
            get;
            set;
        }

        [XmlAttributeAttribute("MessageVersion")]
        public string MessageVersion
        {
            get;
            set;
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("InsuranceInformationType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType Insurance-Information")]
    public class InsuranceInformationType
    {
        [XmlElementAttribute("InsuranceHeader")]
        [System.ComponentModel.DataAnnotations.Required()]
        public InsuranceHeaderType InsuranceHeader
        {
            get;
            set;
        }

        [XmlElementAttribute("InsuranceDetails")]
        [System.ComponentModel.DataAnnotations.Required()]
        public InsuranceDetailsType InsuranceDetails
        {
            get;
            set;
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("InsuranceTravelType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - Travel-details")]
    public class InsuranceTravelType
    {
        [XmlElementAttribute("ClaimCategory")]
        public string ClaimCategory
        {
            get;
            set;
        }

        [XmlElementAttribute("ClaimReference")]
        public string ClaimReference
        {
            get;
            set;
        }

        [XmlElementAttribute("TypeOfTravel")]
        public string TypeOfTravel
        {
            get;
            set;
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("InsuranceType", Namespace="http://www.e2b.no/XMLSchema")]
    public class InsuranceType
    {
        [XmlElementAttribute("TypeOfInsurance")]
        public CcCode TypeOfInsurance
        {
            get;
            set;
        }

        [XmlElementAttribute("Insured")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public CcIndicator InsuredValue
        {
            get;
            set;
        }

        [XmlIgnore()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool InsuredValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore()]
        public CcIndicator? Insured
        {
            get
            {
                if (this.InsuredValueSpecified)
                {
                    return this.InsuredValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.InsuredValue = value.GetValueOrDefault();
                this.InsuredValueSpecified = value.HasValue;
            }
        }

        [XmlElementAttribute("InsuranceOrder")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public CcIndicator InsuranceOrderValue
        {
            get;
            set;
        }

        [XmlIgnore()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public bool InsuranceOrderValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore()]
        public CcIndicator? InsuranceOrder
        {
            get
            {
                if (this.InsuranceOrderValueSpecified)
                {
                    return this.InsuranceOrderValue;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.InsuranceOrderValue = value.GetValueOrDefault();
                this.InsuranceOrderValueSpecified = value.HasValue;
            }
        }

        [XmlElementAttribute("InsuranceValue")]
        public CcAmount InsuranceValue
        {
            get;
            set;
        }

        [XmlElementAttribute("GoodsDescription")]
        public string GoodsDescription
        {
            get;
            set;
        }

        [XmlElementAttribute("CommodityGroup")]
        public string CommodityGroup
        {
            get;
            set;
        }

        [XmlElementAttribute("Reference")]
        public ReferenceType Reference
        {
            get;
            set;
        }
    }
}
