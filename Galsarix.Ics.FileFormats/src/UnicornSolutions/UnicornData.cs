using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    /// <summary>
    /// InvoiceTransfer, InvoiceForCollection and InvoiceTransferCaseFollowUp share the InvoiceInfo
    /// root and the same case list. They differ only in the FileType set in the constructor.
    /// </summary>
    [XmlRoot(ElementName = "InvoiceInfo")]
    [XmlType(AnonymousType = true)]
    public class InvoiceTransfer : InvoiceInfoBase, IInvoiceTransferCase
    {
        /// <summary>
        /// If handled case should be in, list of cases [Visit invoice case list]
        /// </summary>        
        [XmlArray(Order = 1, ElementName = "CaseList")]
        [XmlArrayItem("Case")]
        [Required]
        public List<Case<InvoiceTransaction>> Cases { [return: NotNull] get; set; }


        /// <summary>
        /// The header is created here so that writers can fill it with an object initializer,
        /// without creating it themselves.
        /// </summary>
        public InvoiceTransfer()
        {
            HeaderInfo = new HeaderInfo() { FileType = "IN" };
            Cases = new List<Case<InvoiceTransaction>>();
        }
    }

    [XmlRoot(ElementName = "InvoiceInfo")]
    [XmlType(AnonymousType = true)]
    public class InvoiceForCollection : InvoiceInfoBase, IInvoiceTransferCase
    {
        /// <summary>
        /// If handled case should be in, list of cases [Visit invoice case list]
        /// </summary>        
        [XmlArray(Order = 1, ElementName = "CaseList")]
        [XmlArrayItem("Case")]
        [Required]
        public List<Case<InvoiceTransaction>> Cases { [return: NotNull] get; set; }


        public InvoiceForCollection()
        {
            HeaderInfo = new HeaderInfo() { FileType = "DW" };
            Cases = new List<Case<InvoiceTransaction>>();
        }
    }

    [XmlRoot(ElementName = "InvoiceInfo")]
    [XmlType(AnonymousType = true)]
    public class InvoiceTransferCaseFollowUp : InvoiceInfoBase, IInvoiceTransferCase
    {
        /// <summary>
        /// If handled case should be in, list of cases [Visit invoice case list]
        /// </summary>        
        [XmlArray(Order = 1, ElementName = "CaseList")]
        [XmlArrayItem("Case")]
        [Required]
        public List<Case<InvoiceTransaction>> Cases { [return: NotNull] get; set; }


        public InvoiceTransferCaseFollowUp()
        {
            HeaderInfo = new HeaderInfo() { FileType = "DC" };
            Cases = new List<Case<InvoiceTransaction>>();
        }
    }

    /// <summary>
    /// Credit notes are sent as a flat transaction list, not as cases per debtor.
    /// </summary>
    [XmlRoot(ElementName = "InvoiceInfo")]
    public class CreditNoteTransfer : InvoiceInfoBase
    {
        /// <summary>
        /// If handled case should be in, list of cases
        /// </summary>        
        [XmlArray(Order = 1, ElementName = "TransactionList")]
        [XmlArrayItem("Transaction")]
        [Required]
        public List<CreditNoteTransaction> Transactions { [return: NotNull] get; set; }

        public CreditNoteTransfer()
        {
            HeaderInfo = new HeaderInfo() { FileType = "DP" };
            Transactions = new List<CreditNoteTransaction>();
        }
    }

    /// <summary>
    /// Uses the same "DP" file type as credit notes and is told apart only by the Type of each
    /// transaction.
    /// </summary>
    [XmlRoot(ElementName = "InvoiceInfo")]
    public class PaymentTransfer : InvoiceInfoBase
    {
        /// <summary>
        /// If handled case should be in, list of cases
        /// </summary>        
        [XmlArray(Order = 1, ElementName = "TransactionList")]
        [XmlArrayItem("Transaction")]
        [Required]
        public List<PaymentTransaction> Transactions { [return: NotNull] get; set; }

        public PaymentTransfer()
        {
            HeaderInfo = new HeaderInfo() { FileType = "DP" };
            Transactions = new List<PaymentTransaction>();
        }
    }

    public class InvoiceTransaction : TransactionBase
    {
        public InvoiceTransaction()
        {
            Type = 1;
        }
    }

    /// <summary>
    /// Order 13 places the credit invoice after the base transaction elements, which end at 11.
    /// </summary>
    public class CreditNoteTransaction : TransactionBase
    {
        /// <summary>
        /// Invoice or CreditInvoice - Unicorn Control ID
        /// </summary>        
        [XmlElement(Order = 13, ElementName = "TCreditInvoice")]
        public string CreditInvoice { get; set; }

        public CreditNoteTransaction()
        {
            Type = 4;
        }
    }

    public class PaymentTransaction : TransactionBase
    {
        public PaymentTransaction()
        {
            Type = 2;
        }
    }
}
