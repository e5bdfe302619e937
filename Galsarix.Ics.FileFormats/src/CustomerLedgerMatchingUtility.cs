/*
 * Settles customer ledger vouchers against each other by adjusting their Remainder and removing
 * vouchers that are fully consumed. The generic path works one matching group at a time. Interest
 * notes are first folded into the invoice with the same invoice number, then debits and credits
 * are offset oldest first. The caller supplies how Remainder is written and which settled debits
 * are dropped. The Voucher path merges interest notes into invoices of the same debtor and
 * currency, then applies credit notes and payments to invoices, first by credited invoice number
 * and then by exact amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class CustomerLedgerMatchingUtility
    {
        public static void MatchVouchersWithinMatchingGroup<T>(ICollection<T> allVouchers, IEnumerable<ICollection<T>> groupedByMatching, Action<T, decimal?> setRemainder, Func<T, bool> removeMatchedDebit = null) where T : class, IVoucher
        {
            // Groups of one voucher have nothing to match against and are skipped. Each group is
            // copied to a list so the matching steps remove from the copy and leave the caller's
            // group unchanged.
            foreach (var matchGroupVouchers in groupedByMatching.Where(list => list.Count > 1))
            {
                var matchGroupVouchersList = new List<T>(matchGroupVouchers);
                MatchInterestNotesWithInvoices(allVouchers, matchGroupVouchersList, setRemainder);
                MatchDebitAndCreditsCronologically(allVouchers, matchGroupVouchersList, setRemainder, removeMatchedDebit);
            }
        }

        private static void MatchInterestNotesWithInvoices<T>(ICollection<T> allVouchers, ICollection<T> matchGroupVouchers, Action<T, decimal?> setRemainder) where T : class, IVoucher
        {
            // ToList takes a snapshot so interest notes can be removed from the group inside the
            // loop. For example, an invoice remainder of 100 plus an interest note remainder of 5
            // sets the invoice to 105 and drops the note from both collections.
            foreach (var interestNote in matchGroupVouchers.Where(v => v.VoucherType == VoucherType.InterestNote).ToList())
            {
                var matchingInvoice = matchGroupVouchers.FirstOrDefault(i => i.VoucherType == VoucherType.Invoice && i.InvoiceNumber == interestNote.InvoiceNumber);
                if (matchingInvoice != null)
                {
                    setRemainder(matchingInvoice, matchingInvoice.Remainder + interestNote.Remainder);
                    allVouchers.Remove(interestNote);
                    matchGroupVouchers.Remove(interestNote);
                }
            }
        }

        private static void MatchDebitAndCreditsCronologically<T>(ICollection<T> allVouchers, List<T> matchGroupVouchers, Action<T, decimal?> setRemainder, Func<T, bool> removeMatchedDebit = null) where T : class, IVoucher
        {
            // Without a predicate, every fully settled debit is removed from allVouchers.
            removeMatchedDebit = removeMatchedDebit ?? (o => true);
            
            // Zero amounts count as debits. Both lists are sorted by date so the oldest credit is
            // applied to the oldest debit.
            var debits = matchGroupVouchers.Where(i => i.Amount >= 0).OrderBy(i => i.Date).ToList();
            var credits = matchGroupVouchers.Where(i => i.Amount < 0).OrderBy(i => i.Date).ToList();
            
            while (credits.Count > 0 && debits.Count > 0)
            {
                var credit = credits[0];
                var debit = debits[0];
                if (debit.Remainder == null || credit.Remainder == null)
                    throw new Exception("Remainder must be set equal to Amount on all vouchers before using this method");
                // The smaller side is zeroed and the larger absorbs it. Debit 100 with credit -30
                // leaves debit 70 and credit 0; debit 20 with credit -50 leaves credit -30 and
                // debit 0; equal sizes zero both. The loop relies on setRemainder making Remainder
                // read back the value given, so each pass drops at least one head.
                if (debit.Remainder >= -credit.Remainder)
                {
                    setRemainder(debit, debit.Remainder + credit.Remainder);
                    setRemainder(credit, 0);
                }
                else
                {
                    setRemainder(credit, credit.Remainder + debit.Remainder);
                    setRemainder(debit, 0);
                }
                if (credit.Remainder == 0)
                {
                    allVouchers.Remove(credit);
                    credits.RemoveAt(0);
                }
                if (debit.Remainder == 0)
                {
                    // A settled debit always leaves the work list, but it stays in allVouchers
                    // when the predicate returns false.
                    if (removeMatchedDebit(debit))
                        allVouchers.Remove(debit);
                    debits.RemoveAt(0);
                }
            }
        }

        public static void MergeInterestNotesWithCorrespondingInvoice(IList<Voucher> vouchers, bool acceptMissingInvoiceCurrency = false)
        {
            foreach (var interestnote in vouchers.Where(v => v.VoucherType == VoucherType.InterestNote).ToList())
            {
                // A candidate must be an invoice with the same debtor number (both debtors
                // present) and the same invoice number. When acceptMissingInvoiceCurrency is set,
                // an invoice with no currency also qualifies.
                var invoiceForInterestNote = vouchers
                    .Where(i => i.VoucherType == VoucherType.Invoice)
                    .Where(i => i.Currency == interestnote.Currency || (acceptMissingInvoiceCurrency && string.IsNullOrEmpty(i.Currency)))
                    .Where(i => i.Debtor != null && interestnote.Debtor != null && i.Debtor.Number == interestnote.Debtor.Number)
                    .FirstOrDefault(i => i.InvoiceNumber == interestnote.InvoiceNumber);
                if (invoiceForInterestNote != null)
                {
                    if (!String.IsNullOrEmpty(invoiceForInterestNote.Currency) && invoiceForInterestNote.Currency != interestnote.Currency)
                        throw new Exception("Currency " + invoiceForInterestNote.Currency + " on " + invoiceForInterestNote + 
                            " does not match currency " + interestnote.Currency + " on " + interestnote + ", and these need to be merged.");
                    // A missing Remainder falls back to Amount. For example, an invoice with
                    // Amount 200 and no Remainder, plus an interest note with Amount 15, gives
                    // Remainder 215.
                    var interestNoteAmount = interestnote.Remainder ?? interestnote.Amount;
                    var invoiceAmount = invoiceForInterestNote.Remainder ?? invoiceForInterestNote.Amount;
                    invoiceForInterestNote.Remainder = invoiceAmount + interestNoteAmount;
                    vouchers.Remove(interestnote);
                }
            }
        }

        public static void MatchCreditNotesAndPaymentsAgainstInvoices(IList<Voucher> vouchers, bool removeMatched)
        {
            // Only entries whose effective remainder is negative are processed. They come from a
            // snapshot, so matched entries can be removed from vouchers during the loop. Credit
            // notes point at their invoice through CreditInvoiceNumber, payments through
            // InvoiceNumber.
            foreach (var creditEntry in vouchers.Where(v => (v.Remainder ?? v.Amount) < 0 && (v.VoucherType == VoucherType.CreditNote || v.VoucherType == VoucherType.CustomerPayment)).ToList())
            {
                var creditEntryRemainder = creditEntry.Remainder ?? creditEntry.Amount;
                var creditedInvoiceNumber = creditEntry.VoucherType == VoucherType.CreditNote
                    ? creditEntry.CreditInvoiceNumber
                    : creditEntry.InvoiceNumber;
                // Forsök först att matcha med den kreditrad.krediterade fakturanr
                var matched = MatchCreditNotesAgainstInvoice(vouchers, removeMatched, creditEntry, creditEntryRemainder,
                    i => i.InvoiceNumber == creditedInvoiceNumber && i.Remainder.GetValueOrDefault(i.Amount) >= -creditEntryRemainder,
                    true, VoucherType.Invoice);
                // Om krediten saknar korrekt fakturanr, matcha på sumbelopp
                if (!matched && string.IsNullOrEmpty(creditedInvoiceNumber))
                {
                    matched = MatchCreditNotesAgainstInvoice(vouchers, removeMatched, creditEntry, creditEntryRemainder,
                        i => i.Remainder.GetValueOrDefault(i.Amount) == -creditEntryRemainder,
                        false, VoucherType.Invoice);
                }
                // As a last resort, a customer payment whose remainder is exactly the credit's
                // size is offset. This also runs when an invoice number was given but no invoice
                // matched.
                if (!matched)
                {
                    MatchCreditNotesAgainstInvoice(vouchers, removeMatched, creditEntry, creditEntryRemainder,
                        i => i.Remainder.GetValueOrDefault(i.Amount) == -creditEntryRemainder,
                        false, VoucherType.CustomerPayment);
                }
            }
        }

        private static bool MatchCreditNotesAgainstInvoice(IList<Voucher> vouchers, bool removeMatched, Voucher creditEntry, decimal creditEntryRemainder, Func<Voucher, bool> predicate, bool requireSingleMatch, VoucherType debitVoucherType)
        {
            // If there are multiple matches, one has to be selected. Attempt do prefere choosing the cronologically
            // first that has enough remainder left.
            var matches = vouchers
                .Where(i => i.VoucherType == debitVoucherType)
                .Where(i => i.Debtor != null && creditEntry.Debtor != null && i.Debtor.Number == creditEntry.Debtor.Number)
                .Where(i => i.Currency == creditEntry.Currency)
                .Where(predicate)
                .OrderBy(d => d.Date)
                .ToList();
            // With requireSingleMatch, two or more candidates mean no match at all. For example,
            // invoice remainder 100 and credit -40 leave the invoice at 60. The credit entry is
            // always removed, and the invoice only when removeMatched is set and its remainder
            // reaches 0.
            if (matches.Count > 0 && (!requireSingleMatch || matches.Count == 1))
            {
                var matchedInvoice = matches[0];
                matchedInvoice.Remainder = matchedInvoice.Remainder.GetValueOrDefault(matchedInvoice.Amount) + creditEntryRemainder;
                vouchers.Remove(creditEntry);
                if (removeMatched)
                {
                    if (matchedInvoice.Remainder.GetValueOrDefault(matchedInvoice.Amount) == 0)
                    {
                        vouchers.Remove(matchedInvoice);
                    }
                }
                return true;
            }
            return false;
        }
    }
}
