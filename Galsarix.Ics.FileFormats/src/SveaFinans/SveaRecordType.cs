/*
 * Two-character record type codes. Invoice, StartRecord and StopRecord are passed to
 * SveaFileRecord by the record classes.
 */
namespace Galsarix.Ics.FileFormats.SveaFinans
{
    public static class SveaRecordType
    {
        public static string StartRecord = "00";
        public static string Invoice = "01";
        public static string InvoiceLine = "11";
        public static string StopRecord = "99";
    }
}
