/*
 * Defines two keys for source metadata, both under "ODataSource.Metadata.".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class ODataCustomProperties
{
    public const string SourceEntryUri = "ODataSource.Metadata.Uri";
    public const string SourceType = "ODataSource.Metadata.Type";
}
