/*
 * Holds keys for custom properties of MyStore orders, all starting with "MyStore.". OrderTag
 * builds further keys with the same prefix at run time.
 */
using System;

namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public static class MyStoreCustomProperty
    {
        public const string OrderId = "MyStore.OrderId";
        public const string OrderStatus = "MyStore.OrderStatus";
        /// <summary>
        /// Here and on the next line, the key text differs from the member name, so match on the
        /// value and not the name.
        /// </summary>
        public const string KlarnaPaymentId = "MyStore.KCOV3_ID";
        public const string VippsPaymentId = "MyStore.VIPPS_ID";
        public const string OrderStatusCode = "MyStore.OrderStatusCode";
        public const string ShippingMethod = "MyStore.ShippingMethod";
        public const string TrackingNumber = "MyStore.TrackingNumber";
        public const string OrderCreatedAt = "MyStore.OrderCreatedAt";
        public const string OrderFinishedAt = "MyStore.OrderFinishedAt";
        public const string WebhookTopic = "MyStore.WebhookTopic";
        public const string LogistraShippingMethod = "MyStore.LogistraShippingMethod";
        public const string LogistraPrinterId = "MyStore.LogistraPrinterId";
        public const string OrderLineTransactionType = "MyStore.OrderLineTransactionType";
        public const string OrderTransactionTypes = "MyStore.TransactionTypes";

        /// <summary>
        /// Prefixes the key, so OrderTag("Gift") returns "MyStore.Gift". A null key throws
        /// NullReferenceException with the message "key".
        /// </summary>
        public static string OrderTag(string key)
        {
            return "MyStore." + (key ?? throw new NullReferenceException(nameof(key)));
        }
    }
}
