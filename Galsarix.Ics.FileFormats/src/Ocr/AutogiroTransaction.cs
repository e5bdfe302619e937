/*
 * Pairs a required first amount record with an optional second one; the transaction Amount comes
 * from the first record alone.
 */
using System;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AutogiroTransaction : IOcrTransaction
    {
        public AutogiroTransaction(IAutogiroAmount1Record amount1)
        {
            if (amount1 == null)
            {
                throw new ArgumentNullException(nameof(amount1));
            }

            Amount1 = amount1;
        }

        public IAutogiroAmount1Record Amount1 { get; private set; }
        public IAutogiroAmount2Record Amount2 { get; set; }

        public decimal Amount => Amount1.Amount;
    }
}
