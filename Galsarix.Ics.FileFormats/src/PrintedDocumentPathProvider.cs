/*
 * Builds a file path for a voucher's printed document by replacing macros in a format string: {I}
 * with the formatted number, {C} with the debtor number and {VOUCHERTYPE} with a translated type
 * name, each optionally zero-padded as {CODE:width}. A leading {AttachmentsOnly} marker is removed
 * and returned as a flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
	public class PrintedDocumentPathProvider
	{
		public (string Path, bool AttachmentsOnly) GeneratePrintedDocumentPath([NotNull] IVoucher voucher, string pathFormat)
		{
			if (voucher == null)
			{
				throw new ArgumentNullException(nameof(voucher));
			}
			if (pathFormat == null)
			{
				throw new ArgumentNullException(nameof(pathFormat));
			}

			var attachmentsOnly = false;
			if (pathFormat.StartsWith("{AttachmentsOnly}"))
			{
				attachmentsOnly = true;
				pathFormat = pathFormat.TrimStart("{AttachmentsOnly}", StringComparison.CurrentCulture);
			}

			var numberMacroUsed = false;
			var finalPath = pathFormat;
			// Marks where the current match begins in finalPath, which drifts from pathFormat
			// positions once a replacement differs in length from its macro.
			var offset = 0;

			// Split the path format into pieces: either macros through the pattern {CODE:CHARS}, or just plain characters
			//     'code' is which macro it is, 'chars' is maximum number of chars (0 padded)
			foreach (Match match in Regex.Matches(pathFormat, @"(\{(?<code>\w+)(\:(?<chars>\d+))?\})|([^\{]+)"))
			{
				var groupCode = match.Groups["code"];

				if (groupCode.Success)
				{
					// We are dealing with a macro
					var chars = match.Groups["chars"];
					// Without a width, the value's own length is used, so no padding happens.
					int? maxLength = chars.Success ? int.Parse(chars.Value) : new int?();
					string replacement;

					switch (groupCode.Value.ToUpperInvariant())
					{
						case "I":
							numberMacroUsed = true;
							replacement = ((INumberedFormatted)voucher).NumberFormatted ?? throw new Exception("NumberFormatted was missing on " + voucher.GetName());
							break;

						case "C":
							replacement = ((INumbered)voucher.Debtor)?.Number ?? throw new Exception("Debtor number was missing on " + voucher.GetName());
							break;

						case "VOUCHERTYPE":
							// An unknown type is taken from the amount's sign: negative gives a
							// credit note, zero or positive an invoice.
							var voucherType = voucher.VoucherType == VoucherType.Unknown
																	? (voucher.Amount < 0 ? VoucherType.CreditNote : VoucherType.Invoice)
																	: voucher.VoucherType;
							replacement = voucherType.Translate();
							break;

						default:
							throw new Exception("Group " + groupCode.Value + " unknown");
					}

					// For example, {I:6} with number 42 becomes 000042 and offset advances by 6.
					// PadLeft never shortens, so a longer value stays whole.
					var len = maxLength ?? replacement.Length;
					var padded = replacement.PadLeft(len, '0');
					finalPath = finalPath.Substring(0, offset) + padded + finalPath.Substring(offset + match.Value.Length);
					offset += padded.Length;
				}
				else
				{
					// Just plain path characters
					offset += match.Value.Length;
				}
			}

			// This check runs only after every macro is expanded, so an unknown macro or a missing
			// value is reported first.
			if (!numberMacroUsed)
			{
				throw new Exception("The path format must contain the invoice number macro {I}");
			}

			return (finalPath, attachmentsOnly);
		}
	}
}
