/*
 * Reads camt.052 bank-to-customer account reports from XML and turns each transaction detail of a
 * payment entry into a creditor payment. The document is loaded when enumeration starts and
 * results are produced lazily, so parse and validation exceptions surface while the caller
 * iterates, not when Read is called. For every report the account owner becomes the creditor, and
 * each entry is checked for a known credit/debit indicator and status. The bank transaction code
 * then decides whether the entry is skipped as a total, expanded, or rejected. An expanded entry
 * builds one template payment, and each TxDtls element copies it and overrides its reference,
 * amount and currency.
 */
namespace Galsarix.Ics.FileFormats
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using Library;
    using Xml;

    [FileFormatType(FileFormatType.Xml)]
    public class Camt052PaymentFileReader : IInvoiceFileReader, ICreditorPaymentFileReader
    {
        /// <summary>
        /// Every element lookup is qualified with this namespace, so a file using another camt.052
        /// schema version matches no elements and yields no payments.
        /// </summary>
        private readonly XNamespace _ns = "urn:iso:std:iso:20022:tech:xsd:camt.052.001.02";

        /// <summary>
        /// Returns the same lazy sequence to invoice readers, relying on IEnumerable covariance to
        /// expose creditor payments as vouchers.
        /// </summary>
        IEnumerable<IVoucher> IInvoiceFileReader.Read(Stream stream)
        {
            return Read(stream);
        }

        public IEnumerable<ICreditorPayment> Read(Stream stream)
        {
            using (var reader = XmlReader.Create(stream))
            {
                var document = XElement.Load(reader);
                foreach (var statement in document.Descendants(_ns + "BkToCstmrAcctRpt"))
                {
                    foreach (var report in statement.Descendants(_ns + "Rpt"))
                    {
                        var account = report.Element(_ns + "Acct");
                        var owner = account?.Element(_ns + "Ownr");
                        var ownerPostalAddress = owner?.Element(_ns + "PstlAdr");
                        var reportId = report.GetElementValue("Id", _ns);
                        // The report's electronic sequence number is combined with each entry
                        // reference to form the payment Number below.
                        var electronicNumber = report.GetElementValue("ElctrncSeqNb", _ns).ToInt64();
                        foreach (var entry in report.Descendants(_ns + "Ntry"))
                        {
                            var entryReference = entry.GetElementValue("NtryRef", _ns).ToInt64();

                            var amountElement = entry.Element(_ns + "Amt");
                            var creditDebitIndicator = entry.GetElementValue("CdtDbtInd", _ns);
                            int amountSign;
                            // CRDT gives a sign of -1 and DBIT gives 1; any other indicator stops
                            // the enumeration with an exception.
                            if (creditDebitIndicator == "CRDT")
                            {
                                amountSign = -1;
                            }
                            else if (creditDebitIndicator == "DBIT")
                            {
                                amountSign = 1;
                            }
                            else
                            {
                                throw new Exception("Unknown credit/debit indicator: " + creditDebitIndicator);
                            }

                            var amountString = amountElement?.Value;
                            // The entry amount is negated here and later multiplied by amountSign
                            // on the template, so a CRDT entry of 100.00 becomes -100 here and 100
                            // on the template.
                            var amount = -amountString.ToDecimalNullable(CultureInfo.InvariantCulture);
                            var currency = amountElement.GetAttributeValue("Ccy");
                            var status = entry.GetElementValue("Sts", _ns);
                            // Only booked, informational and pending entries are accepted; any
                            // other status throws.
                            if (status != "BOOK" && status != "INFO" && status != "PDNG")
                            {
                                throw new Exception("Unknown payment status " + status);
                            }

                            var bookingDate = entry.Element(_ns + "BookgDt").GetElementValue("Dt", _ns).ParseDate();
                            var valueDate = entry.Element(_ns + "ValDt").GetElementValue("Dt", _ns).ParseDate();

                            var entryDetails = entry.Element(_ns + "NtryDtls");

                            // The creditor comes from the report's account owner, so every payment
                            // from the same report carries the same name, IBAN, account number and
                            // address; Address1 joins street name and building number and trims,
                            // so a missing part leaves no stray space.
                            var creditor = new Creditor
                            {
                                Name = owner.GetElementValue("Nm", _ns),
                                BankAccount = new BankAccount
                                {
                                    Iban = account?.Element(_ns + "Id")?.GetElementValue("IBAN", _ns),
                                    AccountNumber = owner?.Element(_ns + "Id")?.Element(_ns + "OrgId")?.Element(_ns + "Othr")?.GetElementValue("Id", _ns)
                                },
                                Address = new Address
                                {
                                    Address1 = (ownerPostalAddress.GetElementValue("StrtNm", _ns) + " " + ownerPostalAddress.GetElementValue("BldgNb", _ns)).Trim(),
                                    ZipCode = ownerPostalAddress.GetElementValue("PstCd", _ns),
                                    City = ownerPostalAddress.GetElementValue("TwnNm", _ns),
                                    CountryCode = ownerPostalAddress.GetElementValue("Ctry", _ns)
                                }
                            };

                            var bankTransactionCode = entry.Element(_ns + "BkTxCd");
                            var domain = bankTransactionCode?.Element(_ns + "Domn");
                            var domainCode = domain.GetElementValue("Cd", _ns);
                            var domainFamilyCode = domain?.Element(_ns + "Fmly").GetElementValue("Cd", _ns);

                            // PMNT with family NTAV is the only combination that yields payments;
                            // CAMT/ACCB is skipped and any other pair throws below, ending the
                            // enumeration.
                            if (domainCode == "CAMT" && domainFamilyCode == "ACCB")
                            {
                                //ignore totals
                            }
                            else if (domainCode == "PMNT" && domainFamilyCode == "NTAV")
                            {
                                // Template for the entry's transactions: the GUID reference is
                                // generated once per entry, Number combines the two counters
                                // (sequence 12 and entry reference 3 give 12003), and
                                // EndToEndReference starts as a null placeholder for each
                                // transaction to fill in.
                                var originalEntry = new CreditorPayment
                                {
                                    SynchronizationReference = $"ICS-CAMT052-{Guid.NewGuid()}",
                                    CreditorBankAccountNumber = creditor.BankAccount.AccountNumber,
                                    VoucherType = VoucherType.CreditorPayment,
                                    Date = valueDate,
                                    Number = entryReference + electronicNumber*1000L,
                                    Amount = amountSign*amount.GetValueOrDefault(),
                                    Currency = currency,
                                    Creditor = creditor,
                                    Properties = new Dictionary<string, string>
                                    {
                                        {"CreditorName", creditor.Name},
                                        {"CreditorAddress", creditor.Address.ToString()},
                                        {"EndToEndReference", null},
                                        {"ValueDate", valueDate.ToString(CultureInfo.InvariantCulture)},
                                        {"BookedDate", bookingDate.ToString(CultureInfo.InvariantCulture)},
                                        {"BkToCstmrAcctRpt.Rpt.Id", reportId},
                                        {"ArchiveReference", entry.GetElementValue("AcctSvcrRef", _ns)},
                                        {"CreditorBankAccountIban", creditor.BankAccount.Iban}
                                    },
                                    Text = bankTransactionCode?.Element(_ns + "Prtry").GetElementValue("Cd", _ns)
                                };
                                // This check runs only for expanded entries, after the template is
                                // built; the skipped total branch never looks at entry details.
                                if (entryDetails == null)
                                {
                                    throw new Exception("Failed to get entry details");
                                }
                                // Each TxDtls yields one payment, so an entry whose details hold
                                // no TxDtls yields nothing.
                                foreach (var transactionDetail in entryDetails.Descendants(_ns + "TxDtls"))
                                {
                                    // Each payment starts from the entry template and then gets
                                    // its own end-to-end reference, amount and currency.
                                    var payment = ObjectCloner.Clone(originalEntry);
                                    payment.Properties["EndToEndReference"] = transactionDetail
                                        .Element(_ns + "Refs").GetElementValue("EndToEndId", _ns);
                                    var transactionAmountElement =
                                        transactionDetail.Element(_ns + "AmtDtls")?.Element(_ns + "TxAmt")
                                            ?.Element(_ns + "Amt");
                                    // A transaction without AmtDtls/TxAmt/Amt throws instead of
                                    // falling back to the entry amount.
                                    if (transactionAmountElement == null)
                                    {
                                        throw new Exception("Failed to get transaction amount details");
                                    }
                                    // The transaction amount is multiplied by amountSign without
                                    // the negation applied to the entry amount, so DBIT with TxAmt
                                    // 50 gives 50 and CRDT gives -50.
                                    payment.Amount = amountSign * transactionAmountElement.Value.ToDecimal(CultureInfo.InvariantCulture);
                                    payment.Currency = transactionAmountElement.GetAttributeValue("Ccy");
                                    yield return payment;
                                }
                            }
                            else
                            {
                                // Throwing here ends the enumeration; payments already yielded
                                // remain with the caller.
                                throw new Exception($"Unknown domain code {domainCode} and domain family code {domainFamilyCode}");
                            }
                        }
                    }
                }
            }
        }
    }
}
