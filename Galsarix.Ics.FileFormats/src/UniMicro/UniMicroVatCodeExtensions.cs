using System;

using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro;

public static class UniMicroVatCodeExtensions
{
    /// <summary>
    /// Maps an invoice line VAT code to the shared VAT class and throws NotSupportedException for
    /// any code with no case below.
    /// </summary>
    public static VatClass ToVatClass( this UniMicroInvoiceLineVatCode vatCode )
    {
        switch ( vatCode )
        {
            // The zero value is grouped with HighVatIncluded, so an unset code counts as high VAT.
            case 0:
            case UniMicroInvoiceLineVatCode.HighVatIncluded:
                return VatClass.HighVat;

            case UniMicroInvoiceLineVatCode.MidVatExcluded:
            case UniMicroInvoiceLineVatCode.MidVatIncluded:
                return VatClass.MidVat;

            case UniMicroInvoiceLineVatCode.LowVatExcluded:
            case UniMicroInvoiceLineVatCode.LowVatIncluded:
                return VatClass.LowVat;


            case UniMicroInvoiceLineVatCode.VatFree:
                return VatClass.VatFree;

            case UniMicroInvoiceLineVatCode.Exempt:
                return VatClass.Exempt;

            case UniMicroInvoiceLineVatCode.None:
                return VatClass.NoVat;

            default:
                throw new NotSupportedException( "Unsupported VAT code " + vatCode );
        }
    }
}
