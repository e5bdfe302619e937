/*
 * Holds a line-level key prefixed "Line.Salesforce." rather than "Salesforce.".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public class SalesforceLineCustomProperty
    {
        public const string ProductFamily = "Line.Salesforce.ProductFamily";
    }
}
