/*
 * Record kinds, with Unknown as the zero default value.
 */
namespace Galsarix.Ics.FileFormats.VismaContracting
{
    public enum VismaContractingStandardRecordType
    {
        Unknown = 0,

        Invoice = 1,

        GeneralLedger = 2,

        Vat = 3
    }
}
