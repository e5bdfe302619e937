namespace Galsarix.Ics.FileFormats.DanskBetalingsservice;

/// <summary>
/// A record of a payment slip (indbetalingskort) section.
/// </summary>
internal interface IPaymentSlipRecord : IDanishPaymentFileRecord
{
}
