/*
 * Defines keys from the value of SourceSystems.WooCommerce plus dotted segments. The metadata keys
 * are split by order, order line and product.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class WooCommerceCustomProperty
{
    public const string WooCommerceMetadata = SourceSystems.WooCommerce + "." + "Metadata";
    public const string WooCommerceOrderLineMetadata = SourceSystems.WooCommerce + "." + "OrderLine" + "." + "Metadata";
    public const string WooCommerceProductMetadata = SourceSystems.WooCommerce + "." + "Product" + "." + "Metadata";
    public const string WooCommerceVersion = SourceSystems.WooCommerce + "." + "Version";
    /// <summary>
    /// This key still sits under the shop prefix: "WooCommerce.WordPressVersion".
    /// </summary>
    public const string WordPressVersion = SourceSystems.WooCommerce + "." + nameof(WordPressVersion);
    public const string WooCommerceSite = SourceSystems.WooCommerce + "." + "Site";
    public const string CreatedVia = SourceSystems.WooCommerce + "." + nameof(CreatedVia);
    public const string CartHashIdentifier = SourceSystems.WooCommerce + "." + nameof(CartHashIdentifier);
    public const string Status = SourceSystems.WooCommerce + "." + nameof(Status);
    public const string TransactionId = SourceSystems.WooCommerce + "." + nameof(TransactionId);
    public const string CompletedDate = SourceSystems.WooCommerce + "." + nameof(CompletedDate);
    public const string CreatedDate = SourceSystems.WooCommerce + "." + nameof(CreatedDate);
    /// <summary>
    /// Resolves to "WooCommerce.Customer.Username".
    /// </summary>
    public const string CustomerUsername = SourceSystems.WooCommerce + "." + "Customer" + "." + "Username";
    public const string OrderKey = SourceSystems.WooCommerce + "." + nameof(OrderKey);
    public const string ProductVariationId = SourceSystems.WooCommerce + "." + "Product" + "." + "VariationId";
    /// <summary>
    /// PluginPrefix ends with a dot and the plugin keys append to it, so
    /// Plugin_Bookly_AppointmentId becomes "WooCommerce.Plugin.Bookly.AppointmentId".
    /// </summary>
    public const string PluginPrefix = SourceSystems.WooCommerce + "." + "Plugin" + ".";
    public const string Plugin_Bookly_AppointmentId = PluginPrefix + "Bookly" + "." + "AppointmentId";
}
