/*
 * Describes a cash payment; Amount is nullable, so absence differs from zero, and Properties is a
 * mutable Dictionary unlike the read-only maps elsewhere.
 */
using System.Collections.Generic;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public interface ICashPayment
    {
        string PaymentMethodCode { get; }
        string PaymentMethodName { get; }
        decimal? Amount { get; }
        string AccountNumber { get; }
        LedgerType LedgerType { get; }
        string Text { get; }
        Dictionary<string, string> Properties { get; }
    }
}
