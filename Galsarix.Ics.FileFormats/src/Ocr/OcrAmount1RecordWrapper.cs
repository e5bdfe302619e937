/*
 * Wraps an OcrRecord as amount record 1 of an OCR transaction, reading and writing its fields at
 * fixed column ranges through the base record's typed getters and setters. Settlement details
 * (date, central, day code, partial settlement, serial number) sit between the transaction number
 * and the amount, and the 25-position KID follows the amount.
 */
using System;
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrAmount1RecordWrapper : OcrRecordWrapperBase, IOcrAmount1Record
    {
        public OcrAmount1RecordWrapper(OcrRecord record) : base(record)
        {
        }

        public int TransactionType
        {
            get { return Record.GetInt32(5, 6); }
            set { Record.SetValue(5, 6, value); }
        }

        public int TransactionNumber
        {
            get { return Record.GetInt32(9, 15); }
            set { Record.SetValue(9, 15, value); }
        }

        public DateTime SettleDate
        {
            get { return Record.GetDate(16, 21); }
            set { Record.SetValue(16, 21, value); }
        }

        public int CentralId
        {
            get { return Record.GetInt32(22, 23); }
            set { Record.SetValue(22, 23, value); }
        }

        public int DayCode
        {
            get { return Record.GetInt32(24, 25); }
            set { Record.SetValue(24, 25, value); }
        }

        public int PartialSettlementNumber
        {
            // A single position, so only values 0–9 fit.
            get { return Record.GetInt32(26, 26); }
            set { Record.SetValue(26, 26, value); }
        }

        public int SerialNumber
        {
            get { return Record.GetInt32(27, 31); }
            set { Record.SetValue(27, 31, value); }
        }

        public decimal Amount
        {
            // Positions 32–49, one position wider than in the payment claim amount record.
            get { return Record.GetAmount(32, 49); }
            set { Record.SetAmount(32, 49, value); }
        }

        public string Kid
        {
            get { return Record.GetString(50, 74); }
            set { Record.SetValue(50, 74, value, false); }
        }

        /// <summary>
        /// Formatted with the current culture, so an amount of 1234.5 shows as 1,234.50 under an
        /// English culture.
        /// </summary>
        public override string ToString()
        {
            return
                $"Transaction {TransactionNumber}, amount {Amount:#,###,##0.00}, KID {Kid}";
        }
    }
}
