/*
 * Recognizes voucher description text as a booked interest note or payment and extracts its
 * invoice and interest note numbers; it also recognizes rounding lines. IsInterestAndFees wraps
 * IsIcsBookedVoucher and accepts only the interest-note result.
 */
using System.Text.RegularExpressions;

namespace Galsarix.Ics.Library.Translation
{
	public static class LocalizationUtilities
	{
		public static bool IsInterestAndFees(this string text, out string invoiceNumber, out string interestNoteNumber)
		{
			// Payments with an ICS reference also make IsIcsBookedVoucher return true, so only the
			// voucher type check excludes them.
			return text.IsIcsBookedVoucher(out invoiceNumber, out interestNoteNumber, out var voucherType)
			       && voucherType == VoucherType.InterestNote;
		}

		public static bool IsIcsBookedVoucher(this string text, out string invoiceNumber, out string interestNoteNumber, out VoucherType voucherType)
		{
			interestNoteNumber = null;
			invoiceNumber = null;

			if (string.IsNullOrEmpty(text))
			{
				voucherType = VoucherType.Unspecified;
				return false;
			}

			text = (text ?? "").Trim();
			// The reference may be negative; "Betaling 1234 (ICS #56)" gives invoice 1234,
			// reference 56 and, through the prefix check below, Payment.
			var matched = Regex.Match(text, @"(?<invoice>\d+)\s*\(ICS\s\#(?<ref>-?\d+)\)");
			if (matched.Success)
			{
				interestNoteNumber = matched.Groups["ref"].Value;
				invoiceNumber = matched.Groups["invoice"].Value;

				// These prefix checks are case-sensitive, unlike the Renter/ and Interest/ checks
				// below; any other prefix counts as an interest note.
				if (text.StartsWith("Betaling", System.StringComparison.InvariantCulture) || text.StartsWith("Payment", System.StringComparison.InvariantCulture))
				{
					voucherType = VoucherType.Payment;
				}
				else
				{
					voucherType = VoucherType.InterestNote;
				}

				return true;
			}

			// The voucher might be missing the interest note reference.
			if (text.StartsWith("Renter/", System.StringComparison.InvariantCultureIgnoreCase) ||
			    text.StartsWith("Interest/", System.StringComparison.InvariantCultureIgnoreCase))
			{
				// For these prefixes the method returns true even if no digits match, which leaves
				// both numbers null; the reference is null when the optional "(#n)" part is
				// absent.
				matched = Regex.Match(text, @"(?<invoice>\d+)(\s*\(\#(?<ref>\d+)\))?");
				if (matched.Success)
				{
					interestNoteNumber = matched.Groups["ref"].Success ? matched.Groups["ref"].Value : null;
					invoiceNumber = matched.Groups["invoice"].Value;
				}

				voucherType = VoucherType.InterestNote;
				return true;
			}

			voucherType = VoucherType.Unspecified;
			return false;
		}


		public static bool IsRounding(this string text) => text != null && 
		                                                   (text.EqualText(Translations.Rounding) || 
		                                                   text.EqualText("Øreavrunding") ||
		                                                   text.EqualText("Öresutjämning"));
	}
}
