namespace Galsarix.Ics.Library.Json
{
    /// <summary>
    /// Base of the classes that web API data is read into from JSON.
    /// </summary>
    public abstract class JsonObject
    {
    }
}
