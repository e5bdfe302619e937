/*
 * Wraps an OcrRecord as amount record 1 of a payment claim assignment, with format code NY,
 * service 21, type 2 and record type 30. The properties read and write fixed column ranges:
 * transaction number, due date, amount and a 25-position KID. The writer pairs each one with an
 * amount record 2 carrying the same transaction number.
 */
using System;
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragBetalingskravBeløp1 : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragBetalingskravBeløp1(OcrRecord record) : base(record)
        {
        }

        public AvtalegiroOppdragBetalingskravBeløp1() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.TypeNumber = 2;
            Record.RecordType = 30;

            // The KID field starts as an empty string, so a record built without a KID still has
            // that field set.
            Kid = "";
        }

        public int Transaksjonsnummer
        {
            get { return Record.GetInt32(9, 15); }
            set { Record.SetValue(9, 15, value); }
        }

        public DateTime Forfallsdato
        {
            get { return Record.GetDate(16, 21); }
            set { Record.SetValue(16, 21, value); }
        }

        public decimal Beløp
        {
            // Positions 33–49, one position narrower than the amount field of
            // OcrAmount1RecordWrapper.
            get { return Record.GetAmount(33, 49); }
            set { Record.SetAmount(33, 49, value); }
        }

        public string Kid
        {
            get { return Record.GetString(50, 74); }
            set { Record.SetValue(50, 74, value, false); }
        }
    }
}
