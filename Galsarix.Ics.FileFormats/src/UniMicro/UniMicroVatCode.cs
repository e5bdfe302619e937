/*
 * VAT codes with explicit values that leave gaps; zero means no VAT is used, and no member has 9
 * or 14 to 30.
 */
namespace Galsarix.Ics.FileFormats.UniMicro
{
    public enum UniMicroVatCode
    {
        NoVatUsage = 0,

        InboundVat = 1,

        InboundVatWithInvestmentFee = 2,

        OutboundVatHigh = 3,

        InboundVatWithInvestmentFeeZeroRate = 4,

        VatFree = 5,

        InboundFeeWithDeviantVat = 6,

        InboundFeeWithDeviantVatAndDeviantInvestmentFee = 7,

        OutboundFeeWithDeviantVat = 8,

        OutsideVatArea = 10,

        InboundFeeLowRate = 11,

        InboundInvestmentFeeLowRate = 12,

        OutboundFeeLowRate = 13,

        /// <summary>
        /// Outbound mid and low rates sit at 31 and 33, and export sits at 52, so convert these
        /// codes by value and never by position.
        /// </summary>
        OutboundVatMid = 31,

        OutboundVatLow = 33,

        VatFreeExport = 52
    }
}
