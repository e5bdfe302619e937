/*
 * Holds one shared constant: the text suffix used for creditors.
 */
namespace Galsarix.Ics.FileFormats.EuTerminalen
{
    public static class EuTerminalenFile
    {
        public const string CreditorSuffix = "-KUNDORDER";
    }
}
