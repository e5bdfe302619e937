/*
 * Constant property keys with the "Salesforce." prefix. The class is not static, although it holds
 * only constants.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public class SalesforceCustomProperty
    {
        public const string OrderStatus = "Salesforce.OrderStatus";
        public const string DebtorId = "Salesforce.DebtorId";
        public const string InvoiceDeliveryType = "Salesforce.InvoiceDeliveryType";
    }
}
