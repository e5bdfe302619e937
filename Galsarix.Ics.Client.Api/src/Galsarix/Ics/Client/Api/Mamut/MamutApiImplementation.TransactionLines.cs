/*
 * Turns ledger transactions into Mamut transaction lines and reconciles interest-note entries
 * against interest notes that are already booked. CreateMamutTransLine copies one transaction's
 * fields onto a line object from CreateInstance. When the transaction carries no match id, it
 * looks one up through _bookedInterestNotes for interest notes.
 * AugmentInterestNotesWithMatchingExistingAndNewBalance changes the list it receives: it adds
 * receivable and payable offset lines, rewrites the amounts of the new interest notes, and then
 * drops zero-amount lines. AggregateInterestNotesPerInvoiceNumber collapses interest-note
 * transactions into one net line per key and passes all other transactions through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Mamut;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using LedgerTransaction = Galsarix.Ics.FileFormats.LedgerTransaction;
using log4net;
using Microsoft.CSharp.RuntimeBinder;

namespace Galsarix.Ics.Client.Api.Mamut
{
    public partial class MamutApiImplementation : IBookTransactions<MamutApiSettings>
    {

        private object CreateMamutTransLine(IMamutTransaction t)
        {
            var line = CreateInstance(MamutApi.TransLine);

            line.Descmain = t.Text;
            line.Accid = t.AccountNumber;

            // Optional fields are copied only when the transaction has them, so otherwise the line
            // keeps whatever default CreateInstance gave it; Kid is also skipped when it is an
            // empty string.
            if (t.Custvendid != null)
                line.Custvendid = t.Custvendid.Value;

            line.Saldo = t.GetAmount();

            // Incoming invoice number
            line.Data15 = t.Data15;

            // DeliveryDate
            line.Data57 = t.Data57;

            // A match id already on the transaction wins; otherwise only interest notes get one
            // from the booked interest notes, and every other voucher type gets none.
            var matchId = t.MatchId ?? (t.VoucherType == VoucherType.InterestNotes
                                            ? _bookedInterestNotes.MatchIdForInterestNote(t)
                                            : null);

            if (matchId.HasValue)
                line.Matchid = matchId.Value;

            var invoid = t.Invoid;
            if (invoid != null)
                line.Invoid = invoid;

            var kid = t.Kid;
            if (!string.IsNullOrEmpty(kid))
                line.Kid = kid;

            var paydate = t.Paydate;
            if (paydate != null)
                line.Paydate = paydate.Value;

            var dateDue = t.DateDue;
            if (dateDue != null)
                line.Duedate = dateDue.Value;

            return line;
        }

        /// <summary>
        /// Example: a new receivable note with credit 100 meets one open booked note for that
        /// invoice with balance 30. Because 30 differs from 100, a receivable line with credit 30
        /// and a payable line with debit 30 are added. The original pair is then rewritten to a net
        /// of -70, so the receivable gets credit 70 and the payable gets debit 70.
        /// </summary>
        private void AugmentInterestNotesWithMatchingExistingAndNewBalance(List<IMamutTransaction> mamutTransactions)
        {
            // ToDictionary throws on a duplicate invoice number, so each invoice may appear at
            // most once among receivable interest notes and at most once among payable ones.
            Dictionary<string, IMamutTransaction> accountsReceivables = mamutTransactions
                .Where(x => x.VoucherType == VoucherType.InterestNotes && x.LedgerType == LedgerType.AccountsReceivable)
                .ToDictionary(x => x.InvoiceNumber);
            Dictionary<string, IMamutTransaction> accountsPayables = mamutTransactions
                .Where(x => x.VoucherType == VoucherType.InterestNotes && x.LedgerType == LedgerType.AccountsPayable)
                .ToDictionary(x => x.InvoiceNumber);

            // Only invoice numbers from receivable notes are used to look up open notes; when
            // there are none, the list is left exactly as it was, with no zero-amount removal
            // either.
            var invoiceNumbers = accountsReceivables.Values
                .Select(m => m.InvoiceNumber)
                .Distinct()
                .ToArray();
            if (invoiceNumbers.Any())
            {
                var accountNumbers = mamutTransactions
                    .Where(t => t.VoucherType == VoucherType.InterestNotes &&
                                t.LedgerType == LedgerType.AccountsPayable)
                    .Select(t => t.AccountNumber)
                    .Distinct()
                    .ToList();
                // The added payable line is always posted to this single account, so zero accounts
                // or several accounts both throw.
                if (accountNumbers.Count != 1)
                    throw new Exception("Expected only one account number used for interest notes. Found: " +
                                        string.Join(", ", accountNumbers));

                foreach (var invoiceGrouping in
                    _bookedInterestNotes.FindOpenInterestNotes(invoiceNumbers)
                        .GroupBy(g => new
                        {
                            g.InvoiceNumber,
                            g.Currency
                        }))
                {
                    // Open notes are summed per invoice number and currency, so the same invoice
                    // in two currencies is handled as two separate groups.
                    var balance = invoiceGrouping.Sum(x => x.Amount);

                    var invoiceNumber = invoiceGrouping.Key.InvoiceNumber;
                    // Both indexers throw KeyNotFoundException when the invoice has no matching
                    // new receivable or payable interest note.
                    var accountsReceivableTransaction = accountsReceivables[invoiceNumber].Transaction;
                    var accountsPayableTransaction = accountsPayables[invoiceNumber].Transaction;

                    // A zero open balance needs no offset. A single open note whose balance equals
                    // the new receivable credit also adds nothing, and the new amounts stay
                    // unchanged.
                    if (balance != 0)
                        if (balance != accountsReceivableTransaction.Credit || invoiceGrouping.Count() != 1)
                        {
                            // The receivable offset carries the open balance with its sign turned
                            // around: a positive balance becomes a credit and a negative one
                            // becomes a debit. Every other field is copied from the new receivable
                            // note.
                            mamutTransactions.Add(new MamutTransactionWrapper(new LedgerTransaction
                            {
                                AccountNumber = accountsReceivableTransaction.AccountNumber,
                                Debit = balance < 0 ? -balance : 0,
                                Credit = balance > 0 ? balance : 0,
                                Currency = invoiceGrouping.Key.Currency,
                                InvoiceNumber = invoiceNumber,
                                LedgerType = LedgerType.AccountsReceivable,
                                VoucherType = VoucherType.InterestNotes,
                                Date = accountsReceivableTransaction.Date,
                                Text = string.Format(Translations.FeeAndInterestInvoiceX, invoiceNumber,
                                    "-" + accountsReceivableTransaction.VoucherNumber),
                                VoucherNumber = accountsReceivableTransaction.VoucherNumber,
                                DepartmentCode = accountsReceivableTransaction.DepartmentCode,
                                ProjectCode = accountsReceivableTransaction.ProjectCode,
                                AmountClass = accountsReceivableTransaction.AmountClass,
                                DateDue = accountsReceivableTransaction.DateDue,
                                Debtor = accountsReceivableTransaction.Debtor.AsDebtor(),
                                Kid = accountsReceivableTransaction.Kid,
                                TaxCode = accountsReceivableTransaction.TaxCode,
                                VatClass = accountsReceivableTransaction.VatClass,
                                VoucherTypeCode = accountsReceivableTransaction.VoucherTypeCode
                            })
                            {
                                DisableMatching = true /* When we make the update the interest notes will not be matched. We need to do this in another batch */
                            });

                            // The payable offset is the mirror image of the receivable one, with
                            // debit and credit swapped. It is booked on the single payable account
                            // and copies the new payable note's details.
                            mamutTransactions.Add(new MamutTransactionWrapper(new LedgerTransaction
                            {
                                AccountNumber = accountNumbers.Single(),
                                Credit = balance < 0 ? -balance : 0,
                                Debit = balance > 0 ? balance : 0,
                                Currency = invoiceGrouping.Key.Currency,
                                InvoiceNumber = invoiceNumber,
                                LedgerType = LedgerType.AccountsPayable,
                                VoucherType = VoucherType.InterestNotes,
                                Date = accountsPayableTransaction.Date,
                                Text = string.Format(Translations.FeeAndInterestInvoiceX, invoiceNumber,
                                    "-" + accountsPayableTransaction.VoucherNumber),
                                VoucherNumber = accountsPayableTransaction.VoucherNumber,
                                DepartmentCode = accountsPayableTransaction.DepartmentCode,
                                ProjectCode = accountsPayableTransaction.ProjectCode,
                                AmountClass = accountsPayableTransaction.AmountClass,
                                DateDue = accountsPayableTransaction.DateDue,
                                Debtor = accountsPayableTransaction.Debtor.AsDebtor(),
                                Kid = accountsPayableTransaction.Kid,
                                TaxCode = accountsPayableTransaction.TaxCode,
                                VatClass = accountsPayableTransaction.VatClass,
                                VoucherTypeCode = accountsPayableTransaction.VoucherTypeCode
                            }));

                            // The new net is the receivable's debit minus credit plus the open
                            // balance. The receivable gets it as debit when positive and as credit
                            // when negative, and the payable gets the same value on the opposite
                            // side, so the pair stays balanced.
                            var newAmount = accountsReceivableTransaction.Debit - accountsReceivableTransaction.Credit +
                                            balance;
                            accountsReceivableTransaction.Debit = newAmount > 0 ? newAmount : 0;
                            accountsReceivableTransaction.Credit = newAmount < 0 ? -newAmount : 0;

                            accountsPayableTransaction.Credit = newAmount > 0 ? newAmount : 0;
                            accountsPayableTransaction.Debit = newAmount < 0 ? -newAmount : 0;
                        }
                }

                // This removes lines that now net to zero, including original notes whose amount
                // was fully consumed by the adjustment above.
                mamutTransactions.RemoveAll(t => t.GetAmount() == 0);
            }
        }

        /// <summary>
        /// Interest notes are netted per currency, account, ledger type and invoice number.
        /// Example: debits of 50 and 10 and a credit of 20 give one line with debit 40 and credit
        /// 0.
        /// </summary>
        private static List<ILedgerTransaction> AggregateInterestNotesPerInvoiceNumber(List<ILedgerTransaction> transactions)
        {
            List<IGrouping<
                    (bool InterestNotes, string Currency, string AccountNumber, LedgerType LedgerType, string InvoiceNumber), ILedgerTransaction>>
                groupedByInvoiceNumber = transactions.GroupBy(t => (
                        InterestNotes: t.VoucherType == VoucherType.InterestNotes
                    , Currency: t.Currency, AccountNumber: t.AccountNumber, LedgerType: t.LedgerType,
                    InvoiceNumber: t.InvoiceNumber)).ToList();

            // Results go into a new list. Because GroupBy keeps the order in which keys first
            // appear, transactions come back clustered by key rather than in their input order.
            transactions = new List<ILedgerTransaction>();
            foreach (var group in groupedByInvoiceNumber)
            {
                if (group.Key.InterestNotes)
                {
                    var amount = group.Sum(x => (x.Debit - x.Credit));
                    // The line with the highest voucher number supplies every field except the
                    // amounts, which are replaced by the group's net.
                    var last = group.OrderBy(x => x.VoucherNumber).Last().AsLedgerTransaction();
                    last.Debit = amount > 0 ? amount : 0;
                    last.Credit = amount < 0 ? (-amount) : 0;
                    transactions.Add(last);
                }
                else
                {
                    transactions.AddRange(group);
                }
            }

            return transactions;
        }
    }
}
