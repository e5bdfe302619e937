/*
 * Invoice type codes from 0 to 6; Print is zero, so it is the value of an unset field.
 */
namespace Galsarix.Ics.FileFormats.Predator
{
    public enum PredatorInvoiceType
    {
        Print = 0,

        Email = 1,

        AvtaleGiroUtenOrientering = 2,

        AvtaleGiroMedOrientering = 3,

        PbsPrivat = 4,

        PbsErverv = 5,

        OioXml = 6
    }
}
