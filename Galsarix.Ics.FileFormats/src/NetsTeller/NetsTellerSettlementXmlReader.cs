/*
 * Turns one settlement report XML document into a single general voucher whose ledger transactions
 * post gross card takings, the service fee and the net settlement to three configured accounts.
 * Read loads the whole document, walks from the root to CardAcceptorDetailsInfo and then to
 * PaymentsInfo, and takes the voucher number, date, currency and amounts from PaymentsInfo.
 * ReadIndividualTransactions decides whether the gross side is one posting or one posting per
 * TransactionLevel element, and in the second case the reported gross is used as a check total.
 * Read is an iterator, so nothing is parsed until the result is enumerated, and missing elements
 * or unset accounts throw only then.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.NetsTeller
{
    [FileFormatType(FileFormatType.Xml)]
    public class NetsTellerSettlementXmlReader : IInvoiceFileReader
    {
        /// <summary>
        /// Receives the gross posting or postings. It is checked with ThrowIfNullOrWhiteSpace when
        /// each such posting is built, not when it is set.
        /// </summary>
        public string TransactionAmountAccount { get; set; }
        public string ServiceFeeAccountNumber { get; set; }
        public string SettlementAccountNumber { get; set; }

        [Description("Instead of using the gross sum of payments, create one posting for each of them (will cause more postings on the TransactionAmountAccount)")]
        public bool ReadIndividualTransactions { get; set; }

        /// <summary>
        /// Every element lookup below is qualified with this namespace, while attributes are read
        /// without one. An element outside this namespace is not found and leads to one of the
        /// "Failed to load" exceptions.
        /// </summary>
        private readonly XNamespace _namespace = (XNamespace) "http://app.teller.no/XMLSchema/SettlementReport.xsd";

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // An empty stream yields no voucher instead of failing in the XML parser. Reading
            // Length needs a seekable stream.
            if (stream.Length == 0)
                yield break;

            using var xmlReader = XmlReader.Create(stream);
            
            // The whole document is loaded into memory, and the root element is treated as the
            // settlement report.
            var settlementReportElement = XElement.Load(xmlReader);
            var cardAcceptorDetailsInfoName = _namespace + "CardAcceptorDetailsInfo";
            var paymentsInfoName = _namespace + "PaymentsInfo";
            var cardAcceptorDetailsInfoElement = settlementReportElement.Element(cardAcceptorDetailsInfoName);
            if (cardAcceptorDetailsInfoElement == null)
                throw new Exception($"Failed to load {cardAcceptorDetailsInfoName} element");
            var paymentsInfoElement = cardAcceptorDetailsInfoElement.Element(paymentsInfoName);
            if (paymentsInfoElement == null)
                throw new Exception($"Failed to load {paymentsInfoName} element");
            // The summary values are read directly from the PaymentsInfo element through this
            // second name.
            var settlementSummaryInfoElement = paymentsInfoElement;

            // AcquirerId and SettlementCardAcceptorNum may be missing and are only copied as
            // properties. SettlementNum is required because it becomes the voucher number.
            var acquirerId = cardAcceptorDetailsInfoElement.GetAttributeValue("AcquirerId");
            var settlementCardAcceptorId = cardAcceptorDetailsInfoElement.GetAttributeValue("SettlementCardAcceptorNum");
            var settlementNum = settlementSummaryInfoElement.GetAttributeValue("SettlementNum");
            if (settlementNum == null)
                throw new Exception("Failed to load SettlementNum attribute");
            // ActualSettlementDate is read first, with ExpectedSettlementDate passed as the
            // default to GetValueOrDefault, and the chosen text is then parsed with ParseDate.
            var date = (settlementSummaryInfoElement.GetElementValue("ActualSettlementDate",_namespace).GetValueOrDefault(settlementSummaryInfoElement.GetElementValue("ExpectedSettlementDate",_namespace))).ParseDate();
            var currency = settlementSummaryInfoElement.GetElementValue("SettlementCurrencyCode", _namespace);
            // The number is SettlementNum converted with ToInt64. Each ledger transaction carries
            // the same SettlementNum string as its VoucherNumber.
            var voucher = new Voucher
            {
                VoucherType = VoucherType.G,
                Number = settlementNum.ToInt64(),
                Date = date,
                Currency = currency,
            }
            .AddToProperties("NetsTeller.AcquirerId", acquirerId)
            .AddToProperties("NetsTeller.SettlementCardAcceptorNum", settlementCardAcceptorId);

            var ledgerTransactions = new List<LedgerTransaction>();

            // Required in both modes. In individual mode it only checks the sum. Otherwise it is
            // the amount of the single gross posting.
            var grossAmount = settlementSummaryInfoElement.GetDecimal("GrossTransactionAmount",_namespace) ?? throw new Exception("Failed to load GrossTransactionAmount element");
            if (ReadIndividualTransactions)
            {
                // TransactionLevel elements are collected from every BatchInfo under PaymentsInfo.
                // If there are no batches, the sum is 0, which must then equal the gross amount.
                var batchWiseTransactions = settlementSummaryInfoElement.Elements(_namespace + "BatchInfo");
                foreach (var batch in batchWiseTransactions)
                {
                    var transactionElements = batch.Elements(_namespace+ "TransactionLevel");
                    foreach (var transactionElement in transactionElements)
                    {
                        // Each transaction goes on the contra side, like the single gross posting
                        // in the other branch. It is tagged with its card scheme and with the
                        // BatchRefNum of its batch.
                        var transactionSettlementAmount = transactionElement.GetDecimal("TransactionSettlementAmount", _namespace) ?? throw new Exception("Failed to load TransactionSettlementAmount element");
                        var ledgerTransaction = new LedgerTransaction
                                                {
                                                    Currency = currency,
                                                    Text = "Gross Transaction " + transactionElement.GetAttributeValue("TransactionNum"),
                                                    VoucherNumber = settlementNum,
                                                    LedgerType = LedgerType.D,
                                                    Date = date,
                                                    AccountNumber = TransactionAmountAccount.ThrowIfNullOrWhiteSpace("TransactionAmountAccount must be specified"),
                                                }
                                                .SetContraAmount(transactionSettlementAmount)
                                                .AddToProperties("NetsTeller.CardScheme", transactionElement.GetElementValue("CardScheme", _namespace))
                                                .AddToProperties("Netsteller.BatchNumber", batch.GetElementValue("BatchRefNum", _namespace));
                        ledgerTransactions.Add(ledgerTransaction);
                    }
                }

                // The sum covers only the transaction postings, because the fee and settlement
                // postings are added later. Example: 100.00 and 250.50 sum to 350.50, so a
                // GrossTransactionAmount of 350.00 throws and one of 350.50 passes. The decimal
                // comparison is exact, with no tolerance.
                var sumOfBatches = ledgerTransactions.Sum(g => g.GetContraAmount());
                if (grossAmount != sumOfBatches)
                {
                    throw new Exception($"Expected gross transaction amount {grossAmount.ToAmountString()} does not match the sum of the individual transactions ({sumOfBatches.ToAmountString()})");
                }
            }
            else
            {
                var transactionAmountLt = new LedgerTransaction
                                          {
                                              Currency = currency,
                                              Text = "Gross Transaction",
                                              VoucherNumber = settlementNum,
                                              LedgerType = LedgerType.D,
                                              Date = date,
                                              AccountNumber = TransactionAmountAccount.ThrowIfNullOrWhiteSpace("TransactionAmountAccount must be specified"),
                                          }
                                          .SetContraAmount(grossAmount);
                ledgerTransactions.Add(transactionAmountLt);
            }
            

            // ServiceChargeAmount is required and goes on the contra side, the same side as the
            // gross postings.
            var serviceFeeLt = new LedgerTransaction
                               {
                                   Currency = currency,
                                   Text = "Service Fee",
                                   VoucherNumber = settlementNum,
                                   Date = date,
                                   LedgerType = LedgerType.D,
                                   AccountNumber = ServiceFeeAccountNumber.ThrowIfNullOrWhiteSpace("ServiceFeeAccountNumber must be specified"),
                               }
                               .SetContraAmount(settlementSummaryInfoElement.GetDecimal("ServiceChargeAmount",_namespace) ?? throw new Exception("Failed to load ServiceChargeAmount element"));
            ledgerTransactions.Add(serviceFeeLt);

            // ExpectedNetSettlementAmount is required and is set with SetAmount, the opposite side
            // from the gross and fee postings.
            var settlementLt = new LedgerTransaction
                               {
                                   Currency = currency,
                                   Text = "Settlement",
                                   VoucherNumber = settlementNum,
                                   Date = date,
                                   LedgerType = LedgerType.D,
                                   AccountNumber = SettlementAccountNumber.ThrowIfNullOrWhiteSpace("SettlementAccountNumber must be specified"),
                               }
                               .SetAmount(settlementSummaryInfoElement.GetDecimal("ExpectedNetSettlementAmount",_namespace) ?? throw new Exception("Failed to load ExpectedNetSettlementAmount element"));
            ledgerTransactions.Add(settlementLt);

            voucher.LedgerTransactions = ledgerTransactions.ToArray();
            // Every posting, whichever branch produced it, gets the same two identifiers as the
            // voucher.
            foreach (var lt in voucher.LedgerTransactions)
            {
                lt.AddToProperties("NetsTeller.AcquirerId", acquirerId)
                  .AddToProperties("NetsTeller.SettlementCardAcceptorNum", settlementCardAcceptorId);
            } 

            // Exactly one voucher is produced per non-empty document.
            yield return voucher;

        }
    }
}
