/*
 * Read-only wrapper over an AutoGiro amount record 2, exposing transaction type and number, a
 * ten-position short debtor name and two 25-position references.
 */
namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrAutogiroAmount2RecordWrapper : OcrRecordWrapperBase, IAutogiroAmount2Record
    {
        public OcrAutogiroAmount2RecordWrapper(OcrRecord record) : base(record)
        {
        }

        public int TransactionType => Record.GetInt32(5, 6);

        public int TransactionNumber => Record.GetInt32(9, 15);
        public string ShortDebtorName => Record.GetString(16, 25);
        public string CreditorReference => Record.GetString(26, 50);
        public string DebtorReference => Record.GetString(51, 75);
    }
}
