namespace Galsarix.Ics.ServiceContracts
{
	using System.Runtime.Serialization;

	using Galsarix.Ics.FileFormats;

	/// <summary>
	///     Defines a IToolsCrm settings.
	/// </summary>
	[DataContract]
	public class IToolsCrmSettings : SqlSettings
	{
		/// <summary>
		///     Gets or sets the SQL view to use
		/// </summary>
		[DataMember]
		public string TableName { get; set; }
	}
}
