/*
 * Defines one line-level shipment key, "ShipmentLine.ProductBatchNumber".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class ShipmentLineCustomProperty
{
    public const string BatchNumber = "ShipmentLine.ProductBatchNumber";
}
