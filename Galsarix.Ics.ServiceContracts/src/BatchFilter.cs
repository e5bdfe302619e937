/*
 * Serializable filter for selecting batches by outbox key, date range, batch id range and result
 * cap, with a query-string-like text form.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class BatchFilter
	{
		[DataMember]
		public string OutboxKey { get; set; }

		[DataMember]
		public System.DateTime? FromDate { get; set; }

		[DataMember]
		public System.DateTime? ToDate { get; set; }

		[DataMember]
		public long? FromBatchId { get; set; }

		[DataMember]
		public long? ToBatchId { get; set; }

		[DataMember]
		public int? MaxResults { get; set; }

		/// <summary>
		/// Convert filter to string format like FromDate={DateTime}&amp;ToDate={DateTime}&amp;FromBatchId={long}&amp;ToBatchId={long}
		/// </summary>
		public override string ToString()
		{
			var b = new StringBuilder();
			if (FromDate.HasValue)
			{
				// The separator is added only after something was appended, so the first part has
				// no leading ampersand; FromBatchId=5 and ToBatchId=9 alone give
				// "FromBatchId=5&ToBatchId=9", and nothing set gives an empty string.
				if (b.Length > 0) b.Append("&");

				// The parameterless DateTime ToString uses the current culture, so the text varies
				// with the machine's culture settings.
				b.Append("FromDate=" + FromDate.Value.ToString());
			}
			if (ToDate.HasValue)
			{
				if (b.Length > 0) b.Append("&");

				b.Append("ToDate=" + ToDate.Value.ToString());
			}
			if (FromBatchId.HasValue)
			{
				if (b.Length > 0) b.Append("&");

				b.Append("FromBatchId=" + FromBatchId.Value.ToString());
			}
            if (ToBatchId.HasValue)
            {
                if (b.Length > 0) b.Append("&");

                b.Append("ToBatchId=" + ToBatchId.Value.ToString());
            }
            // OutboxKey and MaxResults are never written into this string.
            return b.ToString();
		}
	}
}
