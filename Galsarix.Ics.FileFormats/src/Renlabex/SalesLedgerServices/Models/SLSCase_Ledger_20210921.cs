using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerSubscriptionSet", AnonymousType = true)]
    public class NewSLSCaseLedgerSubscription
    {
        [System.Xml.Serialization.XmlElementAttribute("RentHeader")]
        public List<NewSLSCaseLedgerSubscriptionRentHeader> RentHeader { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("PartPaymentHeader")]
        public List<NewSLSCaseLedgerSubscriptionPaymentHeader> PartPaymentHeader { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ChangePartPaymentHeader")]
        public List<NewSLSCaseLedgerSubscriptionChangePartPaymentHeader> ChangePartPaymentHeader { get; set; }
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("NewSLSCaseLedgerSetLedgerInvoiceSetInvoiceInvoiceHeaderInvoiceRow", AnonymousType = true)]
    public class NewSLSCaseLedgerInvoiceRow
    {
        [System.Xml.Serialization.XmlAttributeAttribute("CustomerRowNo")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long CustomerRowNoValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CustomerRowNoValueSpecified { get; set; }

        [XmlIgnore]
        public long? CustomerRowNo
        {
            get
            {
                if (!CustomerRowNoValueSpecified) return null;
                return CustomerRowNoValue;
            }
            set
            {
                CustomerRowNoValue = value.GetValueOrDefault();
                CustomerRowNoValueSpecified = value.HasValue;
            }
        }

        [XmlAttribute("RowAccounting")]
        [MaxLength(20)]
        public string RowAccounting { get; set; }

        [XmlAttribute("RowAccounting2")]
        [MaxLength(60)]
        public string RowAccounting2 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowProductNo")]
        [MaxLength(20)]
        public string RowProductNo { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription")]
        [MaxLength(60)]
        public string RowDescription { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription2")]
        [MaxLength(30)]
        public string RowDescription2 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription3")]
        [MaxLength(30)]
        public string RowDescription3 { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription4")]
        [MaxLength(60)]
        public string RowDescription4 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription5")]
        [MaxLength(60)]
        public string RowDescription5 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription6")]
        [MaxLength(60)]
        public string RowDescription6 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription7")]
        [MaxLength(60)]
        public string RowDescription7 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription8")]
        [MaxLength(60)]
        public string RowDescription8 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription9")]
        [MaxLength(60)]
        public string RowDescription9 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription10")]
        [MaxLength(60)]
        public string RowDescription10 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription11")]
        [MaxLength(60)]
        public string RowDescription11 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription12")]
        [MaxLength(60)]
        public string RowDescription12 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription13")]
        [MaxLength(60)]
        public string RowDescription13 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription14")]
        [MaxLength(60)]
        public string RowDescription14 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription15")]
        [MaxLength(60)]
        public string RowDescription15 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription16")]
        [MaxLength(60)]
        public string RowDescription16 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription17")]
        [MaxLength(60)]
        public string RowDescription17 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription18")]
        [MaxLength(60)]
        public string RowDescription18 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription19")]
        [MaxLength(60)]
        public string RowDescription19 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDescription20")]
        [MaxLength(60)]
        public string RowDescription20 { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowUnit")]
        [MaxLength(6)]
        public string RowUnit { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowUnitPrice")]
        [RegularExpression(@"(-?[0-9]{1,16}\.[0-9]{2,2})?")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RowUnitPriceValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowUnitPriceValueSpecified { get; set; }

        [XmlIgnore]
        public decimal? RowUnitPrice
        {
            get
            {
                if (!RowUnitPriceValueSpecified) return null;
                return RowUnitPriceValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                RowUnitPriceValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                RowUnitPriceValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("RowUnitPrice2")]
        [RegularExpression(@"(-?[0-9]{1,16}\.[0-9]{4,4})?")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RowUnitPrice2Value { get; set; } 

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowUnitPrice2ValueSpecified { get; set; }

        [XmlIgnore]
        public decimal? RowUnitPrice2
        {
            get
            {
                if (!RowUnitPrice2ValueSpecified) return null;
                return RowUnitPrice2Value.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                RowUnitPrice2Value = value?.ToString("0.0000", CultureInfo.InvariantCulture);
                RowUnitPrice2ValueSpecified = value.HasValue;
            }
    }

        [System.Xml.Serialization.XmlAttributeAttribute("RowQuantity")]
        [RegularExpression(@"(-?[0-9]{1,9}\.[0-9]{2,2})?")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RowQuantityValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowQuantityValueSpecified { get; set; }

        [XmlIgnore]
        public decimal? RowQuantity
        {
            get
            {
                if (!RowQuantityValueSpecified) return null;
                return RowQuantityValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                RowQuantityValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                RowQuantityValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("RowAmount")]
        [RegularExpression(@"(-?[0-9]{1,16}\.[0-9]{2,2})?")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RowAmountValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowAmountValueSpecified { get; set; }

        [XmlIgnore]
        public decimal? RowAmount
        {
            get
            {
                if (!RowAmountValueSpecified) return null;
                return RowAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                RowAmountValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                RowAmountValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDiscountPercentage")]
        [RegularExpression(@"(-?[0-9]{1,2}\.[0-9]{1,1})?")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RowDiscountPercentageValue { get; set; }
        
        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowDiscountPercentageValueSpecified { get; set; }

        [XmlIgnore]
        public decimal? RowDiscountPercentage
        {
            get
            {
                if (!RowDiscountPercentageValueSpecified && !RowDiscountPercentage2ValueSpecified)
                {
                    return null;
                }

                if (RowDiscountPercentageValueSpecified)
                {
                    return RowDiscountPercentageValue.ToDecimalNullable(CultureInfo.InvariantCulture);
                }

                return RowDiscountPercentage2Value.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                if (value == null)
                {
                    RowDiscountPercentageValue = null;
                    RowDiscountPercentageValueSpecified = false;
                    RowDiscountPercentage2Value = null;
                    RowDiscountPercentage2ValueSpecified = false;
                }
                else if (value.Value.NumberOfDecimals() > 1)
                {
                    RowDiscountPercentage2Value = value.Value.RoundAmount(2).ToString("0.00", CultureInfo.InvariantCulture);
                    RowDiscountPercentage2ValueSpecified = true;
                    RowDiscountPercentageValue = null;
                    RowDiscountPercentageValueSpecified = false;
                }
                else
                {
                    RowDiscountPercentageValue = value.Value.ToString("0.0", CultureInfo.InvariantCulture);
                    RowDiscountPercentageValueSpecified = true;
                    RowDiscountPercentage2Value = null;
                    RowDiscountPercentage2ValueSpecified = false;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("RowDiscountPercentage2")]
        [RegularExpression(@"(-?[0-9]{1,3}\.[0-9]{2,2})?")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RowDiscountPercentage2Value { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowDiscountPercentage2ValueSpecified { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowVATCode")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long RowVATCodeValue { get; set; }
        

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowVATCodeValueSpecified { get; set; }

        [XmlIgnore]
        public long? RowVATCode
        {
            get
            {
                if (!RowVATCodeValueSpecified) return null;
                return RowVATCodeValue;
            }
            set
            {
                RowVATCodeValue = value.GetValueOrDefault();
                RowVATCodeValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("RowVATAmount")]
        [RegularExpression(@"(-?[0-9]{1,16}\.[0-9]{2,2})?")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RowVATAmountValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowVATAmountValueSpecified { get; set; }

        [XmlIgnore]
        public decimal? RowVATAmount
        {
            get
            {
                if (!RowVATAmountValueSpecified) return null;
                return RowVATAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                RowVATAmountValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                RowVATAmountValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ReportingCode")]
        [MinLength(1)]
        [MaxLength(1)]
        [RegularExpression(@"M|Q|H|Y")]
        public string ReportingCode { get; set; }

        [XmlAttribute("RowVendorItemNo")]
        [MaxLength(30)]
        public string RowVendorItemNo { get; set; }
        
        [System.Xml.Serialization.XmlAttributeAttribute("Utilities")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long UtilitiesValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool UtilitiesValueSpecified { get; set; }

        [XmlIgnore]
        public long? Utilities
        {
            get
            {
                if (!UtilitiesValueSpecified) return null;
                return UtilitiesValue;
            }
            set
            {
                UtilitiesValue = value.GetValueOrDefault();
                UtilitiesValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("IdObjectNo")]
        [MaxLength(30)]
        public string IdObjectNo { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("ObjectAddress")]
        [MaxLength(250)]
        public string ObjectAddress { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("AreaId")]
        [MaxLength(20)]
        public string AreaId { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("BuildingId")]
        [MaxLength(30)]
        public string BuildingId { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("CancelDate")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long CancelDateValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool CancelDateValueSpecified { get; set; }

        [XmlIgnore]
        public long? CancelDate
        {
            get
            {
                if (!CancelDateValueSpecified) return null;
                return CancelDateValue;
            }
            set
            {
                CancelDateValue = value.GetValueOrDefault();
                CancelDateValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("ContractType")]
        [MaxLength(2)]
        public string ContractType { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("AdviceInvoice")]
        [MaxLength(2)]
        public string AdviceInvoice { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("InternaIDocumentId")]
        [MaxLength(60)]
        public string InternaIDocumentId { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("TypeOfBuilding")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long TypeOfBuildingValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool TypeOfBuildingValueSpecified { get; set; }

        [XmlIgnore]
        public long? TypeOfBuilding
        {
            get
            {
                if (!TypeOfBuildingValueSpecified) return null;
                return TypeOfBuildingValue;
            }
            set
            {
                TypeOfBuildingValue = value.GetValueOrDefault();
                TypeOfBuildingValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CostCentre")]
        [MaxLength(10)]
        public string CostCentre { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("CostUnit")]
        [MaxLength(10)]
        public string CostUnit { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("ProjectNo")]
        [MaxLength(20)]
        public string ProjectNo { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("Fuse")]
        [MaxLength(30)]
        public string Fuse { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("ElectricMeterNo")]
        [MaxLength(30)]
        public string ElectricMeterNo { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("ElectricBoard")]
        [MaxLength(30)]
        public string ElectricBoard { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("DeliverySiteStatus")]
        [MinLength(1)]
        [MaxLength(1)]
        [RegularExpression(@"1|2")]
        public string DeliverySiteStatus { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("RowVATBasedAmount")]
        [RegularExpression(@"(-?[0-9]{1,16}\.[0-9]{2,2})?")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string RowVATBasedAmountValue { get; set; }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool RowVATBasedAmountValueSpecified { get; set; }

        [XmlIgnore]
        public decimal? RowVATBasedAmount
        {
            get
            {
                if (!RowVATBasedAmountValueSpecified) return null;
                return RowVATBasedAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                RowVATBasedAmountValue = value?.ToString("0.00", CultureInfo.InvariantCulture);
                RowVATBasedAmountValueSpecified = value.HasValue;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("CreditGL")]
        [MaxLength(10)]
        public string CreditGeneralLedgerAccount { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("DebitGL")]
        [MaxLength(10)]
        public string DebitGeneralLedgerAccount { get; set; }
        
        public decimal GetUndiscountedAmount()
        {
            return ((RowAmount ?? 0M) / (1 - (RowDiscountPercentage ?? 0) / 100)).RoundAmount(2);
        }

        public decimal GetUndiscountedVatAmount()
        {
            if (!RowVATCodeValueSpecified)
            {
                return ((RowVATAmount ?? 0M) / (1 - (RowDiscountPercentage ?? 0) / 100)).RoundAmount(2);
            }

            return GetUndiscountedAmount() / (100 + RowVATCode.Value) * RowVATCode.Value;
        }

        public decimal GetNetAmount()
        {
            return GetUndiscountedAmount() - GetUndiscountedVatAmount();
        }

        public decimal GetNetDiscountAmount()
        {
            return GetNetAmount() * (1 - (RowDiscountPercentage ?? 0) / 100);
        }

        public decimal? GetNetUnitPrice()
        {
            if (RowUnitPriceValueSpecified && RowUnitPrice.IsNotNullOrZero())
            {
                return RowUnitPrice;
            }

            if (RowUnitPrice2ValueSpecified && RowUnitPrice2.IsNotNullOrZero())
            {
                return RowUnitPrice2.Value.RoundAmount(2);
            }

            if (RowQuantityValueSpecified && RowQuantity.IsNotNullOrZero())
            {
                return GetNetAmount() / RowQuantity.Value;
            }

            return null;
        }
    }
}
