/*
 * Adds a CaseNumber column to UniMicro transaction records and builds a Kid for debtor lines from
 * the KidFormat template.
 */
using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public class SyteVoUniMicroTransactionVoucherRecord : UniMicroTransactionVoucherRecord
    {
        public SyteVoUniMicroTransactionVoucherRecord(int number) : base(number)
        {
        }

        public SyteVoUniMicroTransactionVoucherRecord(int number, string line, char separator) : base(number, line, separator)
        {
        }

        public string CaseNumber => this[23];

        public string KidFormat { get; set; }

        /// <summary>
        /// Null unless the ledger is Debtor and KidFormat is set; "{CaseNumber}" in the template is
        /// replaced by column 23 before the Kid is generated.
        /// </summary>
        public override string Kid =>
            LedgerType == LedgerType.Debtor && KidFormat.IsNotNullOrEmpty()
            ? FileFormats.Kid.GenerateStandardKid(KidFormat.Replace("{CaseNumber}", CaseNumber), AccountNumber, ((ILedgerTransaction)this).InvoiceNumber, Date)
            : null;
    }
}
