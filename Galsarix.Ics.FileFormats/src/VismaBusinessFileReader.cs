/*
 * Reads comma-separated accounting files through a lazily created VismaBusinessFileParser and
 * turns their batches into vouchers; PersistData writes the parser's accounts back to AccountFile.
 * The parser is kept in a field and reused for later reads. ClientNumber is fixed by the first
 * file that carries one, so one instance treats everything it reads as one set. PersistData does
 * nothing until enumeration has created the parser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

using log4net;

using Unity;

using Galsarix.Ics.FileFormats.VismaBusiness;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
	public class VismaBusinessFileReader : IMultipleInvoicesFileReader, IInvoiceFileReader, IPersistData, IVismaBusinessFileSettings
	{
		public string AccountFile { get; set; }

		public string ClientNumber { get; private set; }

		public string DepartmentDimension { get; set; }

		/// <summary>
		/// Explicit implementation: this reader never asks for the exchange rate to be left out.
		/// </summary>
		bool IVismaBusinessFileSettings.DoNotWriteExchangeRate => false;

		[Description("Name of field to read as project name on ledger transactions.")]
		public string ProjectNameField { get; set; }

		[Description("Read the whole bundle as a voucher")]
		public bool OneVoucherPerBundle { get; set; }

		[Description("Should always be used for accounting integrations. Do not skip any transaction because it is not an invoice or credit note.")]
		public bool ReadAllTransactions { get; set; }

		[Description("Do not group by the invoice number (InvoNo) field when creating vouchers, but always by the voucher number (VoNo) field")]
		public bool AlwaysUseVoucherNumber { get; set; }

		public bool AllowDifferences { get; set; }

		public bool OneInvoicePerBundle { get; set; }

        [Description("Set to true if all 4 digits long account numbers are ledger accounts, and all customer numbers have 5 digits or more. This makes it easier for the reader to distinguish between record types")]
		public bool FourDigitsGeneralLedgerAccounts { get; set; }

		public bool RequireCarriageReturnAndLineFeed { get; set; }

        [Description("Normally, debtor number 0 would mean an empty field. Set this to true to override this behavior")]
        public bool DoNotTreatDebtorZeroAsNull { get; set; }

        public string DefaultCurrencyCode { get; set; }

        public string CustomerLedgerAccountNumber { get; set; }
        public string SupplierLedgerAccountNumber { get; set; }

		/// <summary>
		/// Used by the parser for input and by PersistData for the account file; the parameterless
		/// constructor chooses code page 1252.
		/// </summary>
		readonly Encoding _encoding;

		VismaBusinessFileParser _parser;

		public VismaBusinessFileReader()
			: this(Encoding.GetEncoding(1252))
		{
		}

		[InjectionConstructor]
		public VismaBusinessFileReader(Encoding encoding)
		{
			this._encoding = encoding;
		}

		/// <summary>
		/// Overwrites AccountFile with every account the parser holds, writing the header row
		/// computed from all accounts only before the first one; unlike reading, an empty
		/// AccountFile throws here.
		/// </summary>
		public void PersistData()
		{
            if (_parser != null)
			{
				if (string.IsNullOrEmpty(AccountFile))
					throw new Exception("AccountFile must be specified");

				DirectoryHelper.EnsureDirectory(this.AccountFile, false);

				using (var writer = new StreamWriter(this.AccountFile, false, this._encoding))
				{
                    var headers = _parser.Accounts.Values.GetHeaders();

                    foreach (var o in _parser.Accounts
                        .Select((a, i) 
                            => new
                            {
                                Account = a,
                                Index = i
                            })
                    )
					    o.Account.Value.Write(writer, headers, o.Index == 0);
                }
            }
		}

		public virtual IEnumerable<IVoucher> Read(Stream stream)
		{
			return Read(new[] { stream });
		}

		/// <summary>
		/// Each parsed file is expanded into vouchers through SelectMany, and all work waits until
		/// the result is enumerated.
		/// </summary>
		public virtual IEnumerable<IVoucher> Read(IEnumerable<Stream> streams)
		{
			return ReadVismaBusinessFile(streams).SelectMany(ReadVismaBusinessFile);
		}

		/// <summary>
		/// As an iterator, even the null check runs only on first enumeration.
		/// </summary>
		public virtual IEnumerable<IVoucher> ReadVismaBusinessFile(VismaBusinessFile file)
		{
			if (file == null)
				throw new ArgumentNullException(nameof(file));

			// Files without a client number are accepted; any other file must match the first
			// number seen, which this instance keeps afterwards.
			if (!string.IsNullOrEmpty(file.ClientNumber))
			{
				if (string.IsNullOrEmpty(this.ClientNumber))
				{
					this.ClientNumber = file.ClientNumber;
				}
				else if (this.ClientNumber != file.ClientNumber)
				{
					throw new InvalidOperationException(
                        $"Different client numbers in set of files detected ({file.ClientNumber} and {this.ClientNumber})");
				}
			}

            // Checked per file during enumeration, so the conflict shows up only after a file has
            // been parsed.
            if (OneVoucherPerBundle && OneInvoicePerBundle)
                throw new Exception("OneVoucherPerBundle and OneInvoicePerBundle can not be used at the same time");

			// Each batch itself is returned as one voucher, and GetVouchers is skipped.
			if (OneVoucherPerBundle == true)
			{
				foreach (var batch in file.Batches)
					yield return batch;

				yield break;
			}

			foreach (var batch in file.Batches)
			{
				foreach (var voucher in batch.GetVouchers(!this.ReadAllTransactions, OneInvoicePerBundle, AlwaysUseVoucherNumber))
					yield return voucher;
			}
		}

		public virtual IEnumerable<VismaBusinessFile> ReadVismaBusinessFile(IEnumerable<Stream> streams)
		{
			// Null is rejected, but an empty string is allowed and skips loading accounts.
			if (AccountFile == null)
				throw new Exception("AccountFile must be specified");

			// Created once and reused, so accounts from earlier calls stay available to later
			// reads and to PersistData; this instance supplies the settings.
			if (this._parser == null)
			{
				this._parser = new VismaBusinessFileParser(
					this._encoding,
					new VismaBusinessCurrencyResolver(DefaultCurrencyCode),
					new VismaBusinessCountryCodeResolver(),
					this);
			}

            // Accounts are loaded from the file again on every call.
            if (AccountFile != string.Empty) 
				_parser.ReadAccounts(AccountFile);

			foreach (var file in _parser.Parse(streams))
				yield return file;
		}
	}
}
