/*
 * Deserializes an "invoices" XML document into SpecterInvoices and maps each "invoice" element to
 * a Voucher with a Debtor and an Address. Dates are read as invariant yyyy-MM-dd. Amounts are
 * converted with the shared nb-NO culture. The conversion runs eagerly inside Read, so any bad
 * invoice fails the whole call.
 */
namespace Galsarix.Ics.FileFormats.Specter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    using Galsarix.Ics.Library;

    using JetBrains.Annotations;

    /// <summary>
    ///     Read Specter invoices XML
    /// </summary>
    [PublicAPI]
    [FileFormatType(FileFormatType.Xml)]
    public class SpecterInvoiceFileReader : IInvoiceFileReader
    {
        /// <inheritdoc />
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The XmlRoot attribute on SpecterInvoices makes "invoices" the expected root element.
            var serializer = new XmlSerializer(typeof(SpecterInvoices));
            // Validation is switched off, so the document is read without a schema.
            var xmlReader = XmlReader.Create(
                    stream,
                    new XmlReaderSettings
                        {
                            ValidationType = ValidationType.None,
                            ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None
                        });

            // The pattern match fails when the deserializer returns null.
            if (!(serializer.Deserialize(xmlReader) is SpecterInvoices specterInvoices))
            {
                throw new Exception($"Could not read file with contents: {xmlReader}");
            }

            // ToList forces every ToVoucher call now, so an unknown invoice type or a bad date
            // throws from Read rather than during later enumeration.
            return specterInvoices.InvoiceList.Select(ToVoucher).ToList();
        }

        /// <summary>
        /// Culture for the amount conversions, created once and reused for every invoice this
        /// reader converts.
        /// </summary>
        private readonly System.Globalization.CultureInfo _norwegian = new System.Globalization.CultureInfo("nb-NO");

        private Voucher ToVoucher([System.Diagnostics.CodeAnalysis.NotNull] SpecterInvoice i)
        {
            if (i == null)
            {
                throw new ArgumentNullException(nameof(i));
            }

            // invoiceType must be exactly "debet" or "kredit", matched case-sensitively; any other
            // value, including a missing element, throws and names the invoice number. InvoiceDate
            // must parse, while DateDue is nullable. Only the total Amount uses the non-nullable
            // conversion. customerCountry goes into CountryCode, and the invoice number is kept as
            // text in NumberFormatted. orgNo is not copied onto the voucher.
            var voucher = new Voucher
                              {
                                  Debtor = new Debtor
                                               {
                                                   Number = i.CustomerNo,
                                                   OrganisationNumber = i.CustomerOrgNo,
                                                   Name = i.CustomerName,
                                                   Address = new Address
                                                                 {
                                                                     Address1 = i.CustomerAddress1,
                                                                     Address2 = i.CustomerAddress2,
                                                                     ZipCode = i.CustomerZipCode,
                                                                     City = i.CustomerCity,
                                                                     CountryCode = i.CustomerCountry
                                                                 },
                                                   Email = i.CustomerEmail
                                               },
                                  NumberFormatted = i.InvoiceNo,
                                  VoucherType = 
                                      i.InvoiceType switch
                                          { 
                                              "debet" => VoucherType.Invoice,
                                              "kredit" => VoucherType.CreditNote,
                                              _ => throw new Exception("Unknown Invoice Type: " + i.InvoiceType + " on voucher " + i.InvoiceNo)
                                          },
                                  Date = i.InvoiceDate.ParseDateExact("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                                  DateDue = i.PayDate.TryParseDateExact("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                                  Currency = i.Currency,
                                  NetAmount = i.SumExVat.ToDecimalNullable(this._norwegian),
                                  VatAmount = i.SumVat.ToDecimalNullable(this._norwegian),
                                  Rounding = i.Rounding.ToDecimalNullable(this._norwegian),
                                  Amount = i.SumInclVat.ToDecimal(this._norwegian, null),
                                  Kid = i.OCRNo
                              };
            return voucher;
        }
    }
}
