/*
 * Writes one balance line per debtor: the debtor number, a comma and a space, then the summed
 * amount of that debtor's non-cash vouchers with two decimals in invariant culture.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    public class MulticaseDebtorBalanceFileWriter : IVoucherFileWriter
    {

        /// <summary>
        /// If not set, then all the debtors will be used
        /// </summary>
        public IDebtor[] Debtors { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // The list lets the vouchers be enumerated once per debtor without running the source
            // again.
            vouchers = vouchers.ToList();

            // Without configured debtors, each debtor number in the vouchers appears once, as
            // judged by NumberComparer; configured debtors with no vouchers get a 0.00 balance.
            var debtors = Debtors ?? vouchers.Select(i => i.Debtor).Distinct(new NumberComparer<IDebtor>()).ToArray();

            // Disposing the writer also closes the stream.
            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                foreach (var debtor in debtors)
                {
                    // Debtor 123 with amounts 100 and -25.5 gives "123, 74.50", and the number is
                    // written through ToInt32 rather than as stored.
                    writer.Write(debtor.Number.ToInt32().ToString() + ", " + vouchers.Where(i => !(i.CashInvoice ?? false) && (i.Debtor.Number == debtor.Number)).Sum(i => i.Amount).ToString("0.00", CultureInfo.InvariantCulture) + Environment.NewLine);
                }
            }
        }
    }
}
