/*
 * Defines shipment keys as literals under "Shipment.".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class ShipmentCustomProperty
{
    public const string ShippedQuantity = "Shipment.ShippedQuantity";
    public const string PackageTrackingNumber = "Shipment.PackageTrackingNumber";
    public const string LocationId = "Shipment.LocationId";
    public const string LocationName = "Shipment.LocationName";
    public const string InvoiceTypeCode = "Shipment.InvoiceTypeCode";
    /// <summary>
    /// The inventory keys add a nested "Inventory." segment.
    /// </summary>
    public const string InventoryTypeCode = "Shipment.Inventory.TypeCode";
    public const string InventoryReferenceNumber = "Shipment.Inventory.ReferenceNumber";
    public const string ShippedVolume = "Shipment.ShippedVolume";
    public const string ShippedWeight = "Shipment.ShippedWeight";
    public const string ShipmentNumber = "Shipment.ShipmentNumber";
    /// <summary>
    /// "Shipment.OrderDate" is distinct from the plain "OrderDate" key in CustomProperty.
    /// </summary>
    public const string OrderDate = "Shipment.OrderDate";
    /// <summary>
    /// These two differ from their identifiers: ShipmentMethodCode is "Shipment.Method" and
    /// ShipmentStatus is "Shipment.ShipmentStatusEnum".
    /// </summary>
    public const string ShipmentMethodCode = "Shipment.Method";
    public const string ShipmentStatus = "Shipment.ShipmentStatusEnum";
}
