/*
 * A voucher extended with its creditor and an optional posting date.
 */
using System;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public interface ICreditorPayment : IVoucher
    {
        ICreditor Creditor { get; }
        DateTime? PostingDate { get; }
    }
}
