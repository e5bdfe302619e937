/*
 * Minimal view of an OCR transaction that exposes only its amount.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public interface IOcrTransaction
    {
        decimal Amount { get; }
    }
}
