/*
 * Members carry fixed, non-consecutive numbers; NoVat is 0 and so the default.
 */
namespace Galsarix.Ics.FileFormats.Agro
{
    public enum AgroØkonomiTaxCode
    {
        NoVat = 0,
        High = 3,
        Exempt = 5,
        LowMid = 10,
        Low = 13,
        HighForeign = 16,
        Mid = 23
    }
}
