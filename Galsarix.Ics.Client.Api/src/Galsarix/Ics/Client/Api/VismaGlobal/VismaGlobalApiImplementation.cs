/*
 * Sends ledger transactions to an accounting system through a SOAP client: it logs on, creates a
 * batch dated by the latest transaction date, writes one batch line per transaction, saves the
 * batch and, when the settings ask for it, updates the batch before logging off. For each
 * transaction exactly one of Debit or Credit may be positive, and the account number goes to the
 * matching side. Accounts-receivable invoices and credit notes also send their invoice number as
 * contra entry number. If a line is rejected with a message mentioning either of two contra entry
 * words, the line is sent again without that number. A failure in the final update is only
 * reported, while every other failure throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Client.Api.VismaGlobalRGWebservice;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.VismaGlobal
{
    public class VismaGlobalApiImplementation
    {
        /// <summary>
        /// Used by ToString(decimal) so that amounts use a comma as the decimal separator.
        /// </summary>
        private static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

        public VismaGlobalApiSettings Settings { get; }
        /// <summary>
        /// Nullable. Only the batch update path uses it, through a null-conditional call.
        /// </summary>
        private readonly IErrorHandling _errorHandling;

        public VismaGlobalApiImplementation(VismaGlobalApiSettings settings, IErrorHandling errorHandling)
        {
            _errorHandling = errorHandling;

            this.Settings = settings;
        }
        
        public void BookTransactions(IEnumerable<ILedgerTransaction> transactions)
        {
            // The collection is read three times: for Count, for Max and by the loop.
            var transactionsList = transactions.ToCollection();

            // Empty input returns before any logon, so no empty batch is created.
            if (transactionsList.Count == 0)
                return;

            using (var client = new Service1SoapClient())
            {
                //iizy Creates new batch in Visma Global and save transactions.

                string resultLogon = client.GlobalLogon(this.Settings.Server, this.Settings.ClientName, this.Settings.BapiKey, this.Settings.Username, this.Settings.Password);
                // The logon result is checked only after its prefix is removed and it is trimmed:
                // "Returkode: 0" becomes "0", parses to 0 and passes, while any other number
                // throws.
                if (resultLogon.TrimStart("Returkode:", StringComparison.CurrentCulture).Trim().ToInt32() != 0)
                    throw new Exception("Failed to log on, code " + resultLogon);

                // Every line in the batch shares one batch, so the batch itself takes the latest
                // transaction date.
                var latestDate = transactionsList.Max(t => t.Date);

                // Kept as a string for the line calls and converted back to an int for
                // UpdateBatch.
                var batchId = client.CreateBatch(ToString(latestDate)).ToString();

                foreach (var transaction in transactionsList)
                {
                    // These values are reset for every transaction, so the debit and credit
                    // accounts never carry over from the previous line.
                    string contraEntryNumber = null;
                    string creditAccountNumber = null;
                    string debitAccountNumber = null;

                    decimal amount = 0;
                    
                    // When both values are zero, both checks pass, amount stays 0 and both account
                    // numbers stay null.
                    if (transaction.Debit != 0 && transaction.Credit != 0)
                        throw new Exception("Either Debit or Credit can be set");

                    if (transaction.Debit < 0 || transaction.Credit < 0)
                        throw new Exception("Debit and Credit can not have negative values");

                    // For example, Debit 250 and Credit 0 give amount 250, the account on the
                    // debit side and a null credit account.
                    if (transaction.Debit > 0)
                    {
                        amount = transaction.Debit;
                        debitAccountNumber = transaction.AccountNumber;
                    }

                    if (transaction.Credit > 0)
                    {
                        amount = transaction.Credit;
                        creditAccountNumber = transaction.AccountNumber;
                    }
                    
                    // Only invoices and credit notes in accounts receivable get a contra entry
                    // number. All other lines send "0" through the default in AddBatchLine.
                    if (transaction.LedgerType == LedgerType.AccountsReceivable)
                    {
                        if (transaction.VoucherType == VoucherType.Invoice || transaction.VoucherType == VoucherType.Credit)
                        {
                            contraEntryNumber = transaction.InvoiceNumber;
                        }
                    }
                    // dataObject receives the exact values sent, so they can be serialised into
                    // the error message.
                    var resultWriteBatchLine = AddBatchLine(
                        client,
                        batchId, 
                        transaction,
                        debitAccountNumber, 
                        creditAccountNumber, 
                        amount, 
                        contraEntryNumber,
                        out var dataObject);
                    if (!AddBatchLineResultIsSuccess(resultWriteBatchLine))
                    {
                        // Matching is case-insensitive because the result is lowercased. The retry
                        // passes null, which AddBatchLine turns into "0".
                        if (resultWriteBatchLine.ToLower().Contains("motpost")
                            || resultWriteBatchLine.ToLower().Contains("motbilag"))
                        {
                            resultWriteBatchLine = AddBatchLine(
                                client, 
                                batchId, 
                                transaction, 
                                debitAccountNumber,
                                creditAccountNumber, 
                                amount, 
                                null, 
                                out dataObject);
                            if (!AddBatchLineResultIsSuccess(resultWriteBatchLine))
                            {
                                throw new Exception("Unexpected result when importing (without contra entry number) " + transaction + Environment.NewLine + resultWriteBatchLine + Environment.NewLine + JsonConvert.SerializeObject(dataObject));
                            }
                        }
                        else
                        {
                            throw new Exception("Unexpected result when importing " + transaction + Environment.NewLine + resultWriteBatchLine + Environment.NewLine + JsonConvert.SerializeObject(dataObject));
                        }
                    }
                }

                // The batch is saved only after every line has been accepted, and after the prefix
                // is removed the result must be exactly "0".
                string resultSaveBatch = client.SaveBatch().ToString();
                if (resultSaveBatch.TrimStart("Resultat: ", StringComparison.CurrentCulture) != "0")
                    throw new Exception("Unexpected result when saving batch: " + resultSaveBatch);

                // By this point the batch is already saved, so an update failure is reported
                // instead of thrown. Any non-empty update result counts as an error.
                if (Settings.BookTransactions)
                {
                    try
                    {
                        string resultUpdateBatch = client.UpdateBatch(batchId.ToInt32()).ToString();
                        if (!string.IsNullOrEmpty(resultUpdateBatch))
                            throw new Exception(resultUpdateBatch);
                    }
                    catch (Exception exception)
                    {
                        _errorHandling?.Report(exception, "Failed to update batch " + batchId + " after import");
                    }
                }

                client.GlobalLogoff();
            }
        }

        /// <summary>
        /// A null result counts as failure. Success is either "0" once the prefix is removed, or
        /// text that contains the insert confirmation message.
        /// </summary>
        private static bool AddBatchLineResultIsSuccess(string result)
        {
            return result != null && (result.TrimStart("Resultat: ", StringComparison.CurrentCulture) == "0" || result.Contains("Innsetting av linje(r) ok."));
        }

        /// <summary>
        /// Builds an anonymous object whose properties mirror the first 20 WriteBatchLine
        /// parameters in order, returns it through dataObject, then sends those values followed by
        /// 11 nulls and returns the service result as text.
        /// </summary>
        private static string AddBatchLine(Service1Soap client, string batchId, ILedgerTransaction transaction, string debitAccountNumber, string creditAccountNumber, decimal amount, string contraEntryNumber, out object dataObject)
        {
            var data = new
            {
                BatchNo = batchId,
                EntryDate = ToString(transaction.Date),
                VoucherNo = transaction.VoucherNumber,
                VoucherDate = ToString(transaction.Date),
                VoucherTypeNo = transaction.VoucherTypeCode.GetValueOrDefault(() => FileFormats.VismaGlobal.GetDefaultVoucherType(transaction.VoucherType).ToString()),
                VoucherText = transaction.Text,
                DepNo = transaction.DepartmentCode,
                ProjectNo = transaction.ProjectCode,
                DebitAccountNo = debitAccountNumber,
                CreditAccountNo = creditAccountNumber,
                VatCode = transaction.TaxCode.GetValueOrDefault(() => FileFormats.VismaGlobal.GetDefaultTaxCode(transaction).ToString()),
                CurrencyNo = transaction.Currency,
                ExchangeRate = null as string,
                ExchangeAmount = null as string,
                Amount = ToString(amount),
                ContraEntryNo = contraEntryNumber.GetValueOrDefault("0"),
                DueDate = ToString(transaction.DateDue ?? transaction.Date),
                ContraEntryChainNo = null as string,
                Quantity = "0",
                Kid = transaction.Kid
            };
            dataObject = data;

            return client.WriteBatchLine(
                    data.BatchNo,
                    data.EntryDate,
                    data.VoucherNo,
                    data.VoucherDate,
                    data.VoucherTypeNo,
                    data.VoucherText,
                    data.DepNo,
                    data.ProjectNo,
                    data.DebitAccountNo,
                    data.CreditAccountNo,
                    data.VatCode,
                    data.CurrencyNo,
                    data.ExchangeRate,
                    data.ExchangeAmount,
                    data.Amount,
                    data.ContraEntryNo,
                    data.DueDate,
                    data.ContraEntryChainNo,
                    data.Quantity,
                    data.Kid,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null)
                .ToString();
        }

        /// <summary>
        /// The "." characters are literal, so day 5 of month 3 gives "05.03." followed by the
        /// four-digit year.
        /// </summary>
        private static string ToString(DateTime date)
        {
            return date.ToString("dd.MM.yyyy");
        }

        /// <summary>
        /// Format "0.00" with the Norwegian culture turns 1234.5 into "1234,50", with no group
        /// separator.
        /// </summary>
        public static string ToString(decimal amount)
        {
            return amount.ToString("0.00", Norwegian);
        }
    }
}
