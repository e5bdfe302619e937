/*
 * Shares what data sources reached over ODBC need: connections are opened through ODBC and no
 * transaction is used. It also converts between DateTime and Clarion day numbers, which count
 * whole days from a fixed base date. Subclasses read such day numbers from columns and turn dates
 * into numbers for query filters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public abstract class TopspeedImplementationBase<TSettings> : SqlImplementationBase<TSettings>
        where TSettings : SqlSettings
    {
        /// <summary>
        /// This is day zero of the Clarion numbering, and both conversion methods count days from
        /// it.
        /// </summary>
        protected readonly DateTime ClarionBaseDate = new DateTime(1800, 12, 28);

        protected TopspeedImplementationBase(TSettings settings)
            : base(settings)
        {
        }

        protected virtual DateTime? ReadClarionDate(IDataReader reader, int index)
        {
            try
            {
                // A stored value of 1 gives the day after the base date. A column that is null or
                // cannot be converted to an integer makes the method return null instead of
                // failing.
                var clarionDate = Convert.ToInt32(reader[index]);

                return ClarionBaseDate.AddDays(clarionDate);
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected virtual int GetClarionDate(DateTime date)
        {
            // Dates before day zero would give negative day numbers, so they are rejected.
            if (date < ClarionBaseDate)
                throw new ArgumentOutOfRangeException("date", "Date must be after " + ClarionBaseDate);

            // Any time of day is dropped before the whole days are counted.
            var days = Convert.ToInt32((date.Date - ClarionBaseDate).TotalDays);
            return days;
        }

        protected override IDbConnection CreateConnection()
        {
            return new OdbcConnection(Settings.ConnectionString);
        }

        protected override IDbTransaction BeginTransaction(IDbConnection connection)
        {
            // Returning null means the commands run without a transaction, and the command
            // builders assign that null to Transaction.
            return null;
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (string.IsNullOrEmpty(databaseQuery))
                return null;

            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
