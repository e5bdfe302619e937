/*
 * Carries one ledger posting as a WCF data contract and exposes it through ILedgerTransaction.
 * Debtor and Properties are held as concrete serializable types and handed to the interface
 * through explicit members, with the properties array turned into a dictionary on each read.
 * ToString builds a one-line summary from the voucher type, voucher number, amount side, ledger
 * type and account number, and adds the invoice number when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class LedgerTransaction : ILedgerTransaction
    {
        [DataMember]
        public string AccountNumber { get; set; }

        [DataMember]
        public string AccountName { get; set; }

        [DataMember]
        public string InvoiceNumber { get; set; }

        [DataMember]
        public string CreditInvoiceNumber { get; set; }

        [DataMember]
        public Debtor Debtor { get; set; }
        /// <summary>
        /// Explicit interface member that returns the concrete Debtor as IDebtor, so the contract
        /// can keep a serializable concrete type.
        /// </summary>
        IDebtor ILedgerTransaction.Debtor => Debtor;

        [DataMember]
        public string Kid { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public decimal Credit { get; set; }

        [DataMember]
        public decimal Debit { get; set; }

        [DataMember]
        public string Currency { get; set; }

        [DataMember]
        public LedgerType LedgerType { get; set; }

        [DataMember]
        public AmountClass AmountClass { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public DateTime? FromDate { get; set; }

        [DataMember]
        public DateTime? EndDate { get; set; }

        [DataMember]
        public DateTime? DateDue { get; set; }

        [DataMember]
        public DateTime? DeliveryDate { get; set; }

        [DataMember]
        public VatClass VatClass { get; set; }

        [DataMember]
        public string TaxCode { get; set; }

        [DataMember]
        public VoucherType VoucherType { get; set; }

        [DataMember]
        public string VoucherTypeCode { get; set; }

        [DataMember]
        public string DepartmentCode { get; set; }

        [DataMember]
        public string ProjectCode { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public string CostsBearer { get; set; }

        [DataMember]
        public string VoucherNumber { get; set; }

        [DataMember]
        public LedgerTransactionProperty[] Properties { get; set; }

        /// <summary>
        /// Builds a new dictionary on every access, so edits to it never reach Properties, and it
        /// is null when Properties is null. ToDictionary throws if two properties share a key.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> PropertiesDictionary => Properties?.ToDictionary(a => a.Key, a => a.Value);
        IReadOnlyDictionary<string, string> ILedgerTransaction.Properties => PropertiesDictionary;

        public override string ToString()
        {
            // NotSpecified is shown as Invoice, so the summary always names a voucher type.
            var voucherType = VoucherType == VoucherType.NotSpecified ? VoucherType.Invoice : VoucherType;
            // Only one amount side is shown. Credit appears when it is above zero; otherwise Debit
            // appears, even when it is zero. For example, Credit 0 and Debit 250 gives the Debit
            // text. The invoice suffix is left out only when InvoiceNumber is null, not when it is
            // empty.
            return $"{voucherType.Translate()} {VoucherNumber} {(Credit > 0 ? $"Credit {Credit.ToAmountString()}" : $"Debit {Debit.ToAmountString()}")} {LedgerType.Translate()} {AccountNumber}" + (InvoiceNumber != null ? $", {Translations.InvoiceX.FormatString(InvoiceNumber)}" : "");
        }
    }
}
