/*
 * Wraps a direct-remittance amount-1 record (service 4, record type 30) with read and write
 * properties mapped to fixed column ranges of the underlying OcrRecord. Each setter rewrites those
 * columns in the shared record, so Raw and every transaction holding this wrapper see the change;
 * OcrDirekteRemitteringTransaction reads Amount through it.
 */
using System;
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrDirekteRemitteringAmount1RecordWrapper : OcrRecordWrapperBase, IOcrDirekteRemitteringAmount1Record
    {
        public OcrDirekteRemitteringAmount1RecordWrapper(OcrRecord record) : base(record)
        {
        }

        public int TransactionType
        {
            get
            {
                // Columns 5–6 are also the header TypeNumber, so setting this changes that value
                // as well.
                return Record.GetInt32(5, 6);
            }
            set
            {
                Record.SetValue(5, 6, value);
            }
        }

        public int TransactionNumber
        {
            get
            {
                return Record.GetInt32(9, 15);
            }
            set
            {
                Record.SetValue(9, 15, value);
            }
        }

        public DateTime SettleDate
        {
            get
            {
                return Record.GetDate(16, 21);
            }
            set
            {
                Record.SetValue(16, 21, value);
            }
        }

        public decimal Amount
        {
            get
            {
                return Record.GetAmount(33, 49);
            }
            set
            {
                Record.SetAmount(33, 49, value);
            }
        }

        public string Kid
        {
            get
            {
                return Record.GetString(50, 74);
            }
            set
            {
                Record.SetValue(50, 74, value);
            }
        }

        public override string ToString()
        {
            // The amount gets grouping and two decimals: 1234567.5 prints as 1,234,567.50 under a
            // culture with comma grouping and dot decimals.
            return $"Direkte Remittering Transaction {TransactionNumber}, amount {Amount:#,###,##0.00}, KID {Kid}";
        }
    }
}
