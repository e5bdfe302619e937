namespace Galsarix.Ics.FileFormats.DanskBetalingsservice;

/// <summary>
/// The record that opens a section; its section number must match the end record's.
/// </summary>
internal interface ISectionStartRecord : IDanishPaymentFileRecord
{
}
