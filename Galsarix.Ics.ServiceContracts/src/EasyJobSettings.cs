using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	/// <summary>
	/// Settings used when importing files from EasyJob.
	/// </summary>
	[DataContract]
	public class EasyJobSettings : SqlSettings
	{
		/// <summary>
		/// Not yet used.
		/// </summary>
		[DataMember]
		public string? PrintedDocumentPathFormat { get; set; }
	}
}
