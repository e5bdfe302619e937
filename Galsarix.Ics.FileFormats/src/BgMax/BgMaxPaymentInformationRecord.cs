/*
 * Exposes the text of a BgMax payment information record, taken from positions 3 to 52 of the
 * line.
 */
using System;

namespace Galsarix.Ics.FileFormats.BgMax
{
    public class BgMaxPaymentInformationRecord : BgMaxRecord
    {
        public BgMaxPaymentInformationRecord(String record, int lineNumber) : base(record, lineNumber)
        {
        }

        public String Text { get => GetField(3, 52); }
    }
}
