/*
 * Defines two keys, each "Lightspeed." plus its identifier, for example "Lightspeed.VatId".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class LightspeedPosCustomProperty
{
    public const string VatId = "Lightspeed" + "." + nameof(VatId);
    public const string DivisionId = "Lightspeed" + "." + nameof(DivisionId);
}
