/*
 * Defines keys as nameof(SourceSystems.MonitorG5), which yields "MonitorG5", followed by a dot and
 * the identifier, such as "MonitorG5.PackageNo".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class MonitorG5CustomProperty
{
    public const string NoFactoring = nameof(SourceSystems.MonitorG5) + "." + nameof(NoFactoring);
    public const string ShippingReference = nameof(SourceSystems.MonitorG5) + "." + nameof(ShippingReference);
    public const string DeliveryMethod = nameof(SourceSystems.MonitorG5) + "." + nameof(DeliveryMethod);
    public const string PackageNo = nameof(SourceSystems.MonitorG5) + "." + nameof(PackageNo);

    public static class Customer
    {
        /// <summary>
        /// The customer-level key puts the scope first: "Debtor.MonitorG5.DeliveryOption".
        /// </summary>
        public const string DeliveryOption = "Debtor." + nameof(SourceSystems.MonitorG5) + "." + nameof(DeliveryOption);
    }
}
