/*
 * Holds two public string key constants.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public static class PelreTiaCustomProperty
    {
        private const string Prefix                                     = "Pelretia.";
        /// <summary>
        /// Concatenating consts is itself const, giving Pelretia.ExternalCustomerNumber.
        /// </summary>
        public const string ExternalCustomerNumber                      = Prefix + "ExternalCustomerNumber";
        /// <summary>
        /// Spelled in full with a Debtor. prefix; Prefix is not used here.
        /// </summary>
        public const string DebtorExternalCustomerNumberSourceSystem    = "Debtor.Pelretia.ExternalCustomerSourceSystem";
    }
}
