/*
 * Translates between voucher types and two-character M21 transaction codes. Get maps four voucher
 * types to their codes. GetVoucherType compares codes after removing leading zeros, so "1" and
 * "01" both mean Invoice.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.M21
{
    public class M21TransactionType
    {
        public const string Invoice = "01";
        public const string CreditNote = "02";
        public const string Fee = "03";
        public const string Interest = "09";
        public const string PaidBeforeCollection = "07";

        /// <summary>
        /// Interest has no voucher type of its own, so this method never returns "09".
        /// </summary>
        public static string Get(VoucherType voucherType)
        {
            switch (voucherType)
            {
                case VoucherType.Invoice:
                    return Invoice;
                case VoucherType.CreditNote:
                    return CreditNote;
                case VoucherType.Fee:
                    return Fee;
                case VoucherType.PaymentBeforeCollection:
                    return PaidBeforeCollection;
                default:
                    throw new NotSupportedException("Unsupported voucher type " + voucherType);
            }
        }

        public static VoucherType GetVoucherType(string transactionType)
        {
            // Both null and empty input raise ArgumentNullException.
            if (string.IsNullOrEmpty(transactionType))
            {
                throw new ArgumentNullException("transactionType");
            }

            if (transactionType.TrimStart('0') == Invoice.TrimStart('0'))
            {
                return VoucherType.Invoice;
            }

            if (transactionType.TrimStart('0') == CreditNote.TrimStart('0'))
            {
                return VoucherType.CreditNote;
            }

            // Both Fee "03" and Interest "09" give Fee, so a record read with "09" is written back
            // with "03".
            if (transactionType.TrimStart('0') == Fee.TrimStart('0') || transactionType.TrimStart('0') == Interest.TrimStart('0'))
            {
                return VoucherType.Fee;
            }

            if (transactionType.TrimStart('0') == PaidBeforeCollection.TrimStart('0'))
            {
                return VoucherType.PaymentBeforeCollection;
            }

            // A code such as "00" trims to an empty string, matches no constant, and ends here.
            throw new Exception("Unknown voucher type " + transactionType);
        }
    }
}
