namespace Galsarix.Ics.Client.Core
{
  public enum FetchingPosition
  {
    None,
    Initializing,
    Reading,
    Read,
    Posting,
    Posted,
  }
}
