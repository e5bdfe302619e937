/*
 * Builds one line (L) record of a Visma Business EDI order import from an invoice line. Every
 * field is written through the shared specification's Set, so values are typed, formatted and
 * placed by field name. SetValues decides whether the line is new or updates an existing order
 * line, and when the quantity may be overwritten. It also derives price, cost and discount and
 * maps the unit; null values leave their columns empty.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Galsarix.Ics.FileFormats.VismaBusiness.OrderRecords
{
    public class VismaBusinessOrderLine : CsvLine
    {
        private readonly VismaBusinessEdiImportFileBase _b;

        public VismaBusinessOrderLine([NotNull] VismaBusinessEdiImportFileBase b, int number, char columnDelimiter = ';')
            : base(number, b.Records.Count, columnDelimiter, string.Empty)
        {
            _b = b ?? throw new ArgumentNullException(nameof(b));
        }

        /// <summary>
        /// Sets the values for the EDI line record
        /// </summary>
        /// <param name="existingUnfinishedQuantity">The current quantity of the matching line for an update</param>
        public void SetValues(VoucherType voucherType, IInvoiceLine line, string currency, decimal? existingUnfinishedQuantity, IReadOnlyCollection<(int Idx, string Code)?> units)
        {
            bool isSupplierInvoice = voucherType.IsSupplier();
            // && binds tighter than ||. Supplier lines always overwrite; other lines overwrite
            // only when an existing quantity is given and the new one exceeds it, e.g. existing 5
            // and new 8 overwrites, new 3 does not.
            bool overwriteQuantity = isSupplierInvoice || existingUnfinishedQuantity.HasValue && line.Quantity > existingUnfinishedQuantity.Value;

            // A blank SourceEntryId marks a new line, and a new line always gets its quantity
            // written.
            bool isNewLine = line.SourceEntryId.IsNullOrWhiteSpace();
            this[0] = "L";
            _b.Set(this, "OrdLn.LnNo", line.SourceEntryId.IfNotNullOrWhiteSpace());
            _b.Set(this, "OrdLn.ProdNo", line.ProductNumber);
            _b.Set(this, "OrdLn.Descr", line.ProductCategoryName);
            if (isNewLine || overwriteQuantity)
            {
                _b.Set(this, "OrdLn.NoInvoAb", line.Quantity);
            }
            _b.Set(this, "OrdLn.Price", line.NetAmount != null || line.NetUnitPrice != null ? line.GetNetUnitPrice() : (decimal?)null);
            // Unit cost is total cost divided by quantity, e.g. 100 over 4 gives 25; a null or
            // zero quantity writes 0 instead of dividing.
            _b.Set(this, "OrdLn.CCstPr", line.Quantity.IsNotNullOrZero() ? line.TotalCostPrice / line.Quantity : 0);
            _b.Set(this, "OrdLn.Cur", currency);
            // An explicit discount percentage wins. Otherwise the discount is computed only when
            // net amount, net unit price and a non-zero quantity are all present, else 0.
            _b.Set(this, "OrdLn.Dc1P", line.DiscountPercentage ?? (line.NetAmount != null && line.NetUnitPrice != null && line.Quantity.IsNotNullOrZero() ? line.GetDiscountPercentage() : 0));
            _b.Set(this, "OrdLn.DelDt", line.EndDate);
            _b.Set(this, "OrdLn.TrDt", line.Date);
            if (units != null)
            {
                if (!string.IsNullOrEmpty(line.UnitCode))
                {
                    (int Idx, string Code)? unit = units.SingleOrDefault(u => u != null && u.Value.Code.EqualText(line.UnitCode));
                    if (unit == null)
                    {
                        throw new Exception("Failed to find the following unit: " + line.UnitCode);
                    }
                    _b.Set(this, "OrdLn.Un", unit.Value.Idx);
                }
            }
            else
            {
                _b.Set(this, "OrdLn.Un", line.UnitCode);
            }
            _b.Set(this, "OrdLn.R1", line.Properties.TryGet("VismaBusiness.R1"));
            _b.Set(this, "OrdLn.R2", line.Properties.TryGet("VismaBusiness.R2"));
            _b.Set(this, "OrdLn.R3", line.Properties.TryGet("VismaBusiness.R3"));
            _b.Set(this, "OrdLn.R4", line.Properties.TryGet("VismaBusiness.R4"));
            _b.Set(this, "OrdLn.R5", line.Properties.TryGet("VismaBusiness.R5"));
            _b.Set(this, "OrdLn.R6", line.Properties.TryGet("VismaBusiness.R6"));
            // Only the presence of the key is tested, so a property overrides the default even
            // when its value is null, which then leaves the column empty.
            _b.Set(this, "OrdLn.TrInf1", line.Properties.TryContainsKey("VismaBusiness.TrInf1") ? line.Properties["VismaBusiness.TrInf1"] : line.SupplierProductNumber);
            _b.Set(this, "OrdLn.TrInf2", line.Properties.TryContainsKey("VismaBusiness.TrInf2") ? line.Properties["VismaBusiness.TrInf2"] : line.Text);
            _b.Set(this, "OrdLn.TrInf3", line.Properties.TryGet("VismaBusiness.TrInf3"));

            // The property text is parsed as a decimal; supplier lines without the property leave
            // OrdLn.FinN empty.
            if (line.Properties.TryContainsKey("VismaBusiness.OrdLn.FinN"))
            {
                _b.Set(this, "OrdLn.FinN", line.Properties.TryGet("VismaBusiness.OrdLn.FinN").ToDecimalNullable());
            }
            else if (!isSupplierInvoice)
            {
                _b.Set(this, "OrdLn.FinN", line.Quantity);
            }
            _b.Set(this, "NetQty", 1);
            // KeepPrice is 1 only for new lines on non-supplier vouchers.
            _b.Set(this, "KeepPrice", isNewLine && !isSupplierInvoice ? 1 : 0);

            _b.Set(this, "LineStatus", isNewLine ? (int)VismaBusinessOrderLineStatus.New : (int)VismaBusinessOrderLineStatus.Updated);
            _b.Set(this, "OrdLn.TrInf4", line.ProductCategoryNumber);
            _b.Set(this, "OrdLn.PictFNm", line.Properties.TryGet("Line.VismaBusiness.PictFNm"));
            _b.Set(this, "OrdLn.WebPg", line.Properties.TryGet("Line.VismaBusiness.WebPg"));
            _b.Set(this, "OrdLn.Free1", line.Properties.TryGet("Line.VismaBusiness.Free1"));
        }
    }
}
