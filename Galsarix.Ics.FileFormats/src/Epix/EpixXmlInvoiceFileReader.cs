/*
 * Reads one Epix customer-invoice XML message into a single voucher with invoice lines, a debtor
 * and ledger postings. Read checks the required ledger account setting, deserializes the Msg root
 * and takes totals from the invoice header. It also expands each debit/credit coding into ledger
 * transactions, using CustomerLedgerAccountNumber to tell the customer-ledger posting from the
 * other accounts. Invoice types "3" and "4" are credit notes and flip the signs of the header
 * totals and line prices. Because Read is an iterator, none of it runs, not even the account
 * check, until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Epix
{
    [FileFormatType(FileFormatType.Xml)]
    public class EpixXmlInvoiceFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Account number that identifies the customer-ledger posting among the codings. Read
        /// refuses to run without it.
        /// </summary>
        [Required]
        public string CustomerLedgerAccountNumber { get; set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Like the rest of this iterator, this check throws on first enumeration, not when
            // Read is called.
            if (StringExtensions.IsNullOrEmpty(CustomerLedgerAccountNumber))
            {
                throw new Exception("CustomerLedgerAccountNumber must be specified");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(Msg));
            // Declared inside the iterator, so the XmlReader is disposed only when enumeration
            // finishes or the enumerator is disposed.
            using var reader = XmlReader.Create(stream, new XmlReaderSettings { ValidationType = ValidationType.None });

            var rootObject = serializer.Deserialize(reader);

            // The as cast yields null for anything that is not a Msg, which is reported below.
            var root = rootObject as Msg;


            if (root == null)
            {
                throw new Exception($"Could not read file with contents: {reader}");
            }

            var invoiceHeader = root.CustomerInvoice.CustomerInvoiceHeader;
            var customer = invoiceHeader.Customer;
            // Header totals are parsed with the invariant culture, so a value such as "1250.00"
            // uses a dot as decimal separator.
            var vat = invoiceHeader.TotalVATAmount.ToDecimal(CultureInfo.InvariantCulture);
            var amount = invoiceHeader.TotalAmount.ToDecimal(CultureInfo.InvariantCulture);
            var rounding = invoiceHeader.RoundingAmount.ToDecimal(CultureInfo.InvariantCulture);
            // Each coding yields up to two ledger transactions, credit before debit, flattened
            // into one array in coding order.
            var ledgerTransactions = root.CustomerInvoice.CodingsDebitCredit.CodingDebitCredit
                .SelectMany(c => ToLedgerTransactions(c, root.CustomerInvoice))
                .ToArray();
            var debtor = ToDebtor(customer);
            // Only TypeOfInvoice "3" or "4" makes a credit note; every other value, including
            // null, is an invoice.
            bool isCreditNote = root.CustomerInvoice.CustomerInvoiceHeader.TypeOfInvoice == "3" || root.CustomerInvoice.CustomerInvoiceHeader.TypeOfInvoice == "4";
            int negate = isCreditNote ? -1 : 1;

            // Example: total 1250, VAT 250 and rounding 0.20 give NetAmount 1250 - 250 - 0.20 =
            // 999.80. As a credit note the voucher gets Amount -1250, NetAmount -999.80, VatAmount
            // -250 and Rounding -0.20. Ledger transaction amounts are not negated.
            yield return new Voucher
            {
                NumberFormatted = invoiceHeader.CustomerInvoiceNo,
                Currency = invoiceHeader.Currency,
                LanguageCode = customer.Language,
                VoucherType = isCreditNote ? VoucherType.CreditNote : VoucherType.Invoice,
                Date = ParseDate(invoiceHeader.CreatedDate),
                DateDue = ParseDate(invoiceHeader.DueDate),
                Amount = negate * amount,
                NetAmount = negate * (amount - vat - rounding),
                VatAmount = negate * vat,
                Rounding = negate * rounding,
                Debtor = debtor,
                Lines = root.CustomerInvoice.CustomerInvoiceLines.CustomerInvoiceLine
                    .Select( l => ToInvoiceLine(l, isCreditNote))
                    .ToArray(),
                LedgerTransactions = ledgerTransactions
            };
        }

        /// <summary>
        /// Street1 goes into Address2, Address1 is left unset, Name1 becomes the address name and
        /// Country becomes the country code.
        /// </summary>
        private static Debtor ToDebtor(Customer customer)
        {
            return new Debtor
            {
                Number = customer.CustomerNo,
                Name = customer.CustomerName,
                OrganisationNumber = customer.OrgNo,
                Address = new Address
                {
                    Name = customer.InvoiceAddress.Name1,
                    Address2 = customer.InvoiceAddress.Street1,
                    ZipCode = customer.InvoiceAddress.PostCode,
                    City = customer.InvoiceAddress.City,
                    CountryCode = customer.InvoiceAddress.Country
                }
            };
        }

        /// <summary>
        /// Every line is treated as one unit at CusPrice. Example: price 200 and VAT rate 25 give a
        /// rate of 0.25; netAmount here is 200 × 0.25 = 50, used as the VAT amount, and Amount is
        /// 250. A credit note gives -200, -50 and -250. A missing rate leaves VAT and Amount null,
        /// and a missing price leaves all three amounts null.
        /// </summary>
        private static InvoiceLine ToInvoiceLine(CustomerInvoiceLine l, bool isCreditNote)
        {
            // Divides the VAT percentage from the file into a fraction, e.g. 25 becomes 0.25.
            const int HUNDRED_PERCENT = 100;
            var negate = isCreditNote ? - 1m : 1m;

            var unitPriceAmount = l.CusPrice.ToDecimalNullable(CultureInfo.InvariantCulture);
            var vatPercentage = l.VATRate.ToDecimalNullable(CultureInfo.InvariantCulture);
            var vatRate = vatPercentage / HUNDRED_PERCENT;
            var netAmount = unitPriceAmount * vatRate;
            var vatAmount = negate * netAmount;
            var netUnitPrice = negate * unitPriceAmount;
            return new InvoiceLine
            {
                Text = l.Description,
                VatPercentage = vatPercentage,
                NetUnitPrice = netUnitPrice,
                Quantity = decimal.One,
                NetAmount = netUnitPrice,
                VatAmount = vatAmount,
                Amount = netUnitPrice + vatAmount
            };
        }

        /// <summary>
        /// The credit amount is set as ContraAmount and the debit amount as Amount, both with the
        /// sign found in the file, even for credit notes.
        /// </summary>
        private IEnumerable<LedgerTransaction> ToLedgerTransactions(CodingDebitCredit c, CustomerInvoice invoice)
        {
            if (c.Credit != null)
            {
                yield return ToLedgerTransaction(c.Credit, invoice)
                    .SetContraAmount(c.Credit.Amount.ToDecimal(CultureInfo.InvariantCulture));
            }

            if (c.Debit != null)
            {
                yield return ToLedgerTransaction(c.Debit, invoice)
                    .SetAmount(c.Debit.Amount.ToDecimal(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Not static because it reads the CustomerLedgerAccountNumber setting.
        /// </summary>
        private LedgerTransaction ToLedgerTransaction(DebitOrCredit debitOrCredit, CustomerInvoice invoice)
        {
            // A posting on the customer-ledger account becomes Debit and is booked to the customer
            // number instead of the account. Any other account becomes Credit, whichever element
            // it came from. With the setting at 1500, a posting on 1500 gets the customer number,
            // while one on 3000 keeps 3000 as a Credit.
            var ledgerType = debitOrCredit.AccountNo == CustomerLedgerAccountNumber ? LedgerType.Debit : LedgerType.Credit;

            // Each transaction gets its own Debtor from ToDebtor, a separate instance from the
            // voucher's debtor.
            return new LedgerTransaction {
                VoucherTypeCode = invoice.CustomerInvoiceHeader.TypeOfInvoice,
                AccountNumber = ledgerType == LedgerType.Debit ? invoice.CustomerInvoiceHeader.Customer.CustomerNo : debitOrCredit.AccountNo,
                VoucherNumber = invoice.CustomerInvoiceHeader.CustomerInvoiceNo,
                InvoiceNumber = invoice.CustomerInvoiceHeader.CustomerInvoiceNo,
                LedgerType = ledgerType,
                Date = ParseDate(invoice.CustomerInvoiceHeader.CreatedDate),
                DateDue = ParseDate(invoice.CustomerInvoiceHeader.DueDate),
                Debtor = ToDebtor(invoice.CustomerInvoiceHeader.Customer)
            };
        }

        private static DateTime ParseDate(string date)
        {
            // Shared by the voucher and every ledger transaction, so all dates use the same
            // invariant-culture parsing.
            return date.ParseDate(CultureInfo.InvariantCulture);
        }
    }
}
