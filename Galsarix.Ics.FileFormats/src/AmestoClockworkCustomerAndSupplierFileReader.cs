/*
 * Reads a semicolon-separated customer or supplier export. A header that starts with "supcod"
 * marks the file as suppliers and "cuscod" marks it as customers; any other start throws with the
 * whole content. Blank lines are dropped, tabs are turned into semicolons, and the header line is
 * skipped. Each record becomes an Invoice voucher dated now, whose number and debtor number are
 * both the record number. A "Debtor.Type" property records whether it came from the customer or
 * the supplier file. The whole stream is read and the results are returned as a list.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.VismaBusiness;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class AmestoClockworkCustomerAndSupplierFileReader : IInvoiceFileReader
    {
        private readonly Encoding _encoding;
        private readonly VismaBusinessCountryCodeResolver _countryCodeResolver;

        /// <summary>
        /// Uses Windows-1252 text and a fresh VismaBusinessCountryCodeResolver when none are
        /// injected.
        /// </summary>
        public AmestoClockworkCustomerAndSupplierFileReader() : this(Encoding.GetEncoding(1252), new VismaBusinessCountryCodeResolver())
        {
        }

        /// <summary>
        /// The Unity container uses this constructor, so encoding and resolver can be supplied
        /// there.
        /// </summary>
        [Unity.InjectionConstructor]
        public AmestoClockworkCustomerAndSupplierFileReader(Encoding encoding, VismaBusinessCountryCodeResolver countryCodeResolver)
        {
            _encoding = encoding;
            _countryCodeResolver = countryCodeResolver;
        }

        public IEnumerable<IVoucher> Read(System.IO.Stream stream)
        {
            string lines;
            // Disposing the StreamReader also closes the stream it was given.
            using (var reader = new System.IO.StreamReader(stream, _encoding))
                lines = reader.ReadToEnd();

            var isSupplierFile = lines.Trim().StartsWith("supcod");

            if (!isSupplierFile & !lines.Trim().StartsWith("cuscod"))
                throw new Exception("Unknown file type: " + Environment.NewLine + lines);

            // The file is split on line breaks, either carriage return plus line feed or line
            // feed alone.
            var fromCsv = lines.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(l => !l.IsNullOrWhiteSpace());

            var returns = new List<IVoucher>();

            const char separator = ';';
            // Tabs are replaced first so tab-separated rows split the same way. The line number
            // passed is i + 1, counted among the non-blank lines only. Skip(1) drops the header.
            foreach (var line in fromCsv.Select((l, i) => new CsvLine(i + 1, l.Replace('\t', separator), ";", columnDelimiter: separator)).Skip(1))
            {
                // Columns are trimmed and then accessed by position, so every row needs at least
                // as many columns as the properties ReadLine reads.
                var record = new AmestoClockworkCustomerAndSupplierFileRecord(line.Select((CsvColumn f) => f.Content.Trim()).ToList());

                returns.Add(ReadLine(record, isSupplierFile));
            }

            return returns;
        }

        private Voucher ReadLine(AmestoClockworkCustomerAndSupplierFileRecord debtorOrSupplier, bool isSupplierFile)
        {
            try
            {
                var row = new Voucher
                {
                    VoucherType = Library.VoucherType.Invoice,
                    Date = DateTime.Now,
                    NumberFormatted = debtorOrSupplier.Number
                };

                // Zip is the first space-separated token of the zip/city column and city is the
                // rest, so "0150 Oslo Sentrum" gives zip 0150 and city "Oslo Sentrum". A numeric
                // country code is mapped through the resolver; any other value goes through
                // IfLengthEquals(2).
                row.Debtor = new Debtor
                {
                    Number = debtorOrSupplier.Number,
                    Name = debtorOrSupplier.Name,
                    Address = new Address
                    {
                        Address1 = debtorOrSupplier.Address1,
                        Address2 = debtorOrSupplier.Address2.Append(debtorOrSupplier.Address3),
                        ZipCode = debtorOrSupplier.ZipCodeAndCity?.Split(" ").FirstOrDefault(),
                        City = debtorOrSupplier.ZipCodeAndCity?.Split(" ").Skip(1).Implode(" "),
                        CountryCode = debtorOrSupplier.CountryCode.IsNumber() ? _countryCodeResolver.TryGet(debtorOrSupplier.CountryCode!) : debtorOrSupplier.CountryCode.IfLengthEquals(2),
                    },
                    OrganisationNumber = debtorOrSupplier.OrganisationNumber,
                    Phone = debtorOrSupplier.Phone,
                    Properties = new Dictionary<string, string>
                    {
                        { "Debtor.Type", isSupplierFile ? DebtorType.Supplier.ToString() : DebtorType.Customer.ToString() }
                    }
                };

                return row;
            }
            catch (Exception ex)
            {
                // Any error is wrapped with the record included in the message.
                throw new Exception($"Failed to read line {Environment.NewLine}{debtorOrSupplier}", ex);
            }
        }

        /// <summary>
        /// Gives each column position a property name. ContactPerson, TaxCode and PaymentTerm are
        /// not read by ReadLine.
        /// </summary>
        private class AmestoClockworkCustomerAndSupplierFileRecord
        {
            private readonly IList<string> _csv;

            public AmestoClockworkCustomerAndSupplierFileRecord(IList<string> csv)
            {
                _csv = csv;
            }

            public string Number => _csv[0];
            public string? Name => _csv[1];

            public string? Address1 => _csv[2];
            public string? Address2 => _csv[3];
            public string? Address3 => _csv[4];
            public string? ZipCodeAndCity => _csv[5];
            public string? CountryCode => _csv[6];

            public string? OrganisationNumber => _csv[7];
            public string? Phone => _csv[8];
            public string? ContactPerson => _csv[9];
            public string? TaxCode => _csv[10];
            public string? PaymentTerm => _csv[11];
        }
    }
}
