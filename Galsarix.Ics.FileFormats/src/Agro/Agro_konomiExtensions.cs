using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Agro
{
    public static class AgroØkonomiExtensions
    {
        /// <summary>
        /// The Agro Økonomi tax code of an outgoing VAT class; classes without VAT give NoVat.
        /// </summary>
        public static AgroØkonomiTaxCode ToAgroØkonomiTaxCode(this VatClass vatClass)
        {
            switch (vatClass)
            {
                case VatClass.High:
                case VatClass.HighRate:
                case VatClass.HighVat:
                case VatClass.OutgoingHigh:
                case VatClass.OutboundTaxHigh:
                case VatClass.FullHighOutgoing:
                case VatClass.Outgoing25:
                    return AgroØkonomiTaxCode.High;
                case VatClass.Mid:
                case VatClass.MidVat:
                case VatClass.Medium:
                case VatClass.MediumVat:
                case VatClass.Middle:
                case VatClass.OutboundTaxMid:
                case VatClass.FullMediumOutgoing:
                    return AgroØkonomiTaxCode.Mid;
                case VatClass.Low:
                case VatClass.LowRate:
                case VatClass.LowVat:
                case VatClass.OutgoingLow:
                case VatClass.OutboundTaxLow:
                    return AgroØkonomiTaxCode.Low;
                case VatClass.Exempt:
                case VatClass.Free:
                case VatClass.Export:
                    return AgroØkonomiTaxCode.Exempt;
                case VatClass.Foreign:
                    return AgroØkonomiTaxCode.HighForeign;
                case VatClass.None:
                case VatClass.NotDefined:
                case VatClass.NoVat:
                case VatClass.NoTax:
                case VatClass.OutboundNoVat:
                case VatClass.NotVatRelatedButRelevantForReports:
                case VatClass.NotVatRelatedNorNoChangesInDecimalFormat:
                case VatClass.NotVatRelatedOrZeroPercent:
                case VatClass.IncomingWithoutVatNotVatRelatedArticle:
                    return AgroØkonomiTaxCode.NoVat;
                default:
                    throw new NotSupportedException($"VAT class {vatClass} not yet supported");
            }
        }
    }
}
