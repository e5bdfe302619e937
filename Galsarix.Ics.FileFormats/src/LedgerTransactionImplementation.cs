/*
 * Gives ILedgerTransaction implementations a base class: a subclass supplies the account number,
 * voucher and invoice numbers, credit, debit and date, and all other members default to null or a
 * None value until overridden. Properties is a settable dictionary that the interface sees as a
 * read-only view of the same object.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats
{
    public abstract class LedgerTransactionImplementation
        : ILedgerTransaction
    {
        /// <summary>
        /// These six members have no default, so every concrete subclass must override them.
        /// </summary>
        public abstract string AccountNumber { get; }
        public abstract string VoucherNumber { get; }
        public abstract string InvoiceNumber { get; }
        public abstract decimal Credit { get; }
        public abstract decimal Debit { get; }
        public abstract DateTime Date { get; }

        public virtual string AccountName { get { return null; } }
        public virtual string CreditInvoiceNumber { get { return null; } }
        public virtual IDebtor Debtor { get { return null; } }
        public virtual string Text { get { return null; } }
        public virtual string Currency { get { return null; } }
        public virtual LedgerType LedgerType { get { return LedgerType.None; } }
        public virtual AmountClass AmountClass { get { return AmountClass.None; } }
        public virtual DateTime? FromDate { get { return null; } }
        public virtual DateTime? EndDate { get { return null; } }
        public virtual DateTime? DateDue { get { return null; } }
        public virtual DateTime? DeliveryDate { get { return null; } }
        public virtual VatClass VatClass { get { return VatClass.None; } }
        public virtual string TaxCode { get { return null; } }
        public virtual VoucherType VoucherType { get { return VoucherType.None; } }
        public virtual string VoucherTypeCode { get { return null; } }
        public virtual string Kid { get { return null; } }
        public virtual string DepartmentCode { get { return null; } }
        public virtual string ProjectCode { get { return null; } }
        public virtual string ProjectName { get { return null; } }
        /// <summary>
        /// The explicit interface member returns this same dictionary. Changes made through the
        /// setter or to the dictionary are therefore visible to interface callers, and a null here
        /// reaches them as null.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }
        IReadOnlyDictionary<string, string> ILedgerTransaction.Properties
        {
            get { return Properties; }
        }
        public virtual string CostsBearer { get { return null; } }
    }
}
