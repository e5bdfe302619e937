/*
 * Declares sixteen string constants, each value being CollectorBank. followed by the member name,
 * so they stay distinct from the Text and OrderNumber keys in AttachmentCustomProperty.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public static class CollectorBankCustomProperty
    {
        /// <summary>
        /// A new key that keeps the same name-after-prefix pattern stays predictable for callers
        /// looking it up.
        /// </summary>
        public const string ShippingReference = "CollectorBank.ShippingReference";
        public const string DeliveryMethod = "CollectorBank.DeliveryMethod";
        public const string DeliveryName2 = "CollectorBank.DeliveryName2";
        public const string AddressName2 = "CollectorBank.AddressName2";
        public const string ContractNumber = "CollectorBank.ContractNumber";
        public const string ProjectReference = "CollectorBank.ProjectReference";
        public const string Text = "CollectorBank.Text";
        public const string OrderNumber = "CollectorBank.OrderNumber";
        public const string InternalOrderNumber = "CollectorBank.InternalOrderNumber";
        public const string PackageNo = "CollectorBank.PackageNo";
        public const string YourReferenceCode = "CollectorBank.YourReferenceCode";
        /// <summary>
        /// YourReference and YourReferenceCode are distinct keys; sharing a leading substring does
        /// not relate them in any exact lookup.
        /// </summary>
        public const string YourReference = "CollectorBank.YourReference";
        public const string OurReference = "CollectorBank.OurReference";
        public const string SourceVoucherType = "CollectorBank.SourceVoucherType";
        public const string TransactionCode = "CollectorBank.TransactionCode";
        public const string PaymentReference = "CollectorBank.PaymentReference";
    }
}
