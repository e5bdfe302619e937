/*
 * Turns an XML invoice export into vouchers, one for each Invoice element found under an Ikas
 * element in the file's namespace. Read loads the whole document and then lazily yields the
 * vouchers that ReadInvoice builds from each element's child values. ReadInvoice first fills the
 * debtor from the separate fields. It then splits FullAddress on "^", drops the parts that repeat
 * the name, postal code, city or country, and uses what is left as street lines when the existing
 * street fields allow it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Xml)]
    public class FasInvoiceFileReader : IInvoiceFileReader
    {
        private readonly AddressExtractor _addressExtractor;
        /// <summary>
        /// The InvoiceDate and DueDate values are expected as eight digits: year, month and day
        /// with no separators.
        /// </summary>
        private const string Dateformat = "yyyyMMdd";
        private readonly XNamespace _ns = "http://www.noventus.se/epix1/ikas.xsd";

        public FasInvoiceFileReader(AddressExtractor addressExtractor)
        {
            _addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));
        }

        /// <summary>
        /// This is an iterator, so nothing is read from the stream until enumeration starts. The
        /// XmlReader is disposed when enumeration finishes or the enumerator is disposed. Invoice
        /// elements are matched by a name with no namespace, while their Ikas ancestor must be in
        /// _ns.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            using(var xmlReader = XmlReader.Create(stream))
            {
            var root = XElement.Load(xmlReader);
            foreach (var element in root.Descendants(_ns + "Ikas").Descendants("Invoice"))
            {
                yield return ReadInvoice(element);
            }
            }
        }

        private Voucher ReadInvoice(XElement element)
        {
              string name = element.GetElementValue("CustomerName");
            Voucher invoice = new Voucher
             {
NumberFormatted = element.GetElementValue("InvoiceNumber"),
                Date = element.GetElementValue("InvoiceDate")
                    .ParseDateExact(Dateformat, CultureInfo.InvariantCulture, DateTimeStyles.None),
                DateDue =
                    element.GetElementValue("DueDate").ParseDateExactNullable(Dateformat, CultureInfo.InvariantCulture),
                Kid = element.GetElementValue("Kid"),
                Amount = element.GetElementValue("Amount").ToDecimal(CultureInfo.InvariantCulture),
                LanguageCode = element.GetElementValue("Language"),
                Currency = element.GetElementValue("Curency"),
                Debtor = new Debtor
                {
                    Name = name,
                    Number = element.GetElementValue("CustomerNumber"),
                    Address = new Address()
                    {
                        Address1 = element.GetElementValue("Street"),
                        ZipCode = element.GetElementValue("PostalCode"),
                        City = element.GetElementValue("City"),
                        CountryCode = element.GetElementValue("Country")
                    },
                }
            };

            // Extract the address based on the added address string
            var fullAddress = element.GetElementValue("FullAddress");
            // Keeps only the FullAddress parts not already held elsewhere. Take the parts
            // "Customer Name^Main Street 1^0150  Oslo^NO" with name "Customer Name", postal code
            // 0150, city Oslo and country NO. The double space in the third part is collapsed to
            // match "0150 Oslo", so only "Main Street 1" remains. The query is deferred, and Any,
            // First and Skip below each evaluate it again.
            var extractedAddressLines = fullAddress.Split("^").Where(a =>
                !a.EqualText(invoice.Debtor.Name) && !a.EqualText(invoice.Debtor.Address.ZipCode)
                                                  && !a.EqualText(invoice.Debtor.Address.City)
                                                  && !a.Replace("  ", " ").EqualText(
                                                      invoice.Debtor.Address.ZipCode?.Trim() + " " +
                                                      invoice.Debtor.Address.City?.Trim())
                                                  && !a.EqualText(invoice.Debtor.Address.CountryCode)
                                                  && !a.EqualText(invoice.Debtor.Address.Country));


            if (extractedAddressLines.Any())
            {
                // Don't overwrite the information if Epix already has it, unless it is part of FullAddress.
                if (string.IsNullOrEmpty(invoice.Debtor.Address.Address1) ||
                    fullAddress.Contains(invoice.Debtor.Address.Address1))
                    if (string.IsNullOrEmpty(invoice.Debtor.Address.Address2) ||
                        fullAddress.Contains(invoice.Debtor.Address.Address2))
                    {
                        // The first remaining part becomes the street. Any further parts are
                        // joined with line breaks into Address2, which ends up empty when only one
                        // part remains.
                        invoice.Debtor.Address.Address1 = extractedAddressLines.First();
                        invoice.Debtor.Address.Address2 =
                            string.Join(Environment.NewLine, extractedAddressLines.Skip(1));
                    }
            }

            return invoice;
        }
    }
}
