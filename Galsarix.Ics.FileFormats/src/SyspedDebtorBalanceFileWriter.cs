/*
 * Writes a debtor balance file with one header line and then one "number;amount" line per debtor.
 * The debtors come from the Debtors property when it is set. Otherwise they are the vouchers'
 * debtors, made distinct by number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galsarix.Ics.Library;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public class SyspedDebtorBalanceFileWriter : IVoucherFileWriter
    {
        public IDebtor[] Debtors { get; set; }

        readonly CultureInfo _norwegian = new CultureInfo("nb-NO");

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // The vouchers are turned into a collection once, because they are scanned again for
            // every debtor.
            IReadOnlyCollection<IVoucher> sourceList = vouchers.ToReadOnlyCollection();

            // When Debtors is set, it alone decides which lines are written. Listed debtors with
            // no vouchers get 0,00, and vouchers of unlisted debtors are left out.
            IDebtor[] debtors = this.Debtors ??
                (from i in sourceList select i.Debtor)
                    .Distinct(new NumberComparer<IDebtor>())
                    .ToArray();
                    
            using (var stringWriter = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                stringWriter.WriteLine("KUNDESALDO_melvilio");

                foreach (IDebtor debtor in debtors)
                {
                    // A null CashInvoice counts as not cash. For example, two vouchers of 100 and
                    // -30 plus a cash invoice of 50 sum to 70.
                    decimal amount = (from i in sourceList
                                      where !(i.CashInvoice ?? false) && i.Debtor.Number == debtor.Number
                                      select i.Amount
                                      ).Sum();

                    // The amount is written with two decimals and a comma, so 70 is written as
                    // "70,00".
                    stringWriter.WriteLine($"{debtor.Number.ToInt32()};{amount.ToString("0.00", this._norwegian)}");
                }
            }
        }
    }
}
