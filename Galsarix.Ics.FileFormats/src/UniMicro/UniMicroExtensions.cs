/*
 * Translates internal VAT classifications into UniMicro VAT codes. One overload combines a VAT
 * class with the direction of the amount, and the other maps a plain VAT rate.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public static class UniMicroExtensions
    {
        public static UniMicroVatCode? ToUniMicro(this VatClass vatClass, AmountClass amountClass)
        {
            // Amounts with class None get NoVatUsage whatever the VAT class. Only outbound amounts
            // look at the VAT class, and every other amount class yields null.
            switch (amountClass)
            {
                case AmountClass.None:
                    return UniMicroVatCode.NoVatUsage;
                case AmountClass.Outbound:
                    // For example, High with Outbound gives OutboundVatHigh, and a VAT class
                    // outside the five listed throws.
                    switch (vatClass)
                    {
                        case VatClass.Export:
                            return UniMicroVatCode.VatFree;
                        case VatClass.Foreign:
                            return UniMicroVatCode.OutsideVatArea;
                        case VatClass.Low:
                            return UniMicroVatCode.OutboundVatLow;
                        case VatClass.Mid:
                            return UniMicroVatCode.OutboundVatMid;
                        case VatClass.High:
                            return UniMicroVatCode.OutboundVatHigh;
                        default:
                            throw new NotImplementedException($"VAT class {vatClass} is not known");
                    }
                default: return null;
            }
        }

        /// <summary>
        /// Unlike the first overload, this one never yields null or OutsideVatArea; Free maps to
        /// VatFree and an unknown rate throws.
        /// </summary>
        public static UniMicroVatCode ToUniMicro(this VatRate rate)
        {
            switch (rate)
            {
                case VatRate.Free: return UniMicroVatCode.VatFree;
                case VatRate.Low: return UniMicroVatCode.OutboundVatLow;
                case VatRate.Mid: return UniMicroVatCode.OutboundVatMid;
                case VatRate.High: return UniMicroVatCode.OutboundVatHigh;
                default: throw new NotImplementedException($"VAT rate {rate} is not known");
            }
        }
    }
}
