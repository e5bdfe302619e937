namespace Galsarix.Ics.FileFormats.DanskBetalingsservice;

/// <summary>
/// The record that closes a section.
/// </summary>
internal interface ISectionEndRecord : IDanishPaymentFileRecord
{
}
