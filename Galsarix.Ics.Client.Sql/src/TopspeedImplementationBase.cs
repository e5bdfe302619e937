/*
 * Base for ODBC data sources that store dates as whole day counts from a fixed base date.
 * ReadClarionDate and GetClarionDate convert between those counts and DateTime. The overrides make
 * connections ODBC, skip transactions, and skip database listing when no query is given.
 */
using System;

namespace Galsarix.Ics.Client.Sql
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Odbc;
    using Galsarix.Ics.ServiceContracts;

    public abstract class TopspeedImplementationBase<TSettings> : SqlImplementationBase<TSettings>
            where TSettings : SqlSettings
    {
        protected readonly DateTime ClarionBaseDate = new DateTime(1800, 12, 28);

        protected TopspeedImplementationBase(TSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Counts days forward from the base date, so a stored 0 is the base date itself. DBNull,
        /// text that is not a number, or a result beyond DateTime's range all give null instead of
        /// throwing.
        /// </summary>
        protected virtual DateTime? ReadClarionDate(IDataReader reader, int index)
        {
            try
            {
                return this.ClarionBaseDate.AddDays(Convert.ToInt32(reader[index]));
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected virtual int GetClarionDate(DateTime date)
        {
            if (date < this.ClarionBaseDate)
            {
                throw new ArgumentOutOfRangeException(nameof(date), "Date must be after " + this.ClarionBaseDate);
            }

            // The inverse of ReadClarionDate, so 1800-12-29 gives 1. Any time of day is dropped
            // before the whole days are counted.
            return Convert.ToInt32((date.Date - this.ClarionBaseDate).TotalDays);
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OdbcConnection(this.Settings.ConnectionString);
        }

        public override IDbTransaction BeginTransaction(IDbConnection connection)
        {
            // Returning null means commands built with this transaction run outside any
            // transaction.
            return null;
        }

        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (string.IsNullOrEmpty(databaseQuery))
            {
                return null;
            }

            return base.FetchDatabases(connection, databaseQuery);
        }
    }
}
