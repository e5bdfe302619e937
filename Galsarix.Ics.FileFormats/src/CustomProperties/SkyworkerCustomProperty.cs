/*
 * Constant keys for Skyworker properties, each the member name placed after "Skyworker.".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public class SkyworkerCustomProperty
    {
        public const string ExternalReference = "Skyworker.ExternalReference";
        public const string ParentProject = "Skyworker.ParentProject";
        public const string Status = "Skyworker.Status";
    }
}
