/*
 * An Autogiro job stop record that inherits the generic stop layout. Its own interface lets
 * OcrFile check that it closes an Autogiro job.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrStopAutogiroJobRecordWrapper : OcrStopJobRecordWrapper, IOcrStopAutogiroJobRecord
    {
        public OcrStopAutogiroJobRecordWrapper(OcrRecord record) : base(record)
        {
        }
    }
}
