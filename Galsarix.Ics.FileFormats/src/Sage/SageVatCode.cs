/*
 * Values follow the names except T9, which is 0, and T0, which is 10; Unknown is -1.
 */
namespace Galsarix.Ics.FileFormats.Sage
{
    public enum SageVatCode
    {
        Unknown = -1,

        T9 = 0,

        T1 = 1,

        T2,

        T4 = T2 + 2,

        T5,

        T7 = T5 + 2,

        T8,

        T0 = T8 + 2
    }
}
