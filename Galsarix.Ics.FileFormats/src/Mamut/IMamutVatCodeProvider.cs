using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Mamut
{
    /// <summary>
    /// Provides tax codes in Mamut format...
    /// </summary>
    public interface IMamutVatCodeProvider
    {
        /// <summary>
        /// VAT should not be taken into consideration
        /// </summary>
        int? None { get; }

        /// <summary>
        ///  VAT is zero
        /// </summary>
        int NoVat { get; }

        /// <summary>
        /// VAT is on high rate (“OutgoingHigh”)
        /// </summary>
        int HighVat { get; }

        /// <summary>
        /// VAT is on medium rate (“OutgoingMid”)
        /// </summary>
        int MediumVat { get; }

        /// <summary>
        /// Sale to a customer outside the VAT area (“Exclusive”)
        /// </summary>
        int OutsideVatArea { get; }

        /// <summary>
        /// VAT is on low rate (“OutgoingLow”)
        /// </summary>
        int LowVat { get; }

        /// <summary>
        /// Gets the tax code for the given VAT class.
        /// </summary>
        int? GetTaxCode(VatClass vatClass);
    }
}
