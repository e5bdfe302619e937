/*
 * Writes invoices as tab-separated rows for Norvano, using one fixed column order per row. Only
 * invoice or unspecified voucher types are accepted. Cash invoices and vouchers excluded from
 * monitoring on either the voucher or its debtor are left out. Each row carries the NorvanoId
 * given to the constructor.
 */
namespace Galsarix.Ics.FileFormats
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Contracts;

    using Library;

    
    public class NorvanoInvoiceFileWriter : NorvanoFileWriter
    {
        public string NorvanoId { get; private set; }

        public NorvanoInvoiceFileWriter(string norvanoId)
        {
            // Empty strings are rejected with ArgumentNullException just as null is.
            if (string.IsNullOrEmpty(norvanoId)) throw new ArgumentNullException("norvanoId");

            NorvanoId = norvanoId;
        }

        public override void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // The type check runs over the whole batch before the writer is opened, so a rejected
            // batch writes nothing.
            if (vouchers.Any(i => !i.VoucherType.IsInvoiceOrUnspecified())) throw new NotSupportedException("Only invoices are supported");

            using (var writer = new StreamWriter(stream, Encoding.UTF8))
            {
                var columnWriter = new ColumnWriter(writer, '\t');
                // A voucher with a null Debtor fails here with NullReferenceException.
                foreach (var v in vouchers.Where(i => !i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault()))
                {
                    // The name stored on the address is preferred, and the debtor's own name is
                    // used when it is null.
                    WriteColumn(columnWriter, (v.Debtor.Address.Name ?? v.Debtor.Name).ToSingleLine());
                    WriteColumn(columnWriter, v.Text.ToSingleLine());

                    var address = v.Debtor.Address;
                    // The two address lines are joined with a newline and then flattened into one
                    // column.
                    var address1 = address.Address1 + Environment.NewLine + address.Address2;

                    WriteColumn(columnWriter, address1.ToSingleLine());

                    var area = address.ZipCode + " " + address.City;
                    // A country code other than NO is put in front, so "SE", "11122" and
                    // "Stockholm" give "SE-11122 Stockholm". Without a code, a country name other
                    // than Norway or Norge is appended after a comma.
                    if (!string.IsNullOrEmpty(address.CountryCode) &&
                        !address.CountryCode.Equals("NO", StringComparison.InvariantCultureIgnoreCase))
                        area = address.CountryCode + "-" + area;
                    else if (!string.IsNullOrEmpty(address.Country) &&
                             !address.Country.Equals("Norway", StringComparison.InvariantCultureIgnoreCase) &&
                             !address.Country.Equals("Norge", StringComparison.InvariantCultureIgnoreCase))
                          area = area + ", " + address.Country;

                    WriteColumn(columnWriter, area.ToSingleLine());
                    WriteColumn(columnWriter, v.Date);
                    WriteColumn(columnWriter, v.DateDue);
                    WriteColumn(columnWriter, v.DebtorReference.ToSingleLine());
                    WriteColumn(columnWriter, v.VatAmount);
                    WriteColumn(columnWriter, v.NetAmount);
                    // The remainder is preferred when it is known, so partly paid invoices report
                    // what is still owed.
                    WriteColumn(columnWriter, v.Remainder ?? v.Amount);
                    WriteColumn(columnWriter, EmailAddress.TryParse(v.Debtor.Email).ToSingleLine());
                    WriteColumn(columnWriter, this.NorvanoId);
                    WriteColumn(columnWriter, v.CreditInvoiceNumber);
                    WriteColumn(columnWriter, v.NumberFormatted);
                    WriteColumn(columnWriter, v.Debtor.Number);
                    // The empty columns here and at 533 keep later fields at their positions. The
                    // row has 22 columns in all.
                    WriteColumn(columnWriter, string.Empty);
                    WriteColumn(columnWriter, v.Kid.ToSingleLine());
                    WriteColumn(columnWriter, v.Debtor.CustomerGroup.ToSingleLine()); // Customer group
                    WriteColumn(columnWriter, v.Debtor.CellPhone.ToSingleLine());
                    WriteColumn(columnWriter, string.Empty);
                    WriteColumn(columnWriter, v.Debtor.OrganisationNumber); // Organisation number
                    WriteColumn(columnWriter, v.Currency); // Currency

                    // Ends the row, so every voucher becomes exactly one line.
                    columnWriter.WriteLine();
                }
            }
        }
    }
}
