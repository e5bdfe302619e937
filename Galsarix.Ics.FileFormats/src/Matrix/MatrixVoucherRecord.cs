/*
 * One posting line of a Matrix voucher: type 110, nine fields. Setters throw
 * ArgumentOutOfRangeException on width violations rather than truncating. The exception is the
 * text, which is cut to 40 characters. The account number must be exactly four characters and not
 * null. Department (at most 3), customer (at most 8) and project (at most 8) may be null.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Matrix
{
    public class MatrixVoucherRecord : MatrixCsvRecord
    {
        private const int FieldCount = 9;
        public MatrixVoucherRecord(int lineNumber) : base(lineNumber, MatrixRecordType.VoucherRecord, FieldCount)
        {
        }

        public string AccountNumber { get { return this[1]; } set { if (value == null || value.Length != 4) throw new ArgumentOutOfRangeException(nameof(value), "The account number must be 4 digits"); this[1] = value; } }
        public string DepartmentCode { get { return this[2]; } set { if (value != null && value.Length > 3) throw new ArgumentOutOfRangeException(nameof(value), "Department code can not have more than 3 digits"); this[2] = value; } }
        public string CustomerNumber { get { return this[3]; } set { if (value != null && value.Length > 8) throw new ArgumentOutOfRangeException(nameof(value), "Customer number can not have more than 8 digits"); this[3] = value; } }
        /// <summary>
        /// Stored with two decimals through the base Set helper and read back with ToDecimal.
        /// </summary>
        public decimal Amount { get { return this[4].ToDecimal(); } set { Set(4, value); } }
        public string TaxCode { get { return this[5]; } set { this[5] = value; } }
        public string InvoiceNumber { get { return this[6]; } set { this[6] = value; } }
        public string Text { get { return this[7]; } set { this[7] = value.MaxLength(40); } }
        public string ProjectCode { get { return this[8]; } set { if (value != null && value.Length > 8) throw new ArgumentOutOfRangeException(nameof(value), "Project code can not have more than 8 digits"); this[8] = value; } }
    }
}
