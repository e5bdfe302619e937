using System;
using System.Xml.Serialization;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Represents a payment from Cordel.
    /// </summary>
    [XmlRoot("Betaling")]
    public class Cordel20Betaling
    {
        /// <summary>
        /// Gets or sets the invoice number.
        /// </summary>
        [XmlElement("FakturaNummer")]
        public string FakturaNummer { get; set; }

        /// <summary>
        /// Gets or sets the paid date.
        /// </summary>
        [XmlElement("BetaltDato")]
        public DateTime BetaltDato { get; set; }

        /// <summary>
        /// Gets or sets the due date.
        /// </summary>
        [XmlElement("ForfallsDato")]
        public DateTime? ForfallsDato { get; set; }

        /// <summary>
        /// Gets or sets the voucher number.
        /// </summary>
        [XmlElement("Bilagsnummer")]
        public string Bilagsnummer { get; set; }

        /// <summary>
        /// Gets or sets the paid amount.
        /// </summary>
        [XmlElement("BetaltBelop")]
        public decimal? BetaltBelop { get; set; }

        /// <summary>
        /// Gets or sets the (remaining) debt amount.
        /// </summary>
        [XmlElement("Restanse")]
        public decimal? Restanse { get; set; }

        /// <summary>
        /// Gets or sets the customer.
        /// </summary>
        [XmlElement("Kunde")]
        public Cordel20Kunde Kunde { get; set; }

        /// <summary>
        /// Gets the voucher type.
        /// </summary>
        public VoucherType VoucherType
        {
            get
            {
                // Always Voucher, whatever the payment content.
                return VoucherType.Voucher;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // For display and logs only; the text is translated, so it varies by language.
            return "[Cordel20Betaling] " + VoucherType.Translate() + " " + this.Bilagsnummer + " (" + Translations.InvoiceX.FormatString(FakturaNummer) + ")";
        }
    }
}
