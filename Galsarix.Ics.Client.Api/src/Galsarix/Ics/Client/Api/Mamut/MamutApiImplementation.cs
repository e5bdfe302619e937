/*
 * Prepares ledger transactions for booking in Mamut and opens connections through dynamically
 * typed objects made by CreateInstance, using the server, instance and database numbers from the
 * settings. Before connecting, EnsureDataLocation may map a drive letter to the configured network
 * data location using net.exe. BookTransactions passes the work to BookTransactionsInner and, if
 * it throws, attaches the text of an error log file to the exception. GenerateMamutTransactions
 * checks amounts and currency, then turns interest notes into one entry per invoice number and
 * drops those already booked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Mamut;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Api.Mamut
{
	public partial class MamutApiImplementation : IBookTransactions<MamutApiSettings>
	{
		/// <summary>
		/// Created on the first BookTransactions call and set back to null after a failure, so the
		/// next call starts a new watcher on the log file.
		/// </summary>
		LogWatcher _errorLog;
		protected MamutApiSettings Settings;
		private readonly IMamutBookedInterestNotes _bookedInterestNotes;
		private readonly IMamutExistingDebtors _existingDebtors;
		private readonly IReadMamutConfiguration _configuration;
		private List<MamutCountry> _countries;

		public MamutApiImplementation(MamutApiSettings settings, IMamutBookedInterestNotes bookedInterestNotes, IMamutExistingDebtors existingDebtors, IReadMamutConfiguration configuration)
		{
			// Only the settings are required here; _configuration may be null, and
			// _bookedInterestNotes is checked only when interest notes are present.
			if (settings == null) throw new ArgumentNullException(nameof(settings));
			Settings = settings;
			_bookedInterestNotes = bookedInterestNotes;
			_existingDebtors = existingDebtors;
			_configuration = configuration;

			if (settings.CompanyDatabase == 0)
				throw new Exception("Company Database must be specified");
			if (settings.SystemDatabase == 0)
				throw new Exception("System Database must be specified");
			if (String.IsNullOrEmpty(settings.ServerName))
				throw new Exception("Server Name must be specified");
		}

		public dynamic CreateConnection()
		{
			// Runs first so that a mapped drive is in place before the connection opens.
			EnsureDataLocation();
			dynamic gbaApi = CreateInstance(MamutApi.Gba);
			dynamic connectInfo = CreateInstance(MamutApi.ConnectInfo);
			connectInfo.SetConnectBasicInfo(Settings.ServerName, Settings.InstanceName, Settings.SystemDatabase, Settings.CompanyDatabase);
			dynamic connectStatus = gbaApi.OpenConnection(connectInfo);
			// Any status other than 1 throws, and the message shows both the number and its
			// MamutConnectionStatus name.
			if (connectStatus != 1)
				throw new Exception("Failed to connect (" + connectStatus + " " + (MamutConnectionStatus)connectStatus + ")");
			return gbaApi;
		}

		private void EnsureDataLocation()
		{
			// Does nothing unless the configured DataLocation starts with a backslash.
			if (!String.IsNullOrEmpty(Settings.DataLocation) && Settings.DataLocation.StartsWith(@"\"))
			{
				var dataLocationPath = _configuration?.GetDataLocation();
				if (!String.IsNullOrEmpty(dataLocationPath) && // If there is a data location
					!Directory.Exists(dataLocationPath) && // but that does not reference a valid place,
					!dataLocationPath.StartsWith(@"\")) // ..and it's not already a network path...
				{
					// True when the second and third characters are ":\"; for example, "P:\Data"
					// gives the drive letter P.
					if (dataLocationPath.StartsWith(dataLocationPath[0] + @":\")) // .. but the path points to a drive (on the client).. 
					{
						char letter = dataLocationPath[0];
						// Deletes every existing net use mapping without asking before the drive
						// letter is mapped again.
						ExecuteNetCommand("use * /delete /y");
						// For example, " \\srv\share\ " becomes "\\srv\share"; quotes are removed
						// because the path is wrapped in quotes on the command line.
						var dataLocationTrimmed = Settings.DataLocation.Trim().TrimEnd(new[] { '\\' }).Replace("\"", "");
						var output = ExecuteNetCommand($"use {letter}: \"{dataLocationTrimmed}\"");
						// Checks the path again after mapping; the output from net is added to the
						// error message.
						if (!Directory.Exists(dataLocationPath))
						{
							throw new Exception("Failed to map network disk " + letter + " to " + Settings.DataLocation + Environment.NewLine + output);
						}
					}
				}
			}
		}

		private static string ExecuteNetCommand(string arguments)
		{
			var process = new Process
			{
				StartInfo = new ProcessStartInfo("net.exe", arguments)
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
				}
			};
			if (!process.Start())
				throw new Exception("Failed to start net " + arguments);

			// Waits up to 60 seconds; standard output is read only after the process has exited.
			if (!process.WaitForExit(60000))
				throw new Exception("Timed out: net " + arguments);

			return process.StandardOutput.ReadToEnd();
		}

		private static string GetLogFilePath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"GBAe2apiErrors.txt");
		}

		public DateTime GetLicenseExpiry()
		{
			dynamic conn = CreateConnection();
			return conn.Serviceexpiredate;
		}

		public void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
		{
			if (transactions == null) throw new ArgumentNullException(nameof(transactions));
			if (_errorLog == null) _errorLog = new LogWatcher(GetLogFilePath());
			try
			{
				BookTransactionsInner(transactions, debtors);
			}
			catch (Exception ex)
			{
				// The log text is read before the watcher is dropped, so it can be added to the
				// wrapping exception.
				var log = _errorLog?.GetLog();
				_errorLog = null;
				throw new Exception("Failed to book transactions in Mamut" + Environment.NewLine + log, ex);
			}
		}

		private List<IMamutTransaction> GenerateMamutTransactions(List<ILedgerTransaction> transactions, out List<string> invoiceNumbersWithInterestNotes)
		{
			if (transactions == null) throw new ArgumentNullException(nameof(transactions));

			foreach (var transaction in transactions)
			{
				var amount = transaction.GetAmount();
				// A value such as 10.125 rounds to a different two-decimal value, so it is
				// rejected.
				if (Math.Round(amount, 2) != amount)
				{
					throw new NotSupportedException("No transaction can have amount with more than two decimal points (" + transaction + ")");
				}
				if (!transaction.Currency.IsNullOrDefault("NOK", StringComparison.Ordinal))
				{
					throw new Exception("Foreign currencies are not yet supported");
				}
			}
			// Interest notes are aggregated first, then invoice numbers are taken from the
			// aggregated list, already booked notes are filtered out, and the rest get existing
			// and new balances. Transactions that are not IMamutTransaction are wrapped.
			if (transactions.Any(t => t.VoucherType == VoucherType.Interest))
			{
				transactions = AggregateInterestNotesPerInvoiceNumber(transactions);
				invoiceNumbersWithInterestNotes = transactions.Where(t => t.VoucherType == VoucherType.Interest).Select(v => v.InvoiceNumber).Distinct().ToList();
				if (_bookedInterestNotes == null) throw new Exception("_bookedInterestNotes is not initialized");
				var notesToBook = _bookedInterestNotes.FilterOutBookedInterestNotes(transactions.Select(t => t as IMamutTransaction ?? new MamutTransactionWrapper(t.AsLedgerTransaction())));
				var result = notesToBook.ToList();
				AugmentInterestNotesWithMatchingExistingAndNewBalance(result);
				return result;
			}
			else
			{
				// With no interest notes, the out list is empty and every transaction is passed
				// through or wrapped.
				invoiceNumbersWithInterestNotes = new List<string>();
				return transactions.Select(t => t as IMamutTransaction ?? new MamutTransactionWrapper(t.AsLedgerTransaction())).ToList();
			}
		}
	}
}
