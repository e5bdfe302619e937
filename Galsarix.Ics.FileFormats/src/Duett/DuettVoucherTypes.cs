/*
 * Groups the numeric voucher-type codes of Duett records into named sets, so a code can be
 * classified by membership.
 */
using JetBrains.Annotations;

namespace Galsarix.Ics.FileFormats.Duett
{
	[PublicAPI]
	public static class DuettVoucherTypes
	{
		public static readonly int[] Invoice = { 3, 4, 123, 124 };
		public static readonly int[] CashInvoice = { 9, 126, 127, 128 };
		public static readonly int[] InterestNote = { 5, 125 };
		public static readonly int[] Payment = { 2, 122 };
		public static readonly int[] CashPayment = { 6 };
	}
}
