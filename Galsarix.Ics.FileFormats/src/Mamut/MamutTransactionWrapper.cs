/*
 * Wraps a LedgerTransaction to present it in Mamut terms. Most overrides pass straight through to
 * the wrapped transaction, while the added properties derive Mamut fields such as the voucher type
 * code, customer fields, VAT code and department number. Debtor lines get special treatment: their
 * account number is replaced by the debtor ledger account, and the original account number moves
 * into the customer IDs. VAT code and VAT class are resolved against an IMamutVatCodeProvider, and
 * ToString prints the derived fields for diagnostics.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.Mamut
{
    public class MamutTransactionWrapper : LedgerTransactionImplementation, IMamutTransaction, ILedgerTransaction
    {
        /// <summary>
        /// Only the transaction is required. Without a VAT code provider the default
        /// MamutVatCodeProvider is used, and the transaction's Properties are taken over as this
        /// wrapper's Properties.
        /// </summary>
        public MamutTransactionWrapper(LedgerTransaction t, IDebtor debtor = null, string debtorAccountNumber = null, IMamutVatCodeProvider vatCodeProvider = null)
        {
            this.Transaction = t ?? throw new ArgumentNullException(nameof(t));
            this.Properties = this.Transaction.Properties;
            _debtor = debtor;
            _debtorAccountNumber = debtorAccountNumber;
            _vatCodeProvider = vatCodeProvider ?? new MamutVatCodeProvider();
        }

        /// <summary>
        /// For debtor lines the ledger account comes from debtorAccountNumber, with 1510 passed as
        /// the fallback to GetValueOrDefault. The transaction's own account number then surfaces
        /// through CustidString, Custid and Custvendid.
        /// </summary>
        public override string AccountNumber => IsDebtor ? _debtorAccountNumber.GetValueOrDefault("1510") : Transaction.AccountNumber;

        public override string VoucherNumber => Transaction.VoucherNumber;

        public string CustidString => IsDebtor ? this.Transaction.AccountNumber : null;

        /// <summary>
        /// ToInt32 runs only on debtor lines, so account numbers on other lines never reach the
        /// parse.
        /// </summary>
        public int? Custid => IsDebtor ? (int?)this.Transaction.AccountNumber.ToInt32() : null;

        public int MamutVoucherType => VoucherTypeCode.ToInt32();

        public int? Custvendid => this.IsDebtor ? (int?)this.Transaction.AccountNumber.ToInt32() : null;

        private readonly IDebtor _debtor;
        private readonly string _debtorAccountNumber;
        private readonly IMamutVatCodeProvider _vatCodeProvider;

        public string CustomerName => this.IsDebtor ? _debtor?.Name : null;

        public string CustomerZipCode => IsDebtor && CustomerAddress != null ? this.CustomerAddress.ZipCode : null;

        public string CustomerCity => this.IsDebtor && this.CustomerAddress != null ? this.CustomerAddress.City : null;

        public IAddress CustomerAddress => _debtor?.Address;

        /// <summary>
        /// Joins the two address lines with the platform newline. CustomerAddress itself is not
        /// limited to debtor lines, unlike the fields built from it.
        /// </summary>
        public string CustomerAddressLines => this.IsDebtor && this.CustomerAddress != null ? this.CustomerAddress.Address1 + Environment.NewLine + this.CustomerAddress.Address2 : null;

        public override string InvoiceNumber => Transaction.InvoiceNumber;

        public string Invoid => !VoucherType.IsInvoice() ? null : InvoiceNumber;

        /// <summary>
        /// An empty Kid is turned into null, so callers see either null or a non-empty value.
        /// </summary>
        public override string Kid
        {
            get
            {
                if (!string.IsNullOrEmpty(Transaction.Kid)) { return Transaction.Kid; }
                return null;
            }
        }

        /// <summary>
        /// When the transaction carries no due date, the transaction date is used.
        /// </summary>
        public override DateTime? DateDue => Transaction.DateDue.GetValueOrDefault(Date);

        public override VoucherType VoucherType => Transaction.VoucherType;

        public override string VoucherTypeCode
        {
            get
            {
                // A code set on the transaction wins. Otherwise the voucher type decides: for
                // example, an Invoice gives "3", so MamutVoucherType is 3, and any type not listed
                // gives "9".
                if (!string.IsNullOrEmpty(Transaction.VoucherTypeCode)) { return Transaction.VoucherTypeCode; }
                switch (VoucherType)
                {
                    case VoucherType.CreditNote: return "1";
                    case VoucherType.Invoice: return "3";
                    case VoucherType.PaymentWithCash: return "9";
                    case VoucherType.Letter: return "8";
                }
                return "9";
            }
        }

        public bool GrossMode
        {
            get
            {
                // Debtor lines are always gross. Other lines are gross only for VAT or VAT basis
                // amounts on a Letter, and GrossAmount is null whenever the line is not gross.
                if (IsDebtor) { return true; }
                return (this.Transaction.AmountClass == AmountClass.Vat || this.Transaction.AmountClass == AmountClass.VatBasis) && this.Transaction.VoucherType == VoucherType.Letter;
            }
        }

        public decimal? GrossAmount => GrossMode ? this.Transaction.GetAmount() : (decimal?)null;

        public LedgerTransaction Transaction { get; }

        /// <summary>
        /// An empty department code gives 1. Otherwise the code is parsed with the invariant
        /// culture.
        /// </summary>
        public int Data15 => !string.IsNullOrEmpty(this.DepartmentCode) ? this.DepartmentCode.ToInt32(CultureInfo.InvariantCulture) : 1;

        public override string DepartmentCode => this.Transaction.DepartmentCode;

        public override string ProjectCode => this.Transaction.ProjectCode;

        public int Data57 => VatCode.GetValueOrDefault();

        /// <summary>
        /// Only Letter vouchers get a pay date, which is the transaction date.
        /// </summary>
        public DateTime? Paydate => VoucherType != VoucherType.Letter ? (DateTime?)null : Date;

        public override VatClass VatClass
        {
            get
            {
                // Otherwise the code is mapped back to a class in the order listed. With the
                // default provider, where NoVat and None are both 1, code 1 yields NoVat. A null
                // code yields UnknownVat only if the provider's None is also null, and
                // VatClass.None otherwise.
                if (this.Transaction.VatClass != VatClass.None) { return Transaction.VatClass; }
                if (VatCode == _vatCodeProvider.HighVat) { return VatClass.HighVat; }
                if (VatCode == _vatCodeProvider.MediumVat) { return VatClass.MediumVat; }
                if(VatCode == _vatCodeProvider.LowVat) { return VatClass.LowVat; }
                if(VatCode == _vatCodeProvider.OutsideVatArea) { return VatClass.OutsideVatArea; }
                if(VatCode == _vatCodeProvider.NoVat) { return VatClass.NoVat; }
                if(VatCode == _vatCodeProvider.None) { return VatClass.UnknownVat; }
                return VatClass.None;
            }
        }

        public int? VatCode
        {
            get
            {
                // The literal text "null" counts as no code and returns null before any parsing.
                // Any other non-empty code is parsed and returned without checking it against the
                // provider.
                if (this.Transaction.TaxCode == "null") { return null; }
                if (!string.IsNullOrEmpty(this.Transaction.TaxCode))
                {
                    return this.Transaction.TaxCode.ToInt32();
                }

                // This compares against Vat and VatBasis each alone. Any
                // other amount class, any non-account ledger, and all letters get the provider's
                // None code.
                if ((this.Transaction.AmountClass != AmountClass.Vat && this.Transaction.AmountClass != AmountClass.VatBasis) ||
                     this.LedgerType != LedgerType.Account ||
                     this.Transaction.VoucherType == VoucherType.Letter)
                { return _vatCodeProvider.None; }

                // A class set on the transaction is translated through the provider, with
                // UnknownVat taking the provider's None code.
                if (this.Transaction.VatClass != VatClass.None)
                {
                    if (this.Transaction.VatClass == VatClass.OutsideVatArea) { return _vatCodeProvider.OutsideVatArea; }
                    if (this.Transaction.VatClass == VatClass.NoVat) { return _vatCodeProvider.NoVat; }
                    if(this.Transaction.VatClass == VatClass.UnknownVat) { return _vatCodeProvider.None; }
                    if (this.Transaction.VatClass == VatClass.LowVat) { return _vatCodeProvider.LowVat; }
                    if (this.Transaction.VatClass == VatClass.MediumVat) { return _vatCodeProvider.MediumVat; }
                    if (this.Transaction.VatClass == VatClass.HighVat) { return _vatCodeProvider.HighVat; }
                    throw new Exception("VAT Class " + this.Transaction.VatClass.ToString() + " unknown");
                }

                // Reached for account lines of class Vat or VatBasis that have no tax code and no VAT
                // class.
                throw new Exception("Unable to determine VatCode");
            }
        }

        public override string Text => this.Transaction.Text;

        public override decimal Credit => this.Transaction.Credit;

        public override decimal Debit => this.Transaction.Debit;

        public override string Currency => this.Transaction.Currency;

        public override LedgerType LedgerType => this.Transaction.LedgerType;

        public bool IsDebtor => this.LedgerType == LedgerType.Debtor;

        public override AmountClass AmountClass => this.Transaction.AmountClass;

        public override DateTime Date => this.Transaction.Date;

        /// <summary>
        /// This state is held only by the wrapper and is neither read from nor written to the
        /// transaction.
        /// </summary>
        public bool DisableMatching { get; set; }

        public int? MatchId { get; set; }

        /// <summary>
        /// This explicit implementation always reports no end date.
        /// </summary>
        DateTime? ILedgerTransaction.EndDate => null;

        public override string ToString()
        {
            // If any getter throws, for example VatCode when it cannot determine a code, the
            // wrapped transaction's own ToString is returned instead.
            try
            {
                return "Data59(VoucherType)=" + this.VoucherTypeCode + ", Accyear=" + this.Date.Year + ", Period=" + Date.Month + ", Paydate: " + this.Paydate + ", Duedate: " + this.DateDue + ", Saldo: " + this.GetAmount() + Environment.NewLine +
                 "Accid: " + this.AccountNumber +
                 ", Custvendid: " + this.Custvendid +
                 ", Invoid: " + this.Invoid +
                 ", Data15(Department)=" + this.Data15 +
                 ", Data57(VatCode)=" + this.Data57 +
                 ", Descmain=" + this.Text +
                 ", Kid=" + this.Kid;
            }
            catch (Exception)
            {
                return Transaction.ToString();
            }
        }
    }
}
