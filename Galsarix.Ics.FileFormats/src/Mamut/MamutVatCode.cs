using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Mamut {
    /// <summary>
    /// Unknown is 0 and NoVat is implicitly 1, so inserting a member before NoVat changes its
    /// value. The other members carry fixed codes. Casting an unlisted number gives an undefined
    /// value, not Unknown.
    /// </summary>
    public enum MamutVatCode {

        /// <summary>
        /// Unknown/unhandled Mamut VAT code
        /// </summary>
        Unknown,

        /// <summary>
        /// No vat
        /// </summary>
        NoVat,

        /// <summary>
        /// High VAT outbound
        /// </summary>
        HighVatOutbound = 10,

        /// <summary>
        /// Medium VAT outbound
        /// </summary>
        MediumVatOutbound = 11,

        /// <summary>
        /// Outside VAT area
        /// </summary>
        OutsideVatArea = 90,

        /// <summary>
        /// High VAT inbound
        /// </summary>
        HighVatInbound = 101,

        /// <summary>
        /// Medium VAT inbound
        /// </summary>
        MediumVatInbound = 102,

        /// <summary>
        /// Low vat outbound
        /// </summary>
        LowVatOutbound = 108,

        /// <summary>
        /// Low vat inbound
        /// </summary>
        LowVatInbound = 109
    }
}
