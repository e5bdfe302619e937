/*
 * Opening balance record of a statement: every property returns raw text sliced from fixed
 * positions and leaves conversion to callers. The balance amount, its debit or credit marker and
 * the accounting date come as separate fields.
 */
namespace Galsarix.Ics.FileFormats.Cbi
{
    public class CbiOpeningBalance : CbiFileRecord
    {
        public CbiOpeningBalance(string record) : base(record)
        {
        }

        public CbiOpeningBalance(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public CbiOpeningBalance(int length) : base(length)
        {
        }

        public string ProgressiveNumber => GetField(4, 10);

        public string OriginatingAbiBankCode => GetField(24, 28);

        public string Reason => GetField(29, 33);

        public string AccountTypeDescription => GetField(34, 49);

        public string AccountType => GetField(50, 51);

        public string Cin => GetField(52, 52);

        public string AbiBankCode => GetField(53, 57);

        public string BankCab => GetField(58, 62);

        public string AccountCurrencyCode => GetField(63, 74);

        public string CurrencyCode => GetField(75, 77);

        /// <summary>
        /// Six-digit date text; subclasses can turn it into a DateTime with
        /// ShortDateStringAsDateTime, which reads it day first.
        /// </summary>
        public string AccountingDate => GetField(78, 83);

        public string DebitOrCredit => GetField(84, 84);

        /// <summary>
        /// Returned untrimmed and unparsed; read DebitOrCredit alongside it to know the balance
        /// direction.
        /// </summary>
        public string InitialBalanceTotal => GetField(85, 99);

        public string CountryCode => GetField(100, 101);

        public string CheckDigit => GetField(102, 103);
    }
}
