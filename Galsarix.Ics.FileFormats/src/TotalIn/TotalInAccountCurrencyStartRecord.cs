/*
 * Wraps the start record of an account-currency section, reading the creditor account, a
 * three-column currency code and a posting date from fixed positions in the line.
 */
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInAccountCurrencyStartRecord : TotalInRecord
    {
        public TotalInAccountCurrencyStartRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // Only code "10" is accepted when parsing, which is the same code that the
            // parameterless constructor writes for records built in code.
            if (TransactionCode != "10")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInAccountCurrencyStartRecord()
        {
            TransactionCode = "10";
        }

        public string CreditorAccountNumber { get => GetField(3, 38); set => SetField(3, 38, value); }
        public string Currency { get => GetField(39, 41); set => SetField(39, 41, value); }
        /// <summary>
        /// Only the starting column 42 is given here; the width and format of the date come from
        /// GetDate.
        /// </summary>
        public DateTime PostingDate { get => GetDate(42); set => SetDate(42, value); }
    }
}
