using System;

using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro;

public static class UniMicroVatCodeExtensions
{
    /// <summary>
    /// The file's code for each invoice line VAT code, in enum order, as the enum's comments give
    /// them; from MidVatExcluded on they differ from the enum values.
    /// </summary>
    private static readonly string[] InvoiceLineFileCodes = { "0", "1", "2", "3", "5", "6", "8", "9", "NONE" };

    public static string ToFileCode( this UniMicroInvoiceLineVatCode vatCode ) => InvoiceLineFileCodes[ ( int ) vatCode ];

    /// <summary>
    /// Reads a line VAT code from the file's code and throws NotSupportedException for a code the
    /// format does not have.
    /// </summary>
    public static UniMicroInvoiceLineVatCode ToUniMicroInvoiceLineVatCode( this string fileCode )
    {
        var index = Array.IndexOf( InvoiceLineFileCodes, fileCode?.Trim() );
        return index >= 0 ? ( UniMicroInvoiceLineVatCode ) index : throw new NotSupportedException( "Unsupported VAT code " + fileCode );
    }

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
