using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{

[Serializable()]
[DesignerCategory("code")]
[XmlType("ServicType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
public class ServicType
{

    /// <summary>
    /// Basic service 
    /// </summary>
    [XmlElement("BasicServiceCode")]
    public CcCode BasicServiceCode { get; set; }

    /// <summary>
    /// Additional service 
    /// </summary>
    [XmlElement("AdditionalServiceCode")]
    public CcCode AdditionalServiceCode { get; set; }

    /// <summary>
    /// Nature of cargo
    /// </summary>
    [XmlElement("NatureOfCargo")]
    public CcCode NatureOfCargo { get; set; }

    /// <summary>
    /// Priority level
    /// </summary>
    [XmlElement("Priority")]
    public CcCode Priority { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [XmlElement("TemperatureControlledGoodsInd")]
    public CcIndicator TemperatureControlledGoodsIndValue { get; set; }

    [XmlIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool TemperatureControlledGoodsIndValueSpecified { get; set; }

    [XmlIgnore]
    public CcIndicator? TemperatureControlledGoodsInd
    {
        get => TemperatureControlledGoodsIndValueSpecified ? this.TemperatureControlledGoodsIndValue : (CcIndicator?)null;
        set
        {
            this.TemperatureControlledGoodsIndValue = value.GetValueOrDefault();
            this.TemperatureControlledGoodsIndValueSpecified = value.HasValue;
        }
    }

    /// <summary>
    /// Max. temperature 
    /// </summary>
    [XmlElement("MaxTemperature")]
    public CcMeasure MaxTemperature { get; set; }

    /// <summary>
    /// Min. temperature 
    /// </summary>
    [XmlElement("MinTemperature")]
    public CcMeasure MinTemperature { get; set; }

    /// <summary>
    /// Ideal temperature 
    /// </summary>
    [XmlElement("IdealTemperature")]
    public CcMeasure IdealTemperature { get; set; }
}
}
