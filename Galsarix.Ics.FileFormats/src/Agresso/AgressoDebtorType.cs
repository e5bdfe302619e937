/*
 * Two fixed-valued members; Company, being 0, is what an unset field holds.
 */
namespace Galsarix.Ics.FileFormats.Agresso
{
    public enum AgressoDebtorType
    {
        Company = 0,
        Private = 1
    }
}
