/*
 * Holds one transaction row of a voucher and renders it as a #TRANS line. The line holds the
 * account, the dimension list in braces, the amount, an optional date and the text, then quantity
 * and sign only when either is present. Every value except Dimensions is fixed at construction,
 * and SieVerifiedTransactionsItem writes these rows inside its braces.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Specifies a transaction affecting one of the accounts in the balance or profit-and-loss accounts
    /// </summary>
    public class SieTransactionItem : SieValuesItem
    {
        public SieTransactionItem(string accountNumber, decimal amount, DateTime? date, string text, decimal? quantity, string sign, SieDimensionValues dimensions)
        {
            // Dimensions is required because it is written on every line, even as an empty {}
            // list.
            if (dimensions == null)
            {
                throw new ArgumentNullException(nameof(dimensions));
            }

            AccountNumber = accountNumber;
            Amount = amount;
            Date = date;
            Text = text;
            Quantity = quantity;
            Sign = sign;
            Dimensions = dimensions;
        }

        public override string Label => "TRANS";

        public string AccountNumber { get; private set; }
        public decimal Amount { get; private set; }
        public DateTime? Date { get; private set; }
        public string Text { get; private set; }
        public decimal? Quantity { get; private set; }
        public string Sign { get; private set; }
        public SieDimensionValues Dimensions { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                yield return AccountNumber;
                yield return Dimensions;
                yield return WriteDecimal(Amount);
                // A null date becomes "" so that the text stays in the fifth position.
                yield return WriteDate(Date);
                // Text is always quoted, even a single word, because the quoting SieField wraps
                // it.
                yield return new SieField<string>(Text, true);

                // Quantity and sign travel together. If either is set, both are written and the
                // missing one appears as "", so a sign alone is preceded by a quoted empty
                // quantity.
                if (Quantity != null || !string.IsNullOrEmpty(Sign))
                {
                    yield return WriteDecimal(Quantity);
                    yield return Sign;
                }
            }
        }
    }
}
