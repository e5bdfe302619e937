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

    // Names the connectors compare against: each is reached once the batch is posted, so readers keep their
    // state and mails are deleted only after the server has the batch.
    Processing = Posted,
    Downloaded = Posted,
    AfterInvoicesFetched = Posted,
    FinishingBatch = Posted,
  }
}
