namespace Galsarix.Ics.Library
{
    public static class VatClassExtensions
    {
        /// <summary>
        /// False when the VAT class was not given or not decided; true for every class that
        /// names a VAT treatment.
        /// </summary>
        public static bool HasKnownVat(this VatClass vatClass) => vatClass switch
        {
            VatClass.None => false,
            VatClass.Unknown => false,
            VatClass.UnknownVat => false,
            VatClass.Unspecified => false,
            VatClass.NotDefined => false,
            VatClass.Undecided => false,
            _ => true
        };
    }
}
