/*
 * Writes payment vouchers as a fixed-width OCR file of 80-character lines. The file has one start
 * record, then one assignment per group of payments that share creditor account, agreement id and
 * job number, and finally a file trailer. Each assignment is a header, two detail lines per
 * payment and a trailer. Field values come mainly from each voucher's Properties dictionary, with
 * the writer's settings as fallbacks. recordNumber and innerRecordsWritten count every line
 * written so the trailers can report record totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	public class OcrPaymentFileWriter : IVoucherFileWriter
	{
		/// <summary>
		/// When true, a payment account number that is non-empty but not 11 digits is blanked
		/// instead of raising an exception.
		/// </summary>
		public bool RemoveInvalidAccountNumbers { get; set; }
		/// <summary>
		/// Used as the sending number in the start record when OcrSendingNumber does not give one.
		/// </summary>
		public int FallbackSendingNumber { get; set; }
		/// <summary>
		/// Passed as the default for each payment's CreditorBankAccountNumber when grouping; if the
		/// result is empty, the assignment header throws.
		/// </summary>
		public string DefaultCreditorBankAccountNumber { get; set; }

		/// <summary>
		/// Prefers the OcrArchiveReference property; otherwise the debtor reference is used only
		/// when, with spaces removed, it is a number of at most nine digits, so it fits an Int32.
		/// The round trip through Convert.ToInt32 drops leading zeros: " 000 123 " becomes
		/// "000123", then "123", which the caller pads back to "000000123". Returns null when
		/// neither applies, and the caller then writes nine zeros.
		/// </summary>
		private static string GetReference(IVoucher payment)
		{
			var fra1 = payment.Properties.TryGet("OcrArchiveReference");
			if (!string.IsNullOrEmpty(fra1))
				return fra1;

			var fra = (payment.DebtorReference ?? "").TrimStart().TrimEnd().Replace(" ", "");
			if (!string.IsNullOrEmpty(fra) && fra.Length <= 9 && fra.IsNumber())
				return Convert.ToInt32(fra).ToString();

			return null;
		}

		/// <summary>
		/// Order of precedence: PostingDate of an ICreditorPayment, then the OcrPostingDate
		/// property parsed strictly as ddMMyy (a malformed value throws FormatException), then the
		/// voucher date.
		/// </summary>
		private static DateTime GetPostingDate(IVoucher payment)
		{
			var creditorPayment = payment as ICreditorPayment;
			if (creditorPayment != null)
			{
				if (creditorPayment.PostingDate != null)
					return creditorPayment.PostingDate.Value;
			}

			var s = payment.Properties.TryGet("OcrPostingDate");
			if (s != null)
				return DateTime.ParseExact(s, "ddMMyy", null);

			return payment.Date;
		}

		public void Write(Stream stream, IEnumerable<IVoucher> payments)
		{
			// Materialised because the sequence is enumerated many times below; both checks run
			// before the stream writer is created, so a rejected batch writes nothing.
			payments = payments.ToList();
			if (payments.Any(p => p.VoucherType != VoucherType.Payment))
				throw new NotSupportedException("Only payments are supported");

			if (payments.Any(p => p.Properties == null))
				throw new Exception("Properties must be set on all payments");

			using (var writer = new OcrStreamWriter(stream))
			{
				// GroupBy yields a single group only when all payments agree on the value; when
				// TrySingle yields no group, the ?. leaves the key null and the field falls back
				// to zero (or FallbackSendingNumber).
				var senderKey = payments.GroupBy(p => p.Properties.TryGet("OcrSender")).TrySingle()?.Key;
				var sendingNumberKey = payments.GroupBy(p => p.Properties.TryGet("OcrSendingNumber")).TrySingle()?.Key;
				var customerIdKey = payments.GroupBy(p => p.Properties.TryGet("OcrCustomerId")).TrySingle()?.Key;
				// Starts at 1 to count the start record; each assignment adds its own lines and
				// the file trailer adds one more.
				int recordNumber = 1;

				// write start record
				writer.Write("NY000010");
				writer.Write((senderKey.ToInt32Nullable() ?? 0).ToString(CultureInfo.InvariantCulture).MaxLength(8).PadLeft(8, '0')); // sender = foretaksregisternummer
				writer.Write((sendingNumberKey.ToInt32Nullable() ?? FallbackSendingNumber).ToString(CultureInfo.InvariantCulture).MaxLength(7, true).PadLeft(7, '0')); // forsendelsesnummer
				writer.Write((customerIdKey.ToInt32Nullable() ?? 0).ToString(CultureInfo.InvariantCulture).MaxLength(8).PadLeft(8, '0')); // kundeidentitet
				writer.WriteLine();

				int assignmentNumber = 1;

				// The anonymous-type key compares by value, so payments with equal creditor
				// account, agreement id and job number share one assignment.
				var groupedByCreditor = payments.GroupBy(p => new
				{
					CreditorBankAccountNumber = p.CreditorBankAccountNumber.GetValueOrDefault(DefaultCreditorBankAccountNumber),
					AgreementId = p.Properties.TryGet("OcrAgreementId"),
					JobNumber = p.Properties.TryGet("OcrJobNumber")
				});
				foreach (var paymentGroup in groupedByCreditor)
				{
					var transactionCount = 0;
					// Starts at 1 for the assignment header; each payment adds two and the trailer
					// adds one. For two payments: 1 + 4 + 1 = 6.
					var innerRecordsWritten = 1;

					// write NY090020 - transaction assignment
					writer.Write("NY090020");
					writer.Write(paymentGroup.Key.AgreementId.GetValueOrDefault("000000000").MaxLength(9).PadLeft(9, '0')); // oppdragid
					writer.Write(paymentGroup.Key.JobNumber.GetValueOrDefault(assignmentNumber.ToString).MaxLength(7).PadLeft(7, '0')); // oppdragsnummer

					if (string.IsNullOrEmpty(paymentGroup.Key.CreditorBankAccountNumber))
						throw new Exception("CreditorBankAccountNumber must be specified");
					// Spaces and dots are removed, then the account is left-padded with spaces,
					// not zeros, to 11 characters.
					writer.Write(paymentGroup.Key.CreditorBankAccountNumber.Replace(" ", "").Replace(".", "").MaxLength(11).PadLeft(11)); // belostningskonto
					writer.WriteLine();

					// Captured so every payment lacking OcrSerialNumber gets this assignment's
					// number; such ties keep their order within the group because OrderBy and
					// ThenBy are stable.
					var startRecordId = assignmentNumber;
					foreach (var pg in (from p in paymentGroup
						select new
						{
							Payment = p,
							PartialSettlementNumber = p.Properties.TryGet("OcrPartialSettlementNumber").ToInt32Nullable() ?? 1,
							SerialNumber = p.Properties.TryGet("OcrSerialNumber").ToInt32Nullable() ?? startRecordId
						}).OrderBy(p => p.PartialSettlementNumber).ThenBy(p => p.SerialNumber))
					{
						var p = pg.Payment;

						// These are one-digit and five-digit fields, so larger values are rejected
						// rather than truncated.
						if (pg.PartialSettlementNumber > 9)
							throw new Exception("OcrPartialSettlementNumber (delavregningsnummer) can not be longer than 1 character, value was " + pg.PartialSettlementNumber);
						if (pg.SerialNumber > 99999)
							throw new Exception("OcrSerialNumber (delavregningsnummer) can not be longer than 5 character, value was " + pg.SerialNumber);

						var transactionType = p.Properties.TryGet("OcrTransactionType").GetValueOrDefault("13"); // Apenhetsskravet
						// The increment runs for every payment, even when the property supplies a
						// number, so default numbers follow position in the sorted order: 1, 2, 3.
						var transactionNumber = p.Properties.TryGet("OcrTransactionNumber").ToInt32Nullable().GetValueOrDefault(++transactionCount);
						innerRecordsWritten++;

						// write NY 30 - oppdragsposter
						writer.Write("NY09");
						writer.Write(transactionType);
						writer.Write("30");
						writer.Write(transactionNumber.ToString().MaxLength(7).PadLeft(7, '0')); // transaksjonsnummer
						// The settlement date is written as ddMMyy here, and its day is written
						// again after the bank central id.
						writer.Write(p.Date); // Oppgjorsdato i DDMMyy
						writer.Write((p.Properties.TryGet("OcrBankCentralId") ?? "").MaxLength(2).PadLeft(2, '0')); // Bankens senralenr
						writer.Write(p.Date.ToString("dd")); // Oppgjorsdato i dd
						writer.Write(pg.PartialSettlementNumber.ToString().MaxLength(1)); // delavregningsnummer
						writer.Write(pg.SerialNumber.ToString().MaxLength(5).PadLeft(5, '0')); // Lopenummer
						// Positive amounts get "-", zero and negative amounts get "0"; the amount
						// itself is written unsigned.
						writer.Write(p.Amount > 0 ? "-" : "0"); // "-" = innbetaling, "0" = utbetaling
						writer.Write(Math.Abs(p.Amount.WithoutDecimalPoint()).ToString().MaxLength(17).PadLeft(17, '0')); // beløp

						// If this throws, the partly built line is still written out when
						// OcrStreamWriter is disposed.
						if (string.IsNullOrEmpty((p.Kid ?? "").Replace(" ", "")))
							throw new Exception("KID must be specified for all payments when using OcrPaymentFileWriter");

						writer.Write(p.Kid.MaxLength(25).PadLeft(25, ' ')); // KID
						writer.WriteLine();

						innerRecordsWritten++;
						// write NY 31 - oppdragsposter (del 2)
						writer.Write("NY09");
						writer.Write(transactionType);
						writer.Write("31");
						writer.Write(transactionNumber.ToString().MaxLength(7).PadLeft(7, '0')); // transaksjonsnummer
						writer.Write((p.Properties.TryGet("OcrFormNumber") ?? "").MaxLength(10).PadLeft(10, '0')); // Skjemanr
						writer.Write((GetReference(p) ?? "").MaxLength(9).PadLeft(9, '0')); // Fakturanummer/kreditnotanummer/referansen
						writer.Write("0000000"); // Fra og med Mai 2017 skal dette fortsatt være alle 0
						writer.Write(GetPostingDate(p)); // Fast bilagsdato i DDMMyy
						// mottakers kontonummer
						// Skal ikke fylles ut, unntatt det er ulikt kontonummeret som kom fra kredittoren
						var debtorAccountNumber = (p.BankAccountNumber ?? "").Replace(" ", "").Replace(".", "");
						// An empty account is written as 11 zeros; any length other than 11 is
						// blanked when RemoveInvalidAccountNumbers is set, and throws otherwise.
						if (!string.IsNullOrEmpty(debtorAccountNumber) && debtorAccountNumber.Length != 11)
						{
							if (RemoveInvalidAccountNumbers)
								debtorAccountNumber = String.Empty;
							else
								throw new Exception("Invalid account number for payment: " + debtorAccountNumber);
						}
						writer.Write(debtorAccountNumber.PadLeft(11, '0')); // Annen bankkonto (=betalingsmottakers konto)
						writer.WriteLine();
					}

					// write NY 88 - oppdragsavslutning
					innerRecordsWritten++;
					writer.Write("NY090088");
					// Counts the payments in the group, while innerRecordsWritten counts lines,
					// including the header and trailer.
					writer.Write(paymentGroup.Count().ToString().MaxLength(8).PadLeft(8, '0')); // antall transaksjoner
					writer.Write(innerRecordsWritten.ToString().MaxLength(8).PadLeft(8, '0')); // antall poster i oppdraget
					var balance3 = paymentGroup.Sum(d => d.Amount);
					// A negative group total gets "0", and any other total gets "-".
					writer.Write(balance3 < 0 ? "0" : "-"); // "-" = innbetaling, "0" = utbetaling
					writer.Write(Math.Abs(balance3).WithoutDecimalPoint().ToString().MaxLength(16).PadLeft(16, '0')); // totalbeløp
					writer.Write(paymentGroup.Max(d => d.Date)); // forfallsdato i DDMMyy (forutsetter at vi ikke sender oppdrag med og uten oppgjørsdato
					writer.Write(paymentGroup.Min(d => d.Date)); // periodestart i DDMMyy
					writer.Write(paymentGroup.Max(d => d.Date)); // periodeslutt i DDMMyy
					writer.WriteLine();

					assignmentNumber++;
					// Adds this assignment's lines, header and trailer included, to the file's
					// running count.
					recordNumber += innerRecordsWritten;
				}

				// write NY 89 - filavslutningspost
				recordNumber++;
				writer.Write("NY000089");
				writer.Write(payments.Count().ToString().MaxLength(8).PadLeft(8, '0')); // antall transaksjoner
				writer.Write(recordNumber.ToString().MaxLength(8).PadLeft(8, '0')); // antall poster i filen
				var balance2 = payments.Sum(p => p.Amount);
				writer.Write(balance2 < 0 ? "0" : "-"); // "-" = innbetaling, "0" = utbetaling
				writer.Write(Math.Abs(balance2).WithoutDecimalPoint().ToString().MaxLength(16).PadLeft(16, '0')); // totalbeløp
				// With no payments there are no assignment lines, recordNumber is 2, and the
				// current date is used because Max would throw on an empty sequence.
				writer.Write(payments.Any() ? payments.Max(p => p.Date) : DateTime.Now); // forfallsdato i DDMMyy (forutsetter at vi ikke sender oppdrag med og uten oppgjørsdato
				writer.WriteLine();
			}
		}
	}
}
