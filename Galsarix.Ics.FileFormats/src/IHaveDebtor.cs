/*
 * Lets any type expose a debtor through one shared property.
 */
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public interface IHaveDebtor
    {
        IDebtor Debtor { get; }
    }
}
