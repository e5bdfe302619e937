namespace Galsarix.Ics.FileFormats.CustomProperties;

/// <summary>
/// Numeric values may be stored or sent, so existing numbers must not be reordered.
/// </summary>
public enum DeliveryOption
{
    /// <summary>
    /// No delivery option has been specified.
    /// </summary>
    Unspecified = 0,
    /// <summary>
    /// Values 1 to 6 name the channel used to send an order or invoice.
    /// </summary>
    Print = 1,
    Email = 2,
    EHF = 3,
    Efaktura = 4,
    Avtalegiro = 5,
    Automatic = 6,
    /// <summary>
    /// Requires some printing and intervention.
    /// </summary>
    Manual = 7,
    ElectronicInvoice = 8, ElectronicCodeDebtor = 9, ElectronicCode = 10
}
