/*
 * Item categories one to four, with Unknown as the zero default.
 */
namespace Galsarix.Ics.FileFormats.SmartEdge
{
    public enum SmartEdgeItemType
    {
        Unknown = 0,

        ProductOrStockItem = 1,

        Service = 2,

        RawMaterial = 3,

        FreightOrDeliveryCharges = 4
    }
}
