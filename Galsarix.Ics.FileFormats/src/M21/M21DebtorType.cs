/*
 * Single-letter debtor type codes written by the M21 file writer.
 */
namespace Galsarix.Ics.FileFormats.M21
{
    public class M21DebtorType
    {
        public const string Company = "N";
        public const string PrivatePerson = "P";
    }
}
