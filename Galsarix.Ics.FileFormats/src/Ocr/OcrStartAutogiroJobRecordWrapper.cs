/*
 * An Autogiro job start record with the generic start layout, inherited unchanged. Its own
 * interface lets OcrFile open an AutogiroJobInfo instead of a plain job.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrStartAutogiroJobRecordWrapper : OcrStartJobRecordWrapper, IOcrStartAutogiroJobRecord
    {
        public OcrStartAutogiroJobRecordWrapper(OcrRecord record) : base(record)
        {
        }
    }
}
