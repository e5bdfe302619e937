/*
 * Checks each batch's control sums. The header's credit sum must equal the total posted amount of
 * the transactions that name a credit account, and the same holds for debits. A header sum of zero
 * reads as null and skips that check. A transaction naming both accounts counts in both totals.
 * The first mismatch throws, so later batches go unchecked.
 */
using System;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public static class DiExternalTransactionFileValidator
	{
		public static void Validate(this DiExternalTransactionFile file)
		{
			foreach (DiBatch batch in file.Batches)
			{
				decimal? creditSum = batch.Header.CreditSum;
				decimal creditTransactionsSum = batch.Transactions.Where(t => !string.IsNullOrEmpty(t.Record3.CreditAccount)).Sum(t => t.Record3.PostedAmount);

				if (creditSum.HasValue && creditSum.Value != creditTransactionsSum)
				{
					throw new Exception("Credit sum does not match sum of credit transactions (" + creditSum.ToAmountString() + " vs " + creditTransactionsSum.ToAmountString() + ")");
				}

				decimal? debitSum = batch.Header.DebitSum;
				decimal debitTransactionsSum = batch.Transactions.Where(t => !string.IsNullOrEmpty(t.Record3.DebitAccount)).Sum(t => t.Record3.PostedAmount);

				if (debitSum.HasValue && debitSum.Value != debitTransactionsSum)
				{
					throw new Exception("Debit sum does not match sum of debit transactions (" + debitSum.ToAmountString() + " vs " + debitTransactionsSum.ToAmountString() + ")");
				}
			}
		}
	}
}
