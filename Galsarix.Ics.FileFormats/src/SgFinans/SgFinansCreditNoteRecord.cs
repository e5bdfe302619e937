/*
 * Models a fixed-width credit-note voucher record. A new instance stamps the credit-note
 * transaction code, while parsing a line rejects any other code. Amount reads as the negated base
 * amount, and CreditInvoiceNumber reads and writes the field bounded by 46 and 53.
 */
using System;

namespace Galsarix.Ics.FileFormats.SgFinans
{
    public class SgFinansCreditNoteRecord : SgFinansVoucherRecord
    {
        public SgFinansCreditNoteRecord()
        {
            TransactionCode = TransactionCodeCreditNote;
        }

        public SgFinansCreditNoteRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // This runs after the base constructor has parsed the record, so a line carrying any
            // other code fails with that code in the message.
            if (TransactionCode != TransactionCodeCreditNote)
            {
                throw new Exception("Invalid transaction code " + TransactionCode);
            }
        }

        public override decimal Amount
        {
            // The sign is flipped here, so if the base parses 100.00 this returns -100.00.
            get => -base.Amount;
        }

        public string CreditInvoiceNumber
        {
            get => GetField(46, 53);
            set => SetField(46, 53, value);
        }
    }
}
