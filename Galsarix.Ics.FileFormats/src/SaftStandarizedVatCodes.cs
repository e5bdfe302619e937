/*
 * Maps each supported VatClass to its standardized numeric VAT code and back. The two switches
 * hold the same seven pairs, so a class converted to a code converts back to the same class.
 * Values outside those pairs throw in either direction.
 */
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class SaftStandarizedVatCodes
    {
        /// <summary>
        /// Only seven classes are mapped, and any other VatClass throws, for example
        /// FullHighOutgoing gives 6 and an unlisted class stops the export.
        /// </summary>
        public static long VatCodeFromVatClass(VatClass vatClass)
        {
            switch (vatClass)
            {

                 case VatClass.FullHighOutgoing:
                     return 6;

                 case VatClass.FullMediumOutgoing:
                     return 5;

                 case VatClass.NoSales:
                     return 33;

                 case VatClass.SalesExempt:
                     return 31;

                 case VatClass.FullHighIncoming:
                     return 3;

                 case VatClass.FullMediumFoodIncoming:
                    return 52;

                case VatClass.FullLowIncome:
                    return 7;

                default:
                    throw new System.Exception("VatClass " + vatClass + " is not supported");
            }
        }

        /// <summary>
        /// This is an extension on a nullable long, so it can be called directly on an optional
        /// code. A null code matches no case and throws just like an unknown number.
        /// </summary>
        public static VatClass VatClassFromVatCode(this long? saftVatCode)
        {
            switch (saftVatCode)
            {
                case 3L:
                    return VatClass.FullHighIncoming;
                case 5L:
                    return VatClass.FullMediumOutgoing;
                case 6L:
                    return VatClass.FullHighOutgoing;
                case 7L:
                    return VatClass.FullLowIncome;
                case 31L:
                    return VatClass.SalesExempt;
                case 33L:
                    return VatClass.NoSales;
                case 52L:
                    return VatClass.FullMediumFoodIncoming;
                default:
                    throw new System.Exception($"{nameof(saftVatCode)} {saftVatCode} is not supported");
            }
        }
    }

}
