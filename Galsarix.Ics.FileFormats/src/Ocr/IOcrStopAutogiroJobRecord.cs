namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// The record that closes an Autogiro job.
    /// </summary>
    public interface IOcrStopAutogiroJobRecord : IOcrStopJobRecord
    {
    }
}
