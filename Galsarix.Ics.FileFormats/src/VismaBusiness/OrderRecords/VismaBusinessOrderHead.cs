/*
 * Builds the header (H) record of a Visma Business EDI order import from a voucher. The line has
 * one column per row of the shared VismaBusinessEdiImportFileBase specification and is filled only
 * through its Set, so field names must match the specification. SetValues resolves the R1 to R6
 * values, letting the configured department and project dimensions fall back to the voucher's
 * codes. It also switches between new-order and update fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness.OrderRecords
{
    public class VismaBusinessOrderHead : CsvLine
    {
        /// <summary>
        /// Names one of R1 to R6, which receives DepartmentCode when the voucher has no explicit
        /// value for it; null or empty turns the fallback off.
        /// </summary>
        public string DepartmentDimension { get; set; }
        public string ProjectDimension { get; set; }
        private readonly VismaBusinessEdiImportFileBase _b;
        private readonly IVoucher _v;

        /// <summary>
        /// Capacity equals the number of specification rows, so every specification column has a
        /// slot. The voucher must have a Debtor, because SetValues reads the debtor's number and
        /// reference.
        /// </summary>
        public VismaBusinessOrderHead(VismaBusinessEdiImportFileBase b, [NotNull] IVoucher v, int number, char columnDelimiter = ';')
            : base(number, b.Records.Count, columnDelimiter, string.Empty)
        {
            _b = b;
            _v = v ?? throw new ArgumentNullException(nameof(v));
            if (_v.Debtor == null)
            {
                throw new ArgumentNullException("Debtor");
            }
        }

        public void SetValues(bool updateExistingOrder)
        {
            bool isSupplierInvoice = _v.VoucherType.IsSupplier();
            // Each key starts from the voucher property of the same suffix, "VismaBusiness.R1"
            // through "VismaBusiness.R6".
            Dictionary<string, string> dimensions = new Dictionary<string, string>
            {
                                   {"R1", _v.Properties.TryGet("VismaBusiness.R1")},
                                   {"R2", _v.Properties.TryGet("VismaBusiness.R2")},
                                   {"R3", _v.Properties.TryGet("VismaBusiness.R3")},
                                   {"R4", _v.Properties.TryGet("VismaBusiness.R4")},
                                   {"R5", _v.Properties.TryGet("VismaBusiness.R5")},
                                   {"R6", _v.Properties.TryGet("VismaBusiness.R6")},
                               };

            if (DepartmentDimension.IsNotNullOrEmpty())
            {
                // A name outside R1 to R6, such as "R7", throws NotSupportedException. If both
                // dimensions name the same key, the department code is filled in first, and the
                // project code is used only if that left the key empty.
                if (!dimensions.ContainsKey(DepartmentDimension))
                {
                    throw new NotSupportedException("Dimension " + DepartmentDimension + " is not supported. Supported values are: " + String.Join(", ", dimensions.Keys));
                }
                if (dimensions[DepartmentDimension].IsNullOrEmpty())
                {
                    dimensions[DepartmentDimension] = _v.DepartmentCode;
                }
            }
            if (ProjectDimension.IsNotNullOrEmpty())
            {
                if (!dimensions.ContainsKey(ProjectDimension))
                {
                    throw new NotSupportedException("Dimension " + ProjectDimension + " is not supported. Supported values are: " + String.Join(", ", dimensions.Keys));
                }
                if (dimensions[ProjectDimension].IsNullOrEmpty())
                {
                    dimensions[ProjectDimension] = _v.ProjectCode;
                }
            }

            _b.Set(this, "RecType", "H");
            // Updates address the order by Ord.OrdNo. New orders carry the voucher number in
            // Ord.CSOrdNo and also get the customer number, or the supplier number for supplier
            // vouchers.
            _b.Set(this, updateExistingOrder ? "Ord.OrdNo" : "Ord.CSOrdNo", _v.NumberFormatted);
            if (!updateExistingOrder)
            {
                _b.Set(this, isSupplierInvoice ? "Ord.SupNo" : "Ord.CustNo", _v.Debtor.Number);
            }
            _b.Set(this, "Ord.OrdDt", _v.Date);
            _b.Set(this, "Ord.DelDt", _v.DeliveryDate);
            _b.Set(this, "Ord.PmtTrm", _v.PaymentMethod);
            _b.Set(this, "Ord.PmtMt", _v.PaymentMethodCode);
            _b.Set(this, "Ord.Inf", _v.Text);

            // Transaction type is 6 for supplier vouchers and 1 otherwise.
            _b.Set(this, "Ord.TrTp", isSupplierInvoice ? 6 : 1);
            _b.Set(this, "Ord.R1", dimensions["R1"]);
            _b.Set(this, "Ord.R2", dimensions["R2"]);
            _b.Set(this, "Ord.R3", dimensions["R3"]);
            _b.Set(this, "Ord.R4", dimensions["R4"]);
            _b.Set(this, "Ord.R5", dimensions["R5"]);
            _b.Set(this, "Ord.R6", dimensions["R6"]);
            _b.Set(this, "Ord.DelAd1", _v.DeliveryAddress?.Address1);
            _b.Set(this, "Ord.OurRef", _v.Properties.TryGet("OurReference"));
            // The voucher's own reference wins unless it is blank, in which case the debtor's
            // reference is used.
            _b.Set(this, "Ord.YrRef", _v.DebtorReference.IfNotNullOrWhiteSpace() ?? _v.Debtor.DebtorReference);
            _b.Set(this, "HeadStatus", updateExistingOrder ? (int)VismaBusinessOrderHeadStatus.Update : (int)VismaBusinessOrderHeadStatus.New);
        }
    }
}
