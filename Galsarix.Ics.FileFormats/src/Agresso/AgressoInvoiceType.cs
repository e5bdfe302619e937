/*
 * Members start at 1, so a default 0 matches no named member.
 */
namespace Galsarix.Ics.FileFormats.Agresso
{
    public enum AgressoInvoiceType
    {
        RegularInvoice = 1,
        InterestInvoice = 2,
        FeeInvoice = 3,
        CreditInvoice = 4
    }
}
