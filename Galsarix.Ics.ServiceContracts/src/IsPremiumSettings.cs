namespace Galsarix.Ics.ServiceContracts
{
	using System.Runtime.Serialization;

	using Galsarix.Ics.FileFormats;

	/// <summary>
	///     Defines a Is premium settings.
	/// </summary>
	[DataContract]
	public class IsPremiumSettings : SqlSettings
	{
	}
}
