/*
 * A direct-remittance job stop record with the generic stop layout; OcrFile accepts it only while
 * a DirekteRemitteringJobInfo is open.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrStopDirekteRemitteringJobRecordWrapper : OcrStopJobRecordWrapper, IOcrStopDirekteRemitteringJobRecord
    {
        public OcrStopDirekteRemitteringJobRecordWrapper(OcrRecord record) : base(record)
        {
        }
    }
}
