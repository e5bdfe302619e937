/*
 * Opening record of a voucher: type 100, with the voucher date in field 1, formatted by the base
 * class's dd.MM.yyyy helpers, and a text in field 2.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Matrix
{
    public class MatrixVoucherHeaderRecord : MatrixCsvRecord
    {
        private const int FieldCount = 3;
        public MatrixVoucherHeaderRecord(int lineNumber) : base(lineNumber, MatrixRecordType.VoucherHeader, FieldCount)
        {
        }

        public DateTime VoucherDate { get { return GetDate(1); } set { SetDate(1, value); } }
        public string Text { get { return this[2]; } set { this[2] = value; } }
    }
}
