/*
 * Reads import files back into VismaBusinessFile objects through two section parsers that dispatch
 * on a section's method name. The customer parser handles only "Actor" sections and fills the
 * shared Accounts dictionary. The general parser handles batches, transactions and the client
 * number. Parse runs the customer pass over all streams before the general pass, so invoices in
 * any file can find accounts defined in any other file or loaded earlier by ReadAccounts.
 * _currentFile and _currentBatch carry state between handler calls: each pass sets _currentFile
 * per stream, and each batch row becomes the target for the transaction rows that follow it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    internal class VismaBusinessFileParser
    {
        private readonly Encoding _encoding;
        private readonly VismaBusinessFileSectionParser _customerSectionParser;
        private readonly VismaBusinessFileSectionParser _generalHandler;
        private readonly ITaxCodeProvider _taxCodeProvider;
        private readonly IVismaBusinessCurrencyResolver _currencyResolver;
        private readonly IVismaBusinessCountryCodeResolver _countryCodeResolver;
        private readonly IVismaBusinessFileSettings _settings;

        public VismaBusinessFileParser(
            Encoding encoding,
            IVismaBusinessCurrencyResolver currencyResolver,
            IVismaBusinessCountryCodeResolver countryCodeResolver,
            IVismaBusinessFileSettings settings)
        {
            _currencyResolver = currencyResolver ?? throw new ArgumentNullException(nameof(currencyResolver));
            _countryCodeResolver = countryCodeResolver ?? throw new ArgumentNullException(nameof(countryCodeResolver));
            _settings = settings;
            _encoding = encoding;
            // The tax code provider is fixed here rather than passed in, and every transaction
            // record read by this parser uses it.
            _taxCodeProvider = new VismaBusinessTaxCode();
            _customerSectionParser = new VismaBusinessFileSectionParser(HandleActor, settings.RequireCarriageReturnAndLineFeed);
            _generalHandler = new VismaBusinessFileSectionParser(Handle, settings.RequireCarriageReturnAndLineFeed);
            Accounts = new Dictionary<string, VismaBusinessAccountRecord>();
        }

        /// <summary>
        /// Holds every account seen through ReadAccounts and all parsed files, keyed by number,
        /// with later rows replacing earlier ones.
        /// </summary>
        public Dictionary<string, VismaBusinessAccountRecord> Accounts { get; }

        public void ReadAccounts(string file)
        {
            // A missing path or file is ignored and leaves Accounts unchanged.
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }

            using (var reader = new StreamReader(file, _encoding))
            {
                _customerSectionParser.Parse(reader, file);
            }
        }

        public IEnumerable<VismaBusinessFile> Parse(IEnumerable<Stream> streams)
        {
            if (streams == null)
            {
                throw new ArgumentNullException(nameof(streams));
            }

            var tuples = new List<(VismaBusinessFile, MemoryStream, string)>();
            foreach (var stream in streams)
            {
                // Each input is parsed twice, once per pass, and both passes read this in-memory
                // copy, so the source stream is read only once.
                var copiedStream = new MemoryStream();
                stream.CopyTo(copiedStream);
                tuples.Add((new VismaBusinessFile(_settings), copiedStream, stream.ToString()));
            }

            // This pass must finish for all streams before the general pass begins, so that
            // Accounts is complete when invoices look up their debtors.
            foreach (var (newFile, stream, fileName) in tuples)
            {
                _currentFile = newFile;
                _customerSectionParser.Parse(stream, _encoding, fileName);
            }

            foreach (var (newFile, stream, fileName) in tuples)
            {
                _currentFile = newFile;
                _generalHandler.Parse(stream, _encoding, fileName);
            }

            return tuples.Select(t => t.Item1).ToReadOnlyCollection();
        }

        private VismaBusinessFile _currentFile;
        private VismaBusinessBatch _currentBatch;

        /// <summary>
        /// For any other method name null is returned, so this pass has no handler for that
        /// section.
        /// </summary>
        private Action<VismaBusinessFileRecord, bool> HandleActor(string methodname, string[] headervalues)
        {
            if (string.Equals(methodname, "Actor", StringComparison.InvariantCultureIgnoreCase))
            {
                return HandleActorRecord;
            }

            return null;
        }

        private Action<VismaBusinessFileRecord, bool> Handle(string methodname, string[] headervalues)
        {
            if (string.Equals(methodname, "WaVo", StringComparison.InvariantCultureIgnoreCase))
            {
                return HandleInvoiceRecord;
            }

            if (string.Equals(methodname, "WaBnd", StringComparison.InvariantCultureIgnoreCase))
            {
                return HandleBatch;
            }

            if (string.Equals(methodname, "FIRM_BEGIN", StringComparison.InvariantCultureIgnoreCase))
            {
                return HandleClientNumber;
            }

            return null;
        }

        private void HandleBatch(VismaBusinessFileRecord values, bool header)
        {
            // Header rows of batch, invoice and actor sections carry column names, so these
            // handlers skip them.
            if (header)
            {
                return;
            }

            // The new batch becomes _currentBatch and receives transaction rows until the next
            // batch row; it is not reset between files or passes.
            _currentFile.Batches.Add(_currentBatch = new VismaBusinessBatch(@_settings, values));
        }

        private void HandleInvoiceRecord(VismaBusinessFileRecord values, bool header)
        {
            if (header)
            {
                return;
            }

            // Transaction rows that come before any batch row cannot be placed, so they abort the
            // parse.
            if (_currentBatch == null)
            {
                throw new InvalidOperationException("No current batch");
            }

            var invoice = new VismaBusinessTransactionRecord(values, _taxCodeProvider, _settings, _currencyResolver)
            {
                GetDebtorFunc = GetDebtor
            };
            _currentBatch.Add(invoice);
            // The first time one of the current file's invoices refers to a debtor, that debtor's
            // account is copied from the shared Accounts into the current file, so a file gains
            // accounts that were defined elsewhere.
            if (!string.IsNullOrEmpty(invoice.DebtorNumber)
                && !_currentFile.Accounts.ContainsKey(invoice.DebtorNumber)
                && Accounts.ContainsKey(invoice.DebtorNumber))
            {
                _currentFile.Accounts.Add(invoice.DebtorNumber, Accounts[invoice.DebtorNumber]);
            }

            // A row with both a credit and a debit side is split into two records. The first keeps
            // only the credit side, with its debit account set to AccountNumberNull and its tax
            // code and class set to "0". A second record built from the same values keeps only the
            // debit side.
            if (invoice.IsCreditRecord && invoice.IsDebitRecord)
            {
                invoice.DebitAccountNumber = invoice.AccountNumberNull;
                invoice.DebitTaxCode = "0";
                invoice.DebitAccountClass = "0";
                var debit = new VismaBusinessTransactionRecord(values, _taxCodeProvider, _settings, _currencyResolver)
                {
                    CreditAccountClass = "0",
                    CreditTaxCode = "0",
                    CreditAccountNumber = invoice.AccountNumberNull,
                    GetDebtorFunc = GetDebtor
                };
                _currentBatch.Add(debit);
            }
        }

        public IDebtor GetDebtor(string number)
        {
            // An unknown or empty number yields a placeholder debtor with that number and an empty
            // Address, so callers get an object instead of null.
            if (!string.IsNullOrEmpty(number) && Accounts.TryGetValue(number, out var standardizedAccount))
            {
                return standardizedAccount;
            }

            return new Debtor { Number = number, Address = new Address() };
        }

        private void HandleActorRecord(VismaBusinessFileRecord values, bool header)
        {
            if (header)
            {
                return;
            }

            var account = new VismaBusinessAccountRecord(values, _settings, _currencyResolver, _countryCodeResolver);
            // Actor rows without a number are dropped.
            if (string.IsNullOrEmpty(account.Number))
            {
                return;
            }

            // _currentFile is null when ReadAccounts runs before any Parse, and the account then
            // goes only into the shared dictionary.
            if (_currentFile != null)
            {
                _currentFile.Accounts[account.Number] = account;
            }

            Accounts[account.Number] = account;
        }

        private void HandleClientNumber(VismaBusinessFileRecord values, bool header)
        {
            // The client number comes from the FIRM_BEGIN line, which reaches this handler as a
            // header. Its first value is taken, or null if the line has no values.
            if (!header) return;
            _currentFile.ClientNumber = (values.Any() ? values[0] : null);
        }
    }
}
