/*
 * Represents one direct-remittance transaction, built by OcrFile from a single amount-1 record.
 * Amount is read through that record on each access, so it follows later changes made through the
 * record's setters.
 */
using System;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrDirekteRemitteringTransaction : IOcrTransaction
    {
        public OcrDirekteRemitteringTransaction(IOcrDirekteRemitteringAmount1Record amount1)
        {
            if (amount1 == null)
            {
                throw new ArgumentNullException(nameof(amount1));
            }

            Amount1 = amount1;
        }

        public IOcrDirekteRemitteringAmount1Record Amount1 { get; private set; }

        public decimal Amount => Amount1.Amount;
    }
}
