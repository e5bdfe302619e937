/*
 * Wraps an OcrRecord as one KID change line (format code NY, service 21, type 69, record type 26),
 * holding a running number and the old and new KID in adjoining 25-position fields; only a fresh
 * record can be created.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragEndreKidFastBetalingsoppdragRecord : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragEndreKidFastBetalingsoppdragRecord() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.TypeNumber = 69;
            Record.RecordType = 26;
        }

        /// <summary>
        /// The KID change writer numbers these from 1 in the order the accepted vouchers appear.
        /// </summary>
        public int FboLøpenummer
        {
            get { return Record.GetInt32(9, 15); }
            set { Record.SetValue(9, 15, value); }
        }

        public string GammelKid
        {
            get { return Record.GetString(16, 40); }
            set { Record.SetValue(16, 40, value, false); }
        }

        public string NyKid
        {
            get { return Record.GetString(41, 65); }
            set { Record.SetValue(41, 65, value, false); }
        }
    }
}
