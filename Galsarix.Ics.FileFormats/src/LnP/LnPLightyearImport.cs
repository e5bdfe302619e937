/*
 * Writes one voucher's debtor as an XML customer record. Write checks the input and takes the
 * single voucher. It converts the voucher's debtor through VoucherToLnPDebtor, wraps the record in
 * a root with a header, and serializes that root to the stream. LnPDebtor defines the customer
 * element, and the interface code TL110 serves as both the header IntfCode and the root Type.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Xml;

namespace Galsarix.Ics.FileFormats.LnP
{
    [XmlRoot("Customer")]
    public class LnPDebtor
    {
        /// <summary>
        /// Every field is a string, including Flag and Blocked, so numeric and boolean values are
        /// written as text. Null fields are left out of the output.
        /// </summary>
        [XmlElement(ElementName = "Flag")]
        public string Flag { get; set; }

        [XmlElement(ElementName = "CustomerNo")]
        public string CustomerNo { get; set; }

        [XmlElement(ElementName = "Title")]
        public string Title { get; set; }

        [XmlElement(ElementName = "Name1")]
        public string Name1 { get; set; }

        [XmlElement(ElementName = "Name2")]
        public string Name2 { get; set; }

        [XmlElement(ElementName = "Name3")]
        public string Name3 { get; set; }

        [XmlElement(ElementName = "Street")]
        public string Street { get; set; }

        [XmlElement(ElementName = "Country")]
        public string Country { get; set; }

        [XmlElement(ElementName = "Zip")]
        public string Zip { get; set; }

        [XmlElement(ElementName = "City")]
        public string City { get; set; }

        [XmlElement(ElementName = "Phone")]
        public string Phone { get; set; }

        [XmlElement(ElementName = "Fax")]
        public string Fax { get; set; }

        [XmlElement(ElementName = "Email")]
        public string Email { get; set; }

        [XmlElement(ElementName = "Blocked")]
        public string Blocked { get; set; }
    }

    [FileFormatType(FileFormatType.Xml)]
    public class LnPDebtorFileWriter : IVoucherFileWriter
    {
        public const string ImportFileType = "TL110";
        public string CompanyId { get; set; }
        

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            // A null result from TrySingle aborts with an exception before anything is written to
            // the stream.
            var voucher = vouchers.TrySingle() ?? throw new Exception("You can only send single vouchers");
            var ldebtor = VoucherToLnPDebtor(voucher);

            LnPImportFileRoot root;
            
            // The header Date formats the local clock with LnPDateTimeFormat, by default the
            // sortable pattern yyyy-MM-ddTHH:mm:ss with no offset. The voucher number doubles as
            // the message ID.
            root = new LnPImportFileRoot()
            {
                Debtors = new[]
                {
                    ldebtor
                },
                Header = new LnPXmlHeader()
                {
                    CompanyID = CompanyId,
                    Date = DateTime.Now.ToString(LnPDateTimeFormat),
                    IntfCode = ImportFileType,
                    MsgID = voucher.NumberFormatted
                },
                Type = ImportFileType
            };

            var serializer = new XmlSerializer(typeof(LnPImportFileRoot));            
            serializer.Serialize(stream, root);
        }

        private LnPDebtor VoucherToLnPDebtor(IVoucher v)
        {
            // Both checks run before any field is read, so a voucher without a debtor or an
            // address fails with its number in the message instead of a null reference.
            if (v.Debtor == null)
                throw new Exception($"Debtor cant be null (voucher #{v.NumberFormatted})");
            if (v.Debtor.Address == null)
                throw new Exception($"Address cant be null (voucher #{v.NumberFormatted})");
            var debtor = v.Debtor;
            var address = debtor.Address;

            // Title, Name2, Name3 and Fax stay null. The record is always marked unblocked and
            // flagged as a new customer, which the enum writes as "1".
            return new LnPDebtor()
            {
                CustomerNo = debtor.Number,
                Name1 = debtor.Name,
                Street = address.Address1.Append(address.Address2, null, true),
                Zip = address.ZipCode,
                City = address.City,
                Country = address.Country,
                Email = debtor.Email,
                Phone = debtor.Phone,
                Blocked = "false",
                Flag = ((int)LnPDebtorFlag.CreateNewCustomer).ToString()
            };
        }
        /// <summary>
        /// These are public mutable fields, so changing LnPDateTimeFormat changes the header Date
        /// of later writes.
        /// </summary>
        public string LnPDateFormat = "yyyy-MM-dd";
        public string LnPDateTimeFormat = "s";

        public enum LnPDebtorFlag : int
        {
            Unknown = 0,
            CreateNewCustomer = 1,
            UpdateCustomer = 2,
            DeleteCustomer = 3,
        }
    }
}
