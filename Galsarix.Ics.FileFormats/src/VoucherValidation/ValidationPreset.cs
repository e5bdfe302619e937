/*
 * Validation presets with implicit values 0 to 3; Default is zero, so it is the unset value.
 */
namespace Galsarix.Ics.FileFormats.VoucherValidation
{
    public enum ValidationPreset
    {
        Default = 0,

        EHF,

        Strict,

        ZenmetroFactoring
    }
}
