/*
 * A plain data holder for one invoice line that implements IInvoiceLine. It stores nullable
 * prices, amounts, quantity and dates, along with product, account, tax and dimension fields and a
 * free-form string property map. ToString turns whichever values are present into a one-line
 * readable summary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    public class InvoiceLine : IInvoiceLine
    {

        public String SourceEntryId { get; set; }

        public Decimal? DefaultUnitPrice { get; set; }

        public Decimal? NetUnitPrice { get; set; }

        public Decimal? DiscountPercentage { get; set; }

        public Decimal? NetAmount { get; set; }

        public Decimal? VatAmount { get; set; }

        public Decimal? VatPercentage { get; set; }

        public Decimal? Amount { get; set; }

        public Decimal? TotalCostPrice { get; set; }

        public String Text { get; set; }

        public String ProductNumber { get; set; }

        public String ProductCategoryNumber { get; set; }

        public String ProductCategoryName { get; set; }

        public String SupplierProductNumber { get; set; }

        public String UnitCode { get; set; }

        public Decimal? Quantity { get; set; }

        public DateTime? Date { get; set; }

        public DateTime? EndDate { get; set; }

        public String SalesAccount { get; set; }

        public String SalesAccountName { get; set; }

        public String TaxCode { get; set; }

        public InvoiceLineType InvoiceLineType { get; set; }

        public String ProjectCode { get; set; }

        public String Project { get; set; }

        public String DepartmentCode { get; set; }

        public String Department { get; set; }

        /// <summary>
        /// Starts as the empty immutable dictionary instead of null, so the AddToProperties
        /// extensions can always call AddOrCreate on it; because the dictionary is immutable, each
        /// of those calls stores its result back into this property.
        /// </summary>
        public ImmutableDictionary<string, string> Properties { get; set; } = ImmutableDictionary<String, String>.Empty



            ;

        /// <summary>
        /// The explicit interface member hands out the same immutable dictionary as a read-only
        /// view, so IInvoiceLine consumers see every entry added through the concrete property.
        /// </summary>
        IReadOnlyDictionary<string, string> IInvoiceLine.Properties => Properties;



        public override String ToString()
        {
            String str = "";

            // Segments are appended in a fixed order: quantity with unit, product number, text,
            // the bracketed amounts, then the discount. Without a unit code the quantity is
            // followed by "x ", so three units read "3x ".
            if (Quantity.HasValue)
            {
                str += $"{Quantity.Value.ToAmountString()}" + (String.IsNullOrEmpty(UnitCode) ? "x " : $" {UnitCode} ");
            }

            if (!String.IsNullOrEmpty(ProductNumber))
            {
                str += ProductNumber;
                // Uses a comma only when text follows, giving "A1, Widget"; a bare product number
                // just gets a trailing space.
                str += !String.IsNullOrEmpty(Text) ? ", " : " ";
            }


            if (!String.IsNullOrEmpty(Text))
            {
                str += $"{Text} ";
            }

            // Net and VAT are included only when they have values, while Amount is always written;
            // the net figure is printed directly, whereas VAT and Amount go through
            // ToAmountString.
            str += $" ({(NetAmount.HasValue ? $"Net {NetAmount.Value} / " : "")}{(VatAmount.HasValue ? $"VAT {VatAmount.Value.ToAmountString()} / " : "")}{Amount.ToAmountString()})";
            if (DiscountPercentage.HasValue)
            {
                // The cast to Int32 drops the fraction, so a 12.5 percent discount is shown as "12
                // %".
                str += $", {((Int32) DiscountPercentage.Value)} % {Translations.Discount}";
            }

            // Trim removes the leading space left by the bracketed amounts when no quantity,
            // product or text was written, along with any spaces at the end.
            return str.Trim();
        }
    }
}
