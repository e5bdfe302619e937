/*
 * Models a fixed-width invoice voucher record. The parameterless constructor sets the invoice
 * transaction code, and the parsing constructor rejects records whose parsed code differs.
 * DiscountTerms reads and writes the field bounded by 46 and 50.
 */
using System;

namespace Galsarix.Ics.FileFormats.SgFinans
{
    public class SgFinansInvoiceRecord : SgFinansVoucherRecord
    {
        public SgFinansInvoiceRecord()
        {
            TransactionCode = TransactionCodeInvoice;
        }

        public SgFinansInvoiceRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // This is checked after the base constructor has parsed the line, so the code tested
            // is the one read from the record.
            if (TransactionCode != TransactionCodeInvoice)
            {
                throw new Exception("Invalid transaction code " + TransactionCode);
            }
        }

        public string DiscountTerms
        {
            get => GetField(46, 50);
            set => SetField(46, 50, value);
        }
    }
}
