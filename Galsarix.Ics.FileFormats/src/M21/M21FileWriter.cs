/*
 * Writes vouchers as an M21 fixed-width file, one record line per voucher. Each voucher is mapped
 * into an M21FileRecord, with M21-only values taken from the same Properties keys the reader
 * fills. All records are built before anything is written, so a bad voucher throws before the
 * stream is touched. The lines are written in sorted order, not in input order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.M21
{
    public class M21FileWriter : IVoucherFileWriter
    {
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var records = new List<M21FileRecord>();

            foreach (var voucher in vouchers)
            {
                try
                {
                    // The Debtor and its Address are read directly below, so they are checked
                    // first to give a clear message.
                    if (voucher.Debtor == null)
                    {
                        throw new Exception("Debtor was not specified");
                    }

                    if (voucher.Debtor.Address == null)
                    {
                        throw new Exception("Debtor address was not specified");
                    }

                    var record = new M21FileRecord
                    {
                        CreditorNumber = voucher.Properties.TryGet("CreditorNumber"),
                        DebtorNumber = voucher.Debtor.Number,
                        CollectionNoticeDate = voucher.Properties.TryGet("CollectionNoticeDate").ParseDateNullable(CultureInfo.InvariantCulture),
                        DebtorName = voucher.Debtor.Name,
                        DebtorAddress1 = voucher.Debtor.Address.Address1,
                        DebtorAddress2 = voucher.Debtor.Address.Address2,
                        DebtorZipCode = voucher.Debtor.Address.ZipCode,
                        DebtorPhone1 = voucher.Debtor.Phone,
                        DebtorPhone2 = voucher.Properties.TryGet("Phone2"),
                        DebtorOrganisationNumber = voucher.Debtor.OrganisationNumber,
                        DebtorOrganisationNumber2 = voucher.Properties.TryGet("OrganisationNumber2"),
                        Amount = voucher.Amount,
                        DateDue = voucher.DateDue,
                        Text = voucher.Text,
                        Interest = null,
                        InvoiceNumber = voucher.InvoiceNumber,
                        VoucherType = voucher.VoucherType,
                        Currency = voucher.Currency
                    };

                    // A debtor type kept from a read file takes priority. Otherwise, a debtor with
                    // an organisation number is written as Company ("N"), and any other as
                    // PrivatePerson ("P").
                    var existingDebtorType = voucher.Properties.TryGet("M21DebtorType");
                    if (!string.IsNullOrEmpty(existingDebtorType))
                    {
                        record.DebtorType = existingDebtorType;
                    }
                    else if (!string.IsNullOrEmpty(voucher.Debtor.OrganisationNumber))
                    {
                        record.DebtorType = M21DebtorType.Company;
                    }
                    else
                    {
                        record.DebtorType = M21DebtorType.PrivatePerson;
                    }

                    records.Add(record);
                }
                catch (Exception ex)
                {
                    // The exception wraps the original error together with the voucher's string
                    // form.
                    throw new Exception("Failed to write " + voucher, ex);
                }
            }

            // Disposing the writer also closes the caller's stream.
            using (var writer = new StreamWriter(stream, Encoding.UTF8))
            {
                // Records are sorted by creditor, then debtor, then invoice number, then
                // transaction type.
                foreach (var record in records.OrderBy(r => r.CreditorNumber).ThenBy(r => r.DebtorNumber).ThenBy(r => r.InvoiceNumber).ThenBy(r=>r.TransactionType))
                {
                    writer.WriteLine(record.Record);
                }
            }
        }
    }
}
