/*
 * Whether account numbers are numeric or alphanumeric; Numeric is the zero default.
 */
namespace Galsarix.Ics.FileFormats.VoucherValidation
{
    public enum GeneralLedgerAccountNumberFormat
    {
        Numeric = 0,

        AlphaNumeric = 1
    }
}
