namespace Galsarix.Ics.Library.HttpClientUtilities
{
    /// <summary>
    /// Limits the requests sent to one service: at most MaxRequestsPerPeriod requests in any
    /// PeriodLength milliseconds, waiting SleepInterval milliseconds at a time while the limit is
    /// reached. Requests with the same UniqueIdentifier share one limit.
    /// </summary>
    public class ThrottleParameters
    {
        public int PeriodLength { get; set; }
        public int MaxRequestsPerPeriod { get; set; }
        public string UniqueIdentifier { get; set; }
        public int SleepInterval { get; set; }
    }
}
