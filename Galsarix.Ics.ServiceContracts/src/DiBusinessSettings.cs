using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	/// <summary>
	/// Settings when integrating with DiBusiness (Visma Global).
	/// </summary>
	[DataContract]
	[System.Obsolete]
	public class DiBusinessSettings : SystemSettings
	{
	}
}
