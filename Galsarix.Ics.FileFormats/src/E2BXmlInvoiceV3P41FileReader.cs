/*
 * Deserializes an E2B Interchange document with XmlSerializer and maps its single invoice to one
 * Voucher. Input with no root element yields an empty result instead of an exception. The invoice
 * type code sets both the voucher type and the sign passed to GetDecimal and GetDecimalNullable.
 * Contact and department fields fall back from the party itself to its first contact person that
 * has a value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.FileFormats.E2B.Models;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Xml)]
    public class E2BXmlInvoiceV3P41FileReader : IInvoiceFileReader
    {
        /// <exception cref="Exception">Error while parsing file</exception>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(Interchange));
            E2B.Models.XMLSchema.InvoiceType invoice;
            XmlReader reader;
            try
            {
                // MoveToContent forces the first read, so an empty stream raises the missing-root
                // XmlException here inside the try, and Read returns no vouchers; any other XML
                // error is rethrown.
                reader = XmlReader.Create(stream);
                reader.MoveToContent();
            }
            catch (XmlException ex)
            {
                if (ex.Message.Contains("Root element is missing"))
                    return Array.Empty<IVoucher>();

                throw;
            }

            // The reader is disposed once deserialization finishes, and only the resulting object
            // model is used after this block.
            using (reader)
            {
                var interchange = serializer.Deserialize(reader) as Interchange;
                // A root that does not deserialize to an Interchange ends the read with an
                // exception.
                if (interchange == null) throw new Exception($"Failed to read xml file with contents (first 200 chars): {reader.ToString().MaxLength(200)}");
                invoice = interchange.Invoice;
            }

            var invoiceHeader = invoice.InvoiceHeader;
            var invoiceTotals = invoice.InvoiceSummary.InvoiceTotals;
            var buyer = invoiceHeader.Buyer;
            var buyerAddress = buyer.PostalAddress;
            var payment = invoiceHeader.Payment;
            var type = invoiceHeader.InvoiceType;

            bool isCreditNote;
            VoucherType voucherType;

            // 380 maps to a normal voucher and 381 to a credit voucher with negated amounts; any
            // other code throws.
            switch (type)
            {
                case "380":
                    voucherType = VoucherType.Voucher;
                    isCreditNote = false;
                    break;
                case "381":
                    voucherType = VoucherType.CreditVoucher;
                    isCreditNote = true;
                    break;
                default:
                    throw new Exception($"Unexpected invoice type {type}");
            }

            // Email and Phone prefer the buyer's own contact information and otherwise take the
            // first non-null value among its contact persons, and Department does the same with
            // the supplier.
            var item = new Voucher
            {
                VoucherType = voucherType,
                NumberFormatted = invoiceHeader.InvoiceNumber,
                Date = invoiceHeader.InvoiceDate,
                Debtor = new Debtor
                {
                    Number = buyer.PartyId.Value,
                    Name = buyer.Name,
                    Address = new Address
                    {
                        Address1 = buyerAddress.Address1,
                        Address2 = buyerAddress.Address2.Append(buyerAddress.Address3),
                        ZipCode = buyerAddress.PostalCode,
                        City = buyerAddress.PostalDistrict,
                        CountryCode = buyerAddress.CountryCode,
                        Country = buyerAddress.CountryName,
                    },
                    OrganisationNumber = buyer.OrgNumber,
                    Email = buyer.ContactInformation.EmailAddress.GetValueOrDefault(buyer.ContactPerson?.Select(cp => cp.ContactInformation?.EmailAddress)?.WhereNotNull()?.FirstOrDefault()),
                    Phone = buyer.ContactInformation.PhoneNumber.GetValueOrDefault(buyer.ContactPerson?.Select(cp => cp.ContactInformation?.PhoneNumber)?.WhereNotNull()?.FirstOrDefault()),
                },

                LanguageCode = invoice.Language,

                // Terms
                DateDue = payment.DueDate,
                Currency = payment.Currency,
                Kid = payment.KidNumber,
                PaymentMethodCode = payment.PaymentTerms,

                // Amounts
                NetAmount = GetDecimal(invoiceTotals.NetAmount, isCreditNote),
                VatAmount = GetDecimal(invoiceTotals.VatTotalsAmount, isCreditNote),
                Amount = GetDecimal(invoiceTotals.GrossAmount, isCreditNote),

                DeliveryDate = invoiceHeader.InvoiceReferences.DeliveryDate,
                Department = invoiceHeader.Supplier.Department.GetValueOrDefault(invoiceHeader.Supplier.ContactPerson?.Select(cp => cp.Department)?.WhereNotNull()?.FirstOrDefault()),
                OrderNumber = invoiceHeader.InvoiceReferences.SuppliersOrderNumber,

                Rounding = GetDecimalNullable(invoiceTotals.RoundingAmount, isCreditNote),
            };

            // OurReference is the name of the first supplier contact person, or null when there is
            // none.
            item.AddToProperties("OurReference", invoice.InvoiceHeader.Supplier.ContactPerson?.FirstOrDefault()?.Name);

            return new[] { item };
        }

        /// <summary>
        /// Credit notes flip the sign, so 200 becomes -200, while 380 invoices keep 200.
        /// </summary>
        private static decimal GetDecimal(decimal number, bool isCreditNote)
        {
            return number * (isCreditNote ? -1 : 1);
        }

        private static decimal? GetDecimalNullable(decimal? number, bool isCreditNote)
        {
            // An absent amount stays null rather than becoming zero.
            return number.HasValue ? GetDecimal(number.Value, isCreditNote) : (decimal?)null;
        }
    }
}
