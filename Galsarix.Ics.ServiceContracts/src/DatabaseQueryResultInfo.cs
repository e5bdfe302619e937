/*
 * Carries the outcome of one SQL query run on a client: the query text, target database and server
 * instance, the returned values, optional exception text and a creation time, under its own result
 * id.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Information returned from a client to the server about executed SQL command.
    /// </summary>
    [DataContract]
    public class DatabaseQueryResultInfo
    {
        [DataMember]
        public long DatabaseQueryResultId { get; set; }

        /// <summary>
        /// A jagged array of strings, so every value travels as text and the inner arrays may
        /// differ in length.
        /// </summary>
        [DataMember]
        public string[][]? Result { get; set; }

        [DataMember]
        public string Query { get; set; } = null!;

        [DataMember]
        public string? Database { get; set; }

        [DataMember]
        public string? ServerInstance { get; set; }

        [DataMember]
        public string? Exception { get; set; }

        [DataMember]
        public DateTime? Created { get; set; }
    }
}
