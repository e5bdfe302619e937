namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// The record that opens a Direkte Remittering job.
    /// </summary>
    public interface IOcrStartDirekteRemitteringJobRecord : IOcrStartJobRecord
    {
    }
}
