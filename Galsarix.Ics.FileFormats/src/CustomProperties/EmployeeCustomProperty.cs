/*
 * Defines employee keys under "Debtor.Employee.", for example "Debtor.Employee.EmploymentDate".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class EmployeeCustomProperty
{
    private const string Prefix = "Debtor.Employee.";

    public const string BankAccountJson = Prefix + "BankAccountJson";
    public const string EmploymentDate = Prefix + "EmploymentDate";
}
