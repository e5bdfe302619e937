/*
 * Chooses between posting net amounts and amounts including VAT; zero is Unknown.
 */
namespace Galsarix.Ics.FileFormats.VismaContracting
{
    public enum VismaContractingVatPostingCode
    {
        Unknown = 0,

        PostNetAmount = 1,

        PostAmountInclusiveVat = 2
    }
}
