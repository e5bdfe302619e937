using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
[Serializable()]
[DesignerCategory("code")]
[XmlType("standardFreightType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
public class StandardFreightType
{

    /// <summary>
    /// Transport company specification.
    /// </summary>
    [Required]
    [XmlElement("CargoCarrier")]
    public CargoCarrierType CargoCarrier { get; set; }

    /// <summary>
    /// Cargo specified (package type and number of packages).
    /// </summary>
    [Required]
    [XmlElement("Cargo")]
    public Collection<CargoType> Cargo
    {
        get => this._cargo;
        set => this._cargo = value;
    }

    /// <summary>
    /// Dangerous goods specification.
    /// </summary>
    [XmlElement("DangerousGoods")]
    public Collection<DangerousGoodsType> DangerousGoods
    {
        get => this._dangerousGoods;
        set => this._dangerousGoods = value;
    }

    [XmlIgnore]
    public bool DangerousGoodsSpecified => this.DangerousGoods != null && this.DangerousGoods.Count > 0;

    /// <summary>
    /// Driver's name.
    /// </summary>
    [XmlElement("DriverName")]
    public Collection<string> DriverName
    {
        get => this._driverName;
        set => this._driverName = value;
    }

    [XmlIgnore]
    public bool DriverNameSpecified => this.DriverName != null && this.DriverName.Count > 0;
    
    [XmlIgnore]
    private Collection<CargoType> _cargo;
    
    [XmlIgnore]
    private Collection<DangerousGoodsType> _dangerousGoods;
    
    [XmlIgnore]
    private Collection<string> _driverName;
}
}
