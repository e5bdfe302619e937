/*
 * Wraps an OcrRecord as the deletion request end record (format code NY, service 21, type 36,
 * record type 88), with no field accessors.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragSletteanmodningerSlutt : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragSletteanmodningerSlutt(OcrRecord record) : base(record)
        {
        }

        public AvtalegiroOppdragSletteanmodningerSlutt() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.TypeNumber = 36;
            Record.RecordType = 88;
        }
    }
}
