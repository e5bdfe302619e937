namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// The record that closes a Direkte Remittering job.
    /// </summary>
    public interface IOcrStopDirekteRemitteringJobRecord : IOcrStopJobRecord
    {
    }
}
