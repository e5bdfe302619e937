using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Executes a SQL command that does not return any values aka "INSERT" or "ALTER". Often used to create a table inside an application database during application setup if it does not exist.
    /// </summary>
    [DataContract]
    public class ExecuteSqlCommand : ClientCommand
    {
        public ExecuteSqlCommand()
        {

        }

        /// <summary>
        /// Settings carries the SQL connection; Database may override the target database name.
        /// </summary>
        public ExecuteSqlCommand(SqlSettings systemSettings)
        {
            Settings = systemSettings;
        }
        /// <summary>
        /// Set this to the query result identifier the insert was made to.
        /// </summary>
        [DataMember]
        public long DatabaseQueryResultId { get; set; }

        [DataMember]
        public string? Database { get; set; }

        [DataMember]
        public SqlSettings? Settings { get; set; }

        [DataMember]
        public string? CommandText { get; set; }

        /// <summary>
        /// SourceId and ScheduleId are null for ad hoc runs.
        /// </summary>
        [DataMember]
        public long? SourceId { get; set; }

        [DataMember]
        public long? ScheduleId { get; set; }
    }
}
