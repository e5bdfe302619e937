/*
 * Serializable cash payment implementing ICashPayment, plus extension methods that turn any
 * ICashPayment into this concrete type. AsWcfCashPayments maps a sequence, while AsWcfCashPayment
 * reuses an instance that already is a CashPayment and otherwise delegates to
 * AsWcfCashPaymentClone, which copies each interface property into a new object.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class CashPayment : ICashPayment
    {
        [DataMember]
        public string PaymentMethodCode { get; set; }

        [DataMember]
        public string PaymentMethodName { get; set; }

        [DataMember]
        public decimal? Amount { get; set; }

        [DataMember]
        public string AccountNumber { get; set; }

        [DataMember]
        public LedgerType LedgerType { get; set; }

        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// XmlIgnore keeps the dictionary out of XmlSerializer output, while DataMember still
        /// includes it for the data contract serializer.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        public Dictionary<string, string> Properties { get; set; }
    }

    public static class CashPaymentExtensionMethods
    {
        [return: MaybeNull]
        public static IEnumerable<CashPayment> AsWcfCashPayments([MaybeNull] this IEnumerable<ICashPayment> cashPayments)
        {
            if (cashPayments == null) return null;
            // The mapping is lazy, so each enumeration converts the items again, and a null
            // element throws ArgumentNullException from AsWcfCashPayment.
            return cashPayments.Select(AsWcfCashPayment);
        }

        [return: NotNull]
        public static CashPayment AsWcfCashPayment([NotNull] this ICashPayment cashPayment)
        {
            if (cashPayment == null) throw new ArgumentNullException(nameof(cashPayment));

            // An input that already is a CashPayment comes back as the same instance, so later
            // changes to the result also change the input.
            return cashPayment as CashPayment ?? cashPayment.AsWcfCashPaymentClone();
        }

        [return: NotNull]
        public static CashPayment AsWcfCashPaymentClone([NotNull] this ICashPayment cashPayment)
        {
            if (cashPayment == null) throw new ArgumentNullException(nameof(cashPayment));

            // Every interface property is copied into a fresh CashPayment, even when the source
            // already is one.
            return new CashPayment
            {
                AccountNumber = cashPayment.AccountNumber,
                Amount = cashPayment.Amount,
                PaymentMethodCode = cashPayment.PaymentMethodCode,
                PaymentMethodName = cashPayment.PaymentMethodName,
                LedgerType = cashPayment.LedgerType,
                Properties = cashPayment.Properties,
                Text = cashPayment.Text
            };
        }
    }
}
