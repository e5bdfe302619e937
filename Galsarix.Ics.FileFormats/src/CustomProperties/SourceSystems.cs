/*
 * Names the external systems as string constants. Several values contain spaces, dots or hyphens,
 * such as "Visma.net" and "E-conomic", so nameof of a member and its value can differ. Classes
 * that build keys with nameof get the member name, for example "PowerOfficeGo", while those that
 * use the value get "PowerOffice Go".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

/// <summary>
/// Should NOT be replaced by a many-to-many relation in the database: it's better to keep it simple.
/// </summary>
public static class SourceSystems
{
    public const string Tripletex = nameof(Tripletex);
    public const string UniEconomy = "Uni Economy";
    public const string VismaEaccounting = "Visma eAccounting";

    /// <summary>
    /// Here the value starts with a digit, "24SevenOffice", unlike the member name Office247.
    /// </summary>
    public const string Office247 = "24SevenOffice";

    public const string PeAccounting = nameof(PeAccounting);

    public const string Fiken = nameof(Fiken);
    public const string WooCommerce = nameof(WooCommerce);
    public const string Fortnox = nameof(Fortnox);
    public const string VisBook = nameof(VisBook);
    public const string Xena = nameof(Xena);
    public const string Minuba = nameof(Minuba);
    public const string Shopify = nameof(Shopify);

    public const string Economic = "E-conomic";

    public const string PowerOfficeGo = "PowerOffice Go";

    /// <summary>
    /// This value contains a dot; VismaNetCustomProperty uses nameof, so its keys start with
    /// "VismaNet." instead.
    /// </summary>
    public const string VismaNet = "Visma.net";

    public const string Helios = nameof(Helios);

    public const string RecMan = nameof(RecMan);
    public const string MonitorG5 = nameof(MonitorG5);

    public const string Zettle = nameof(Zettle);
    public const string ProvetCloud = "Provet Cloud";

    public const string Xledger = nameof(Xledger);
    public const string Dynamics365FinanceAndOperations = nameof(Dynamics365FinanceAndOperations);

    public const string Duett = nameof(Duett);
}
