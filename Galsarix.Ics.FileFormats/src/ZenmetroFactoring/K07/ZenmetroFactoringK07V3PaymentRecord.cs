/*
 * Wraps one fixed-width payment line and its line number, exposing each field as a computed
 * property, so every read slices the stored text again through the base class helpers.
 */
using System;

namespace Galsarix.Ics.FileFormats.ZenmetroFactoring.K07
{
    public class ZenmetroFactoringK07V3PaymentRecord : ZenmetroFactoringK07V3PaymentRecordBase
    {
        public ZenmetroFactoringK07V3PaymentRecord(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public string ClientNumber => GetField(35, 39, true);

        public string DebtorUnitNumber => GetField(40, 56, true);

        // ReSharper disable once InconsistentNaming
        public string Transtype => GetField(57, 59, true);

        // ReSharper disable once InconsistentNaming
        public string Transkode => GetField(60, 61, true);

        public string SplitPayment => GetField(62, 62, true);

        public string Text => GetField(63, 77, true);

        public decimal Amount => GetAmount(78, 91);

        public string CurrencyCode => GetField(92, 94, true);

        /// <summary>
        /// The date is given only a start position; BankAccountNumber begins at 101, so positions
        /// 95 to 100 belong to it.
        /// </summary>
        public DateTime? ValueDate => GetDateNullable(95);

        public string BankAccountNumber => GetField(101, 111, true);
    }
}
