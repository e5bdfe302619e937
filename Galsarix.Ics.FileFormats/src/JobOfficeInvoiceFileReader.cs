/*
 * Turns a fixed-width text report into invoice vouchers, one per line. Each line is wrapped in a
 * Record that slices fields by position and parses dates and amounts with Norwegian formatting.
 * Read then maps those fields onto a Debtor and a Voucher. Read is lazy, so the stream is only
 * read while the result is enumerated, and it is released when enumeration ends.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Leser fil for import av Jobbkontor faktura rapport (fast feltlengde)
    /// </summary>
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class JobOfficeInvoiceFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var record = new Record(line);

                    var debtor = new Debtor {
                        Name = record.Name,
                        Number = record.CustomerNumber,
                        Address = new Address
                        {
                            Address1 = record.Address1,
                            Address2 = record.Address2,
                            ZipCode = record.Zip,
                            City = record.City
                        }
                    };

                    // The amount field is taken as the gross total, so the net is found by
                    // subtracting VAT. For example, an amount field of 1250,00 and a VAT field of
                    // 250,00 give a NetAmount of 1000.00.
                    yield return new Voucher
                    {
                        Debtor = debtor,
                        NumberFormatted = record.InvoiceNumber,
                        Date = record.Date,
                        DeliveryDate = record.Delivery,
                        DebtorReference = record.CustomerRef,
                        Amount = record.Amount,
                        DateDue = record.DateDue,
                        VatAmount = record.Vat,
                        NetAmount = record.Amount - record.Vat,
                        Text = record.Text,
                        SalesPerson = record.OurRef
                    };
                }
            }
        }


        private class Record : RecordBase
        {
            /// <summary>
            /// Norwegian culture makes the comma the decimal separator in the amount fields.
            /// </summary>
            static readonly CultureInfo Norwegian = CultureInfo.GetCultureInfo("nb-NO");

            public Record(string record) : base(record)
            { }

            public string InvoiceNumber => GetField(1, 11, true);

            /// <summary>
            /// A blank or unparsable date is not reported, because the ignored TryParse result
            /// leaves DateTime.MinValue.
            /// </summary>
            public DateTime Date
            {
                get
                {
                    DateTime.TryParse(GetField(12, 21, true), Norwegian, DateTimeStyles.None, out var result);
                    return result;
                }
            }

            /// <summary>
            /// Unlike Date, an unreadable delivery date becomes null.
            /// </summary>
            public DateTime? Delivery
            {
                get
                {
                    if (DateTime.TryParse(GetField(22, 31, true), Norwegian, DateTimeStyles.None, out var result))
                        return result;
                    return null;
                }
            }

            /// <summary>
            /// The field is parsed again on every access and throws on a blank or malformed field,
            /// which ends enumeration of Read at that line.
            /// </summary>
            public decimal Amount => decimal.Parse(GetField(32, 42, true), Norwegian);

            public string CustomerRef => GetField(47, 77, true);

            public string OurRef => GetField(78, 96, true);

            public string CustomerNumber => GetField(97, 107, true);

            public string Name => GetField(108, 140, true);

            public string Address1 => GetField(141, 171, true);

            public string Address2 => GetField(172, 202, true);

            public string Zip => GetField(203, 207, true);

            public string City => GetField(208, 232, true);

            public DateTime? DateDue
            {
                get
                {
                    if (DateTime.TryParse(GetField(233, 242, true), Norwegian, DateTimeStyles.None, out var result))
                        return result;
                    return null;
                }
            }

            /// <summary>
            /// The same parsing rules as Amount apply here.
            /// </summary>
            public decimal Vat => decimal.Parse(GetField(243, 253, true), Norwegian);

            public string Text => GetField(254, 399, true);
        }
    }
}
