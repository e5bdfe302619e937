/*
 * Writes reminder vouchers as an InfoEasy file in code page 1252: one start record, then two
 * reminder records per voucher in ascending voucher date. Every voucher must have VoucherType
 * Reminder, and this is checked before any output.
 */
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Text;
using System;
using System.Linq;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
    public class InfoEasyReminderFileWriter : IVoucherFileWriter
    {
        readonly VoucherType[] _supportedVoucherTypes = {
            VoucherType.Reminder
        };

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Sorting by date makes the first voucher the earliest one, which the start record
            // uses.
            var sortedVouchers = vouchers.OrderBy(v => v.Date).ToCollection();

            var unsupportedVoucherTypes = sortedVouchers
                .Select(v => v.VoucherType)
                .Where(v => !_supportedVoucherTypes.Contains(v))
                .Distinct()
                .ToArray();

            if (unsupportedVoucherTypes.Any())
            {
				throw new NotSupportedException("The following voucher types are not supported: "
												+ string.Join(", ", unsupportedVoucherTypes.Select(v => v.ToString()).ToArray()));
            }

			var records = new List<InfoEasyFileRecord>();
			// Holds the earliest voucher date; an empty input makes First throw here.
			var firstOfJuly = sortedVouchers.First().Date;

			records.Add(new InfoEasyFileStartRecord
			{
				BatchNumber = 0,
				Year = firstOfJuly.Year,
				Period = firstOfJuly.Month,
				BatchDescription = "acct.example",
				InternalPosition = 0
			});

			foreach (var voucher in sortedVouchers)
			{
				// The code "1" record carries the reminder date, and InvoiceNumber fills both the
				// invoice and voucher number fields.
				var reminderRecord = new InfoEasyReminderRecord
				{
					RecordCode = "D",
					CustomerNumber = voucher.Debtor.Number,
					InvoiceNumber = voucher.InvoiceNumber,
					VoucherNumber = voucher.InvoiceNumber,
					ReminderCode = "1",
					ReminderLevel = "2",
					ReminderDate = voucher.Date
				};
				records.Add(reminderRecord);

				// The code "5" record carries text instead of a date: the CollectionCaseNumber
				// property, with the voucher text as the GetValueOrDefault fallback.
				var specificationRecord = new InfoEasyReminderRecord
				{
					RecordCode = "D",
					CustomerNumber = voucher.Debtor.Number,
					InvoiceNumber = voucher.InvoiceNumber,
					VoucherNumber = voucher.InvoiceNumber,
					ReminderCode = "5",
					ReminderLevel = "2",
					Text = voucher.Properties.TryGet("CollectionCaseNumber").GetValueOrDefault(voucher.Text)
				};
				records.Add(specificationRecord);
			}

			// Disposing the writer also closes the caller's stream.
			using (var sw = new StreamWriter(stream, Encoding.GetEncoding(1252)))
			{
				foreach (var record in records)
				{
					sw.WriteLine(record.Record);
				}
			}
        }
    }
}
