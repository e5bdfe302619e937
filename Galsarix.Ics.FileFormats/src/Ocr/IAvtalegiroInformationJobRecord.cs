namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// The record that opens an Avtalegiro information job.
    /// </summary>
    public interface IAvtalegiroInformationJobRecord : IOcrStartJobRecord
    {
    }
}
