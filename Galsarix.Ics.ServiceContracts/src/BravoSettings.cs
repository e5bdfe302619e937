/*
 * Serializable settings type that adds no members beyond its SqlSettings base.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class BravoSettings : SqlSettings
	{
	}
}
