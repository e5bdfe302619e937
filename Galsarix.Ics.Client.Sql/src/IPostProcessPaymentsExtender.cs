/*
 * Takes an array of payment invoices and returns an Invoice array.
 */
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public interface IPostProcessPaymentsExtender
    {
        Invoice[] PostProcessPayments(Invoice[] payments);
    }
}
