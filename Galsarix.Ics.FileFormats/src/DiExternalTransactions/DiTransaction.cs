/*
 * Pairs the 02 record that opens a DI transaction with the optional 03 record that completes it.
 */
using System;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
    public class DiTransaction
    {
        /// <summary>
        /// Record2 is required here, but its setter accepts any value later, and Record3 stays null
        /// until a 03 record arrives.
        /// </summary>
        public DiTransaction(DiExternalTransaction02Record record2)
        {
            if (record2 == null)
            {
                throw new ArgumentNullException("record2");
            }

            Record2 = record2;
        }

        public DiExternalTransaction02Record Record2 { get; set; }
        public DiExternalTransaction03Record Record3 { get; set; }
    }
}
