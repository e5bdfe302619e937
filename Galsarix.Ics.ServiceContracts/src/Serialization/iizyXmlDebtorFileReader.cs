/*
 * Reads an XML list of debtors wrapped in XmlData and turns each debtor into a voucher. Every
 * voucher is of type Gi, carries the debtor's number as its formatted number and today's date, and
 * gets the debtor converted through AsDebtor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;

namespace Galsarix.Ics.ServiceContracts.Serialization
{
    public class iizyXmlDebtorFileReader : IInvoiceFileReader
    {
        public System.Collections.Generic.IEnumerable<Galsarix.Ics.FileFormats.IVoucher> Read(Stream stream)
        {
            // Validation is turned off, so the input is only parsed and mapped onto
            // XmlData<Debtor>.
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings() {  ValidationType = ValidationType.None })) 
            {
                var serializer = new XmlSerializer(typeof(XmlData<Debtor>));

                var xmlData = serializer.Deserialize(reader) as XmlData<Debtor>;
                if (xmlData == null)
                {
                    throw new Exception($"Could not read file with contents: {reader}");
                }

                // Select is lazy but reads only the already deserialized list, so disposing the
                // reader does not affect it; DateTime.Today is taken when each item is enumerated.
                return xmlData.Data.Select(d => new Galsarix.Ics.FileFormats.Voucher
                {
                    VoucherType = Library.VoucherType.Gi,
                    NumberFormatted = d.Number,
                    Date = DateTime.Today,
                    Debtor = d.AsDebtor()
                });
            }
        }

    }
}
