namespace Galsarix.Ics.FileFormats.Xml
{
    /// <summary>
    /// Base of the XML element classes that XmlExtensions.SerializeXml writes to a string.
    /// </summary>
    public abstract class XmlEntryBase
    {
    }
}
