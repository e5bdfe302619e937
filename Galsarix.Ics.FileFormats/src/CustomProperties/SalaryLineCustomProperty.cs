/*
 * Defines two salary line flag keys under the "Line.Salary." prefix.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class SalaryLineCustomProperty
{
    private const string Prefix = "Line.Salary.";

    public const string IsAbsence = Prefix + "IsAbsence";
    public const string IsApproved = Prefix + "IsApproved";
}
