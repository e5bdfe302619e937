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
[XmlType("TelecomDetailsType", Namespace="http://www.e2b.no/XMLSchema")]
[DebuggerStepThrough()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
[Description("SubType - TelecomDetails")]
public class TelecomDetailsType
{
    
    [XmlElement("Voucher")]
    public Collection<VoucherType> Voucher
    {
        get => this._voucher;
        set => this._voucher = value;
    }

    [XmlIgnore]
    public bool VoucherSpecified => this.Voucher != null && this.Voucher.Count > 0;
    
    [XmlIgnore]
    private Collection<VoucherType> _voucher;
}
}
