/*
 * Stop record of 39 positions: a date at 10 to 17, the invoice count at 18 to 26, and the invoice
 * sum at 27 to 39, ending at the record length.
 */
using System;

namespace Galsarix.Ics.FileFormats.SveaFinans
{
    public class SveaStopRecord : SveaFileRecord
    {
        public SveaStopRecord(int creditorNumber)
            : base(39, SveaRecordType.StopRecord, creditorNumber)
        { }

        public DateTime Today
        {
            get => GetDate(10);
            set => SetDate(10, value);
        }

        public int InvoiceCount
        {
            get => GetInt32(18, 26);
            set => SetInt32(18, 26, value);
        }

        public decimal InvoiceSum
        {
            get => GetDecimal(27, 39);
            set => SetDecimal(27, 39, value);
        }
    }
}
