/*
 * Wraps an OcrRecord as deletion request record 2 (format code NY, service 21, type 93, record
 * type 31), with no field accessors beyond the base.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragSletteanmodningerSlettepost2 : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragSletteanmodningerSlettepost2(OcrRecord record) : base(record)
        {
        }

        public AvtalegiroOppdragSletteanmodningerSlettepost2() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.TypeNumber = 93;
            Record.RecordType = 31;
        }
    }
}
