/*
 * Product line of an invoice, built on SveaInvoiceLineRecord with line type Product. Properties
 * map to fixed positions 34 to 143 through the base helpers. They are not declared in position
 * order: ProductNumber at 34–48 comes before Quantity at 49–58.
 */
using System;

namespace Galsarix.Ics.FileFormats.SveaFinans
{
    public class SveaProductLineRecord : SveaInvoiceLineRecord
    {
        public SveaProductLineRecord(int creditorNumber)
            : base(creditorNumber, SveaInvoiceLineType.Product)
        { }

        public decimal Quantity
        {
            get => GetDecimal(49, 58);
            set => SetDecimal(49, 58, value);
        }

        public long? ProductNumber
        {
            get => GetInt64(34, 48);
            set => SetInt64(34, 48, value);
        }

        public string Text
        {
            get => GetField(59, 98);
            set => SetField(59, 98, value);
        }

        public decimal NetUnitPrice
        {
            get => GetDecimal(99, 109, true);
            set
            {
                // Zero is accepted. A negative price throws before anything is written, so the
                // record keeps its previous value.
                if (value < decimal.Zero)
                    throw new ArgumentException("NetUnitPrice must always be positive");

                SetDecimal(99, 109, value, true);
            }
        }

        public int DiscountPercentage
        {
            get => GetInt32(110, 111);
            set => SetInt32(110, 111, value);
        }

        public decimal NetAmount
        {
            get => GetDecimal(112, 123);
            set => SetDecimal(112, 123, value);
        }

        /// <summary>
        /// Stored as hundredths in four positions: 25 becomes 2500 and 12.5 becomes 1250.
        /// Convert.ToInt32 rounds half to even, so 12.345 is written as 1234, and reading divides
        /// by 100.
        /// </summary>
        public decimal VatPercentage
        {
            get => ((decimal) GetInt32(124, 127))/100;
            set => SetInt32(124, 127, Convert.ToInt32(value*100));
        }

        public decimal VatAmount
        {
            get => GetDecimal(128, 139);
            set => SetDecimal(128, 139, value);
        }

        public string UnitCode
        {
            get => GetField(140, 143);
            set => SetField(140, 143, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }
    }
}
