/*
 * SQL settings for this integration that add no members to SqlSettings.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
	[DataContract]
	public class GalsarixFaktura4Settings : SqlSettings
	{
	}
}
