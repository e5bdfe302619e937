/*
 * Wraps another invoice reader and fills in missing VAT figures. Vouchers that come with no net
 * amount, no VAT amount and no totals get their gross Amount split using VatRate. Every other
 * voucher passes through unchanged. Vouchers are produced lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Invoice reader decorator that applies the specified VAT rate (default 25%) if total amounts are not supplied.
    /// </summary>
    [Obsolete("Use server-side extenders instead")]
    public abstract class GenericFixedVatRateFileReader<T> : IInvoiceFileReader where T : class, IInvoiceFileReader
    {
        private readonly T _reader;

        /// <summary>
        /// Uses a default rate of 0.25, meaning 25% VAT.
        /// </summary>
        protected GenericFixedVatRateFileReader(T reader)
            : this(reader, 0.25M)
        {
        }

        protected GenericFixedVatRateFileReader(T reader, decimal vatRate)
        {
            if (reader == null)
            {
                throw new ArgumentNullException();
            }

            _reader = reader;
            VatRate = vatRate;
        }

        public decimal VatRate { get; protected set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // The wrapped reader is only called once Read's result is first enumerated, not when
            // Read itself is called.
            var issueVoucher = _reader.Read(stream);

            foreach (var voucher in issueVoucher)
            {
                // All three values must be absent, so a voucher that has any partial VAT data is
                // left as it is.
                if (voucher.NetAmount == null && voucher.VatAmount == null && voucher.Totals.IsNullOrEmpty())
                {
                    var newVoucher = voucher.AsVoucher();
                    // Treats Amount as gross. For example, Amount 125 at rate 0.25 gives a net of
                    // 125 / 1.25 = 100 and VAT of 25.
                    newVoucher.NetAmount = voucher.Amount / (decimal.One + VatRate);
                    newVoucher.VatAmount = newVoucher.NetAmount * VatRate;

                    // A single total line carries the derived amounts.
                    newVoucher.Totals = new[] { new TotalLine { VatAmount = newVoucher.VatAmount, NetAmount = newVoucher.NetAmount } };
                    yield return newVoucher;
                    continue;
                }

                yield return voucher;
            }
        }
    }
}
