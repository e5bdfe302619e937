using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Renlabex.SalesLedgerServices.Models
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("NewSLSCaseLedgerSetLedgerSubscriptionSetRentHeaderRentRow", AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class NewSLSCaseLedgerSubscriptionRentRow
    {
        [MinLength(1)]
        [MaxLength(60)]
        [Required]
        [XmlAttribute("Description")]
        public string Description
        {
            get;
            set;
        }

        [MaxLength(1)]
        [XmlAttribute("Recordtype")]
        public string Recordtype
        {
            get;
            set;
        }

        [Required]
        [XmlAttribute("SubscriptionAmount")]
        public string SubscriptionAmount
        {
            get;
            set;
        }

        [Required]
        [XmlAttribute("VATCode")]
        public long VATCode
        {
            get;
            set;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("Periodicity")]
        public long PeriodicityValue
        {
            get;
            set;
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool PeriodicityValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public long? Periodicity
        {
            get
            {
                if (!PeriodicityValueSpecified)
                    return null;
                return new long?(PeriodicityValue);
            }
            set
            {
                PeriodicityValue = value ?? 0L;
                PeriodicityValueSpecified = value.HasValue;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("NoOfSubscriptions")]
        public long NoOfSubscriptionsValue
        {
            get;
            set;
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NoOfSubscriptionsValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public long? NoOfSubscriptions
        {
            get
            {
                if (!NoOfSubscriptionsValueSpecified)
                    return null;
                return new long?(NoOfSubscriptionsValue);
            }
            set
            {
                NoOfSubscriptionsValue = value ?? 0L;
                NoOfSubscriptionsValueSpecified = value.HasValue;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("Quantity")]
        public string QuantityValue
        {
            get;
            set;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlIgnore]
        public bool QuantityValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public decimal? Quantity
        {
            get
            {
                if (!QuantityValueSpecified)
                    return null;
                return QuantityValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                QuantityValue = value.HasValue ? value.Value.ToString("0.00", CultureInfo.InvariantCulture) : null;
                QuantityValueSpecified = value.HasValue;
            }
        }

        [MaxLength(6)]
        [XmlAttribute("Unit")]
        public string Unit
        {
            get;
            set;
        }

        [MaxLength(20)]
        [XmlAttribute("Coding")]
        public string Coding
        {
            get;
            set;
        }

        [RegularExpression("Y|N")]
        [XmlAttribute("IndexAdjustment")]
        public string IndexAdjustment
        {
            get;
            set;
        }

        [RegularExpression("K|A")]
        [XmlAttribute("IndexType")]
        public string IndexType
        {
            get;
            set;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("BasicIndex")]
        public string BasicIndexValue
        {
            get;
            set;
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool BasicIndexValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public decimal? BasicIndex
        {
            get
            {
                if (!BasicIndexValueSpecified)
                    return null;
                return BasicIndexValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                BasicIndexValue = value.HasValue ? value.Value.ToString("0.00", CultureInfo.InvariantCulture) : null;
                BasicIndexValueSpecified = value.HasValue;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("IndexBasicAmount")]
        public string IndexBasicAmountValue
        {
            get;
            set;
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IndexBasicAmountValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public decimal? IndexBasicAmount
        {
            get
            {
                if (!IndexBasicAmountValueSpecified)
                    return null;
                return IndexBasicAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                IndexBasicAmountValue = value.HasValue ? value.Value.ToString("0.00", CultureInfo.InvariantCulture) : null;
                IndexBasicAmountValueSpecified = value.HasValue;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("MonthIndexAdjustment")]
        public long MonthIndexAdjustmentValue
        {
            get;
            set;
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool MonthIndexAdjustmentValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public long? MonthIndexAdjustment
        {
            get
            {
                if (!MonthIndexAdjustmentValueSpecified)
                    return null;
                return new long?(MonthIndexAdjustmentValue);
            }
            set
            {
                MonthIndexAdjustmentValue = value ?? 0L;
                MonthIndexAdjustmentValueSpecified = value.HasValue;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("Utilities")]
        public long UtilitiesValue
        {
            get;
            set;
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool UtilitiesValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public long? Utilities
        {
            get
            {
                if (!UtilitiesValueSpecified)
                    return null;
                return new long?(UtilitiesValue);
            }
            set
            {
                UtilitiesValue = value ?? 0L;
                UtilitiesValueSpecified = value.HasValue;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("NewSubscriptionAmount")]
        public string NewSubscriptionAmountValue
        {
            get;
            set;
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NewSubscriptionAmountValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public decimal? NewSubscriptionAmount
        {
            get
            {
                if (!NewSubscriptionAmountValueSpecified)
                    return null;
                return NewSubscriptionAmountValue.ToDecimalNullable(CultureInfo.InvariantCulture);
            }
            set
            {
                NewSubscriptionAmountValue = value.HasValue ? value.Value.ToString("0.00", CultureInfo.InvariantCulture) : null;
                NewSubscriptionAmountValueSpecified = value.HasValue;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [XmlAttribute("NewAmountDate", DataType = "date")]
        public DateTime NewAmountDateValue
        {
            get;
            set;
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NewAmountDateValueSpecified
        {
            get;
            set;
        }

        [XmlIgnore]
        public DateTime? NewAmountDate
        {
            get
            {
                if (!NewAmountDateValueSpecified)
                    return null;
                return new DateTime?(NewAmountDateValue);
            }
            set
            {
                NewAmountDateValue = value ?? DateTime.MinValue;
                NewAmountDateValueSpecified = value.HasValue;
            }
        }
    }
}
