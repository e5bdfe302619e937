/*
 * Mapping options for the debtor Reference2 field; None is the zero default.
 */
namespace Galsarix.Ics.FileFormats.Predator
{
    public enum PredatorDebtorReference2FieldMapping
    {
        None = 0,

        Kid = 1,

        Text = 2
    }
}
