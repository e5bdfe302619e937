/*
 * Wraps an OcrRecord as deletion request record 1 (format code NY, service 21, type 93, record
 * type 30), with no field accessors beyond the base.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragSletteanmodningerSlettepost1 : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragSletteanmodningerSlettepost1(OcrRecord record) : base(record)
        {
        }

        public AvtalegiroOppdragSletteanmodningerSlettepost1() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.TypeNumber = 93;
            Record.RecordType = 30;
        }
    }
}
