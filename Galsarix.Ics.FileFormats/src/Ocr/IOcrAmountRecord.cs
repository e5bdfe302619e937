/*
 * Common base for OCR amount records; it adds only a transaction type number.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public interface IOcrAmountRecord : IOcrRecord, IFixedFieldLengthLine
    {
        int TransactionType { get; }
    }
}
