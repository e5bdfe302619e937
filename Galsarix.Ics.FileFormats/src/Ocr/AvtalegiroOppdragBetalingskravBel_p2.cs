/*
 * Wraps an OcrRecord as amount record 2 of a payment claim assignment, with format code NY,
 * service 21, type 2 and record type 31. It holds the transaction number that links it to amount
 * record 1, a short name and an external reference; both text fields start empty.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragBetalingskravBeløp2 : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragBetalingskravBeløp2(OcrRecord record) : base(record)
        {
        }

        public AvtalegiroOppdragBetalingskravBeløp2() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.TypeNumber = 2;
            Record.RecordType = 31;

            ForkortetNavn = "";
            Fremmedreferanse = "";
        }

        public int Transaksjonsnummer
        {
            get { return Record.GetInt32(9, 15); }
            set { Record.SetValue(9, 15, value); }
        }

        /// <summary>
        /// Ten positions, 16–25; the payment claim writer cuts debtor names to that length before
        /// assigning.
        /// </summary>
        public string ForkortetNavn
        {
            get { return Record.GetString(16, 25); }
            set { Record.SetValue(16, 25, value, true); }
        }

        /// <summary>
        /// Positions 51–75, 25 characters.
        /// </summary>
        public string Fremmedreferanse
        {
            get { return Record.GetString(51, 75); }
            set { Record.SetValue(51, 75, value, false); }
        }
    }
}
