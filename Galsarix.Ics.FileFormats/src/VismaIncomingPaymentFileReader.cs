/*
 * Turns an XML incoming-payment document into one customer voucher per PaymentLine. Read loads the
 * whole stream into an XElement and walks each Payment element in document order. For each of its
 * PaymentLine descendants it combines payment-level values (account number, bank reference,
 * currency) with line-level values into a Voucher. Results come lazily through yield return, so
 * parsing and any exception happen only as the caller enumerates, and the stream must stay open
 * until then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Xml)]
    public class VismaIncomingPaymentFileReader : IPaymentFileReader
    {
        /// <summary>
        /// Every element lookup below is qualified with this namespace, so elements in any other
        /// namespace are not found.
        /// </summary>
        private readonly XNamespace _ns = "http://visma.com/schema/VismaIncomingPayment_11";

        /// <summary>
        /// A public field, so a caller can change the pattern used for BookingDate and ValueDate
        /// before reading.
        /// </summary>
        public string DateFormat = "yyyy-MM-dd";

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            using (var reader = XmlReader.Create(stream))
            {
                var doc = XElement.Load(reader);

                // Counts Payment elements from 1. It feeds the last four digits of
                // NumberFormatted, so all lines of one payment share the same counter.
                var paymentNumber = 0;
                foreach (var payment in doc.Descendants(_ns + "Payment"))

                {
                    paymentNumber++;

                    var creditorAccountNumber = payment.GetElementValue("AccountNumber", _ns);
                    var bankPaymentReference = payment.GetElementValue("BankReference", _ns);
                    var paymentCurrency = payment.GetElementValue("CurrencyCode", _ns);

                    foreach (var paymentLine in payment.Descendants(_ns + "PaymentLine"))
                    {
                        var transactionType = paymentLine.GetElementValue("TransactionType", _ns);
                        decimal decimalSign;
                        // IN lines get a negative amount and OUT lines a positive one. Any other
                        // value stops enumeration with an exception.
                        if (transactionType == "IN")
                        {
                            decimalSign = -1;
                        }
                        else if (transactionType == "OUT")
                        {
                            decimalSign = 1;
                        }
                        else
                        {
                            throw new Exception("Unexpected transaction type " + transactionType);
                        }

                        var bookingDate = paymentLine.GetElementValue("BookingDate", _ns).ParseDateExactNullable(DateFormat);
                        var valueDate = paymentLine.GetElementValue("ValueDate", _ns).ParseDateExactNullable(DateFormat);
                        // The value date wins over the booking date. If neither is present as a
                        // parsable date, the voucher is dated today.
                        var date = valueDate ?? bookingDate ?? DateTime.Today;
                        var bankPaymentLineReference = paymentLine.GetElementValue("BankReference", _ns);

                        // The paid currency amount is preferred and the received amount is the
                        // fallback. A line with neither element fails.
                        var amountElement = paymentLine.Element(_ns + "PaidCurrencyAmount") ?? paymentLine.Element(_ns + "ReceivedAmount");
                        if (amountElement == null)
                        {
                            throw new Exception("Failed to get amount");
                        }
                        // The amount is parsed with invariant culture before the sign is applied,
                        // so "150.00" on an IN line becomes -150.00.
                        var amount = amountElement.Value.ToDecimal(CultureInfo.InvariantCulture) * decimalSign;
                        // The Ccy attribute of whichever amount element was chosen is passed to
                        // GetValueOrDefault below, with the payment's CurrencyCode as the
                        // fallback.
                        var currency = amountElement.Attribute("Ccy")?.Value;

                        var bankAccountNumber = paymentLine.GetElementValue("FromAccountNumber", _ns);
                        var party = paymentLine.Element(_ns + "FromParty");
                        var address = party?.Element(_ns + "Address");
                        var name = party.GetElementValue("Name", _ns);
                        var address1 = address.GetElementValue("AddressLine", _ns);
                        var zipCode = address.GetElementValue("PostCode", _ns);
                        var city = address.GetElementValue("PostOffice", _ns);
                        var countryCode = address.GetElementValue("Country", _ns);

                        var structured = paymentLine.Element(_ns + "RemittanceInfo")?.Element(_ns + "Structured");

                        // NumberFormatted is six date digits (yyMMdd) followed by the payment
                        // counter padded to four digits, so every line of the third Payment ends
                        // in 0003.
                        var voucher = new Voucher()
                        {
                            VoucherType = VoucherType.CustomerVoucher,
                            Date = date,
                            Currency = currency.GetValueOrDefault(paymentCurrency),
                            CreditorBankAccountNumber = creditorAccountNumber,
                            NumberFormatted = date.ToString("yyMMdd") + paymentNumber.ToString("0000"),
                            Amount = amount,
                        };
                        // Debtor stays null when FromParty is absent. Otherwise it is built even
                        // if some name or address elements are missing.
                        voucher.Debtor = party == null ? null : new Debtor
                        {
                            Name = name,
                            Address = new Address
                            {
                                Address1 = address1,
                                ZipCode = zipCode,
                                City = city,
                                CountryCode = countryCode,
                            }
                        };
                        voucher.BankAccountNumber = bankAccountNumber;
                        // The line's own InvoiceNumber is used first, with the structured
                        // remittance ReferredDocumentNumber as the fallback. Kid below follows the
                        // same pattern.
                        voucher.InvoiceNumber = paymentLine.GetElementValue("InvoiceNumber", _ns).GetValueOrDefault(structured.GetElementValue("ReferredDocumentNumber", _ns));
                        voucher.Text = paymentLine.GetElementValue("InfoMessage", _ns);
                        voucher.Properties = new Dictionary<string, string>
                        {
                            { "BankPaymentReference", bankPaymentReference },
                            { "BankPaymentLineReference", bankPaymentLineReference }
                        };
                        // A new GUID is made for each voucher, so reading the same file twice
                        // gives different synchronization references.
                        voucher.SynchronizationReference = "VismaIncomingPayment-" + Guid.NewGuid();
                        voucher.Kid = paymentLine.GetElementValue("CreditorReferenceId", _ns).GetValueOrDefault(structured.GetElementValue("CreditorReferenceId", _ns));

                        yield return voucher;
                    }
                }
            }
        }
    }
}
