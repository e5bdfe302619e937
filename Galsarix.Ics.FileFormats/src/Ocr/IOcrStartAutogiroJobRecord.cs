namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// The record that opens an Autogiro job.
    /// </summary>
    public interface IOcrStartAutogiroJobRecord : IOcrStartJobRecord
    {
    }
}
