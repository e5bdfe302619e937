/*
 * Tells financial-accounting batches (1) apart from annual financial statement batches (2).
 */
namespace Galsarix.Ics.FileFormats.Datev
{
    internal enum DatevEntryBatchType
    {
        FinancialAccounting = 1,
        AnnualFinancialStatements = 2
    }
}
