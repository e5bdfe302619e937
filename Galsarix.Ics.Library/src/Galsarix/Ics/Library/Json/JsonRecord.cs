namespace Galsarix.Ics.Library.Json
{
    /// <summary>
    /// Base of the records that web API data is read into from JSON.
    /// </summary>
    public abstract record JsonRecord;
}
