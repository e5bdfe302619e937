/*
 * Pairs a required first amount record with an optional second one. The transaction amount comes
 * only from the first record.
 */
using System;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrTransaction : IOcrTransaction
    {
        public OcrTransaction(IOcrAmount1Record amount1)
        {
            if (amount1 == null)
            {
                throw new ArgumentNullException(nameof(amount1));
            }
            Amount1 = amount1;
        }

        public IOcrAmount1Record Amount1 { get; }

        public IOcrAmount2Record Amount2 { get; set; }

        public decimal Amount => Amount1.Amount;
    }
}
