/*
 * Converts ICashPayment values to the concrete CashPayment type, sums their amounts and adds typed
 * values to a payment's Properties as strings. Conversion reuses an existing CashPayment instance
 * and copies only other implementations. Each AddToProperties call returns the same payment, so
 * when it came from a conversion, these calls can change the caller's object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class CashPaymentExtensions
    {
        public static IEnumerable<CashPayment> AsCashPayments(this IEnumerable<ICashPayment> cashPayments)
        {
            // A null sequence gives an empty result; conversion is lazy, so a null element throws
            // only when the result is enumerated.
            return cashPayments?.Select(AsCashPayment) ?? Array.Empty<CashPayment>();
        }

        public static CashPayment AsCashPayment(this ICashPayment cashPayment)
        {
            if (cashPayment == null)
            {
                throw new ArgumentNullException(nameof(cashPayment));
            }

            // An existing CashPayment is returned as is, not copied, so later changes to it show
            // up in the source object.
            return (cashPayment as CashPayment) ?? cashPayment.AsCashPaymentClone();
        }

        public static CashPayment AsCashPaymentClone(this ICashPayment cashPayment)
        {
            if (cashPayment == null)
            {
                throw new ArgumentNullException(nameof(cashPayment));
            }

            return new CashPayment
            {
                Amount = cashPayment.Amount,
                AccountNumber = cashPayment.AccountNumber,
                PaymentMethodCode = cashPayment.PaymentMethodCode,
                PaymentMethodName = cashPayment.PaymentMethodName,
                LedgerType = cashPayment.LedgerType,
                Properties = cashPayment.Properties,
                Text = cashPayment.Text
            };
        }

        public static decimal Sum(this IEnumerable<ICashPayment> cashPayments)
        {
            if (cashPayments == null)
            {
                throw new ArgumentNullException(nameof(cashPayments));
            }

            // Null amounts count as zero: amounts 10, null and 5.5 sum to 15.5.
            return cashPayments.Sum(c => c.Amount ?? default);
        }

        public static CashPayment AddToProperties(this CashPayment cashPayment, string key, bool? value)
        {
            // A null value is stored as null; true and false are stored as bool.TrueString and
            // bool.FalseString, that is "True" and "False".
            cashPayment.Properties = cashPayment.Properties.AddOrCreate(key, value == null ? null : value.Value ? bool.TrueString : bool.FalseString);
            return cashPayment;
        }

        public static CashPayment AddToProperties(this CashPayment cashPayment, string key, DateTime? value)
        {
            // Dates use the sortable "s" pattern in invariant culture; a null date passes null.
            cashPayment.Properties = cashPayment.Properties.AddOrCreate(key, value?.ToInvariantCultureString("s"));
            return cashPayment;
        }

        public static CashPayment AddToProperties(this CashPayment cashPayment, string key, decimal? value)
        {
            cashPayment.Properties = cashPayment.Properties.AddOrCreate(key, value.ToInvariantCultureString(null));
            return cashPayment;
        }

        public static CashPayment AddToProperties(this CashPayment cashPayment, string key, long? value)
        {
            cashPayment.Properties = cashPayment.Properties.AddOrCreate(key, value.ToInvariantCultureString());
            return cashPayment;
        }

        public static CashPayment AddToProperties(this CashPayment cashPayment, string key, string value)
        {
            cashPayment.Properties = cashPayment.Properties.AddOrCreate(key, value);
            return cashPayment;
        }

        public static CashPayment AddToPropertiesIfNotNullOrEmpty(this CashPayment cashPayment, string key, string value)
        {
            // A null or empty value leaves Properties unchanged and returns the same payment.
            return value.IsNullOrEmpty() ? cashPayment : AddToProperties(cashPayment, key, value);
        }
    }
}
