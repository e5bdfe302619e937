/*
 * Represents one H1 row as a customer invoice voucher. It reads header fields from fixed
 * semicolon-separated columns and holds the L1 lines that the reader attaches afterwards through
 * AddLine. Money columns are in hundredths, dates use ddMMyyyy, and the invoice number doubles as
 * the voucher number. The raw row text is exposed through Properties.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public class VismaInvoiciaVoucherRecord : CsvLine, IVoucher, Contracts.INumberedFormattedAndDated
    {
        private readonly List<VismaInvoiciaInvoiceLine> _lines;

        public VismaInvoiciaVoucherRecord(int number, string line)
            : base(number, line, ";")
        {
            _lines = new List<VismaInvoiciaInvoiceLine>();
        }

        public void AddLine(VismaInvoiciaInvoiceLine line)
        {
            // Lines keep the order in which AddLine is called, which is their order in the file.
            _lines.Add(line);
        }
        public string NumberFormatted => this[14];
        /// <summary>
        /// The numeric form of column 14 goes through ToInt32 and is then widened to long.
        /// </summary>
        long IIntegerNumbered.Number => NumberFormatted.ToInt32();

        /// <summary>
        /// This is parsed again on every access, from day, month and four-digit year digits.
        /// </summary>
        public DateTime Date => this[12].ParseDateExact("ddMMyyyy");

        private IDebtor _debtor;

        public IDebtor Debtor
        {
            get
            {
                // The debtor is built on first access and cached, so later reads return the same
                // object.
                if (_debtor == null)
                {
                    _debtor = new Debtor
                    {
                        Address = new Address
                        {
                            Address1 = this[4],
                            Address2 = this[5],
                            City = this[7],
                            ZipCode = this[6],
                            Country = this[8]
                        },
                        Name = this[3],
                        Number = this[2],
                        Phone = this[9],
                        Email = this[10],
                    };
                }
                return _debtor;
            }
        }

        public string InvoiceNumber => NumberFormatted;
        string IVoucher.SourceEntryId => null;
        string IVoucher.SynchronizationReference => null;
        public IAddress DeliveryAddress => null;

        public string Currency => this[16];
        public DateTime? DateDue => this[18].ParseDateExact("ddMMyyyy");
        public DateTime? DeliveryDate => null;
        public string DebtorReference => this[28];
        /// <summary>
        /// Column 22 is in hundredths, so "2500" gives 25.00. NetAmount and Amount below scale
        /// columns 21 and 20 the same way.
        /// </summary>
        public decimal? VatAmount => this[22].ToDecimal() / 100m;
        public decimal? NetAmount => this[21].ToDecimal() / 100m;
        public decimal? Rounding => null;
        public decimal Amount => this[20].ToDecimal() / 100m;
        decimal? IVoucher.Remainder => null;
        public string Kid => null;
        public string SalesPerson => null;
        public string Department => null;
        public string DepartmentCode => null;
        public string ProjectName => null;
        public string ProjectCode => null;
        public string LanguageCode => null;
        string IVoucher.BankAccountNumber => null;
        string IVoucher.CreditorBankAccountNumber => null;
        public string CreditInvoiceNumber => null;
        public bool? CashInvoice => null;
        public bool? NoMonitoring => null;
        /// <summary>
        /// Lines are cast on each enumeration from the list that AddLine fills.
        /// </summary>
        IEnumerable<IInvoiceLine> IVoucher.Lines => _lines.Cast<IInvoiceLine>();
        public IEnumerable<ITotalLine> Totals => null;
        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => null;
        public IAttachment PrintedInvoice => null;
        string IVoucher.PaymentMethodCode => null;
        string IVoucher.PaymentMethod => null;
        string IVoucher.OrderNumber => null;
        public IEnumerable<IAttachment> Attachments => null;
        public IEnumerable<ICashPayment> CashPayments => null;

        /// <summary>
        /// A new dictionary is built on every access, holding the full raw H1 row from GetText.
        /// </summary>
        public IReadOnlyDictionary<string, string> Properties => new Dictionary<string, string>
        {
            { "VismaInvoiciaInvoiceRecord", GetText() }
        };
        public VoucherType VoucherType => VoucherType.CustomerInvoice;
        public string VoucherTypeCode => null;
        string IVoucher.Text => null;
    }
}
