/*
 * Wraps the end record of an account-currency section, which holds the transaction count, the
 * total amount and a statement reference at fixed column ranges.
 */
namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInAccountCurrencyEndRecord : TotalInRecord
    {
        public TotalInAccountCurrencyEndRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // Parsing rejects any line whose code is not "90", so a misrouted line fails on load
            // instead of being read through this column layout.
            if (TransactionCode != "90")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInAccountCurrencyEndRecord()
        {
            TransactionCode = "90";
        }

        public int TransactionCount { get => GetInt32(3, 10); set => SetInt32(3, 10, value); }
        public decimal TotalAmount { get => GetAmount(11, 27, 2); set => SetAmount(11, 27, value, 2); }
        public string AccountStatementReference { get => GetField(28, 38); set => SetField(28, 38, value); }
    }
}
