/*
 * Maps one fixed-width invoice or credit-note line onto IVoucher. Every property slices its field
 * out of the record text on each access, with nothing parsed or cached up front. The debtor comes
 * from a lookup function supplied by the caller and is called with the debtor number. Credit notes
 * make both amounts negative. Members this format does not carry return null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.ElconFinans {

    public class ElconFinansInvoiceRecord : ElconFinansRecord, IVoucher
    {
        private readonly Func<string, IDebtor> _getDebtorFunc;

        public ElconFinansInvoiceRecord(string record, Func<string, IDebtor> getDebtorFunc) : base(record)
        {
            // The lookup is required because Debtor calls it on every access.
            if (getDebtorFunc == null)
                throw new ArgumentNullException(nameof(getDebtorFunc));
            _getDebtorFunc = getDebtorFunc;
        }

        public IDebtor Debtor => _getDebtorFunc(DebtorNumber);
        
        public string NumberFormatted => Number.ToString(CultureInfo.InvariantCulture);
        public long Number => GetField(15, 22, true).ToInt64();
        /// <summary>
        /// Leading zeros are stripped, so a field of "000012345" gives "12345".
        /// </summary>
        public string DebtorNumber => GetField(6, 14, true).TrimStart('0');
        public DateTime Date => GetDate(23);
        /// <summary>
        /// DateDue is never null here, because GetDate always returns a parsed date or throws.
        /// </summary>
        public DateTime? DateDue => GetDate(29);
        public VoucherType VoucherType
        {
            get
            {
                // Any record type other than the invoice or credit-note code throws.
                if (RecordType == RecordTypeCreditNote)
                    return VoucherType.CreditNote;
                if (RecordType == RecordTypeInvoice)
                    return VoucherType.Invoice;
                throw new Exception("Unknown record type '" + RecordType + "'");
            }
        }
        /// <summary>
        /// For NOK, Amount equals AmountNok; otherwise it reads the foreign-currency field at 100
        /// to 110. For example, "12345" on a credit note gives -123.45.
        /// </summary>
        public decimal Amount => Currency == "NOK" ? AmountNok : GetAmount(100, 110) * (VoucherType == VoucherType.CreditNote ? -1 : 1);
        public decimal AmountNok => GetAmount(35, 45) * (VoucherType == VoucherType.CreditNote ? -1 : 1);
        /// <summary>
        /// Upper-cased, so the "NOK" comparison in Amount does not depend on letter case.
        /// </summary>
        public string Currency => GetField(97,99,true).GetValueOrDefault("NOK").ToUpper();

        /// <summary>
        /// These IVoucher members have no field in this format, so each one returns null.
        /// </summary>
        string IVoucher.PaymentMethodCode => null;
        string IVoucher.PaymentMethod => null;
        public string VoucherTypeCode => null;
        public string InvoiceNumber => null;
        public string SourceEntryId => null;
        public string SynchronizationReference => null;
        public IAddress DeliveryAddress => null;
        public DateTime? DeliveryDate => null;
        public string DebtorReference => null;
        public decimal? VatAmount => null;
        public decimal? NetAmount => null;
        public decimal? Rounding => null;
        public decimal? Remainder => null;
        public string Kid => null;
        public string Text => null;
        public string SalesPerson => null;
        public string Department => null;
        public string DepartmentCode => null;
        public string ProjectName => null;
        public string ProjectCode => null;
        public string LanguageCode => null;
        public string BankAccountNumber => null;
        public string CreditorBankAccountNumber => null;
        public string CreditInvoiceNumber => null;
        public bool? CashInvoice => null;
        public bool? NoMonitoring => null;
        public IEnumerable<IInvoiceLine> Lines => null;
        public IEnumerable<ITotalLine> Totals => null;
        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => null;
        public IAttachment PrintedInvoice => null;
        public IEnumerable<IAttachment> Attachments => null;
        public IEnumerable<ICashPayment> CashPayments => null;
        public IReadOnlyDictionary<string, string> Properties => null;
        string IVoucher.OrderNumber => null;

    }
}
