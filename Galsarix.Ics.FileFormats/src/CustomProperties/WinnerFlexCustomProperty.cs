/*
 * ShopGuid is a WinnerFlex key under "WinnerFlex.", while the debtor-level keys start with
 * "Debtor.WinnerFlex.".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    /// <summary>
    /// https://na.docs.iqmatix.com/webshop/api/
    /// </summary>
    public class WinnerFlexCustomProperty
    {
        private const string Prefix = "WinnerFlex.";
        public const string ShopGuid = "WinnerFlex.ShopGuid";
        public const string DebtorShopGuid = "Debtor.WinnerFlex.ShopGuid";
        public const string DebtorFreeText = "Debtor.WinnerFlex.DebtorFreeText";
        /// <summary>
        /// The value ends in "DeliveryTimeDays", without the word Debtor that the member name has.
        /// </summary>
        public const string DebtorDeliveryTimeDays = "Debtor.WinnerFlex.DeliveryTimeDays";
        public const string DebtorDiscountPercentage = "Debtor.WinnerFlex.DebtorDiscountPercentage";
    }
}
