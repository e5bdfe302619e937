/*
 * Turns vouchers or ledger transactions into a Visma Business import file written as Windows-1252
 * text. Write validates the vouchers, flattens their ledger transactions, gathers their distinct
 * non-null debtors and passes both to WriteTransactions. WriteTransactions builds a
 * VismaBusinessFile through the overridable CreateFile and streams it out. The public settings are
 * read when the file and its resolvers are built, so they must be set before writing. The writer
 * itself is passed to the file as its IVismaBusinessFileSettings, and the members it implements
 * explicitly return fixed values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Text;
using Galsarix.Ics.Library;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.VismaBusiness;
namespace Galsarix.Ics.FileFormats
{
	public class VismaBusinessFileWriter : IVoucherFileWriter, IVismaBusinessFileSettings
	{
		protected ICurrencyRateProvider CurrencyRates
		{
			get;
		}

		/// <summary>
		/// Payment is accepted here, unlike in the open-entries writer. Any other voucher type
		/// makes Write throw before anything is written.
		/// </summary>
		private readonly VoucherType[] _supportedVoucherTypes = new VoucherType[] { VoucherType.SalesInvoice,
			VoucherType.SalesCreditnote,
			VoucherType.PurchaseCreditnote,
			VoucherType.PurchaseInvoice,
			VoucherType.Payment,
		};

		public VismaBusinessFileWriter(ICurrencyRateProvider currencyRates)
		{
			CurrencyRates = currencyRates;
		}

		/// <summary>
		/// A new resolver is built on every access, so it uses the current DefaultCurrencyCode and
		/// UseVismaBusinessCodes rather than the values present at construction time.
		/// </summary>
		protected virtual IVismaBusinessCurrencyResolver CurrencyResolver
		{
			get
			{
				return new VismaBusinessCurrencyResolver(DefaultCurrencyCode)
				{
					UseVismaBusinessCodes = UseVismaBusinessCodes
				};
			}
		}

		protected virtual IVismaBusinessCountryCodeResolver CountryCodeResolver
		{
			get
			{
				return new VismaBusinessCountryCodeResolver()
				{
					UseVismaBusinessCodes = UseVismaBusinessCodes
				};
			}
		}
		/// <summary>
		/// Client nummer e.g. S105
		/// </summary>
		public string ClientNumber { get; set; }

		[Description("Used when the file should trigger bundle import automatically")]
		public bool UpdateBundle { get; set; }
		public bool UseVismaBusinessCodes { get; set; }

		/// <summary>
		/// If fil is used for Batch import, this settings will not write customers
		/// </summary>

		public bool DoNotWriteCustomers { get; set; }
		public bool DoNotUpdateCustomers { get; set; }
		public bool DoNotWriteExchangeRate { get; set; }
		public bool WriteBundleName { get; set; }

		bool IVismaBusinessFileSettings.AllowDifferences
		{
			get { return false; }
		}

		string IVismaBusinessFileSettings.CustomerLedgerAccountNumber
		{
			get { return null; }
		}

		string IVismaBusinessFileSettings.SupplierLedgerAccountNumber
		{
			get { return null; }
		}

        [Description("Full path to a file that Visma Business will write errors to during import")]
		public string LogFilePath { get; set; }

		string IVismaBusinessFileSettings.ProjectNameField
		{
			get { return null; }
		}

		bool IVismaBusinessFileSettings.FourDigitsGeneralLedgerAccounts
		{
			get { return false; }
		}

		bool IVismaBusinessFileSettings.DoNotTreatDebtorZeroAsNull
		{
			get { return false; }
		}

		public string DefaultCurrencyCode { get; set; }

		bool IVismaBusinessFileSettings.RequireCarriageReturnAndLineFeed
		{
			get { return false; }
		}

		public string WebPgValueTemplate { get; set; }
		public string DstGrValueTemplate { get; set; }
		/// <summary>
		/// Default is R1
		/// </summary>
		[Description("Default is R1")]
		public string DepartmentDimension { get; set; }
		public bool WriteTransactionClass { get; set; }

		public string SeriesNumber { get; set; }

		/// <summary>
		/// Overriding this lets a subclass change the file or its resolvers; the base version reads
		/// all the settings it passes at call time.
		/// </summary>
		protected virtual VismaBusinessFile CreateFile(IEnumerable<ILedgerTransaction> ledgerTransactions, IEnumerable<IDebtor> debtors)
		{
			return new VismaBusinessFile(ClientNumber, ledgerTransactions, debtors, this, null, CurrencyResolver, CountryCodeResolver, CurrencyRates, WebPgValueTemplate, DstGrValueTemplate, WriteTransactionClass, WriteBundleName, SeriesNumber);
		}

		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			var voucherCollection = vouchers.ToCollection();
			if (voucherCollection.Any(v => !_supportedVoucherTypes.Contains(v.VoucherType)))
			{
				throw new NotSupportedException("Only the following voucher types are supported: " + String.Join(", ", _supportedVoucherTypes));
			}
			if (voucherCollection.Any(i => i.LedgerTransactions == null))
			{
				throw new NotSupportedException("Ledger transactions must be set on all vouchers");
			}
			var transactions = voucherCollection.SelectMany(v => v.LedgerTransactions).ToArray();
			// Debtors are taken from the transactions themselves, so a debtor with no transactions
			// never appears, and duplicates are collapsed with NumberComparer.
			WriteTransactions(stream, transactions, transactions.Select(d => d.Debtor).Where(d => d != null).Distinct(new NumberComparer<IDebtor>()));
		}

		private static StreamWriter CreateWriter(Stream stream)
		{
			return new StreamWriter(stream, Encoding.GetEncoding(1252));
		}

		public void WriteTransactions(Stream stream, IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
		{
			var file = CreateFile(transactions, debtors);
			Write(stream, file);
		}

		/// <summary>
		/// Disposing the writer also closes the caller's stream, so nothing more can be written to
		/// it afterwards. The DoNot flags are inverted here into the positive write and update
		/// flags the file takes.
		/// </summary>
		public void Write(Stream stream, VismaBusinessFile file)
		{
			using (var writer = CreateWriter(stream))
			{
				file.WriteTo(writer, UpdateBundle, !DoNotWriteCustomers, !DoNotUpdateCustomers, LogFilePath);
			}
		}
	}
}
