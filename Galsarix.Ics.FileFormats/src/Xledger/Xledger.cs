using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats.Xledger
{
    public class Xledger
    {
        /// <summary>
        /// Debtor transactions take priority over supplier transactions. When there are neither,
        /// the type is "GL".
        /// </summary>
        public static string GetDefaultVoucherType(IReadOnlyCollection<ILedgerTransaction> ledgerTransactions)
        {
            if (ledgerTransactions.DebtorTransactions().Any()) return "AR";
            if (ledgerTransactions.SupplierTransactions().Any()) return "AP";
            return "GL";
        }
    }

    /// <summary>
    /// When updating email addresses in Xledger, make sure the main email field is updated in the Xledger import function, which is what Xledger uses for default.
    /// If an email address already exists on the client in subledger, sticking an X in the mandatory field to update the email address will fail.
    /// For this purpose, add an if clause in the import function that copies the email address from the import file to the main email field,
    /// overwriting what might already exist there.
    /// 
    /// Set customer to update phone number as well.
    /// </summary>
    [System.ComponentModel.DisplayName("Xledger AR02 File Writer (Customer Update)")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class XledgerAr02FileWriter : IVoucherFileWriter
    {
        public string CollectionCode { get; set; }

        [System.ComponentModel.Description(@"14001 – Email
        14002 – Mail
        14004 – Internal
        14007 – Business Document exchange (EHF)
        14008 – No Delivery")]
        public string InvoiceDeliveryMethodCode { get; set; }

        /// <summary>
        /// Writes a header line, then one line per distinct debtor. Vouchers with no debtor are
        /// skipped. Lines end with "\n" and there is no trailing blank line.
        /// </summary>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchersEnumerable)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (vouchersEnumerable == null) throw new ArgumentNullException(nameof(vouchersEnumerable));

            var gcf = new GenericCsvFile {Newline = "\n", EndWithBlankLine = false};
            // The collection is materialised once so it is not enumerated more than once.
            var vouchers = vouchersEnumerable.ToReadOnlyCollection();
            var lineNo = 0;

            // The header has 90 names, so the columns line up with Ar02FileRecord's 90 columns.
            gcf.Add(new CsvLine(++lineNo, @"_ID;Code;Description;Subledger Id;Customer Group;Company No;Company;Company Category;Phone;E-Mail;HTML E-mail;Phone Type;Invoice Delivery Method;Invoice Layout;Report Setup;Language;Culture Info;AP Tax Reporting;Price Group;Pricelist;Collection Code;Resale Number;Credit Limit;Pay Terms;Payment Delays;Pay Method;Pay Doc Code;Pay Doc Text;Payment Charge;Bank;Bank Account;Pay Currency;Currency;Currency fixed;Separate Payment;Split Order;Auto Pay;Ext. Account No;Invoice No;Invoice No Fixed;Ext. Identifier;Ext. Identifier Fixed;Account Name;Account Name Fixed;SL Payment Receiver;Ext. Order Ref;Ext. Order Ref Fixed;Tax No;Ext. GL;Ext. GL Fixed;Sales Contact;Our Ref;Your Reference;Contract;Invoice Header;Invoice Footer;Shipping terms;Shipping Method;Service Type;Account;Account Fixed;SL Account;Sl Account Fixed;GL Object Value 1;GL Object Value 2;XGL;Tax Rule;Tax Rule Fixed;Text;Text Fixed;Notes;Date From;Date To;Street Address;Zip Code;City;State;Country;Street Address 2;Zip Code 2;City 2;State 2;Country 2;Payment Notification;Dummy 1;Dummy 2;Dummy 3;Dummy 4;Dummy 5;End of Line", ";"));

            // Debtors are de-duplicated with DebtorEqualityComparer, so the first matching
            // instance supplies the values that are written.
            foreach (var d in vouchers.Select(v => v.Debtor).Where(d => d != null).Distinct(new DebtorEqualityComparer()))
            {
                // The same debtor number fills both _ID and Code. HtmlEmail stays empty unless an
                // email address is present. The phone number falls back from Phone to CellPhone to
                // PrivatePhone.
                var ar = new Ar02FileRecord(++lineNo)
                {
                    Id = d.Number,
                    DebtorNumber = d.Number,
                    Description = d.Name,
                    OrganisationNumber = d.OrganisationNumber,
                    Email = d.Email.IfNotNullOrWhiteSpace(),
                    HtmlEmail = d.Email.IsNullOrWhiteSpace() ? null : (bool?) false,
                    PhoneNumber = d.Phone.IfNotNullOrWhiteSpace() ?? d.CellPhone.IfNotNullOrWhiteSpace() ?? d.PrivatePhone,
                    StreetAddress = d.Address?.Address1.Append(d.Address?.Address2, ", "),
                    ZipCode = d.Address?.ZipCode,
                    City = (d.Address?.City).GetValueOrDefault("-"),
                    CollectionCode = CollectionCode,
                    InvoiceDeliveryMethod = InvoiceDeliveryMethodCode,
                };
                // Throws when a [Required] property such as Id is empty, which stops the whole
                // file from being written.
                DataAnnotationsValidation.Validate(ar);
                gcf.Add(ar);
            }

            gcf.WriteTo(stream);
        }
    }
}
