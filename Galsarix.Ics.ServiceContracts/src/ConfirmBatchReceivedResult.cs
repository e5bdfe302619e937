using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Empty for now. Just added for future extension.
    /// </summary>
    [DataContract]
    public class ConfirmBatchReceivedResult
    {
    }
}
