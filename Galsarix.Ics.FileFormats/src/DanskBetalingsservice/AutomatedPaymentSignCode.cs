/*
 * Enumerates a payment sign code with explicit values 0, 1 and 2.
 */
namespace Galsarix.Ics.FileFormats.DanskBetalingsservice;

public enum AutomatedPaymentSignCode
{
    No = 0,
    Collection = 1,
    Disbursement = 2,
}
