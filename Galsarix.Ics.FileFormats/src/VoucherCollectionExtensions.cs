using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public static class VoucherCollectionExtensions
    {
        /// <summary>
        /// Each voucher as a Voucher, holding the parts asked for (see AsVoucher).
        /// </summary>
        public static IEnumerable<Voucher> AsVouchers(this IEnumerable<IVoucher> vouchers, bool withDebtor = true, bool withLedgerTransactions = true, bool withInvoiceLines = true, bool withTotals = true, bool includeOutsideVatTransactions = true) =>
            vouchers.Select(v => v.AsVoucher(withDebtor, withLedgerTransactions, withInvoiceLines, withTotals, includeOutsideVatTransactions));
    }
}
