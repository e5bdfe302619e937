namespace Galsarix.Ics.Library.HttpClientUtilities
{
    /// <summary>
    /// How the body of an HTTP request is sent.
    /// </summary>
    public enum HttpBodyType
    {
        RawJson,
        FormData,
        UrlEncoded
    }
}
