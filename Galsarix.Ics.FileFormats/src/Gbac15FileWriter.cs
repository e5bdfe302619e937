/*
 * Exports the distinct debtors found on the vouchers' ledger transactions as Gbac15 records, one
 * text line each, encoded in Windows-1252. Debtors are collected across all vouchers, nulls are
 * dropped, and duplicates are removed with DebtorEqualityComparer.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Mamut;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    public class Gbac15FileWriter : IVoucherFileWriter
    {
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var debtors = vouchers
                .SelectMany(v => v.LedgerTransactions)
                .Select(t => t.Debtor)
                .Where(debtor => debtor != null)
                .Distinct(new DebtorEqualityComparer());

            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                // Serial numbers run 1, 2, 3 in output order, and each advances only after its
                // record line is written.
                int serial = 1;

                foreach (var debtor in debtors)
                {
                    try
                    {
                        // A debtor without an address gets null address, zip code and city fields
                        // instead of failing.
                        var record = new Gbac15FileRecord(serial)
                        {
                            Number = debtor.Number,
                            Name = debtor.Name,
                            Address1 = debtor.Address?.Address1,
                            ZipCode = debtor.Address?.ZipCode,
                            City = debtor.Address?.City,
                            OrganisationNumber = debtor.OrganisationNumber,
                            Email = debtor.Email,
                            Phone = debtor.Phone
                        };

                        writer.WriteLine(record.GetText());

                        serial++;
                    }
                    catch (Exception exception)
                    {
                        // Any failure for one debtor ends the whole export, with the debtor's text
                        // form in the message.
                        throw new Exception("Failed to write " + debtor, exception);
                    }
                }
            }
        }
    }
}
