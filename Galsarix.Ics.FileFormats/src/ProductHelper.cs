/*
 * Finds the single main product line of a sales voucher, or null when there is none, and throws
 * for a null voucher, a voucher that isn't a sales voucher, or more than one candidate.
 */
using System;
using System.Linq;

using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	public static class ProductHelper
	{
		public static IInvoiceLine GetMainProductLine(this IVoucher voucher)
		{
			if (voucher == null)
			{
				throw new ArgumentNullException(nameof(voucher));
			}
			if (voucher.VoucherType != VoucherType.Sales)
			{
				throw new NotSupportedException(nameof(voucher.VoucherType) + " must be " + VoucherType.Sales);
			}

			// A line counts when its Line.ProductId property, or the line's own SourceEntryId when
			// that property gives no value, matches the voucher's SourceEntryId, or its product
			// number equals the voucher number; lines with a variant id are excluded.
			var mainProducts = voucher.Lines
				.Where(l => l.Properties.TryGet("Line.ProductId").GetValueOrDefault(l.SourceEntryId) == voucher.SourceEntryId
					|| l.ProductNumber == voucher.NumberFormatted)
				.Where(l => l.Properties.TryGet("Line.ProductVariantId").IsNullOrEmpty())
				.ToReadOnlyList();

			if (mainProducts.Count > 1)
			{
				throw new NotSupportedException($"Only one main product is supported per {nameof(IVoucher)}, but {mainProducts.Count} main products were found. This is not supported.");
			}

			return mainProducts.SingleOrDefault();
		}
	}
}
