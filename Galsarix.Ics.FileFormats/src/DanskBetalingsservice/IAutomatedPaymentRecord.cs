namespace Galsarix.Ics.FileFormats.DanskBetalingsservice;

/// <summary>
/// A record of an automated payments (Betalingsservice) section.
/// </summary>
internal interface IAutomatedPaymentRecord : IDanishPaymentFileRecord, IPaymentRecord
{
}
