namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// The record that closes an Avtalegiro information job.
    /// </summary>
    public interface IOcrStopAvtalegiroJobRecord : IOcrStopJobRecord
    {
    }
}
