/*
 * Maps tax codes to VAT classes in both directions through a dictionary supplied by a subclass.
 * Looking up the code for a class needs exactly one code mapped to that class, or it throws.
 * Looking up the class for a code falls back to Exempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public abstract class TaxCodeProvider : ITaxCodeProvider
    {
        protected abstract Dictionary<string, VatClass> Values { get; }

        #region Implementation of ITaxCodeProvider
        /// <summary>
        /// This is virtual, so a subclass can pick the code from other data on the transaction.
        /// </summary>
        public virtual string Get(ILedgerTransaction transaction)
        {
            return Get(transaction.VatClass);
        }
        public string Get(VatClass vatClass)
        {
            if (this.Values.ContainsValue(vatClass))
            {
                // Single throws InvalidOperationException when two codes map to the same VAT
                // class.
                return this.Values.Single(v => v.Value == vatClass).Key;
            }

            throw new Exception($"VAT class {vatClass} unknown");
        }

        public VatClass Get(string taxCode)
        {
            // A code caught by the "0" default check, or a code missing from the dictionary, gives
            // Exempt rather than an error.
            if (taxCode.IsNullOrDefault("0"))
                return VatClass.Exempt;

            if (this.Values.ContainsKey(taxCode))
                return this.Values[taxCode];

            return VatClass.Exempt;
        }
        #endregion
    }
}
