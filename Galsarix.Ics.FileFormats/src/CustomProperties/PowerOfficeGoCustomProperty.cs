/*
 * Defines keys from nameof(SourceSystems.PowerOfficeGo), which gives "PowerOfficeGo" and not the
 * constant's value "PowerOffice Go" with its space. The keys therefore read like
 * "PowerOfficeGo.ContractNumber".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class PowerOfficeGoCustomProperty
{
    public const string PurchaseOrderNumber = nameof(SourceSystems.PowerOfficeGo) + "." + nameof(PurchaseOrderNumber);
    public const string ContractNumber = nameof(SourceSystems.PowerOfficeGo) + "." + nameof(ContractNumber);
    public const string ContactGroups = nameof(SourceSystems.PowerOfficeGo) + "." + nameof(ContactGroups);
    public const string DeliveryType = nameof(SourceSystems.PowerOfficeGo) + "." + nameof(DeliveryType);
    public const string BrandingThemeCode = nameof(SourceSystems.PowerOfficeGo) + "." + nameof(BrandingThemeCode);
    public const string CustomMatchingReference = nameof(SourceSystems.PowerOfficeGo) + "." + nameof(CustomMatchingReference);

    public static class Debtor
    {
        /// <summary>
        /// Inside Debtor, nameof(Debtor) gives "Debtor", so the key is
        /// "Debtor.PowerOfficeGo.ExternalCode".
        /// </summary>
        public const string ExternalCode = $"{nameof(Debtor)}.{nameof(SourceSystems.PowerOfficeGo)}.{nameof(ExternalCode)}";
    }
}
