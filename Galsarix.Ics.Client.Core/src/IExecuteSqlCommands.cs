/*
 * Contract, typed by a settings class, for running SQL commands and describing a database server
 * and its objects; the return types match those taken by the session service's
 * PostDatabaseQueryResult, PostDatabaseServerInformation and PostDatabaseObjectInformation calls.
 */
namespace Galsarix.Ics.Client.Core
{
  using System;

  using Galsarix.Ics.ServiceContracts;
  using Galsarix.Ics.FileFormats;
  using Galsarix.Ics.Contracts;

  public interface IExecuteSqlCommands<TSystemSettings>
    where TSystemSettings : SystemSettings
  {
    DatabaseQueryResultInfo ExecuteSqlCommand(ServiceContracts.ExecuteSqlCommand command);
    DatabaseServer GetDatabaseServerInformation(String databaseQuery);
    DatabaseObjectInformation GetDatabaseObjectInformation(ServiceContracts.GetDatabaseObjectInformationCommand command);
  }
}
