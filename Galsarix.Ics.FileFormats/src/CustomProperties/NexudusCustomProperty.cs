/*
 * Defines keys by joining the private "Nexudus." prefix to each name, for example
 * "Nexudus.CoworkerCardNumber".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class NexudusCustomProperty
{
    private const string Prefix = "Nexudus.";

    public const string PaymentProviderContractNumber = Prefix + "PaymentProviderContractNumber";
    public const string CoworkerCardNumber = Prefix + "CoworkerCardNumber";
    public const string NotifyOnNewInvoice = Prefix + "NotifyOnNewInvoice";
}
