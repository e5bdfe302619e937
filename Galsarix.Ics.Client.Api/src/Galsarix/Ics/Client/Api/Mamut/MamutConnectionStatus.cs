/*
 * Connection outcomes: one means success, zero an unclassified error, and negative values specific
 * failures.
 */
namespace Galsarix.Ics.Client.Api.Mamut
{
	public enum MamutConnectionStatus
	{
		UndefinedError = 0,
		Success = 1,
		Unauthenticated = -100,
		SqlServerNotFound = -101,
		InvalidDatabaseVersion = -102,
		ErrorOpeningCompanyDatabase = -103,
		DatabaseNotUpgraded = -104,
		DatabaseIsBeingUpgraded = -105
	}
}
