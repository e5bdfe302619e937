/*
 * Members start at 1, so default 0 names no option.
 */
namespace Galsarix.Ics.FileFormats
{
    public enum Ikas4ProjectCodeValueOption
    {
        ProjectCode = 1,
        DepartmentCode = 2,
        Text = 3,
        SalesPerson = 4
    }
}
