/*
 * Wraps an OcrRecord as the deletion request start record (format code NY, service 21, type 36,
 * record type 20), with no field accessors.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragSletteanmodningerStart : OcrRecordWrapperBase
    {
        public AvtalegiroOppdragSletteanmodningerStart(OcrRecord record) : base(record)
        {
        }

        public AvtalegiroOppdragSletteanmodningerStart() : base(new OcrRecord())
        {
            Record.FormatCode = "NY";
            Record.Service = 21;
            Record.TypeNumber = 36;
            Record.RecordType = 20;
        }
    }
}
