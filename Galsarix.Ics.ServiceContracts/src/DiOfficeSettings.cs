using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	/// <summary>
	/// Settings used when integrating against Crux (OfficeLine)
	/// </summary>
	[DataContract]
	[System.Obsolete]
	public class DiOfficeSettings : SqlSettings
	{
		[DataMember]
		public int? ClientNumber { get; set; }

		[DataMember]
		public string? PrintedDocumentPathFormat { get; set; }
	}
}
