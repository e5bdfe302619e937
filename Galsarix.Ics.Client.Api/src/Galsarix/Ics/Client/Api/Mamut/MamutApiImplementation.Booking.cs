/*
 * Books ledger transactions into Mamut. The transactions are converted first, and debtors are
 * optionally ensured to exist. The transactions are then grouped by Mamut voucher type, voucher
 * number, year and month, and each group is saved as one Trans record over a newly created
 * connection. Each group must sum to zero before it is saved. Whether booking succeeds or fails,
 * the last connection is disconnected and open interest notes for the collected invoice numbers
 * are closed. A booking error is held until that cleanup has run and is then rethrown, combined
 * with any cleanup error.
 */
namespace Galsarix.Ics.Client.Api.Mamut
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Galsarix.Ics.Client.Core;
	using Galsarix.Ics.ServiceContracts;
	using Galsarix.Ics.Library;
	using Galsarix.Ics.FileFormats;
	using Galsarix.Ics.FileFormats.Mamut;
	using Galsarix.Ics.Contracts;
	using log4net;

    public partial class MamutApiImplementation : IBookTransactions<MamutApiSettings>
    {
		private void BookTransactionsInner(IEnumerable<ILedgerTransaction> transactionsInput, IEnumerable<IDebtor> debtors)
		{
			if (transactionsInput == null)
			{
				throw new ArgumentNullException("transactionsInput");
			}

			List<string> invoiceNumbers;
			// invoiceNumbers is filled here and later read in the finally block by
			// CloseOldInterestNotes.
			var transactions = GenerateMamutTransactions(transactionsInput.ToList(), out invoiceNumbers);

			var customersCreated = 0;

			if (Settings.EnsureDebtors && debtors != null)
			{
				// Reuses the sequence when it is already a collection, so it is not enumerated
				// twice.
				var debtorCollection = debtors as ICollection<IDebtor> ?? debtors.ToList();
				if (debtorCollection.Any())
				{
					customersCreated = EnsureDebtors(debtorCollection);
				}
			}

			if (Log.IsDebugEnabled)
			{
				Log.Debug("Booking " + transactions.Count + " transactions in Mamut, " + customersCreated + " customers created");
			}

			dynamic connection = null;
			int attempt = 0;
			Exception unexpected = null;

			try
			{
				// A DueDateChanged voucher has its number blanked in the key, so all such
				// transactions of one year and month share a group. For example, numbers 100 and
				// 101 in March are saved in one Trans.
				foreach (var mamutBooking in transactions
					.GroupBy(t => new
					{
						t.MamutVoucherType,
						VoucherNumber = t.VoucherType == VoucherType.DueDateChanged ? "" : t.VoucherNumber,
						t.Date.Year,
						t.Date.Month
					}))
				{
					string[] debugStrings = mamutBooking.Select(t => t.ToString()).ToArray();

					Func<string> FormatDebugStrings = delegate () { return Environment.NewLine + String.Join(Environment.NewLine, debugStrings); };

					if (mamutBooking.Sum(v => v.GetAmount()) != 0)
					{
						throw new Exception("Sum of group is not 0." + FormatDebugStrings());
					}

					if (Log.IsDebugEnabled)
					{
						Log.Debug("Booking " + mamutBooking.Count() + " transactions for " + mamutBooking.Key + " to Mamut: " + FormatDebugStrings());
					}
					
					// attempt counts groups rather than retries. Every group after the first
					// disconnects the previous connection and waits 15 seconds before a new one is
					// created.
					if (attempt > 0)
					{
						Log.Debug("Reinitializing GBA Connection");
						try
						{
							if (connection != null) connection.Disconnect();
						}
						catch
						{
						}
						System.Threading.Thread.Sleep(15000);
					}

					connection = CreateConnection();
					attempt++;
					dynamic trans = CreateInstance(MamutApi.Trans);

					if (trans == null)
					{
						throw new Exception("Failed to create Trans instance (was null)");
					}

					try
					{
						trans.NewInit(connection);
					}
					catch (Exception e)
					{
						throw new Exception("Failed to initialize transaction (NewInit)", e);
					}

					trans.Regdate = DateTime.Now;
					trans.Data59 = mamutBooking.Key.MamutVoucherType;
					trans.Accyear = mamutBooking.Key.Year;
					trans.Period = mamutBooking.Key.Month;

					foreach (var booking in mamutBooking)
					{
						trans.addline(CreateMamutTransLine(booking));
					}

					// Any return value other than 1 is a failure, and groups saved before it stay
					// booked.
					int status = trans.Save(true);
					if (status != 1)
					{
						throw new Exception("Failed to import the following transactions for invoice " + mamutBooking.Key + " to Mamut. Return value when saving was " + status + FormatDebugStrings());
					}

					if (Log.IsDebugEnabled)
					{
						Log.Debug("Successfully booked transactions");
					}

				}
			}
			catch (Exception ex)
			{
				// The exception is held so that disconnecting and closing interest notes still run
				// before it is rethrown.
				unexpected = ex;
			}
			finally
			{
				try
				{
					if (connection != null) connection.Disconnect();
				}
				catch
				{
				}

				try
				{
					CloseOldInterestNotes(invoiceNumbers);
				}
				catch (Exception ex)
				{
					// When booking and closing both failed, both exceptions are kept.
					if (unexpected != null)
						throw new AggregateException("Failed to close old interest notes after failing with booking transactions in Mamut. A retry might help.", ex, unexpected);
					else
						throw new Exception("Failed to close old interest notes after booking transactions in Mamut. A retry might help.", ex);
				}

				// attempt equals the number of groups started, including the one that failed.
				if (unexpected != null)
					throw new Exception("Failed to book transactions in Mamut at iteration " + attempt + ", " + customersCreated + " customers were created. A retry might help.", unexpected);
			}
		}

		/// <summary>
		/// Throws on a null list and does nothing on an empty one; otherwise it needs
		/// _bookedInterestNotes to be set.
		/// </summary>
		private void CloseOldInterestNotes(List<string> invoiceNumbers)
		{
			if (invoiceNumbers == null) throw new ArgumentNullException(nameof(invoiceNumbers));

			if (invoiceNumbers.Any())
			{
				if (_bookedInterestNotes == null) throw new Exception(nameof(_bookedInterestNotes) + " is not initialized");

				var interestNotes = _bookedInterestNotes.FindOpenInterestNotes(invoiceNumbers.ToArray());

				// Groups open notes by invoice number and currency, so notes are only matched
				// within the same invoice and currency.
				foreach (var debtorCurrency in interestNotes.GroupBy(v => new { DebtorNumber = v.InvoiceNumber, v.Currency }))
				{
					// Using newer notes if multiple exists
					var openInterestNotes = debtorCurrency.OrderByDescending(i => i.SynchronizationReference.ToInt32()).ToList();

					// Removes the newest note until the remaining notes sum to zero. For example,
					// amounts ordered newest first as 50, -30, 30 sum to 50, so 50 is dropped and
					// -30 and 30 are matched. If only one note is left, nothing is matched.
					while (openInterestNotes.Count > 1)
					{
						if (openInterestNotes.Sum(x => x.Amount) == 0)
						{
							Log.DebugFormat("Entries {0} match", string.Join(", ", openInterestNotes.Select(e => e.SourceEntryId + " (" + e.Amount + ")")));
							_bookedInterestNotes.MatchLedgers(openInterestNotes.Select(m => m.SourceEntryId));
							break;
						}

						Log.DebugFormat("Entries {0} do not match", string.Join(", ", openInterestNotes.Select(e => e.SourceEntryId + " (" + e.Amount + ")")));

						openInterestNotes.RemoveAt(0);
					}
				}
			}
		}
	}
}
