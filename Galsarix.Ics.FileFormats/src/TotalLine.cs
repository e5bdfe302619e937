/*
 * Holds one total line of a voucher: net, VAT and rounding amounts, plus the ledger account,
 * project, department, period, VAT class and tax code they belong to. A copy constructor builds
 * one from any ITotalLine, and ToString gives a short translated summary.
 */
using System;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    public class TotalLine : ITotalLine
    {
        /// <summary>
        /// Copies all eleven properties, so any ITotalLine implementation can be turned into a
        /// TotalLine.
        /// </summary>
        public TotalLine(ITotalLine t)
        {
            NetAmount = t.NetAmount;
            VatAmount = t.VatAmount;
            Rounding = t.Rounding;
            GeneralLedgerAccount = t.GeneralLedgerAccount;
            ProjectCode = t.ProjectCode;
            DepartmentCode = t.DepartmentCode;
            FromDate = t.FromDate;
            ToDate = t.ToDate;
            VatClass = t.VatClass;
            GeneralLedgerAccountName = t.GeneralLedgerAccountName;
            TaxCode = t.TaxCode;
        }

        public TotalLine()
        {
        }

        public decimal? NetAmount { get; set; }
        public decimal? VatAmount { get; set; }
        public decimal? Rounding { get; set; }
        public string? GeneralLedgerAccount { get; set; }
        public string? GeneralLedgerAccountName { get; set; }
        public string? ProjectCode { get; set; }
        public string? DepartmentCode { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        public VatClass? VatClass { get; set; }
        public string? TaxCode { get; set; }

        /// <summary>
        /// Joins the translated VAT class, net, VAT, rounding and sales account with ", ", leaving
        /// out missing parts. Project, department, dates, account name and tax code never appear.
        /// For example, net 100 and VAT 25 with no VAT class give the Net label and amount, then ",
        /// " and the VAT label and amount.
        /// </summary>
        public override string ToString()
        {
            string? text = VatClass?.ToString().Translate();
            if (NetAmount != null)
            {
                if (!string.IsNullOrEmpty(text))
                    text += ", ";
                text += Translations.Net + " " + NetAmount.Value.ToAmountString();
            }
            if (VatAmount != null)
            {
                if (!string.IsNullOrEmpty(text))
                    text += ", ";
                text += Translations.Vat + " " + VatAmount.Value.ToAmountString();
            }
            if (Rounding != null)
            {
                if (!string.IsNullOrEmpty(text))
                    text += ", ";
                text += Translations.Rounding + " " + Rounding.Value.ToAmountString();
            }
            if (!string.IsNullOrEmpty(GeneralLedgerAccount))
            {
                if (!string.IsNullOrEmpty(text))
                    text += ", ";
                text += Translations.SalesAccount + " " + GeneralLedgerAccount;
            }

            // When nothing above produced text, text is null or empty here, and GetValueOrDefault
            // gets the Unspecified translation as its fallback.
            return text.GetValueOrDefault(Translations.Unspecified);
        }
    }
}
