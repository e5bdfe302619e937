/*
 * Lists the single-digit VAT posting codes, each with a Description. AsLedgerTransaction uses
 * PostNetAmount and PostAmountInclusiveVat to choose the amount class and writes the member name
 * as the tax code.
 */
using System.ComponentModel;

namespace Galsarix.Ics.FileFormats.VismaContracting
{
    public enum VismaContractingVatPostingCode
    {
        [Description("This record does not impact the VAT accounting in any way")]
        None = 0,
        [Description("Posts the this record's amount net of VAT and creates an amount to the sales VAT account with VatRate")]
        PostNetAmount = 1,
        [Description("Posts the this record's amount where the amount is inclusive of VAT and creates an amount to the sales VAT account with a VatRate")]
        PostAmountInclusiveVat = 2,
        [Description("Posts the this records amount net of VAT and creates an amount to the sales VAT account that is decreased because of the reverse VAT posting that is invoked through ")]
        PostEu = 3
    }
}
