using System.CodeDom.Compiler;
using System;
using System.Xml.Serialization;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Serializable]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [XmlType("PartyRoleType", Namespace = "http://www.e2b.no/XMLSchema")]
    public enum PartyRoleType
    {
        Consignor,
        Consignee,
        DespatchParty,
        DeliveryParty,
        OrderingParty,
        FreightPayer,
        CashOnDeliveryPayee,
        BondedWarehouseParty,
        Forwarder,
        TransportCompany,
        Exporter,
        Importer,
        MessageRecipient,
        MessageSender,
        DespatchingAgent,
        ReceivingAgent,
        InvitedTransportCompany,
        Supplier,
    }
}
