/*
 * Wraps a debtor through DebtorWrapper and adds payment terms and a currency, both set once in the
 * constructor and exposed read-only.
 */
using System;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    internal class VismaBusinessActor : DebtorWrapper
    {
        private readonly IDebtor _debtor;
        private readonly TimeSpan _paymentTerms;
        private readonly string _currency;

        /// <summary>
        /// The values are stored as given; nothing checks for a negative payment term or a null or
        /// empty currency.
        /// </summary>
        internal VismaBusinessActor(IDebtor debtor, TimeSpan paymentTerms, string currency)
            : base(debtor)
        {
            this._debtor = debtor;
            this._paymentTerms = paymentTerms;
            this._currency = currency;
        }

        public TimeSpan PaymentTerms
        {
            get { return _paymentTerms; }
        }

        public string Currency
        {
            get { return _currency; }
        }
    }
}
