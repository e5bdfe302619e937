/*
 * Reads UniMicro transaction files with extra rules. When a record carries both Dimension6 and
 * Dimension7, that pair becomes the voucher number and marks the voucher as a debit supplier
 * invoice. Every record the reader creates receives the reader's KidFormat, so each record can
 * build its own Kid.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public class SyteVoUniMicroFileReader : UniMicroFileReader
    {
        public SyteVoUniMicroFileReader()
        {
        }

        /// <summary>
        /// Unity resolves the reader through this constructor, so the encoding comes from the
        /// container.
        /// </summary>
        [InjectionConstructor]
        public SyteVoUniMicroFileReader(Encoding encoding)
            : base(encoding)
        {
        }

        /// <summary>
        /// The reader copies this into each record when it creates it, so set it before reading;
        /// records created earlier keep the value they were given.
        /// </summary>
        public string KidFormat { get; set; }

        protected override string GetVoucherNumber(UniMicroTransactionVoucherRecord transactionVoucherRecord)
        {
            if (transactionVoucherRecord.Dimension6.IsNotNullOrEmpty() && transactionVoucherRecord.Dimension7.IsNotNullOrEmpty())
            {
                // The two values are joined with no separator, e.g. "AB" and "123" give "AB123".
                return transactionVoucherRecord.Dimension6 + transactionVoucherRecord.Dimension7;
            }
            return base.GetVoucherNumber(transactionVoucherRecord);
        }

        protected override VoucherType GetVoucherType(IReadOnlyCollection<UniMicroTransactionVoucherRecord> transactionVoucherRecords)
        {
            if (transactionVoucherRecords.Any(t => t.Dimension6.IsNotNullOrEmpty() && t.Dimension7.IsNotNullOrEmpty()))
            {
                return VoucherType.DebitSupplierInvoice;
            }
            return base.GetVoucherType(transactionVoucherRecords);
        }

        protected override UniMicroTransactionVoucherRecord CreateTransactionRecord(int number, string line, char separator)
        {
            return new SyteVoUniMicroTransactionVoucherRecord(number, line, separator) { KidFormat = this.KidFormat };
        }
    }
}
