/*
 * Turns an OCR payment file into creditor payment records. A stream is parsed into an OcrFile,
 * which can optionally be validated; any validation warning aborts the read. Each job's
 * transactions are then yielded lazily. OCR transactions are mapped through CreditorPayment, which
 * also attaches sending, job and transaction metadata as string properties. Autogiro transactions
 * are mapped inline.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.FileFormats.Ocr;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	[FileFormatType(FileFormatType.FixedFieldLength)]
	public class OcrPaymentFileReader : IPaymentFileReader, IInvoiceFileReader, ICreditorPaymentFileReader
	{

		public bool SkipValidation { get; set; } = false;

		/// <summary>
		/// Both Read entry points share one path; SkipValidation is inverted into the validate
		/// flag.
		/// </summary>
		public IEnumerable<IVoucher> Read(Stream stream) => ReadOcr(stream, !SkipValidation);
		IEnumerable<ICreditorPayment> ICreditorPaymentFileReader.Read(Stream stream) => ReadOcr(stream, !SkipValidation);

		public IEnumerable<ICreditorPayment> ReadOcr(OcrFile ocrFile, bool validate)
		{
			if (validate)
			{
				OcrValidationWarning[] warnings;
				// Because this method is an iterator, validation runs only when enumeration
				// starts, so these exceptions surface on the first MoveNext rather than at the
				// call.
				try
				{
					warnings = OcrValidator.Validate(ocrFile).ToArray();
				}
				catch (Exception e)
				{
					// Wraps failures of the validator itself, as distinct from the warnings it
					// reports.
					throw new Exception("Unexpected error during validation of file", e);
				}

				if (warnings.Any())
				{
					// Any single warning rejects the whole file, and the message lists each
					// warning on its own line.
					throw new Exception("OCR validation failed" + Environment.NewLine + string.Join(Environment.NewLine, warnings.Select(w => w.ToString()).ToArray()));
				}
			}
			
			foreach (var job in ocrFile.Jobs)
			{
				// The index counts only OcrTransaction items within the current job and starts at
				// 0, so the payment number passed on is 1-based and restarts for every job.
				foreach (var payment in job.Transactions.OfType<OcrTransaction>().Select((p, i) => new { Payment = p, Index = i }))
				{
					yield return CreditorPayment(ocrFile, payment.Payment, job, payment.Index + 1);
				}
				
				foreach (var payment in job.Transactions.OfType<AutogiroTransaction>().Select((p, i) => new { Payment = p, Index = i }))
				{
					var autogiro = payment.Payment;

					// Amounts are negated. Number is the per-job autogiro index plus 10000, so the
					// first autogiro in each job gets 10000 and the second 10001.
					yield return new CreditorPayment
					{
						Date = autogiro.Amount1.DueDate,
						BankAccountNumber = autogiro.Amount1.DebetAccount,
						Amount = -autogiro.Amount,
						Kid = autogiro.Amount1.Kid,
						DebtorReference = autogiro.Amount2.DebtorReference,
						Number = payment.Index + 10000,
						VoucherType = VoucherType.Payment,
						SynchronizationReference = $"iizy-OCR-{Guid.NewGuid()}",
						CreditorBankAccountNumber = job.JobStart.AccountNumber
					};
				}
				
				foreach (var t in job.Transactions.OfType<OcrDirekteRemitteringTransaction>().Select((t,i) => new {Transaction = t, Index = i}))
				{
					var obj = t.Transaction;
				}
			}
		}

		private static ICreditorPayment CreditorPayment(OcrFile ocrFile, OcrTransaction transaction, IOcrJobInfo job, int paymentNumber)
		{
			if (transaction == null) throw new ArgumentNullException(nameof(transaction));
			if (job == null) throw new ArgumentNullException(nameof(job));

			var archiveReference = transaction.Amount2.Reference.ToString();
			var partialSettlementNumber = transaction.Amount1.PartialSettlementNumber;
			var serialNumber = transaction.Amount1.SerialNumber;

			// The debit account is kept only if it still has a digit after stripping leading
			// zeros, so "00000" becomes null. NumberFormatted concatenates partial settlement, a
			// 5-digit serial and a 4-digit payment number: 3, 42 and 7 give "3000420007".
			var payment = new CreditorPayment
			{
				CreditorBankAccountNumber = job.JobStart.AccountNumber,
				BankAccountNumber = (!string.IsNullOrWhiteSpace((transaction.Amount2.DebetAccount ?? "").TrimStart('0')) ? transaction.Amount2.DebetAccount : null),
				Amount = -transaction.Amount1.Amount,
				Currency = "NOK",
				Date = transaction.Amount1.SettleDate,
				Kid = transaction.Amount1.Kid,
				NumberFormatted = partialSettlementNumber + serialNumber.ToString("00000") + paymentNumber.ToString("0000"),
				DebtorReference = archiveReference,
				PostingDate = transaction.Amount2.PostingDate,
				VoucherType = VoucherType.Payment,
				SynchronizationReference = $"iizy-OCR-{Guid.NewGuid()}"
			};
			// Checked after the payment is built, so a job without a creditor account fails on its
			// first OCR transaction.
			if (string.IsNullOrEmpty(payment.CreditorBankAccountNumber))
				throw new Exception($"Job {job.JobStart.JobNumber} does not have creditor account number");

			// Zero values in the sending start record are stored as null rather than "0".
			payment.Properties["OcrSender"] = ocrFile.SendingStartRecord.Sender == 0 ? null : ocrFile.SendingStartRecord.Sender.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrSendingNumber"] = ocrFile.SendingStartRecord.SendingNumber == 0 ? null : ocrFile.SendingStartRecord.SendingNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrCustomerId"] = ocrFile.SendingStartRecord.CustomerId == 0 ? null : ocrFile.SendingStartRecord.CustomerId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrPartialSettlementNumber"] = partialSettlementNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrSerialNumber"] = serialNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrJobNumber"] = job.JobStart.JobNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrAgreementId"] = job.JobStart.AgreementId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrTransactionType"] = transaction.Amount2.TransactionType.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrArchiveReference"] = archiveReference;
			payment.Properties["OcrBankCentralId"] = transaction.Amount1.CentralId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			payment.Properties["OcrFormNumber"] = transaction.Amount2.FormNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
			// The posting date is nullable; when present it is written as ddMMyy, otherwise the
			// property is null.
			payment.Properties["OcrPostingDate"] = transaction.Amount2.PostingDate?.ToString("ddMMyy");
			payment.Properties["OcrTransactionNumber"] = transaction.Amount1.TransactionNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
			return payment;
		}

		public IEnumerable<ICreditorPayment> ReadOcr(Stream stream, bool validate)
		{
			// Parsing happens eagerly at the call, while validation and mapping wait until the
			// result is enumerated.
			var ocrFile = new Ocr.OcrFile(stream);
			return ReadOcr(ocrFile, validate);
		}
	}
}
