using System;
using System.Collections.Generic;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Two vouchers are equal when debtor number, voucher type, amount, formatted number, invoice
    /// number and, unless IgnoreDate is set, date all match.
    /// </summary>
    public class InvoiceEqualityComparer<T> : IEqualityComparer<T> where T : class, IVoucher
    {
        public InvoiceEqualityComparer()
        {
        }

        public InvoiceEqualityComparer(Boolean ignoreDate)
        {
            IgnoreDate = ignoreDate;
        }

        public Boolean IgnoreDate { get; set; } = false;

        public bool Equals(T x, T y)
        {
            // A null on either side is never equal, even when both are null.
            if (x != null && y != null)
            {
                if (x.Debtor?.Number == y.Debtor?.Number &&
                    x.VoucherType == y.VoucherType &&
                    x.Amount == y.Amount &&
                    x.NumberFormatted == y.NumberFormatted &&
                    x.InvoiceNumber == y.InvoiceNumber &&
                    (IgnoreDate || x.Date == y.Date))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// XOR of the same fields Equals compares, so equal vouchers hash alike; the date is left
        /// out exactly when Equals ignores it, and changing IgnoreDate after items are in a set
        /// breaks lookups.
        /// </summary>
        public int GetHashCode(T obj)
        {
            // Get hash code for all objects.
            int hCode = (obj.NumberFormatted.GetHashCode() ^ (obj.InvoiceNumber ?? "").GetHashCode() ^
                         (obj.Debtor?.Number ?? "").GetHashCode() ^ obj.VoucherType.GetHashCode() ^
                         obj.Amount.GetHashCode());

            // If not ignoring date, the hashcode also includes the date.
            if (!IgnoreDate)
            {
                hCode ^= obj.Date.GetHashCode();
            }

            return hCode;
        }
    }

    /// <summary>
    /// Comparer that only compares values that tend to make date unique.
    /// This is to ensure set items are unique.
    /// </summary>
    public class InvoiceEqualityComparer : InvoiceEqualityComparer<IVoucher>
    {
        public InvoiceEqualityComparer()
        {
        }

        public InvoiceEqualityComparer(System.Boolean ignoreDate) : base(ignoreDate)
        {
        }
    }
}
