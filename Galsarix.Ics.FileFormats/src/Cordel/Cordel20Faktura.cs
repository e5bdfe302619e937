using System;
using System.Collections.Generic;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Cordel 2.0 invoice file format. Valid for both 'Salgsreskontro' and 'Salgsspesifikasjon' since both use version 2.0.
    /// </summary>
    [XmlRoot("Faktura")]
    public class Cordel20Faktura
    {
        /// <summary>
        /// Unique invoice number.
        /// </summary>
        [XmlElement("FakturaNummer")]
        public string FakturaNummer { get; set; }
        /// <summary>
        /// Project code.
        /// </summary>
        [XmlElement("ProsjektKode")]
        public string ProsjektKode { get; set; }
        /// <summary>
        /// Project name.
        /// </summary>
        [XmlElement("ProsjektNavn")]
        public string ProsjektNavn { get; set; }

        /// <summary>
        /// The invoice date.
        /// </summary>
        [XmlElement("FakturaDato")]
        public DateTime FakturaDato { get; set; }
        /// <summary>
        /// Date the invoice expires. If passed it has to be paid.
        /// </summary>
        [XmlElement("ForfallsDato")]
        public DateTime? ForfallsDato { get; set; }
        /// <summary>
        /// Date the invoice is delivered.
        /// </summary>
        [XmlElement("LevertDato")]
        public DateTime? LevertDato { get; set; }
        /// <summary>
        /// Net amount in the invoice currency. Excl. VAT.
        /// </summary>
        [XmlElement("NettoBelop")]
        public decimal? NettoBelop { get; set; }
        /// <summary>
        /// VAT amount.
        /// </summary>
        [XmlElement("MvaBelop")]
        public decimal? MvaBelop { get; set; }
        /// <summary>
        /// Fee, insuranse etc.
        /// </summary>
        [XmlElement("Gebyr")]
        public decimal? Gebyr { get; set; }
        /// <summary>
        /// Total amount in the invoice currency.
        /// </summary>
        [XmlElement("FakturaBelop")]
        public decimal FakturaBelop { get; set; }

        /// <summary>
        /// Remainder. How much to be paid before the invoice is paid.
        /// </summary>
        [XmlElement("Restanse")]
        public decimal? Restanse { get; set; }
        /// <summary>
        /// The currency in which the invoice is.
        /// </summary>
        [XmlElement("ValutaKode")]
        public string ValutaKode { get; set; }
        /// <summary>
        /// Debitors reference.
        /// </summary>
        [XmlElement("DeresRef")]
        public string DeresRef { get; set; }
        /// <summary>
        /// Our reference.
        /// </summary>
        [XmlElement("VaarRef")]
        public string VårRef { get; set; }
        /// <summary>
        /// KID.
        /// </summary>
        [XmlElement("KID")]
        public string Kid { get; set; }

        /// <summary>
        /// Department code/number.
        /// </summary>
        [XmlElement("AvdelingsNummer")]
        public string AvdelingsNummer { get; set; }
        /// <summary>
        /// Department name.
        /// </summary>
        [XmlElement("AvdelingsNavn")]
        public string AvdelingsNavn { get; set; }
        /// <summary>
        /// Delivery address.
        /// </summary>
        [XmlElement("Adresse")]
        public Cordel20Vareadresse Adresse { get; set; }

        /// <summary>
        /// The debtor/customer object.
        /// </summary>
        [XmlElement("Kunde")]
        public Cordel20Kunde Kunde { get; set; }
        /// <summary>
        /// Credited invoice
        /// </summary>
        [XmlElement("KreditertFaktura")]
        public string KreditertFaktura { get; set; }

        /// <summary>
        /// Invoice lines. Product list.
        /// </summary>
        [XmlArray("FakturaLinjer"), XmlArrayItem("FakturaLinje")]
        public List<Cordel20FakturaLinje> Fakturalinjer { get; set; }

        /// <summary>
        /// Embedded copy of the printed invoice, with the file type as an attribute and the file
        /// body as Base64 text.
        /// </summary>
        [XmlElement(ElementName = "FakturaKopi")]
        public Cordel20FakturaKopi FakturaKopi { get; set; }

        /// <summary>
        /// The invoice notes.
        /// </summary>
        [XmlElement("Notat")]
        public Cordel20Note Notat { get; set; }

        /// <summary>
        /// Builds the PDF attachment for this invoice, or returns null when the file carries no
        /// copy.
        /// </summary>
        public Attachment GetPrintedInvoice()
        {
            if (FakturaKopi == null)
            {
                return null;
            }
            // The check is case-sensitive and only "PDF" passes, so "pdf" or any other type throws
            // instead of giving an attachment with the wrong content type.
            if (FakturaKopi.FilType != "PDF")
            {
                throw new Exception("Unexpected file type: " + FakturaKopi.FilType);
            }

            // The attachment is named after the invoice number, for example invoice 10045 gives
            // "10045.pdf".
            return new Attachment
            {
                File = Convert.FromBase64String(FakturaKopi.Base64Encoded),
                ContentType = "application/pdf",
                Name = FakturaNummer + ".pdf"
            };
        }

        /// <summary>
        /// Only the sign of the total decides the type: a negative total is a credit note, and zero
        /// or more is an invoice.
        /// </summary>
        public VoucherType VoucherType => FakturaBelop < 0 ? VoucherType.CreditNote : VoucherType.Invoice;

        /// <summary>
        /// Used in error messages, for example "Failed to get voucher for invoice ...", so an
        /// invoice can be found by its type and number.
        /// </summary>
        public override string ToString()
        {
            return $"{VoucherType.Translate()} {FakturaNummer}";
        }
    }

    /// <summary>
    /// The FilType attribute holds the file type, and the element text holds the file itself in
    /// Base64.
    /// </summary>
    [XmlRoot(ElementName = "FakturaKopi")]
    public class Cordel20FakturaKopi
    {
        [XmlAttribute(AttributeName = "FilType")]
        public string FilType { get; set; }

        [XmlText]
        public string Base64Encoded { get; set; }
    }
}
