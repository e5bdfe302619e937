/*
 * Builds a fixed-width OCR sending file in Windows-1252 that asks for each voucher's old KID to be
 * replaced by a new one generated from the same debtor and invoice numbers. Every voucher must be
 * an invoice (or unspecified type) with a non-negative amount, or nothing is written. The output
 * is a sending start record, an assignment start carrying the account numbers, one change record
 * per accepted voucher, an assignment end and a sending end. Counters for written and skipped
 * vouchers are checked against the input count before the closing records are written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr
{
	public class AvtalegiroKidBytteFileWriter : IVoucherFileWriter
	{
        /// <summary>
        /// Written as CustomerId in the sending start record unless the caller overrides it.
        /// </summary>
        public int ReceiverId { get; set; } = 8080;
		
        public int NetsCustomerUnitId { get; set; }
        /// <summary>
        /// May hold several formats separated by "|"; each voucher tries them in that order.
        /// </summary>
        public string OldKidFormat { get; set; }
        public string NewKidFormat { get; set; }
        public string NewAccountNumber { get; set; }
        public string OldAccountNumber { get; set; }

		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			// Without at least one old format no debtor or invoice number can be extracted, so the
			// write stops before touching the stream.
			if (string.IsNullOrEmpty(OldKidFormat)) {
				throw new Exception("OldKidFormat must be specified");
			}

			var oldFormats = OldKidFormat.Split("|");

			// Materialised once because the vouchers are enumerated by Any, the foreach loop and
			// Count.
			IList<IVoucher> a = vouchers as IList<IVoucher> ?? vouchers.ToList();
			if (a.Any(v => !v.VoucherType.IsInvoiceOrUnspecified() || v.Amount < 0)) {
				throw new Exception("Expects only vouchers of type invoice");
			}


			using (StreamWriter writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
			{
				var utcNow = DateTime.UtcNow;
				// Month and day from UTC plus "00": on the fifth day of March this gives "030500",
				// so the sending number is built from "0305001" and the assignment batch number is
				// "0305002".
				string batchNumber = utcNow.Month.ToString("00", CultureInfo.InvariantCulture) +
				                     utcNow.Day.ToString("00", CultureInfo.InvariantCulture) + "00";


				// Duplicate KIDs go to the first counter; control digit failures and format
				// mismatches both go to the second.
				int invalidPreviousBeneficiaryCount = 0;
				int controlCharacterInvalidCount = 0;
				int recordCount = 0;
				writer.WriteLine(new OcrStartSendingRecord
                {
                    Sender = NetsCustomerUnitId,
                    SendingNumber = (batchNumber + "1").ToInt32Safe(),
					CustomerId = ReceiverId
                });
				recordCount++;

				writer.WriteLine(new AvtalegiroOppdragEndreKidFastBetalingsoppdragStart()
				{
					OldAccountNumber = OldAccountNumber,
					NewAccountNumber = NewAccountNumber,
					BatchNumber = batchNumber + "2"
				});

				recordCount++;
				// recordNumber counts change records only, while recordCount counts every record
				// written so far.
				var recordNumber = 0;
				var newWrittenKids = new List<string>();
				foreach (IVoucher voucher in a)
				{

					if (!Kid.IsValidControlDigit(voucher.Kid))
					{
						controlCharacterInvalidCount++;
						continue;
					}

					if (newWrittenKids.Contains(voucher.Kid))
					{
						invalidPreviousBeneficiaryCount++;
						continue;
					}

					// The KID is remembered before extraction, so a later voucher with the same
					// KID counts as a duplicate even when this one is skipped below.
					newWrittenKids.Add(voucher.Kid);
					string debtorNumber = null;
					string invoiceNumber = null;
					string oldKidFormatUsed = null;
					// Each Extract call overwrites both out values, so if no format matches, the
					// values left over are those from the last format tried.
					foreach (var format in oldFormats)
					{
						Kid.Extract(voucher.Kid, format, out debtorNumber, out invoiceNumber, true);
						if (debtorNumber != null || invoiceNumber != null) {
							oldKidFormatUsed = format;
							break;
						}
					}
					
					// A debtor number made only of spaces and zeros, such as "000", trims to empty
					// and counts as missing.
					if (debtorNumber == null || debtorNumber.Trim().Trim('0').Length == 0 || invoiceNumber.IsNullOrEmpty()) {
						var warningMsg = "Skipping KID (" + voucher.Kid + ") at #" + voucher.NumberFormatted + " since it is missing information or not matching format: " + OldKidFormat;
						if (!debtorNumber.IsNullOrEmpty() || !invoiceNumber.IsNullOrEmpty()) {
							warningMsg += Environment.NewLine + "DebtorNumber was: " + debtorNumber + Environment.NewLine + "InvoiceNumber was: " + invoiceNumber;
						}

						_warningFunc?.Invoke(warningMsg);
						// Counted with the control digit failures so the reconciliation after the
						// loop still balances.
						controlCharacterInvalidCount++;
						continue;
					}

					// The old KID is regenerated from the matching format instead of reusing
					// voucher.Kid as given.
					var previousKid = Kid.GenerateStandardKid(oldKidFormatUsed, debtorNumber,
						invoiceNumber, voucher.Date);

					var newKid = Kid.GenerateStandardKid(NewKidFormat, debtorNumber,
						invoiceNumber, voucher.Date);

					writer.WriteLine(new AvtalegiroOppdragEndreKidFastBetalingsoppdragRecord()
					{
						FboLøpenummer = ++recordNumber,
						GammelKid = previousKid,
						NyKid = newKid
					});
					recordCount++;
				}

				// Two header records plus one per change record; with 3 changes recordCount must
				// be 5.
				if (recordNumber + 2 != recordCount) {
					throw new Exception("Transactions and records are not matching up");
				}

				// Every input voucher must be either written or counted by exactly one skip
				// counter.
				if (a.Count != recordNumber + invalidPreviousBeneficiaryCount + controlCharacterInvalidCount) {
					throw new Exception("Don't know where the missing ones went..");
				}

				// Post-increment: with 3 changes this record gets AntallRecords 5, recordCount
				// becomes 6, and the stop record below gets 7, matching the seven lines written.
				writer.WriteLine(new AvtalegiroOppdragEndreKidFastBetalingsoppdragSlutt()
				{
					AntallTransaksjoner = recordNumber,
					AntallRecords = recordCount++,
				});

				writer.WriteLine(new OcrStopSendingRecord
				{
					TransactionCount = recordNumber,
					RecordCount = ++recordCount
				});
			}
		}

		/// <summary>
		/// Null until SetWarningFunc is called, in which case skip warnings are dropped.
		/// </summary>
		private Action<string> _warningFunc;
		public void SetWarningFunc(Action<string> warningFunc)
		{
			_warningFunc = warningFunc;
		}
	}
}
