/*
 * Supplies the Mamut VAT code for each VAT class as overridable properties. GetTaxCode maps a
 * class to its code through those properties, so a subclass that overrides a code also changes
 * what GetTaxCode returns.
 */
using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats.Mamut
{
    public class MamutVatCodeProvider : IMamutVatCodeProvider
    {
        public virtual int? None => 1;

        public virtual int NoVat => 1;

        public virtual int HighVat => 10;

        public virtual int MediumVat => 11;

        public virtual int OutsideVatArea => 90;

        public virtual int LowVat => 108;

        /// <summary>
        /// Any class not listed, VatClass.None included, throws NotSupportedException.
        /// </summary>
        public int? GetTaxCode(VatClass vatClass)
        {
            if (vatClass == VatClass.UnknownVat) { return None; }
            if (vatClass == VatClass.NoVat) { return NoVat; }
            if (vatClass == VatClass.HighVat) { return HighVat; }
            if (vatClass == VatClass.MediumVat) { return MediumVat; }
            if (vatClass == VatClass.OutsideVatArea) { return OutsideVatArea; }
            if (vatClass == VatClass.LowVat) { return LowVat; }
            throw new NotSupportedException("VAT class " + vatClass.ToString() + " is not supported");
        }
    }
}
