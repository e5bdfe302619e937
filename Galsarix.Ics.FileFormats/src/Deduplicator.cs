/*
 * Merges vouchers that share a grouping key into one voucher as the sequence is enumerated. The
 * key always includes the formatted number, display number, invoice number, debtor number and
 * currency. The options add date, type code, Kid and text to the key. Grouping runs again on every
 * enumeration, so options set before enumerating take effect.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
	public class Deduplicator : IEnumerable<IVoucher>
	{
		private readonly IEnumerable<IVoucher> _invoices;

		public Deduplicator(IEnumerable<IVoucher> invoices)
		{
			_invoices = invoices;
			// By default the date and type code are part of the key. Kid and text are not, since
			// UseKid starts null and UseText starts false.
			UseVoucherTypeCode = true;
			UseDate = true;
		}

		public bool RequireLedgerTransactions { get; set; }
		public bool RequireTotals { get; set; }
		public bool Remove0Vouchers { get; set; }
		public Func<IVoucher, bool> UseKid { get; set; }
		public bool UseVoucherTypeCode { get; set; }
		public bool UseDate { get; set; }
		public bool UseText { get; set; }

		public IEnumerator<IVoucher> GetEnumerator()
		{
			foreach (var invoices in _invoices.GroupBy(i => new
			{
				NumberFormatted = i.NumberFormatted,
				InvoiceNumber = i.GetDisplayNumber(),
				VoucherNumber = i.InvoiceNumber,
				DebtorNumber = i.Debtor?.Number,
				Date = UseDate ? (DateTime?)i.Date : null,
				VoucherTypeCode = UseVoucherTypeCode ? i.VoucherTypeCode : string.Empty,
				Currency = i.Currency,
				Kid = UseKid?.Invoke(i) == true ? i.Kid : string.Empty,
				Text = UseText ? i.Text : null
			}))
			{
				// The last voucher of a group is the template for the merged one.
				var invoice = invoices.Last();

				if (invoices.Count() > 1)
				{
					var voucher = invoice.AsVoucher(RequireLedgerTransactions, RequireTotals);

					// For amounts 100 and -150 the merged Amount is -50, and an
					// invoice-or-unspecified type then becomes Credit below.
					voucher.Amount = invoices.Sum(i => i.Amount);

					// A single null net amount, as with 80 and null, makes the merged net amount
					// null rather than 80.
					voucher.NetAmount = invoices.All(n => n.NetAmount != null)
						? (decimal?)invoices.Sum(n => n.NetAmount ?? 0)
					 : null;

					voucher.VatAmount = invoices.All(v => v.VatAmount != null)
					  ? (decimal?)invoices.Sum(v => v.VatAmount ?? 0)
					  : null;

					if (invoices.Any(r => r.Remainder != null))
					{
						voucher.Remainder = invoices.GetRemainder();
					}
					else
					{
						voucher.Remainder = null;
					}

					if(voucher.VoucherType.IsInvoiceOrUnspecified())
						voucher.VoucherType = voucher.Amount < 0 ? VoucherType.Credit : VoucherType.Invoice;

					// With Remove0Vouchers set, groups whose remainder is zero are dropped,
					// whether merged or single.
					if (Remove0Vouchers == false || voucher.GetRemainder() != 0)
					{
						yield return voucher;
					}
				}
				else if (Remove0Vouchers == false || invoice.GetRemainder() != 0)
				{
					yield return invoice;
				}
				
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
